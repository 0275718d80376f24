/*
 * Reads text sent by a TCP peer: Connect opens the TcpClient, and each ReadTags takes whatever
 * bytes are queued at that moment, decodes them and passes them to EAPContent.Update as one text.
 */
using System;
using System.Net.Sockets;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.EAP.SOCKET
{
    /// <summary>
    /// Socket 报文设备：经 TCP 连到网络通道的远端，每个周期把此前收到的报文（StringFormat 为 Unicode 时按 UTF-16，
    /// 否则按 UTF-8 解码）按 ContentType 取值到变量（见 EAPContent）；没有新报文时变量保持，对端关闭时重连
    /// </summary>
    public class SocketDevice : BaseDevice
    {
        private TcpClient _client;

        public SocketDevice()
        {
            ProtocolConfig = new SocketConfig();
        }

        private SocketConfig Config
        {
            get { return ProtocolConfig as SocketConfig ?? new SocketConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1" } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            if (!(channel?.RemoteConfig is NetConfig remote))
            {
                return false;
            }
            _client = new TcpClient();
            // False when the connection is not made within Timeout, or 3000 ms when Timeout is not
            // set.
            return _client.ConnectAsync(remote.Ip, remote.Port).Wait(Timeout > 0 ? Timeout : 3000);
        }

        protected override void Disconnect()
        {
            _client?.Dispose();
            _client = null;
        }

        protected override bool ReadTags()
        {
            var socket = _client.Client;
            // Poll with zero wait is true when data is queued or the peer has closed; otherwise
            // nothing is read and the tags keep their values.
            if (!socket.Poll(0, SelectMode.SelectRead))
            {
                return true;
            }
            // At least one byte, so a closed socket with Available 0 still reaches Receive, which
            // then returns 0 and makes ReadTags report failure.
            var buffer = new byte[Math.Max(socket.Available, 1)];
            var count = socket.Receive(buffer);
            if (count == 0)
            {
                return false;
            }
            var encoding = Config.StringFormat == StringFormat.Unicode ? Encoding.Unicode : Encoding.UTF8;
            EAPContent.Update(IoTags, Config.ContentType, encoding.GetString(buffer, 0, count));
            return true;
        }
    }
}
