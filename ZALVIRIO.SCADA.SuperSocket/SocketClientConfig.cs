/*
 * Carries an Ip string and a Port number; unset, they are null and 0.
 */
namespace ZALVIRIO.SCADA.SuperSocket
{
    /// <summary>
    /// Socket 客户端配置
    /// </summary>
    public class SocketClientConfig
    {
        public string Ip { get; set; }

        public int Port { get; set; }
    }
}
