/*
 * Describes this device plugin to the configuration host. IOTagConfigType defaults to a browser
 * view and ProtocolType to a config view, both as "Type,Assembly" names. The local and remote
 * channel types start out null.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.PW3337Config
{
    /// <summary>
    /// 适配器对象
    /// </summary>
    public class PW3337ConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
    {
        public override string IOTagConfigType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.PW3337Config.PW3337BrowserView,ZALVIRIO.SCADA.IO.PW3337Config.dll";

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
        } = "ZALVIRIO.SCADA.IO.PW3337Config.PW3337ConfigView,ZALVIRIO.SCADA.IO.PW3337Config.dll";
    }
}
