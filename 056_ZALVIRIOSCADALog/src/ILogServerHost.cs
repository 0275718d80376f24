/*
 * Contract for starting, stopping and restarting the log server and for reading or saving its
 * LogServerConfig.
 */
using ZALVIRIO.SCADA.SuperSocket;

namespace ZALVIRIO.SCADA.Log
{
    /// <summary>
    /// 日志服务器服务宿主接口
    /// </summary>
    public interface ILogServerHost
    {
        bool IsStarted { get; }
        void Start();
        void Restart();
        void Stop();
        LogServerConfig GetConfig();
        void SaveConfig(LogServerConfig config);
    }
}
