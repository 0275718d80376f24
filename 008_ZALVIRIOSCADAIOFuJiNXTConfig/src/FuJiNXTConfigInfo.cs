/*
 * Describes this device plugin to the configuration host. Only ProtocolType has a default, naming
 * its config view as "Type,Assembly". The tag, local channel and remote channel types start out
 * null.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.FuJiNXTConfig
{
    /// <summary>
    /// 适配器对象
    /// </summary>
    public class FuJiNXTConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
    {
        public override string IOTagConfigType
        {
            get;
            set;
        }

        public override string LocalChannelType
        {
            get;
            set;
        }
        public override string RemoteChannelType
        {
            get;
            set;
        }
        public override string ProtocolType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.FuJiNXTConfig.FuJiNXTConfigView,ZALVIRIO.SCADA.IO.FuJiNXTConfig.dll";
    }
}
