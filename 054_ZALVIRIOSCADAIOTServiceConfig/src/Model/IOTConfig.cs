/*
 * Holds MQTT broker connection settings and a gateway serial number, all as strings, port
 * included.
 */
namespace ZALVIRIO.SCADA.IOTServiceConfig.Model
{
    public class IOTConfig
    {
        public string MqttServerIp { get; set; }
        public string MqttServerPort { get; set; }
        public string MqttAccount { get; set; }
        public string MqttPassword { get; set; }
        public string MqttId { get; set; }

        public string GatewaySn { get; set; }
    }
}
