/*
 * Tells the configuration host which views to open for a PF4000 device, as type strings for the
 * protocol settings view and the tag browser view, and leaves both channel type properties unset.
 */
using System.Windows;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.PF4000Config
{
    public class PF4000ConfigInfo : DeviceConfigInfo
    {
        /// <summary>
        /// Each string gives a type's full name, then a comma, then the assembly file that holds
        /// it.
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.PF4000Config.PF4000ConfigView,ZALVIRIO.SCADA.IO.PF4000Config.dll";

        public override string IOTagConfigType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.PF4000Config.PF4000BrowserView,ZALVIRIO.SCADA.IO.PF4000Config.dll";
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
        public PF4000ConfigInfo()
        {
        }
    }
}
