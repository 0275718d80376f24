/*
 * Hosts the WebSocket endpoint on SuperSocket and turns its session events into calls on WsWrapper
 * objects. The constructor copies the manager's three handlers into the public callbacks, which
 * can be replaced before Start. Each connecting session gets one wrapper stored in _clients.
 * Message and close events look up that wrapper, so only sessions registered at connect reach the
 * callbacks.
 */
using System;
using System.Collections.Concurrent;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.WebSocket.Common;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;

namespace ZALVIRIO.SCADA.WebSocket.WebSocketWrapper.SuperSocketWs
{
    /// <summary>
    /// 使用Super Socket 实现的Web Socket 连接
    /// </summary>
    public class SuperSocketWsServer
    {
        public System.Action<WsWrapper> NewSocket { get; set; }

        public System.Action<WsWrapper> CloseSocket { get; set; }

        public System.Action<WsWrapper, string> NewMessage { get; set; }

        public WsConfig WsConfig { get; set; }

        /// <summary>
        /// Maps each connected session to its wrapper; entries are added on connect and removed on
        /// close.
        /// </summary>
        private ConcurrentDictionary<WebSocketSession, WsWrapper> _clients = new ConcurrentDictionary<WebSocketSession, WsWrapper>();
        private WebSocketServer _webSocketServer;
        private readonly WsWrapperManager _wsWrapperManager;

        public SuperSocketWsServer(WsWrapperManager wsWrapperManager)
        {
            _wsWrapperManager = wsWrapperManager;
            NewSocket = wsWrapperManager.NewSocket;
            CloseSocket = wsWrapperManager.CloseSocket;
            NewMessage = wsWrapperManager.NewMessage;
        }

        public void Start()
        {
            _webSocketServer = new WebSocketServer();
            _webSocketServer.NewSessionConnected += _wsServer_NewSessionConnected;
            _webSocketServer.NewMessageReceived += _wsServer_NewMessageReceived;
            _webSocketServer.SessionClosed += _webSocketServer_SessionClosed;

            // Listens on all interfaces at the configured port, with at most 100 connections and
            // the same large size for request length and both buffers.
            var serverConfig = new ServerConfig()
            {
                Ip = "Any",
                Port = WsConfig.Port,
                MaxConnectionNumber = 100,
                MaxRequestLength = 6553500,
                ReceiveBufferSize = 6553500,
                SendBufferSize = 6553500,
            };

            // Setup and Start each return false on failure; in both cases Start only logs a
            // warning and returns normally.
            var result = _webSocketServer.Setup(serverConfig, logFactory: new NLogFactory());
            if (!result)
            {
                Logger.Warn(string.Format("无法使用端口{0}", WsConfig.Port));
                return;
            }

            result = _webSocketServer.Start();
            if (!result)
            {
                Logger.Warn("无法启动WebSocket");
                return;
            }
        }

        private void _webSocketServer_SessionClosed(WebSocketSession session, CloseReason value)
        {
            Logger.Info(string.Format("WebSocket {0} close {1}", session.RemoteEndPoint, value));

            // Because of TryRemove, the close callback fires only for sessions that were
            // registered.
            if (_clients.TryRemove(session, out WsWrapper wsWrapper))
            {
                CloseSocket?.Invoke(wsWrapper);
            }
        }

        private void _wsServer_NewMessageReceived(WebSocketSession session, string value)
        {
            if (_clients.TryGetValue(session, out WsWrapper wsWrapper))
            {
                NewMessage?.Invoke(wsWrapper, value);
            }
        }

        private void _wsServer_NewSessionConnected(WebSocketSession session)
        {
            // The wrapper is built before TryAdd; if the session is already in the map, the new
            // wrapper is dropped and NewSocket is not raised.
            var wsWrapper = new WsWrapper(new SuperSocketWebSocket(session));

            if (_clients.TryAdd(session, wsWrapper))
            {
                NewSocket?.Invoke(wsWrapper);
            }
            Logger.Info($"WebSocket {session.RemoteEndPoint} connect");
        }

        public void Stop()
        {
            _webSocketServer?.Stop();
        }
    }
}
