/*
 * Lifecycle states reported through IController.Status, from initialisation through start and stop
 * to a lost controller connection.
 */
namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 控制状态
    /// </summary>
    public enum ControllerStatus
    {
        Normal,
        INIT,
        Starting,
        STARTING,
        Running,
        STARTED,
        Stopping,
        STOPING,
        Stopped,
        ControllerDisconnected
    }
}
