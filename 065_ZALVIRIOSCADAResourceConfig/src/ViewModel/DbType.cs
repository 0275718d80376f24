/*
 * Lists the database kinds, numbered from zero in order: Influxdb is 0 and Sqlite is 4.
 */
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Database.Interfaces;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public enum DbType
    {
        Influxdb,
        SqlServer,
        Oracle,
        MySql,
        Sqlite
    }
}
