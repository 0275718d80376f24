/*
 * Holds a connected client socket and the remote IP text read from it once at construction.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ZALVIRIO.SCADA.Log.Client
{
    /// <summary>
    /// 会话信息
    /// </summary>
    public class Session
    {
        public Session(Socket clientSocket)
        {
            ClientSocket = clientSocket;
            // IP is a snapshot, so replacing ClientSocket later does not refresh it.
            IP = GetIPString();
        }

        /// <summary>
        /// 客户端Socket
        /// </summary>
        public Socket ClientSocket { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public String IP;

        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public String GetIPString()
        {
            // Requires a connected socket whose remote endpoint is an IPEndPoint.
            return ((IPEndPoint)ClientSocket.RemoteEndPoint).Address.ToString();
        }

    }
}
