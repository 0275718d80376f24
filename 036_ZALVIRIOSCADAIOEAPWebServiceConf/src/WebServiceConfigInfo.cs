/*
 * Describes the web service device configuration: ProtocolType defaults to a string naming the
 * configuration view type and its DLL, while the other type names start unset.
 */
using System.Windows;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.EAP.WebServiceConfig {
    public class WebServiceConfigInfo : DeviceConfigInfo{
        public override string ProtocolType {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.EAP.WebServiceConfig.WebServiceConfigView,ZALVIRIO.SCADA.IO.EAP.WebServiceConfig.dll";

        /// <summary>
        /// This property has no initializer, so it stays null until a caller assigns it, as do
        /// LocalChannelType and RemoteChannelType.
        /// </summary>
        public override string IOTagConfigType {
            get;
            set;
        }

        public override string LocalChannelType {
            get;
            set;
        }

        public override string RemoteChannelType {
            get;
            set;
        }
    }
}
