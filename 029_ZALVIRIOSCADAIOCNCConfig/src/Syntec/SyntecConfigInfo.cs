/*
 * Describes how one CNC device type is configured, as assembly-qualified type names for the shared
 * tag browser view and its protocol settings view. Both channel types are left null.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.CNCConfig.Syntec
{
    public class SyntecConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.CNCBrowserView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.Syntec.SyntecConfigConfigView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
    }
}
