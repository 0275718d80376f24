/*
 * Five database kinds, numbered from Influxdb as 0 through Sqlite as 4.
 */
namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig
{
    /// <summary>
    /// 数据库类型枚举
    /// </summary>
    public enum DbType
    {
        Influxdb,
        SqlServer,
        Oracle,
        MySql,
        Sqlite
    }
}
