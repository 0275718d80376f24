/*
 * Redundancy states stored as single byte values 0 to 3.
 */
namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 冗余状态：工作、备用、切换中、未知（GatewayStateInfo.ProjectState 的取值）
    /// </summary>
    public enum ProjectState : byte
    {
        Work = 0,
        StandBy = 1,
        Switching = 2,
        Unknown = 3
    }
}
