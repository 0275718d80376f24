/*
 * Supplies SECS device configuration metadata: IOTagConfigType and ProtocolType hold "type,
 * assembly" names of the tag-browser and protocol views, while both channel-type properties
 * default to null.
 */
using ZALVIRIO.SCADA.IO.SECS;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.SECSConfig {
    public class SECSConfigInfo : DeviceConfigInfo {
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.SECSConfig.SECSBrowserView,ZALVIRIO.SCADA.IO.SECSConfig.dll";

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.SECSConfig.SECSConfigView,ZALVIRIO.SCADA.IO.SECSConfig.dll";
    }
}
