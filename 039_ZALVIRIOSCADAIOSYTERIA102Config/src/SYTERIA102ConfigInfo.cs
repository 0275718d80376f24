/*
 * Describes the SYTERIA102 device configuration entry. ProtocolType defaults to an
 * assembly-qualified name of the SYTERIA102ConfigView type; the other three type names start null.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.SYTERIA102Config
{
    public class SYTERIA102ConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.SYTERIA102Config.SYTERIA102ConfigView,ZALVIRIO.SCADA.IO.SYTERIA102Config.dll";
    }
}
