/*
 * Holds the settings of one IOT target server: whether it is on, the platform address and its
 * accounts, the gateway and reporter identifiers, the MQTT broker connection, and the push cycle
 * and local cache limits. The class only carries these values and contains no logic.
 */
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.IOTService
{
    /// <summary>
    /// IOT目标服务器：平台地址与账号、MQTT连接、推送与缓存设置
    /// </summary>
    public class TargetServerConfig : BaseObject
    {
        public bool Enable { get; set; }

        public string IOTServerAddress { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string GatewaySN { get; set; }

        public string Reporter { get; set; }

        /// <summary>
        /// 推送间隔（毫秒）
        /// </summary>
        public int CycleTime { get; set; }

        public string MqttServer { get; set; }

        /// <summary>
        /// This is the port of the broker named by MqttServer. No default is set, so an unset value
        /// stays 0.
        /// </summary>
        public int MqttPort { get; set; }

        public string MqttAccount { get; set; }

        public string MqttPassword { get; set; }

        public string MqttID { get; set; }

        public string IotAccount { get; set; }

        public string IotPwd { get; set; }

        /// <summary>
        /// 缓存大小（G）
        /// </summary>
        public long CacheSize { get; set; }

        /// <summary>
        /// 缓存时长（天）
        /// </summary>
        public int ValidDays { get; set; }

        /// <summary>
        /// 缓存占用率（%）
        /// </summary>
        public int MaxCacheDiskRate { get; set; }
    }
}
