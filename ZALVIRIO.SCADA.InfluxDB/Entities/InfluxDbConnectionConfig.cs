/*
 * Supplies the InfluxDB client with its server, credentials and timeout through the shared
 * connection-config shape, and gives it a database type named Influxdb.
 */
using ZALVIRIO.SCADA.Database.Enum;
using ZALVIRIO.SCADA.Database.Interfaces;

namespace ZALVIRIO.SCADA.InfluxDB.Entities
{
    /// <summary>
    /// InfluxDB 连接配置
    /// </summary>
    public class InfluxDbConnectionConfig : IConnectionConfig
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>
        /// When this is set, the client adds it and Password as the u and p values of every
        /// request. When it is empty, no credentials are sent.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The client reads this as seconds per request, and zero or less falls back to 30 seconds.
        /// </summary>
        public int Timeout { get; set; }

        public bool IsAutoCloseConnection { get; set; }

        public bool IsShardSameThread { get; set; }

        public IDbType DbType { get; set; } = new InfluxDbType();
    }

    /// <summary>
    /// InfluxDB 数据库类型
    /// </summary>
    public class InfluxDbType : IDbType
    {
        public string DbName { get; set; } = "Influxdb";
    }
}
