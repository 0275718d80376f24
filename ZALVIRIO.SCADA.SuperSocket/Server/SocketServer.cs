/*
 * Listens on all network interfaces at the configured port and turns each accepted TCP client into
 * a SocketSession stored in OnLineConnections under its SessionID. Start opens the listener and
 * launches a background accept loop. Each session then gets its own receive loop, which passes
 * non-heartbeat packages to OnMessageReceived and finally removes and closes the session. When
 * heartbeats are enabled, a timer sends a heartbeat package to every online session. Stop disposes
 * the timer, stops the listener and closes all sessions.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket.Server
{
    /// <summary>
    /// Socket 服务端：在 ListenPort 上接受 SocketClient 的连接
    /// </summary>
    public class SocketServer
    {
        /// <summary>
        /// Heartbeat period in milliseconds, also used as the timer's first delay, so the first
        /// heartbeat goes out 10 seconds after Start.
        /// </summary>
        private const int HeartBeatInterval = 10000;

        private readonly SocketServerConfig _config;
        /// <summary>
        /// Volatile because Stop clears it from another thread while the accept loop compares it
        /// with its own listener to decide whether to exit.
        /// </summary>
        private volatile TcpListener _listener;
        private Timer _heartBeat;

        public SocketServer(SocketServerConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// 在线连接，键为 SessionID
        /// </summary>
        public ConcurrentDictionary<string, SocketSession> OnLineConnections { get; } = new ConcurrentDictionary<string, SocketSession>();

        /// <summary>
        /// 端口无法使用时记录警告并返回 false，不抛出异常
        /// </summary>
        public bool Start()
        {
            TcpListener listener;
            try
            {
                listener = new TcpListener(IPAddress.Any, _config.ListenPort);
                listener.Start();
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("无法使用端口{0}：{1}", _config.ListenPort, e.Message));
                return false;
            }
            _listener = listener;
            Task.Run(() => Accept(listener));
            if (_config.IsEnableHeartBeat)
            {
                _heartBeat = new Timer(_ => SendHeartBeat(), null, HeartBeatInterval, HeartBeatInterval);
            }
            return true;
        }

        public void Stop()
        {
            _heartBeat?.Dispose();
            _heartBeat = null;
            // Cleared before the listener is stopped, so when the pending accept then throws, the
            // accept loop sees a different _listener and returns instead of retrying.
            var listener = _listener;
            _listener = null;
            listener?.Stop();
            foreach (var session in OnLineConnections.Values)
            {
                session.Close();
            }
            OnLineConnections.Clear();
        }

        /// <summary>
        /// 收到客户端的数据包（心跳除外）
        /// </summary>
        protected virtual void OnMessageReceived(SocketSession session, AppMessage message)
        {
        }

        private async Task Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // An accept failure ends the loop only once Stop has replaced the listener;
                    // while the listener is still current, the loop keeps accepting.
                    if (_listener != listener)
                    {
                        return;
                    }
                    continue;
                }
                try
                {
                    // With the default limit of 100, the 101st concurrent client is disposed right
                    // after it is accepted.
                    if (OnLineConnections.Count >= _config.MaxConnectionNumber)
                    {
                        client.Dispose();
                        continue;
                    }
                    client.NoDelay = true;
                    var session = new SocketSession(client);
                    // The indexer overwrites any entry already stored under the same SessionID.
                    OnLineConnections[session.SessionID] = session;
                    _ = Task.Run(() => Receive(session));
                }
                catch (Exception)
                {
                    client.Dispose();
                }
            }
        }

        private async Task Receive(SocketSession session)
        {
            try
            {
                AppMessage message;
                // A read error ends the loop the same way a null package does, because the
                // exception is swallowed and the session is then removed and closed.
                while ((message = await Package.ReadAsync(session.Stream)) != null)
                {
                    if (message.Type != PackageType.HeartBeat)
                    {
                        OnMessageReceived(session, message);
                    }
                }
            }
            catch (Exception)
            {
            }
            OnLineConnections.TryRemove(session.SessionID, out _);
            session.Close();
        }

        private void SendHeartBeat()
        {
            foreach (var session in OnLineConnections.Values)
            {
                session.Send(PackageType.HeartBeat, 0, null);
            }
        }
    }
}
