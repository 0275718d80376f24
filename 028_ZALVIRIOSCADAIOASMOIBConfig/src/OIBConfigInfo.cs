/*
 * Supplies device configuration metadata: ProtocolType names the OIBConfigView type with its
 * assembly, while the tag and channel types start unset.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.ASM.OIBConfig
{
    public class OIBConfigInfo : DeviceConfigInfo
    {
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.ASM.OIBConfig.OIBConfigView,ZALVIRIO.SCADA.IO.ASM.OIBConfig.dll";
        public override string IOTagConfigType { get; set; }
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
    }
}
