/*
 * Declares a PW3335 adapter's configuration by overriding the base info: the tag-configuration and
 * protocol views are named as "type, assembly file" strings.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.PW3335Config
{
    /// <summary>
    /// 适配器对象
    /// </summary>
    public class PW3335ConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
    {
        public override string IOTagConfigType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.PW3335Config.PW3335BrowserView,ZALVIRIO.SCADA.IO.PW3335Config.dll";

        /// <summary>
        /// Neither channel type has an initializer, so both start as null.
        /// </summary>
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
        } = "ZALVIRIO.SCADA.IO.PW3335Config.PW3335ConfigView,ZALVIRIO.SCADA.IO.PW3335Config.dll";
    }
}
