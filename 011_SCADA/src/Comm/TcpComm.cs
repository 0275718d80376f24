using System;
using System.ComponentModel;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// TCP客户端: connects to the device at IPAddress:Port and reconnects when the link drops.
    /// </summary>
    [DisplayName("TCP客户端")]
    [Description("本机作为TCP客户端连接设备")]
    public class TcpComm : BaseSocketComm
    {
        public TcpComm(string ipAddress, int port) : base(ipAddress, port, ProtocolType.Tcp)
        {
        }

        /// <summary>
        /// Starts the receive loop on the new connection.
        /// </summary>
        public override void OnConnected()
        {
            base.OnConnected();
            var socket = Socket;
            socket?.BeginReceive(SocketBuff, 0, SocketBuff.Length, SocketFlags.None,
                new AsyncCallback(SocketReceived), socket);
        }

        /// <summary>
        /// Connects within RespondTimeOut; null when the device refuses or does not answer.
        /// </summary>
        protected override Socket GetNewSocket()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                NoDelay = true
            };
            try
            {
                if (socket.ConnectAsync(IPAddress, Port).Wait(RespondTimeOut))
                {
                    socket.KeepAlive(1, 30000, 10000);
                    return socket;
                }
            }
            catch (Exception)
            {
            }
            socket.Dispose();
            return null;
        }
    }
}
