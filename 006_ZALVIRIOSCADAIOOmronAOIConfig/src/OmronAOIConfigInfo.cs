/*
 * Describes the Omron AOI device configuration, giving a default only to ProtocolType; the other
 * three properties stay null until assigned.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.IO.OmronAOIConfig
{
    public class OmronAOIConfigInfo:DeviceConfigInfo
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
        public override string RemoteChannelType { get; set; }  
        /// <summary>
        /// The default holds a type name and an assembly file name, separated by a comma.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.OmronAOIConfig.OmronAOIConfigView,ZALVIRIO.SCADA.IO.OmronAOIConfig.dll";
       
    }
}
