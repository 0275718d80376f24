/*
 * Describes the DVP device's configuration entry; only ProtocolType has a default, a
 * "type,assembly" string naming the DVPConfigView configuration view.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.DVPConfig
{
    public class DVPConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.DVPConfig.DVPConfigView,ZALVIRIO.SCADA.IO.DVPConfig.dll";
    }
}
