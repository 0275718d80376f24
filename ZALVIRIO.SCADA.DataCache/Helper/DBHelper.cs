using System;
using System.Data.Common;
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.DataCache.Helper
{
    /// <summary>
    /// 数据库帮助类: turns a DbConfig into the provider's connection string and gives the ORM
    /// client for it. For SQLite, ServerName is the database file path.
    /// </summary>
    public class DBHelper : IDisposable
    {
        public DBHelper(DbType dbType, IDbConfig dbConfig)
        {
            var builder = new DbConnectionStringBuilder();
            switch (dbType)
            {
                case DbType.Sqlite:
                    builder["Data Source"] = dbConfig.ServerName;
                    break;
                case DbType.SqlServer:
                    builder["Data Source"] = dbConfig.ServerName;
                    builder["Initial Catalog"] = dbConfig.DbName;
                    builder["User ID"] = dbConfig.Username;
                    builder["Password"] = dbConfig.Psw;
                    builder["TrustServerCertificate"] = true;
                    break;
                case DbType.MySql:
                    builder["Server"] = dbConfig.ServerName;
                    builder["Database"] = dbConfig.DbName;
                    builder["User ID"] = dbConfig.Username;
                    builder["Password"] = dbConfig.Psw;
                    break;
                case DbType.PostgreSQL:
                    builder["Host"] = dbConfig.ServerName;
                    builder["Database"] = dbConfig.DbName;
                    builder["Username"] = dbConfig.Username;
                    builder["Password"] = dbConfig.Psw;
                    break;
            }
            Client = new MellariaOrmClient(new ConnectionConfig { DbType = dbType, ConnectionString = builder.ConnectionString });
        }

        /// <summary>
        /// 数据库客户端 (a MellariaOrmClient)
        /// </summary>
        public object Client { get; }

        /// <summary>
        /// Nothing to release: the clients open a connection per command and close it again.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
