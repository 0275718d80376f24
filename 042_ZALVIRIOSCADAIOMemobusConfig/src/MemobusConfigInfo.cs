/*
 * Holds the Memobus device configuration entry: the tag and channel types are left settable, while
 * ProtocolType defaults to the assembly-qualified name of the configuration view.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.MemobusConfig
{
    public class MemobusConfigInfo : IOConfig.DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.MemobusConfig.MemobusConfigView,ZALVIRIO.SCADA.IO.MemobusConfig.dll";
    }
}
