/*
 * Defines the settings of a message-queue link. These cover the broker address, a producer side
 * (cluster, name, topic, send mode, retry count) and a consumer side (group, name, topic, polling
 * period, timeout, batch size, start position), plus reconnect and cache settings. The two enums
 * list the choices for the send mode and the consumer start position.
 */
using ZALVIRIO.SCADA.DataService.Cache;

namespace ZALVIRIO.SCADA.DataService.Queue
{
    /// <summary>
    /// 生产模式
    /// </summary>
    public enum SendMode
    {
        /// <summary>
        /// Sync is the first member, so it is the default value of QueueLinkConfig.SendMode.
        /// </summary>
        Sync,
        Async,
        Oneway
    }

    /// <summary>
    /// 新队列消费进度
    /// </summary>
    public enum ReceiveMode
    {
        /// <summary>
        /// LastOffset is the first member, so it is the default value of
        /// QueueLinkConfig.ReceiveMode.
        /// </summary>
        LastOffset,
        FirstOffset
    }

    /// <summary>
    /// 消息队列连接配置
    /// </summary>
    public class QueueLinkConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.QueueView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        public string IP { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 5000;

        /// <summary>
        /// 生产者集群
        /// </summary>
        public string ClusterName { get; set; }

        public string SendName { get; set; }

        public string SendTopic { get; set; }

        public SendMode SendMode { get; set; }

        public int SendTryCountWhenSendFail { get; set; } = 3;

        /// <summary>
        /// 消费者集群
        /// </summary>
        public string ReceiveGroup { get; set; }

        public string ReceiveName { get; set; }

        public string ReceiveTopic { get; set; }

        /// <summary>
        /// 消费周期（毫秒）
        /// </summary>
        public int ReceiveInterval { get; set; } = 1000;

        /// <summary>
        /// No unit is given here. The polling period above is in milliseconds, while the reconnect
        /// interval below is in seconds.
        /// </summary>
        public int ReceiveTimeOut { get; set; } = 3000;

        /// <summary>
        /// 单次最大消费长度
        /// </summary>
        public int ReceiveMessageCount { get; set; } = 32;

        public ReceiveMode ReceiveMode { get; set; }

        /// <summary>
        /// 断线重连（秒）
        /// </summary>
        public int ReconnectInterval { get; set; } = 5;

        public CacheConfig CacheConfig { get; set; } = new CacheConfig();
    }
}
