/*
 * Holds the settings for an OPC UA server link: port, login, reconnect and cache settings with
 * defaults. Unlike the MQTT and RabbitMQ configs, it does not override CreateChannel.
 */
using ZALVIRIO.SCADA.DataService.Cache;

namespace ZALVIRIO.SCADA.DataService.OPCUAServer
{
    /// <summary>
    /// OPCUA 服务端配置（本版本无 OPCUA 服务端运行时）
    /// </summary>
    public class OPCUAServerLinkConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.OPCUAServerView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        /// <summary>
        /// Created up front so a newly constructed config never returns null here.
        /// </summary>
        public CacheConfig CacheConfig { get; set; } = new CacheConfig();

        /// <summary>
        /// 端口（7777～7888）
        /// </summary>
        public int Port { get; set; } = 7777;

        public string UserName { get; set; } = "SysAdmin";

        public string Password { get; set; } = "Admin";

        public int ReconnectInterval { get; set; } = 2000;
    }
}
