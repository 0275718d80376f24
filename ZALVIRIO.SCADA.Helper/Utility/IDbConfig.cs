/*
 * Declares the server, database and login settings of a database connection.
 */
namespace ZALVIRIO.SCADA.Helper.Utility
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public interface IDbConfig
    {
        string ServerName { get; set; }

        string DbName { get; set; }

        string Username { get; set; }

        string Psw { get; set; }
    }
}
