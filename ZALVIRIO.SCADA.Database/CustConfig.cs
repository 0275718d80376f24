/*
 * Connection settings for a relational history database, built on the shared connection-config
 * interface. The database kind is a separate object that holds a string DbName and defaults to
 * Sqlite, so a new config names Sqlite until it is changed.
 */
using ZALVIRIO.SCADA.Database.Enum;
using ZALVIRIO.SCADA.Database.Interfaces;

namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 关系数据库连接配置；SQLite 时 ServerName 为数据库文件
    /// </summary>
    public class CustConfig : IConnectionConfig
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int Timeout { get; set; }

        public bool IsAutoCloseConnection { get; set; }

        public bool IsShardSameThread { get; set; }

        /// <summary>
        /// 以低权限用户（用户名和密码）登录，而非集成安全
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// 端口（Oracle）
        /// </summary>
        public int PortNo { get; set; }

        /// <summary>
        /// 表空间（Oracle）
        /// </summary>
        public string TableSpace { get; set; }

        /// <summary>
        /// Created with every config, so DbType is not null after construction.
        /// </summary>
        public IDbType DbType { get; set; } = new SugarDbType();
    }

    /// <summary>
    /// 关系数据库类型：Sqlite、MySql、SqlServer 或 PostgreSQL
    /// </summary>
    public class SugarDbType : IDbType
    {
        /// <summary>
        /// Plain text rather than an enum value; any string can be assigned.
        /// </summary>
        public string DbName { get; set; } = "Sqlite";
    }
}
