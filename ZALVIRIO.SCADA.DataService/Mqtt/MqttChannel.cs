/*
 * Open starts one background loop that owns the connection. Publish only queues a timestamped
 * message and wakes the loop, which connects when needed and sends the queued messages in order. A
 * disconnect also wakes the loop, which then retries every reconnect interval. Close cancels the
 * loop, waits up to five seconds each for it and for the disconnect, then disposes the client and
 * clears the status tag.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService.Cache;

namespace ZALVIRIO.SCADA.DataService.Mqtt
{
    /// <summary>
    /// MQTT 通道：连接代理并按重连间隔重连，按顺序发布消息。断线时的消息按缓存配置丢弃，
    /// 或缓存（不超过缓存时间）并在重连后续传。连接状态写入关联通讯状态变量。
    /// </summary>
    public class MqttChannel : IDataChannel
    {
        private readonly MqttLinkConfig _config;
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        /// <summary>
        /// Each entry pairs the time it was queued with the message, and DropStale uses that time.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<DateTime, MqttApplicationMessage>> _pending = new ConcurrentQueue<Tuple<DateTime, MqttApplicationMessage>>();
        /// <summary>
        /// Starts at zero. Each release wakes the loop once, and releases that pile up just run the
        /// loop again.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        private CancellationTokenSource _cancel;
        private Task _loop;

        public MqttChannel(MqttLinkConfig config)
        {
            _config = config;
            _client.ConnectedAsync += e => { SetStatus(_config.IsLinkMQTTStatus, true); return Task.CompletedTask; };
            _client.DisconnectedAsync += e =>
            {
                SetStatus(_config.IsLinkMQTTStatus, false);
                // Releasing here wakes a loop that waits without timeout while connected, so it
                // starts reconnecting at once.
                _signal.Release();
                return Task.CompletedTask;
            };
        }

        private bool IsCache
        {
            get { return _config.CacheConfig?.BrokeDataMode == BrokeDataMode.CacheAndTransition; }
        }

        public void Open()
        {
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            _loop = Task.Run(() => Run(token));
        }

        public void Close()
        {
            _cancel?.Cancel();
            try
            {
                // Waiting on a loop that ended through cancellation throws AggregateException,
                // which is swallowed so that Close goes on.
                _loop?.Wait(5000);
            }
            catch (AggregateException)
            {
            }
            try
            {
                if (_client.IsConnected)
                {
                    _client.DisconnectAsync(new MqttClientDisconnectOptions()).Wait(5000);
                }
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
            }
            _client.Dispose();
            SetStatus(_config.IsLinkMQTTStatus, false);
        }

        public void Publish(TopicItem item, string topic, string message)
        {
            var mqttItem = item as MqttItem;
            // QoS is capped at 2, so a level of 3 sends at 2. A null item or one that is not an
            // MqttItem sends at 0 without retain.
            var qos = (MqttQualityOfServiceLevel)Math.Min(mqttItem?.PublishQosLevel ?? 0, (byte)2);
            var applicationMessage = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message)
                .WithQualityOfServiceLevel(qos).WithRetainFlag(mqttItem?.Retain == true).Build();
            _pending.Enqueue(Tuple.Create(DateTime.Now, applicationMessage));
            _signal.Release();
        }

        private async Task Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (!_client.IsConnected)
                {
                    await Connect(token);
                }
                if (_client.IsConnected)
                {
                    // Peeking before dequeueing keeps the message at the head until it is sent or
                    // given up.
                    while (_pending.TryPeek(out var entry) && !token.IsCancellationRequested)
                    {
                        try
                        {
                            await _client.PublishAsync(entry.Item2, token);
                        }
                        catch (Exception ex) when (!token.IsCancellationRequested)
                        {
                            Logger.Warn("MQTT 发布失败：" + ex.Message);
                            if (IsCache)
                            {
                                // With the cache on, a failed message stays queued and is retried
                                // on a later pass.
                                break;
                            }
                        }
                        // Reached after a success, or after a failure without the cache, in which
                        // case the message is dropped.
                        _pending.TryDequeue(out _);
                    }
                }
                DropStale();
                try
                {
                    // While connected, the loop sleeps until Publish or a disconnect wakes it.
                    // While disconnected, it retries after ReconnectInterval milliseconds, with a
                    // floor of 100.
                    await _signal.WaitAsync(_client.IsConnected ? Timeout.Infinite : Math.Max(_config.ReconnectInterval, 100), token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Without the cache every waiting message goes; with it, those older than the cache time.
        /// </summary>
        private void DropStale()
        {
            if (_client.IsConnected)
            {
                return;
            }
            // With PersistenceTime 60, a message queued 90 minutes ago is older than the cutoff
            // and is dropped, while one from 30 minutes ago stays.
            var oldest = DateTime.Now.AddMinutes(-(_config.CacheConfig?.PersistenceTime ?? 0));
            // The scan stops at the first message young enough to keep. Without the cache,
            // everything queued is dropped.
            while (_pending.TryPeek(out var entry) && (!IsCache || entry.Item1 < oldest))
            {
                _pending.TryDequeue(out _);
            }
        }

        private async Task Connect(CancellationToken token)
        {
            // Credentials are added only with a non-empty BrokerCount, and TLS only when IsCertify
            // is set. A client certificate is loaded when a certificate file path is given.
            var builder = new MqttClientOptionsBuilder().WithTcpServer(_config.Ip, _config.Port);
            if (!string.IsNullOrEmpty(_config.ClientId))
            {
                builder.WithClientId(_config.ClientId);
            }
            if (!string.IsNullOrEmpty(_config.BrokerCount))
            {
                builder.WithCredentials(_config.BrokerCount, _config.BrokerPassword);
            }
            if (_config.IsCertify)
            {
                builder.WithTlsOptions(o =>
                {
                    o.UseTls();
                    if (!string.IsNullOrEmpty(_config.CertFilePath))
                    {
                        o.WithClientCertificates(new[] { new X509Certificate2(_config.CertFilePath) });
                    }
                });
            }
            try
            {
                await _client.ConnectAsync(builder.Build(), token);
                Logger.Info("MQTT 已连接 " + _config.Ip + ":" + _config.Port);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                // A failed connect is only logged, and the loop's next wait sets the retry delay.
                Logger.Warn("MQTT 连接 " + _config.Ip + ":" + _config.Port + " 失败：" + ex.Message);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Writes a link's connection state to its status tag (none when the path is empty).
        /// </summary>
        internal static void SetStatus(string statusTag, bool isConnected)
        {
            if (string.IsNullOrEmpty(statusTag))
            {
                return;
            }
            // The tag is looked up by path in the running project's objects. Nothing is written if
            // there is no project, no such object, or the object is not a tag.
            var objects = ServerHostManager.GetServerHost().Project?.Objects;
            if (objects != null && objects.TryGetValue(statusTag, out var obj) && obj is ITag tag)
            {
                tag.Value = isConnected;
            }
        }
    }
}
