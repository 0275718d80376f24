/*
 * Defines the channel model that devices use. SharedKey yields the text by which channels on the
 * same link are recognised: by default the text of the remote config, falling back to the channel
 * name when there is no remote config.
 */
namespace ZALVIRIO.SCADA.IOCore.Channel
{
    /// <summary>
    /// 设备通道：本地与远端配置，SharedKey 标识共享同一链路的通道
    /// </summary>
    public abstract class Channel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ChannelConfig LocalConfig { get; set; }

        public ChannelConfig RemoteConfig { get; set; }

        public virtual string SharedKey()
        {
            return RemoteConfig?.ToString() ?? Name;
        }
    }

    /// <summary>
    /// 通道配置基类
    /// </summary>
    public abstract class ChannelConfig
    {
    }

    /// <summary>
    /// 虚拟通道：不连接实际链路
    /// </summary>
    public class VirtualChannel : Channel
    {
        public override string SharedKey()
        {
            return Name;
        }
    }
}
