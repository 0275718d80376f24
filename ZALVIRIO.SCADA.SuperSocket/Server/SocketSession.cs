/*
 * Represents one accepted client on the server side. It keeps the client's network stream for the
 * server's receive loop and writes packages through Package.Write, passing one lock object shared
 * by every send on this session. A failed write closes the session, and Connected stays false from
 * then on.
 */
using System;
using System.Net.Sockets;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket.Server
{
    /// <summary>
    /// 服务端的一个客户端连接
    /// </summary>
    public class SocketSession
    {
        private readonly TcpClient _client;
        private readonly object _sendLock = new object();
        private volatile bool _connected = true;

        internal SocketSession(TcpClient client)
        {
            _client = client;
            Stream = client.GetStream();
            // Read once in the constructor, so the key stays fixed even after the socket is
            // closed.
            SessionID = client.Client.RemoteEndPoint.ToString();
        }

        /// <summary>
        /// 连接标识（对端地址:端口），即 OnLineConnections 的键
        /// </summary>
        public string SessionID { get; }

        public bool Connected
        {
            get { return _connected; }
        }

        internal NetworkStream Stream { get; }

        public bool SendMessage(SocketMessage message)
        {
            return Send(PackageType.Message, 0, message.Body);
        }

        internal bool Send(PackageType type, int id, byte[] body)
        {
            try
            {
                Package.Write(Stream, _sendLock, type, id, body);
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        internal void Close()
        {
            _connected = false;
            _client.Dispose();
        }
    }
}
