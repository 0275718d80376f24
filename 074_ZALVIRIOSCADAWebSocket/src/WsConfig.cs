/*
 * Holds WebSocket server settings; Port is the listening port.
 */
namespace ZALVIRIO.SCADA.WebSocket
{
    /// <summary>
    /// WebSocket配置类
    /// </summary>
    public class WsConfig
    {
        public int Port { get; set; }
    }
}
