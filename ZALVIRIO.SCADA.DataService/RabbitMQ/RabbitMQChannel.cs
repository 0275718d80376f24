/*
 * Keeps one RabbitMQ connection and channel for a link and publishes messages to queues on it.
 * Open builds the client factory from the config and starts a one-shot timer that runs Check.
 * Check connects when needed, reports changes of the open state through MqttChannel.SetStatus,
 * then re-arms the timer, so two checks never run at once. Publish, Check, Connect and Close share
 * the connection, the channel, the declared-queue set and the closed flag under one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService.Mqtt;

namespace ZALVIRIO.SCADA.DataService.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 通道：按配置连接代理；断线后由客户端自动恢复，未启用自动恢复或未曾连上时按重连间隔重连。
    /// 每条消息发布到队列 "发送主题前缀/主题"，队列按主题项的持久化、独占、自动删除声明。
    /// 断线时的消息丢弃。连接状态写入关联通讯状态变量。
    /// </summary>
    public class RabbitMQChannel : IDataChannel
    {
        private readonly RabbitMQLinkConfig _config;
        private readonly object _gate = new object();
        /// <summary>
        /// Holds the queue names already declared on the current channel, so each queue is declared
        /// once. It is cleared whenever the open state changes.
        /// </summary>
        private readonly HashSet<string> _declared = new HashSet<string>();
        private ConnectionFactory _factory;
        private Timer _timer;
        private bool _closed;
        /// <summary>
        /// Null until the first Check runs, so the first result always counts as a change and the
        /// status is written whether the link is open or not.
        /// </summary>
        private bool? _wasOpen;
        private IConnection _connection;
        private IModel _model;

        public RabbitMQChannel(RabbitMQLinkConfig config)
        {
            _config = config;
        }

        public void Open()
        {
            _factory = new ConnectionFactory
            {
                HostName = _config.HostName,
                Port = _config.Port,
                VirtualHost = _config.VirtualHost,
                UserName = _config.UserName,
                Password = _config.Password,
                AutomaticRecoveryEnabled = _config.AutomaticRecoveryEnabled,
                TopologyRecoveryEnabled = _config.TopologyRecoveryEnabled,
                NetworkRecoveryInterval = _config.NetworkRecoveryInterval,
                RequestedConnectionTimeout = _config.RequestedConnectionTimeout,
                RequestedHeartbeat = _config.RequestedHeartbeat,
                RequestedChannelMax = _config.RequestedChannelMax,
                RequestedFrameMax = _config.RequestedFrameMax,
                UseBackgroundThreadsForIO = _config.UseBackgroundThreadsForIO
            };
            if (_config.SslEnable)
            {
                _factory.Ssl = new SslOption(_config.SslServerName, _config.SslCertificatePath, true);
            }
            // The timer is created with no due time, then started at once with a due time of zero
            // and no period. Each run of Check schedules the next one.
            _timer = new Timer(_ => Check());
            _timer.Change(0, Timeout.Infinite);
        }

        public void Close()
        {
            lock (_gate)
            {
                // The flag is set before Disconnect and under the lock. A Check or Connect that
                // takes the lock afterwards then returns without storing a connection or re-arming
                // the timer.
                _closed = true;
                Disconnect();
            }
            _timer?.Dispose();
            MqttChannel.SetStatus(_config.IsLinkRMQStatus, false);
        }

        public void Publish(TopicItem item, string topic, string message)
        {
            // An item of another type gets a default RabbitMQItem: a queue that is not durable,
            // exclusive or auto-deleted, and messages that are not persistent.
            var rabbitItem = item as RabbitMQItem ?? new RabbitMQItem();
            // Example: SendTopic "plant" and topic "Line1/T1" give the queue "plant/Line1/T1".
            var queue = _config.SendTopic + "/" + topic;
            lock (_gate)
            {
                // With no open channel, the message is dropped with no error and no retry.
                if (_model == null || !_model.IsOpen)
                {
                    return;
                }
                // The first message to a queue declares it with that item's flags. Later items
                // with other flags reuse the existing declaration.
                if (!_declared.Contains(queue))
                {
                    _model.QueueDeclare(queue, rabbitItem.Durable, rabbitItem.Exclusive, rabbitItem.AutoDelete, null);
                    _declared.Add(queue);
                }
                var properties = _model.CreateBasicProperties();
                properties.Persistent = rabbitItem.Durable;
                // The message goes to the default exchange with the queue name as routing key,
                // which delivers it straight to that queue. Mandatory is false, so the broker
                // drops a message it cannot route.
                _model.BasicPublish(string.Empty, queue, false, properties, Encoding.UTF8.GetBytes(message));
            }
        }

        /// <summary>
        /// Connects when there is no connection (or it closed and the client does not recover it),
        /// and writes the state when it changes; again every reconnect interval until closed.
        /// </summary>
        private void Check()
        {
            // Connect runs outside the lock because creating a connection can block for up to the
            // connection timeout. Holding the lock during that time would stall Publish and Close.
            if (_connection == null || (!_connection.IsOpen && !_config.AutomaticRecoveryEnabled))
            {
                Connect();
            }
            lock (_gate)
            {
                if (_closed)
                {
                    return;
                }
                var isOpen = _model?.IsOpen == true;
                if (isOpen != _wasOpen)
                {
                    // Queues that were not kept (or recovered) are declared again.
                    _declared.Clear();
                    _wasOpen = isOpen;
                    MqttChannel.SetStatus(_config.IsLinkRMQStatus, isOpen);
                }
                // The interval has a floor of 100 ms, so a configured value of 0 or less re-checks
                // every 100 ms.
                _timer.Change(Math.Max(_config.ReconnectInterval, 100), Timeout.Infinite);
            }
        }

        private void Connect()
        {
            try
            {
                var connection = _factory.CreateConnection();
                var model = connection.CreateModel();
                lock (_gate)
                {
                    // Any earlier connection is aborted before the new one is stored, so the
                    // channel holds at most one connection.
                    Disconnect();
                    if (_closed)
                    {
                        // Close ran while this connection was being made. The new connection is
                        // aborted so it does not outlive the channel.
                        connection.Abort();
                        return;
                    }
                    _connection = connection;
                    _model = model;
                }
                Logger.Info("RabbitMQ 已连接 " + _config.HostName + ":" + _config.Port);
            }
            catch (Exception ex)
            {
                Logger.Warn("RabbitMQ 连接 " + _config.HostName + ":" + _config.Port + " 失败：" + ex.Message);
            }
        }

        private void Disconnect()
        {
            _connection?.Abort();
            _connection = null;
            _model = null;
        }
    }
}
