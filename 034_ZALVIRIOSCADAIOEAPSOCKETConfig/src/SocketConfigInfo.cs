/*
 * Describes the socket device configuration entry, naming its configuration view through
 * ProtocolType.
 */
namespace ZALVIRIO.SCADA.IO.EAP.SOCKETConfig
{
    using ZALVIRIO.SCADA.IO.EAP.SOCKET;

    using ZALVIRIO.SCADA.IOConfig;

    public class SocketConfigInfo : DeviceConfigInfo
    {
        /// <summary>
        /// The value is a type name and an assembly file name, separated by a comma.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.EAP.SOCKETConfig.SocketConfigView,ZALVIRIO.SCADA.IO.EAP.SOCKETConfig.dll";

        /// <summary>
        /// Left null unless a caller assigns it.
        /// </summary>
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }
    }
}
