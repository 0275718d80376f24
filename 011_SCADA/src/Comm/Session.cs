using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// 一个接入 TcpServer 的连接
    /// </summary>
    public class Session
    {
        public string SessionID { get; set; }

        public Socket Socket { get; set; }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// This session's own copies of the server's frame templates.
        /// </summary>
        public List<ResponseInfo> ResponseInfos { get; set; }

        public byte[] SocketBuff { get; set; } = new byte[4096];

        /// <summary>
        /// Bytes read but not yet cut into frames.
        /// </summary>
        public List<byte> ReceiveBuffer { get; } = new List<byte>();

        /// <summary>
        /// 被某个 TcpServerComm 占用
        /// </summary>
        public bool IsUsed { get; set; }

        public DateTime CreateTime { get; } = DateTime.Now;
    }

    public static class SocketEx
    {
        /// <summary>
        /// 本地 TCP 端口是否已被监听
        /// </summary>
        public static bool PortIsUsed(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(t => t.Port == port);
        }

        /// <summary>
        /// Keep-alive on or off (onOff 1 or 0); the first probe after keepAliveTime ms idle, then one
        /// every keepAliveInterval ms.
        /// </summary>
        public static void KeepAlive(this Socket socket, int onOff, int keepAliveTime, int keepAliveInterval)
        {
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, onOff != 0);
                if (onOff != 0)
                {
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Math.Max(1, keepAliveTime / 1000));
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Math.Max(1, keepAliveInterval / 1000));
                }
            }
            catch (Exception ex)
            {
                ex.Print();
            }
        }

        /// <summary>
        /// Shuts down and closes the socket, ignoring a socket that is already closed.
        /// </summary>
        public static void SafeClose(this Socket socket)
        {
            if (socket == null)
            {
                return;
            }
            try
            {
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception)
            {
            }
            socket.Close();
        }

        /// <summary>
        /// Connected and not closed by the peer: readable with nothing to read means closed.
        /// </summary>
        public static bool IsConnected(this Socket socket)
        {
            try
            {
                return socket != null && socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
