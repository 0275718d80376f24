/*
 * Describes the AiKe device configuration entry; its protocol type string names, as "type,
 * assembly", the view class and DLL that edit the protocol settings.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.AiKeConfig
{
    public class AiKeConfigConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.AiKeConfig.AiKeConfigConfigView,ZALVIRIO.SCADA.IO.AiKeConfig.dll";

    }
}
