/*
 * Numeric codes selecting one of six supported database back ends.
 */
namespace ZALVIRIO.SCADA.Log
{
    public enum DBType
    {
        MySql = 0,
        SqlServer = 1,
        Sqlite = 2,
        Oracle = 3,
        PostgreSQL = 4,
        Influxdb=5,
    }
}
