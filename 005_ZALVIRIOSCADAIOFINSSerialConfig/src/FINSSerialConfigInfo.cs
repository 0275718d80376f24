/*
 * Describes this serial device plugin to the configuration host. Only ProtocolType has a default:
 * a "Type,Assembly" name of the view that edits protocol settings. The tag, local channel and
 * remote channel types start out null.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.FINSSerialConfig
{
    /// <summary>
    /// 适配器对象
    /// </summary>
    public class FINSSerialConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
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
        public override string RemoteChannelType
        {
            get;
            set;
        }
        public override string ProtocolType
        {
            get;
            set;
        } = "ZALVIRIO.SCADA.IO.FINSSerialConfig.FINSSerialConfigView,ZALVIRIO.SCADA.IO.FINSSerialConfig.dll";
    }
}
