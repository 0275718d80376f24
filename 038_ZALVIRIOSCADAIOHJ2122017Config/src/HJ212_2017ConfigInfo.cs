/*
 * Settings class for the HJ212 2017 device configuration, overriding four string properties of
 * DeviceConfigInfo; only ProtocolType has a default, a "type name, DLL file" string naming
 * HJ212_2017ConfigView.
 */
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.HJ212_2017Config
{
    /// <summary>
    /// HJ212通讯服务器配置信息
    /// </summary>
    public class HJ212_2017ConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }

        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.HJ212_2017Config.HJ212_2017ConfigView,ZALVIRIO.SCADA.IO.HJ212_2017Config.dll";
    }
}
