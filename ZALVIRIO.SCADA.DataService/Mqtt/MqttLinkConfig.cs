/*
 * Holds the settings for one MQTT broker link, with defaults for a local broker on port 1883, and
 * passes itself to a new MqttChannel whenever a channel is created.
 */
using ZALVIRIO.SCADA.DataService.Cache;

namespace ZALVIRIO.SCADA.DataService.Mqtt
{
    /// <summary>
    /// MQTT 代理连接配置
    /// </summary>
    public class MqttLinkConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.MqttConfigView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        public string Ip { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 1883;

        /// <summary>
        /// 服务器账号
        /// </summary>
        public string BrokerCount { get; set; }

        public string BrokerPassword { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// 重连间隔（毫秒）
        /// </summary>
        public int ReconnectInterval { get; set; } = 2000;

        public bool IsCertify { get; set; }

        /// <summary>
        /// 客户端证书文件（IsCertify 时以 TLS 连接）
        /// </summary>
        public string CertFilePath { get; set; }

        /// <summary>
        /// 关联通讯状态：连接状态写入的变量路径
        /// </summary>
        public string IsLinkMQTTStatus { get; set; }

        /// <summary>
        /// Created up front so a newly constructed config never returns null here.
        /// </summary>
        public CacheConfig CacheConfig { get; set; } = new CacheConfig();

        /// <summary>
        /// Each call builds a new channel; nothing here keeps or reuses it.
        /// </summary>
        public override IDataChannel CreateChannel()
        {
            return new MqttChannel(this);
        }
    }
}
