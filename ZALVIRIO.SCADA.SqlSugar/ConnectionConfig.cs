namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbType
    {
        MySql,
        SqlServer,
        Sqlite,
        PostgreSQL,
        /// <summary>
        /// 即 SqlServer
        /// </summary>
        MsSql = SqlServer,
        /// <summary>
        /// 无 Oracle 驱动：连接时抛出 NotSupportedException
        /// </summary>
        Oracle
    }

    /// <summary>
    /// 排序方式
    /// </summary>
    public enum OrderByType
    {
        Asc,
        Desc
    }

    /// <summary>
    /// 数据库连接配置: the provider's own connection string and the dialect it speaks.
    /// </summary>
    public class ConnectionConfig
    {
        public DbType DbType { get; set; }

        public string ConnectionString { get; set; }
    }
}
