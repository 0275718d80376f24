/*
 * Turns a device channel into a connection. A network channel's remote address becomes a TCP
 * connection, and a serial channel's local settings become an open serial port. Open returns that
 * link as a raw Stream; Comm returns it as a SCADA.Comm IComm object. Both check the remote
 * configuration first, so a channel carrying both settings uses TCP.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using SCADA.Comm;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;

namespace ZALVIRIO.SCADA.IO
{
    /// <summary>
    /// 设备通道的链路：网络通道连 RemoteConfig 的 TCP，串口通道打开 LocalConfig 的串口
    /// </summary>
    internal static class ChannelLink
    {
        /// <summary>
        /// 打开通道的流（TCP 须在 timeout 毫秒内连上），读写超时为 timeout；link 为断开时要释放的对象。
        /// 通道两者都不是或连不上时返回 null
        /// </summary>
        internal static Stream Open(IOCore.Channel.Channel channel, int timeout, out IDisposable link)
        {
            Stream stream;
            if (channel?.RemoteConfig is NetConfig remote)
            {
                var client = new TcpClient();
                // link is set before connecting, so the caller can dispose the client even when
                // the connection times out and null is returned.
                link = client;
                // Wait returns false on timeout. A refused connection faults the task, and Wait
                // rethrows that as an AggregateException rather than returning null.
                if (!client.ConnectAsync(remote.Ip, remote.Port).Wait(timeout))
                {
                    return null;
                }
                stream = client.GetStream();
            }
            else if (channel?.LocalConfig is SerialConfig serial)
            {
                var port = new SerialPort(serial.ComPort, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits)
                {
                    Handshake = serial.Handshake, DtrEnable = serial.DtrEnable, RtsEnable = serial.RtsEnable
                };
                link = port;
                // Open throws when the port is missing or in use. link is already set, so the
                // caller can still dispose the port.
                port.Open();
                stream = port.BaseStream;
            }
            else
            {
                link = null;
                return null;
            }
            // Both timeouts apply to each single read or write on the stream, in milliseconds.
            stream.ReadTimeout = timeout;
            stream.WriteTimeout = timeout;
            return stream;
        }

        /// <summary>
        /// 通道的 SCADA.Comm 链路（TcpComm 或 SerialComm），应答超时为 respondTimeOut 毫秒（SCADA.Comm 默认 2000）；通道两者都不是时为 null
        /// </summary>
        internal static IComm Comm(IOCore.Channel.Channel channel, int respondTimeOut = 2000)
        {
            if (channel?.RemoteConfig is NetConfig net)
            {
                return new TcpComm(net.Ip, net.Port) { RespondTimeOut = respondTimeOut };
            }
            // Without a network setting, a serial setting gives SerialComm; with neither setting,
            // the result is null.
            return channel?.LocalConfig is SerialConfig serial
                ? new SerialComm(serial.ComPort, serial.BaudRate, serial.DataBits, serial.Parity, serial.StopBits) { RespondTimeOut = respondTimeOut } : null;
        }
    }
}
