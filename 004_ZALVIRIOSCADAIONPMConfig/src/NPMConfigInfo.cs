/*
 * Describes the NPM device configuration: only ProtocolType has a default, an assembly-qualified
 * type name string, while the other three overridden strings start unset.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.NPMConfig
{
    public class NPMConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType {get;set;}
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType {get;set;} = "ZALVIRIO.SCADA.IO.NPMConfig.NPMConfigView,ZALVIRIO.SCADA.IO.NPMConfig.dll";
    }
}
