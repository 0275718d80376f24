/*
 * Describes how one CNC device type is configured, as two assembly-qualified type names: one for
 * the browser view used to set up tags and one for the protocol settings view. Both channel types
 * are left null.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.CNCConfig.CNC840DA
{
    public class Siemens840DslConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.CNCBrowserView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.CNCConfig.CNC840DA.Siemens840DslConfigConfigView,ZALVIRIO.SCADA.IO.CNCConfig.dll";
    }
}
