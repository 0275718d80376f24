/*
 * Holds its current connection in _tcpClient and raises MessageRecevied for each non-heartbeat
 * package it reads. Connect(timeout, token) does the work under _connectLock: it opens the socket,
 * publishes the client and stream, and starts a receive loop bound to that exact client.
 * ConnectAsync adds a background loop that retries once a second while not connected, until
 * DisConnect or a newer ConnectAsync cancels it. Connected only reflects whether _tcpClient is
 * set, and the receive loop clears that field when its connection ends.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket
{
    /// <summary>
    /// Socket 客户端：连接 SocketServer，收到的每个数据包经 MessageRecevied 交出
    /// </summary>
    public class SocketClient
    {
        private const int ConnectTimeout = 5000;
        private const int ReconnectInterval = 1000;

        private readonly SocketClientConfig _config;
        private readonly object _connectLock = new object();
        private readonly object _sendLock = new object();
        private volatile TcpClient _tcpClient;
        private volatile NetworkStream _stream;
        private CancellationTokenSource _reconnect;

        public SocketClient(SocketClientConfig config)
        {
            _config = config;
        }

        public event EventHandler<MessageArgs> MessageRecevied;

        /// <summary>
        /// 连接断开（对端关闭或出错）时触发
        /// </summary>
        internal event Action Closed;

        public bool Connected
        {
            get { return _tcpClient != null; }
        }

        /// <summary>
        /// 同步连接一次，成功返回 true
        /// </summary>
        public bool Connect()
        {
            return Connect(ConnectTimeout, CancellationToken.None);
        }

        /// <summary>
        /// 在后台连接，对端未启动或连接断开时每秒重试，直到 DisConnect
        /// </summary>
        public void ConnectAsync()
        {
            var reconnect = new CancellationTokenSource();
            // Cancelling the previous source makes any earlier reconnect loop exit at its next
            // check, so only the newest loop keeps reconnecting.
            Interlocked.Exchange(ref _reconnect, reconnect)?.Cancel();
            Task.Run(async () =>
            {
                while (!reconnect.IsCancellationRequested)
                {
                    if (!Connected)
                    {
                        Connect(ConnectTimeout, reconnect.Token);
                    }
                    try
                    {
                        // The wait also ends early on cancellation; that exception is swallowed,
                        // and the while condition then stops the loop.
                        await Task.Delay(ReconnectInterval, reconnect.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            });
        }

        public void DisConnect()
        {
            Interlocked.Exchange(ref _reconnect, null)?.Cancel();
            lock (_connectLock)
            {
                _tcpClient?.Dispose();
                _tcpClient = null;
            }
        }

        internal bool Connect(int timeout, CancellationToken token)
        {
            lock (_connectLock)
            {
                // Checked inside the lock, so once DisConnect has cancelled the token, a waiting
                // attempt cannot reopen the connection.
                if (token.IsCancellationRequested)
                {
                    return false;
                }
                if (_tcpClient != null)
                {
                    return true;
                }
                var client = new TcpClient { NoDelay = true };
                try
                {
                    // Wait returns false after the timeout (5000 ms when called through
                    // Connect()), and the unconnected client is then disposed; a failure reported
                    // through Wait as an exception is handled the same way.
                    if (!client.ConnectAsync(_config.Ip, _config.Port).Wait(timeout))
                    {
                        client.Dispose();
                        return false;
                    }
                }
                catch (Exception)
                {
                    client.Dispose();
                    return false;
                }
                _tcpClient = client;
                _stream = client.GetStream();
                // The receive loop gets this exact client and stream, so it can later tell whether
                // _tcpClient still refers to its own connection.
                var stream = _stream;
                Task.Run(() => Receive(client, stream));
                return true;
            }
        }

        internal bool Send(PackageType type, int id, byte[] body)
        {
            // A local copy ensures the stream that was checked is the one written to, even if a
            // reconnect replaces _stream meanwhile. Unlike the server session, a failed write here
            // only returns false and does not close the connection.
            var stream = _stream;
            if (!Connected || stream == null)
            {
                return false;
            }
            try
            {
                Package.Write(stream, _sendLock, type, id, body);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task Receive(TcpClient client, NetworkStream stream)
        {
            try
            {
                AppMessage message;
                while ((message = await Package.ReadAsync(stream)) != null)
                {
                    if (message.Type == PackageType.HeartBeat)
                    {
                        continue;
                    }
                    try
                    {
                        MessageRecevied?.Invoke(this, new MessageArgs(message));
                    }
                    catch (Exception e)
                    {
                        // A throwing handler is logged, and the loop carries on with the next
                        // package.
                        Logger.WarnException(e);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_connectLock)
            {
                // The field is cleared only if no newer connection has replaced this one, for
                // example after DisConnect followed by a fresh Connect.
                if (_tcpClient == client)
                {
                    _tcpClient = null;
                }
            }
            client.Dispose();
            Closed?.Invoke();
        }
    }
}
