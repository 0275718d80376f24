using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// Editor of one alarm condition config (Model); SaveModel writes the edits into it.
    /// </summary>
    public abstract class BaseAlarmConditionConfigViewModel : BaseViewModel
    {
        public abstract ConditionType ConditionType { get; set; }

        public override void LoadModel()
        {
        }
    }
}
