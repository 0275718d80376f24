/*
 * Consumes log entries from a RabbitMQ queue and passes each one to RecordLogService. Init copies
 * RabbitMQConfig onto a connection factory without connecting. Start launches a thread that checks
 * every three seconds while running and rebuilds the connection, channel and consumer whenever the
 * Connection flag is false. The flag turns true only after the consumer is registered and turns
 * false when the library reports a shutdown, which drives the next reconnect. Each delivered
 * message is parsed as JSON, turned into the matching BaseLogEntry subclass and appended to the
 * shared log service.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Log.Entry;
using ZALVIRIO.SCADA.Log.Server;
using System.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.Log.RabbitMQ
{
    public class RabbitMQChannel
    {
        /// <summary>
        /// Must be assigned before Init, which reads every setting from it.
        /// </summary>
        public RabbitMQConfig RabbitMQConfig { set; get; }
        private ConnectionFactory _rabbitMQConnectionFactory;
        private IConnection _rabbitMQConnection;
        /// <summary>
        /// Replaced on each successful connect and set to null by Cleanup when it was open.
        /// </summary>
        public IModel ReceiveChannel;
        /// <summary>
        /// Written by the polling thread and by the shutdown event; false makes the next pass call
        /// Reconnect.
        /// </summary>
        private bool Connection = false;
        public EventingBasicConsumer RecClient { get; set; }
        public Dictionary<string, RabbitMQItem> SendItems { get; set; } = new Dictionary<string, RabbitMQItem>();
        public Dictionary<string, RabbitMQItem> ReceiveItems { get; set; } = new Dictionary<string, RabbitMQItem>();
        /// <summary>
        /// Only configures the factory and always returns true; broker errors surface later, inside
        /// Connect.
        /// </summary>
        public bool Init()
        {
            //已配置对象 
            _rabbitMQConnectionFactory = new ConnectionFactory();
            _rabbitMQConnectionFactory.HostName = RabbitMQConfig.HostName;
            _rabbitMQConnectionFactory.Port = RabbitMQConfig.Port;
            _rabbitMQConnectionFactory.UserName = RabbitMQConfig.UserName;
            _rabbitMQConnectionFactory.Password = RabbitMQConfig.Password;
            _rabbitMQConnectionFactory.VirtualHost = RabbitMQConfig.VirtualHost;
            _rabbitMQConnectionFactory.RequestedHeartbeat = RabbitMQConfig.RequestedHeartbeat;
            _rabbitMQConnectionFactory.AutomaticRecoveryEnabled = RabbitMQConfig.AutomaticRecoveryEnabled;
            _rabbitMQConnectionFactory.TopologyRecoveryEnabled = RabbitMQConfig.TopologyRecoveryEnabled;
            // The config stores seconds, so the default 5 becomes a five-second recovery pause.
            _rabbitMQConnectionFactory.NetworkRecoveryInterval = TimeSpan.FromSeconds(RabbitMQConfig.NetworkRecoveryInterval);
            _rabbitMQConnectionFactory.RequestedConnectionTimeout = RabbitMQConfig.RequestedConnectionTimeout;
            _rabbitMQConnectionFactory.RequestedChannelMax = RabbitMQConfig.RequestedChannelMax;
            _rabbitMQConnectionFactory.RequestedFrameMax = RabbitMQConfig.RequestedFrameMax;
            _rabbitMQConnectionFactory.UseBackgroundThreadsForIO = RabbitMQConfig.UseBackgroundThreadsForIO;
            if (RabbitMQConfig.SslEnable)
            {
                // The arguments are the expected server name, the certificate path and the enabled
                // flag, in SslOption's constructor order.
                SslOption ssl = new SslOption(RabbitMQConfig.SslServerName, RabbitMQConfig.SslCertificatePath, RabbitMQConfig.SslEnable);
                _rabbitMQConnectionFactory.Ssl = ssl;
            }
            return true;
        }
        /// <summary>
        /// 启动
        /// </summary>
        internal void Start()
        {
            _isStarted = true;
            // A new Thread is a foreground thread by default, so it keeps looping until Stop
            // clears _isStarted.
            Thread thread = new Thread(OnTrick);
            thread.Start();
        }
        /// <summary>
        /// 关闭
        /// </summary>
        internal void Stop()
        {
            // The loop sees the cleared flag only after its current three-second sleep, while
            // Cleanup closes the channel and connection at once.
            _isStarted = false;
            Cleanup();
        }
        /// <summary>
        /// 定时器触发
        /// </summary>
        private void OnTrick()
        {
            //循环
            while (_isStarted)
            {
                //防止异常退出
                try
                {
                    if (!Connection)
                    {
                        Reconnect();
                    }
                    System.Threading.Thread.Sleep(3000);
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            }
        }
        /// <summary>
        /// 重连
        /// </summary>
        private void Reconnect()
        {
            try
            {
                // Closes the old channel and connection before a new one is made.
                Cleanup();
                Connect();
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        private void Connect()
        {
            try
            {
                //创建rabbitMQ链接对象 
                _rabbitMQConnection = _rabbitMQConnectionFactory.CreateConnection();
                // Subscribed so that a close on the broker side clears Connection and lets the
                // loop reconnect.
                _rabbitMQConnection.ConnectionShutdown += Connection_ConnectionShutdown;
                //消息接收订阅模式（p2p/fanout/topic） 
                ReceiveChannel = _rabbitMQConnection.CreateModel();
                //消费消息初始化 
                ConsumerStart();
                // Reached only when CreateModel and ConsumerStart both succeed; an exception
                // leaves the flag false, and the next pass retries.
                Connection = true;
            }
            catch (BrokerUnreachableException ex)
            {
                // An unreachable broker is logged only as information, and the next loop pass
                // tries again.
                Logger.Info($"连接不上{RabbitMQConfig.HostName}:{RabbitMQConfig.Port}，请确认IP、用户名、密码等配置是否正确。详情：{ex?.Message}");
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }
        /// <summary>
        /// 清理
        /// </summary>
        private void Cleanup()
        {
            // Releases the receive channel, the connection and the consumer; each close is
            // wrapped, so a failure in one still lets the rest run.
            try
            {
                //消息接收通道 
                if (ReceiveChannel != null && ReceiveChannel.IsOpen)
                {
                    try
                    {

                        ReceiveChannel.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Info("重新连接，正在尝试关闭之前的Channel[接收]，但遇到错误：" + e.Message);
                    }
                    ReceiveChannel = null;
                }
                //rabbit连接 
                if (_rabbitMQConnection != null && _rabbitMQConnection.IsOpen)
                {
                    try
                    {
                        _rabbitMQConnection.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Error("重新连接，正在尝试关闭之前的连接，但遇到错误：" + e.Message);
                    }
                    _rabbitMQConnection.ConnectionShutdown -= Connection_ConnectionShutdown;
                    _rabbitMQConnection = null;
                    //释放消费事件 
                    if (RecClient != null)
                    {
                        RecClient.Received -= Consumer_Received;
                        RecClient = null;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Only clears the flag; the polling thread does the actual reconnect on its next pass.
        /// </summary>
        private void Connection_ConnectionShutdown(object sender, ShutdownEventArgs e)
        {
            Connection = false;
            Logger.Info("已经断开连接，详情：" + e);
        }
        /// <summary>
        /// 消费者开始消费 
        /// </summary>
        private void ConsumerStart()
        {
            //创建事件驱动的消费者类型
            RecClient = new EventingBasicConsumer(ReceiveChannel);
            //接收消息事件（使用rabbitmq提供的接口类型EventingBasicConsumer） 
            RecClient.Received += Consumer_Received;
            try
            {
                //绑定通道和队列，并支持topic匹配模式（支持“.”匹配单个单词和“*”匹配多个单词） 
                ReceiveChannel.QueueBind(RabbitMQConfig.QueueName, RabbitMQConfig.ExchangeName, RabbitMQConfig.RoutingKey, null);
                //定义队列的消费者 
                ReceiveChannel.BasicConsume(RabbitMQConfig.QueueName, true, RecClient);
            }
            catch (Exception)
            {
                // The broker has closed the channel (a missing exchange or queue, say); Connect
                // logs the error and the loop tries again on its next pass.
                RecClient.Received -= Consumer_Received;
                throw;
            }

        }
        /// <summary>
        /// 接收数据块处理 
        /// </summary>
        private void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            try
            {
                byte[] body = e.Body;
                var msg = System.Text.Encoding.UTF8.GetString(body);
                //创建Convert转换类型 
                var jsonConvert = new LogEntryJsonConverter();
                // The JSON is read twice: first so the converter can choose the subclass from
                // classType, then again through JsonHelper into that subclass's type.
                JObject objmsg = JObject.Parse(msg);
                var o1 = jsonConvert.CreateObject(objmsg, typeof(BaseLogEntry));
                var o2 = (BaseLogEntry)JsonHelper.JsonDeserialize(objmsg.ToString(), o1.GetType());

                // Goes through the static instance set by the RecordLogService constructor, so
                // that service must exist before messages arrive.
                RecordLogService.LogService.AppendLog(o2);

            }
            catch (Exception exception)
            {
                // Errors are only logged; with automatic acknowledgement the message is already
                // gone from the queue.
                Logger.Error(exception.ToString());
            }
        }
        /// <summary>
        /// Topic交换方式 
        /// </summary>
        public void TopicExchange_DeclareAndBind()
        {
            try
            {
                // Needs an open connection and channel, so it can only be used after Connect. It
                // declares a topic exchange and a durable, exclusive, auto-delete queue, then
                // binds them with the routing key.
                var queueName = RabbitMQConfig.QueueName;
                var exchangeName = RabbitMQConfig.ExchangeName;
                var RouteKey = RabbitMQConfig.RoutingKey;

                ReceiveChannel.ExchangeDeclare(exchangeName, "topic");
                ReceiveChannel.QueueDeclare(queueName, true, true, true, null);
                ReceiveChannel.QueueBind(queueName, exchangeName, RouteKey);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                // A fresh channel from the same connection replaces ReceiveChannel before any
                // retry.
                ReceiveChannel = _rabbitMQConnection.CreateModel();
                // Tried again on the new channel only when the old one could not be used; a
                // declaration the broker refused (it closes the channel) would be refused again.
                if (!(e is OperationInterruptedException) || e is AlreadyClosedException)
                {
                    TopicExchange_DeclareAndBind();
                }
            }

        }
        /// <summary>
        /// 释放 
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Starts true, and Start sets it again; Stop clearing it is what ends the polling loop.
        /// </summary>
        private bool _isStarted = true;
    }

}
