/*
 * Registers the Modbus device type with the IO configuration base class by overriding four string
 * properties; only ProtocolType gets a default, a type-and-assembly string that names
 * ModbusConfigView.
 */
namespace ZALVIRIO.SCADA.IO.ModbusConfig
{
    public class ModbusConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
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
        } = "ZALVIRIO.SCADA.IO.ModbusConfig.View.ModbusConfigView,ZALVIRIO.SCADA.IO.ModbusConfig.dll";
    }
}
