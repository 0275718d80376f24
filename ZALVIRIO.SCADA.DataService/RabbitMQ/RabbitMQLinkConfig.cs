/*
 * Holds the settings for a RabbitMQ link, most of which RabbitMQChannel.Open copies one for one
 * into the client's ConnectionFactory. It adds the send-queue prefix, optional SSL, the channel's
 * own reconnect interval and the status variable path. CreateChannel passes this config to a new
 * RabbitMQChannel.
 */
using System;
using ZALVIRIO.SCADA.DataService.Cache;

namespace ZALVIRIO.SCADA.DataService.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 连接配置
    /// </summary>
    public class RabbitMQLinkConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.RabbitMQView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        public CacheConfig CacheConfig { get; set; } = new CacheConfig();

        public bool IsPushAlarm { get; set; }

        public string VirtualHost { get; set; } = "/";

        public string HostName { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 5672;

        public string UserName { get; set; } = "guest";

        public string Password { get; set; } = "guest";

        /// <summary>
        /// 发送消息主题前缀
        /// </summary>
        public string SendTopic { get; set; } = "MELLARIA";

        /// <summary>
        /// 接收消息主题前缀
        /// </summary>
        public string ReceiveTopic { get; set; } = "DefaultTopic";

        /// <summary>
        /// Passed to the client factory. When automatic recovery is on, the client also restores
        /// declared queues after reconnecting.
        /// </summary>
        public bool TopologyRecoveryEnabled { get; set; } = true;

        /// <summary>
        /// 连接请求超时（毫秒）
        /// </summary>
        public int RequestedConnectionTimeout { get; set; } = 30000;

        /// <summary>
        /// Sets how long the client waits between its own recovery attempts. It is separate from
        /// ReconnectInterval below.
        /// </summary>
        public TimeSpan NetworkRecoveryInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// When false, RabbitMQChannel.Check opens a new connection itself after the old one
        /// closes.
        /// </summary>
        public bool AutomaticRecoveryEnabled { get; set; } = true;

        /// <summary>
        /// 心跳请求（秒）
        /// </summary>
        public ushort RequestedHeartbeat { get; set; } = 60;

        public ushort RequestedChannelMax { get; set; }

        public uint RequestedFrameMax { get; set; }

        public bool UseBackgroundThreadsForIO { get; set; }

        public bool SslEnable { get; set; }

        public string SslServerName { get; set; }

        public string SslCertificatePath { get; set; }

        /// <summary>
        /// Sets the milliseconds between the channel's own checks. RabbitMQChannel raises any value
        /// below 100 to 100.
        /// </summary>
        public int ReconnectInterval { get; set; } = 2000;

        /// <summary>
        /// 关联通讯状态：连接状态写入的变量路径
        /// </summary>
        public string IsLinkRMQStatus { get; set; }

        public override IDataChannel CreateChannel()
        {
            return new RabbitMQChannel(this);
        }
    }
}
