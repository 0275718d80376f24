using System.Net.Sockets;

namespace ZALVIRIO.SCADA.IOCore.Channel.Net
{
    /// <summary>
    /// 网络通道：RemoteConfig 为对端地址，LocalConfig 为本地地址（设备表与通道视图都读它）
    /// </summary>
    public class NetChannel : Channel
    {
        public NetChannel()
        {
            // Only the local side is created here; RemoteConfig stays null until it is set, and
            // until then SharedKey falls back to the channel name.
            LocalConfig = new NetConfig();
        }
    }

    /// <summary>
    /// 网络角色
    /// </summary>
    public enum NetRole
    {
        Client,
        Server
    }

    /// <summary>
    /// 网络地址配置
    /// </summary>
    public class NetConfig : ChannelConfig
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        public ProtocolType ProtocolType { get; set; } = ProtocolType.Tcp;

        public NetRole Role { get; set; }

        public override string ToString()
        {
            return Ip + ":" + Port;
        }
    }
}
