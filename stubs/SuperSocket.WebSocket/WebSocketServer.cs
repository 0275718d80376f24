// Stand-in for SuperSocket.WebSocket (SuperSocket 1.6) WebSocketServer: accepts WebSocket sessions
// through System.Net.HttpListener and System.Net.WebSockets (any path); text messages only.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;

namespace SuperSocket.WebSocket
{
    public class WebSocketServer
    {
        private readonly ConcurrentDictionary<WebSocketSession, bool> _sessions = new ConcurrentDictionary<WebSocketSession, bool>();
        private ServerConfig _config;
        private ILog _log;
        private HttpListener _listener;

        public event SessionHandler<WebSocketSession> NewSessionConnected;

        public event SessionHandler<WebSocketSession, string> NewMessageReceived;

        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        /// <summary>
        /// False when the configured port cannot be used.
        /// </summary>
        public bool Setup(ServerConfig config, ILogFactory logFactory = null)
        {
            if (config == null || config.Port <= IPEndPoint.MinPort || config.Port > IPEndPoint.MaxPort)
            {
                return false;
            }
            _config = config;
            _log = logFactory?.GetLog(GetType().Name);
            return true;
        }

        /// <summary>
        /// False when the server is not set up or the port cannot be bound.
        /// </summary>
        public bool Start()
        {
            if (_config == null)
            {
                return false;
            }
            var host = string.IsNullOrEmpty(_config.Ip) || _config.Ip == "Any" ? "+" : _config.Ip;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + host + ":" + _config.Port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                _log?.Error("WebSocket server cannot listen on port " + _config.Port, e);
                listener.Close();
                return false;
            }
            _listener = listener;
            Task.Run(() => Accept(listener));
            _log?.Info("WebSocket server listens on port " + _config.Port);
            return true;
        }

        /// <summary>
        /// Frees the port and closes every session (SessionClosed with ServerShutdown).
        /// </summary>
        public void Stop()
        {
            foreach (var session in _sessions.Keys)
            {
                session.Close(CloseReason.ServerShutdown);
            }
            _listener?.Close();
            _listener = null;
        }

        private async Task Accept(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Run(context));
            }
        }

        private async Task Run(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest || _sessions.Count >= _config.MaxConnectionNumber)
            {
                context.Response.StatusCode = context.Request.IsWebSocketRequest ? 503 : 400;
                context.Response.Close();
                return;
            }
            WebSocketSession session;
            try
            {
                var webSocket = await context.AcceptWebSocketAsync(null);
                session = new WebSocketSession(webSocket.WebSocket, context.Request.RemoteEndPoint);
            }
            catch (Exception e)
            {
                _log?.Error("WebSocket handshake failed", e);
                return;
            }
            _sessions[session] = true;
            NewSessionConnected?.Invoke(session);
            var reason = await session.Receive(message =>
            {
                try
                {
                    NewMessageReceived?.Invoke(session, message);
                }
                catch (Exception e)
                {
                    _log?.Error("WebSocket message handler failed", e);
                }
            }, _config.MaxRequestLength);
            _sessions.TryRemove(session, out _);
            SessionClosed?.Invoke(session, reason);
        }
    }
}
