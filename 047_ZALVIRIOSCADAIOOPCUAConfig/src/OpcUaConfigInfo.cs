/*
 * Declares the OPC UA device configuration, whose protocol and tag-config types are
 * assembly-qualified type-name strings for the OPC UA config view and the server browser; both
 * channel types are left unset.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig
{
    internal class OpcUaConfigInfo : DeviceConfigInfo
    {
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.OPCUAConfig.View.OpcUaConfigView,ZALVIRIO.SCADA.IO.OPCUAConfig.dll";
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.OPCUAConfig.OpcUaServerBrowser,ZALVIRIO.SCADA.IO.OPCUAConfig.dll";
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
    }
}
