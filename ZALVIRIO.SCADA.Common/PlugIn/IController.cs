/*
 * Lifecycle contract with a running flag and a status; Init, Start, Stop and Exit each return a
 * bool.
 */
namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 可初始化、启动、停止、退出的控制对象
    /// </summary>
    public interface IController
    {
        bool IsRunning { get; }

        ControllerStatus Status { get; }

        bool Init();

        bool Start();

        bool Stop();

        bool Exit();
    }
}
