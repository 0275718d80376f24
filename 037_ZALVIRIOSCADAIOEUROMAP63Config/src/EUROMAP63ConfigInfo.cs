/*
 * Describes the EUROMAP63 device type to the configuration host by naming, as "Type,Assembly"
 * strings, the views used for tag browsing and protocol settings.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore;

namespace ZALVIRIO.SCADA.IO.EUROMAP63Config
{
    public class EUROMAP63ConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType
        {
            get; set;
        } = "ZALVIRIO.SCADA.IO.EUROMAP63Config.Eu63BrowserView,ZALVIRIO.SCADA.IO.EUROMAP63Config.dll";

        /// <summary>
        /// No default is given, so both channel types stay null unless set.
        /// </summary>
        public override string LocalChannelType
        {
            get; set;
        }

        public override string RemoteChannelType
        {
            get; set;
        }

        public override string ProtocolType
        {
            get; set;
        } = "ZALVIRIO.SCADA.IO.EUROMAP63Config.EUROMAP63ConfigView,ZALVIRIO.SCADA.IO.EUROMAP63Config.dll";
    }
}
