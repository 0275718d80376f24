/*
 * Channel for a device that connects in as a TCP client to a shared TcpServer. Assigning TcpServer
 * subscribes this comm's SocketSessionInfo, where port 0 stands for any remote port. GetNewSocket
 * takes the oldest live matching socket from the server and registers it, which makes the server
 * stop reading it. OnConnected then starts this comm's own full-buffer receive loop and publishes
 * the endpoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// TCP服务器通讯协议
    /// </summary>
    [DisplayName("TCP服务器")]
    [Description("本机作为TCP服务器,设备作为TCP客户端,不指定设备及端口则任意IP和端口都能被接收")]
    public class TcpServerComm : BaseSocketComm
    {
        private TcpServer _TcpServer;
        public TcpServer TcpServer
        {
            get => _TcpServer;
            set
            {
                // Re-assigning the same server is a no-op, so the subscription is not added twice;
                // assigning null only clears the field.
                if (value != _TcpServer)
                {
                    _TcpServer = value;
                    _TcpServer?.Subscribe(SessionInfo);
                }
            }
        }
        /// <summary>
        /// TCP通信的SessionID
        /// </summary>
        private string SessionID { get; set; }
        private SocketSessionInfo SessionInfo { get; set; }

        int remotePort;

        public override void OnConnected()
        {
            base.OnConnected();
            //请求Socket监听对象，开始接收消息
            Socket.BeginReceive(SocketBuff, 0, SocketBuff.Length, SocketFlags.None,
            new AsyncCallback(SocketReceived), Socket);
            ConnectState = ConnectStates.Connected;
            RemotePoint = (IPEndPoint)Socket.RemoteEndPoint;
            LocalPoint = (IPEndPoint)Socket.LocalEndPoint;
            remotePort = RemotePoint.Port;
            OnCommInfoChanged();
            OnPropertyChanged(nameof(CommInfo));
        }

        /// <summary>
        /// 指定IP和端口
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        public TcpServerComm(string ipAddress, int port) : base(ipAddress, port, ProtocolType.Tcp)
        {
            // This GUID identifies the subscription only. The SessionID property is set later to
            // the claimed socket's endpoint string.
            SessionInfo = new SocketSessionInfo
            {
                SessionID = Guid.NewGuid().ToString(),
                IpAddress = IPAddress,
                Port = port,
                TcpServerComm = this
            };
        }
        /// <summary>
        /// 指定IP和端口,不指定端口值为0表示任意端口均可
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="ef"></param>
        [Obsolete("已被 TcpServerComm(string ipAddress, int port, ResponseInfo responseInfo) 取代")]
        public TcpServerComm(string ipAddress, int port, CommEndFlag ef = null) : this(ipAddress, port)
        {
            if (ef != null)
            {
                EFs = new List<CommEndFlag> { ef };
            }
        }
        /// <summary>
        /// 指定IP和端口,不指定端口值为0表示任意端口均可
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="responseInfo"></param>
        public TcpServerComm(string ipAddress, int port, ResponseInfo responseInfo) : this(ipAddress, port)
        {
            // Replaces any response templates with this single one.
            ResponseInfos = new List<ResponseInfo> { responseInfo };
        }
        public TcpServerComm(string ipAddress, int port, IEnumerable<ResponseInfo> responseInfos) : this(ipAddress, port)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not affect this comm.
            ResponseInfos = responseInfos.Select(t => t).ToList();
        }

        public override void OnUnConnected()
        {
            // Closes and removes the claimed session in the server by the endpoint id recorded in
            // GetNewSocket.
            TcpServer?.CloseSocket(SessionID);
        }
        protected override Socket GetNewSocket()
        {
            var so = TcpServer?.GetSocket(IPAddress, Port);
            if (so != null)
            {
                // The endpoint string equals the server's session key, so Register and CloseSocket
                // find the same entry.
                SessionID = so.RemoteEndPoint.ToString();
                TcpServer.Register(SessionID);
            }
            return so;
        }
    }
    /// <summary>
    /// Subscription record held by TcpServer.SessionInfos and matched against new connections by
    /// IP, with Port 0 accepting any port.
    /// </summary>
    class SocketSessionInfo
    {
        public string SessionID { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public TcpServerComm TcpServerComm { get; set; }

        public override string ToString()
        {
            return $"{IpAddress}:{Port}";
        }
    }
}
