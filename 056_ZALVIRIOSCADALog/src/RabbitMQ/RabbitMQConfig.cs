/*
 * Connection and routing settings read by RabbitMQChannel. Init puts the connection values onto
 * its factory, and the exchange, queue and routing key are used to bind and consume.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Log.RabbitMQ
{
    public class RabbitMQConfig : BaseObject
    {
        public override string ClassType
        {
            get => typeof(RabbitMQConfig).FullName + "," + typeof(RabbitMQConfig).Assembly.ManifestModule.Name;
            set
            {
            }
        }
        public bool IsEnable { get; set; }
        /// <summary>
        /// Evaluated once for each new instance, so the default host is this machine's local IPv4
        /// address at construction.
        /// </summary>
        public string HostName { get; set; } = AddressIPUtil.GetLocalIPV4();
        public const int RabbitMQDefaultPort = 5672;
        public int Port { get; set; } = RabbitMQDefaultPort;
        public ushort RequestedHeartbeat { get; set; } = 60;
        public string Password { get; set; } = "guest";
        public string UserName { get; set; } = "guest";
        public string VirtualHost { get; set; } = "/";
        public bool AutomaticRecoveryEnabled { get; set; } = true;
        public bool TopologyRecoveryEnabled { get; set; } = true;
        public int RequestedConnectionTimeout { get; set; } = 30000;
        public bool SslEnable { get; set; }
        public string SslServerName { get; set; } = "";
        public string SslCertificatePath { get; set; } = "";
        /// <summary>
        /// Zero is passed to the factory as it is, and in AMQP tuning zero requests no limit; the
        /// same holds for RequestedFrameMax.
        /// </summary>
        public ushort RequestedChannelMax { get; set; }

        public uint RequestedFrameMax { get; set; }
        public bool UseBackgroundThreadsForIO { get; set; }
        public string ExchangeName { get; set; } = "exchange_direct";
        public string ReceiveTopic { get; set; } = "DefaultTopic";
        /// <summary>
        /// The default routing key and queue name share the same text; ConsumerStart binds
        /// QueueName to ExchangeName with this key.
        /// </summary>
        public string RoutingKey { get; set; } = "MELLARIALog";

        public string QueueName { get; set; } = "MELLARIALog";
        /// <summary>
        /// Given in seconds; Init turns it into a TimeSpan.
        /// </summary>
        public int NetworkRecoveryInterval { get; set; } = 5;
    }
}
