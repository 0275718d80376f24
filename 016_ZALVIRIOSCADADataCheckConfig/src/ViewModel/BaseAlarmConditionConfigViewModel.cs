using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    /// <summary>
    /// Editor of a check condition attached to a data check row.
    /// </summary>
    public abstract class BaseAlarmConditionConfigViewModel : BaseViewModel
    {
    }
}
