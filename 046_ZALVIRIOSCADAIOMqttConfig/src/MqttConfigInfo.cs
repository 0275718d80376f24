/*
 * Holds the configuration metadata for an MQTT device: three type names left unset, and a protocol
 * type that defaults to a type-and-assembly string naming the MQTT configuration view.
 */
namespace ZALVIRIO.SCADA.IO.MqttConfig
{
    using ZALVIRIO.SCADA.IOConfig;

    /// <summary>
    /// MQTT配置信息
    /// </summary>
    public class MqttConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.MqttConfig.MqttConfigView,ZALVIRIO.SCADA.IO.MqttConfig.dll";
    }
}
