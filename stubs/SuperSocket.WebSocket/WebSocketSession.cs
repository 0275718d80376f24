// Stand-in for SuperSocket.WebSocket (SuperSocket 1.6) WebSocketSession: one connected client over a
// System.Net.WebSockets.WebSocket; sends are serialized, so any thread may call Send.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SuperSocket.SocketBase;

namespace SuperSocket.WebSocket
{
    public class WebSocketSession
    {
        private readonly System.Net.WebSockets.WebSocket _webSocket;
        private readonly object _sendLock = new object();
        private CloseReason? _closeReason;

        internal WebSocketSession(System.Net.WebSockets.WebSocket webSocket, IPEndPoint remoteEndPoint)
        {
            _webSocket = webSocket;
            RemoteEndPoint = remoteEndPoint;
        }

        public IPEndPoint RemoteEndPoint { get; }

        public bool Connected
        {
            get { return _webSocket.State == WebSocketState.Open; }
        }

        /// <summary>
        /// Sends one text message; a failed send closes the session.
        /// </summary>
        public void Send(string message)
        {
            lock (_sendLock)
            {
                try
                {
                    _webSocket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    Close(CloseReason.SocketError);
                }
            }
        }

        internal void Close(CloseReason reason)
        {
            lock (_sendLock)
            {
                _closeReason = _closeReason ?? reason;
                try
                {
                    _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(1000);
                }
                catch (Exception)
                {
                }
                _webSocket.Abort();
            }
        }

        /// <summary>
        /// Hands each text message on until the session closes; returns why it closed.
        /// </summary>
        internal async Task<CloseReason> Receive(Action<string> received, int maxRequestLength)
        {
            var buffer = new byte[4096];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Close(CloseReason.ClientClosing);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (message.Length > maxRequestLength)
                    {
                        Close(CloseReason.ProtocolError);
                        break;
                    }
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            received(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception)
            {
                Close(CloseReason.SocketError);
            }
            return _closeReason ?? CloseReason.Unknown;
        }
    }
}
