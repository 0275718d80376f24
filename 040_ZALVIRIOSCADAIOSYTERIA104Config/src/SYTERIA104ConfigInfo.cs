/*
 * Describes a device configuration by overriding four type-name properties of DeviceConfigInfo.
 * Only ProtocolType starts with a value; the other three stay null until something sets them.
 */
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.SYTERIA104Config
{
    public class SYTERIA104ConfigInfo : DeviceConfigInfo
    {
        public override String IOTagConfigType
        {
            get;set;
        }

        public override String LocalChannelType
        {
            get;set;
        }

        public override String RemoteChannelType
        {
            get;set;
        }

        public override String ProtocolType
        {
            // The default is a type name and the assembly file that holds it, separated by a
            // comma.
            get;set;
        } = "ZALVIRIO.SCADA.IO.SYTERIA104Config.SYTERIA104ConfigView,ZALVIRIO.SCADA.IO.SYTERIA104Config.dll";

    }
}
