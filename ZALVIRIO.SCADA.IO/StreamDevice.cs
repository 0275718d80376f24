/*
 * Base for devices that exchange raw bytes over their channel; Stream is available to subclasses
 * only between a successful Connect and Disconnect.
 */
using System;
using System.IO;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO
{
    /// <summary>
    /// 经通道的流收发的设备：Connect 打开网络通道的 TCP 或串口通道的串口（超时为 Timeout，未设为3秒），Disconnect 释放
    /// </summary>
    public abstract class StreamDevice : BaseDevice
    {
        private IDisposable _link;

        protected Stream Stream { get; private set; }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            Stream = ChannelLink.Open(channel, Timeout > 0 ? Timeout : 3000, out _link);
            return Stream != null;
        }

        protected override void Disconnect()
        {
            // The link, not the stream, is what gets disposed; Stream is cleared afterwards, so
            // later access sees null.
            _link?.Dispose();
            _link = null;
            Stream = null;
        }
    }
}
