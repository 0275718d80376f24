using System;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 规则项绑定数据接口
    /// </summary>
    public interface IRuleItemViewModel : IDisposable
    {
        /// <summary>
        /// 父实例
        /// </summary>
        BaseViewModel Parent
        {
            // The owning view model. The string preset rows look up their grid through this for
            // name checks and rename handling.
            get;
            set;
        }

        /// <summary>
        /// 规则类型
        /// </summary>
        AlarmRuleType AlarmRuleType
        {
            get;
            set;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>克隆的实例</returns>
        IRuleItemViewModel Clone();
    }
}
