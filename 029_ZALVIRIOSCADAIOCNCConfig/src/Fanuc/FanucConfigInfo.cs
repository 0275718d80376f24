/*
 * Describes how one CNC device type is configured, as assembly-qualified type names for the shared
 * tag browser view and its own protocol settings view. Both channel types are left null.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.CNCConfig.Fanuc
{
    public class FanucConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.CNCBrowserView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.Fanuc.FanucConfigConfigView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
    }
}
