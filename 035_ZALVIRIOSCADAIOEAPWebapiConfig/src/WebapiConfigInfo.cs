/*
 * Describes the WebApi device configuration for the SCADA IO config layer. It overrides the base
 * device config-info properties, and only ProtocolType gets a default value.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.IO.EAP.WebapiConfig
{
    public class WebapiConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }

        /// <summary>
        /// The value uses the "type name, assembly file" format and names the WebapiConfigView
        /// type.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.EAP.WebapiConfig.WebapiConfigView,ZALVIRIO.SCADA.IO.EAP.WebapiConfig.dll";
    }

}
