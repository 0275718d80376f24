/*
 * Describes MEWTOCOL device configuration: the tag and channel config types are left null, and
 * only the protocol editor view is named.
 */
namespace ZALVIRIO.SCADA.IO.MEWTOCOLConfig
{
    public class MEWTOCOLConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
    {
        public MEWTOCOLConfigInfo() : base()
        {
        }

        public override string IOTagConfigType { get; set; } = null;

        public override string LocalChannelType { get; set; } = null;

        public override string RemoteChannelType { get; set; } = null;

        /// <summary>
        /// Format is the full type name, then the assembly file.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.MEWTOCOLConfig.MEWTOCOLConfigView,ZALVIRIO.SCADA.IO.MEWTOCOLConfig.dll";
    }
}
