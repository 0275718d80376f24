/*
 * UDP channel. GetNewSocket creates a datagram socket with the response timeout as its receive
 * timeout. When LocalPort is nonzero it binds that port on all local addresses; otherwise it
 * connects to the configured remote address and port. If anything fails, the socket is disposed
 * and null is returned.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// UDP协议
    /// </summary>
    [DisplayName("UDP客户端")]
    [Description("采用UDP通信通道")]
    public class UdpComm:BaseSocketComm
    {
        /// <summary>
        /// 指定IP和端口
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        public UdpComm(string ipAddress, int port) : base(ipAddress, port, ProtocolType.Udp)
        {
        }
        /// <summary>
        /// 指定IP和端口
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="ef"></param>
        [Obsolete("已被 UdpComm(string ipAddress, int port, ResponseInfo responseInfo) 取代")]
        public UdpComm(string ipAddress, int port, CommEndFlag ef) : base(ipAddress, port, ProtocolType.Udp)
        {
            // Replaces any end flags with this single one.
            EFs = new System.Collections.Generic.List<CommEndFlag> { ef };
        }
        public UdpComm(string ipAddress, int port, ResponseInfo responseInfo) : this(ipAddress, port)
        {
            ResponseInfos = new System.Collections.Generic.List<ResponseInfo> { responseInfo };
        }
        /// <summary>
        /// Routes through the local-port constructor with localport 0, so GetNewSocket takes the
        /// connect path.
        /// </summary>
        public UdpComm(string ipAddress, int port, System.Collections.Generic.IEnumerable<ResponseInfo> responseInfos) : this(ipAddress, port, 0, responseInfos) { }
        /// <summary>
        /// The chained constructor already sets LocalPort, so the assignment here repeats the same
        /// value.
        /// </summary>
        public UdpComm(string ipAddress, int port, int localport, ResponseInfo responseInfos) : this(ipAddress, port, localport, new System.Collections.Generic.List<ResponseInfo> { responseInfos })
        {
            LocalPort = localport;
        }
        public UdpComm(string ipAddress, int port, int localport, System.Collections.Generic.IEnumerable<ResponseInfo> responseInfos) : this(ipAddress, port)
        {
            LocalPort = localport;
            ResponseInfos = responseInfos.Select(t => t).ToList();
        }

        protected override Socket GetNewSocket()
        {
            Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
            {
                ReceiveTimeout = RespondTimeOut//指定SOCKET.RECEIVE等待返回数据的时间
            };
            try
            {
                // The bound path returns without Connect, so the socket has no default remote and
                // accepts datagrams from any sender.
                if (LocalPort != 0)
                {
                    //绑定本地端口和IP
                    IPEndPoint localPoint = new IPEndPoint(System.Net.IPAddress.Any,LocalPort);
                    udpSocket.Bind(localPoint);
                    return udpSocket;
                }
                // Connect on a UDP socket sends nothing; it sets the default destination and
                // filters incoming datagrams to that peer.
                udpSocket.Connect(IPAddress, Port);
                if (udpSocket.Connected)
                {
                    return udpSocket;
                }
            }
            catch (Exception)
            {
            }

            // Reached when Connected is false or any step threw, since the catch swallows the
            // exception.
            udpSocket.Dispose();

            return null;
        }
    }
}
