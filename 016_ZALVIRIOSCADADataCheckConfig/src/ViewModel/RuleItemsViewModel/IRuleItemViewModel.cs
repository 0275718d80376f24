/*
 * Common contract for the rule item view models. Each one exposes a parent view model and its rule
 * type, can be disposed, and can produce a copy of itself through Clone.
 */
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public interface IRuleItemViewModel:IDisposable
    {
        /// <summary>
        /// 父节点;
        /// </summary>
        BaseViewModel Parent { get; set; }
        /// <summary>
        /// DataCheckRule类型
        /// </summary>
        RuleType AlarmRuleType { get; set; }

        IRuleItemViewModel Clone();

    }
}
