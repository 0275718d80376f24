using System.Data.Common;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Database.Sugar
{
    /// <summary>
    /// 数据库连接: the ORM connection config for a server, database and account. For SQLite, server is
    /// the database file path and the other values are not used. A server given as "host:port" (as the
    /// connection forms take it) is connected at that port.
    /// </summary>
    public static class SugarConnection
    {
        public static ConnectionConfig Create(DbType dbType, string server, string dbName, string userName, string password)
        {
            var builder = new DbConnectionStringBuilder();
            int colon = server?.LastIndexOf(':') ?? -1;
            string port = colon > 0 && int.TryParse(server.Substring(colon + 1), out _) ? server.Substring(colon + 1) : null;
            string host = port == null ? server : server.Substring(0, colon);
            switch (dbType)
            {
                case DbType.Sqlite:
                    builder["Data Source"] = server;
                    break;
                case DbType.SqlServer:
                    builder["Data Source"] = host + (port == null ? "" : "," + port);
                    builder["Initial Catalog"] = dbName;
                    builder["User ID"] = userName;
                    builder["Password"] = password;
                    builder["TrustServerCertificate"] = true;
                    break;
                case DbType.MySql:
                    builder["Server"] = host;
                    if (port != null)
                        builder["Port"] = port;
                    builder["Database"] = dbName;
                    builder["User ID"] = userName;
                    builder["Password"] = password;
                    break;
                case DbType.PostgreSQL:
                    builder["Host"] = server;
                    builder["Database"] = dbName;
                    builder["Username"] = userName;
                    builder["Password"] = password;
                    break;
            }
            return new ConnectionConfig { DbType = dbType, ConnectionString = builder.ConnectionString };
        }
    }
}
