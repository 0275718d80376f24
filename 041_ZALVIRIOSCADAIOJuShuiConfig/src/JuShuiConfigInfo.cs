/*
 * Holds the JuShui device's configuration type settings as a DeviceConfigInfo subclass.
 * ProtocolType has a default, while the tag, local channel and remote channel types start unset.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Config;

namespace ZALVIRIO.SCADA.IO.JuShuiConfig
{
    public class JuShuiConfigInfo : DeviceConfigInfo
    {
        /// <summary>
        /// The default names a view type, then, after the comma, the DLL that contains it.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.JuShuiConfig.JuShuiConfigView,ZALVIRIO.SCADA.IO.JuShuiConfig.dll";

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
    }
}
