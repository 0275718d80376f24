/*
 * Describes how a DLT645 device appears in IO configuration by naming assembly-qualified view
 * types: the tag browser view and the protocol view both default to types in the DLT645Config
 * assembly.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.DLT645;


namespace ZALVIRIO.SCADA.IO.DLT645Config
{
    public class DLT645ConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.DLT645Config.DLT645BrowserView,ZALVIRIO.SCADA.IO.DLT645Config.dll";
        /// <summary>
        /// Neither this nor RemoteChannelType has an initializer, so both stay null until a caller
        /// assigns them.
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
        public override string ProtocolType { get; set; }
       = "ZALVIRIO.SCADA.IO.DLT645Config.DLT645ConfigView," +
         "ZALVIRIO.SCADA.IO.DLT645Config.dll";
        public DLT645ConfigInfo()
        {

        }
    }
}
