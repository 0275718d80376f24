/*
 * Describes VBL10 configuration metadata: ProtocolType defaults to a type-and-assembly string
 * naming the config view; the other three start null.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.VBL10Config
{
    public class VBL10ConfigInfo : DeviceConfigInfo
    {
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.VBL10Config.VBL10ConfigView,ZALVIRIO.SCADA.IO.VBL10Config.dll";
        public override string IOTagConfigType { get; set; }
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
    }
}
