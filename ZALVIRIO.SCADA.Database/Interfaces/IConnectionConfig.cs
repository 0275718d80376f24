/*
 * Connection settings shared by every database connection config, so holders such as
 * DatabaseConfig can keep one without knowing its concrete class.
 */
using ZALVIRIO.SCADA.Database.Enum;

namespace ZALVIRIO.SCADA.Database.Interfaces
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public interface IConnectionConfig
    {
        string ServerName { get; set; }

        string DatabaseName { get; set; }

        string UserName { get; set; }

        string Password { get; set; }

        int Timeout { get; set; }

        bool IsAutoCloseConnection { get; set; }

        bool IsShardSameThread { get; set; }

        IDbType DbType { get; set; }
    }
}
