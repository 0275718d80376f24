/*
 * Describes the database device to the configuration tool by naming, as "type, assembly" strings,
 * the tag browser and the connection view to load; both channel types are left null.
 */
using ZALVIRIO.SCADA.IO.EAP.DataBase;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig
{
    public class DatabaseConfigInfo : DeviceConfigInfo
    {
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.TableNameBrowser,ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.dll";
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.DbConnectionConfigView,ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.dll";
    }
}
