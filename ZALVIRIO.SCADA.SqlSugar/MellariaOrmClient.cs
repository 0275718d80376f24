/*
 * Implements IDBClient on top of SqlSugarClient for the resource module's database connections.
 * Every method reads the SqlSugarClient property once to get a fresh client, uses it for one query
 * and disposes it. ShowTables picks its catalog query by database type, and only the MySQL query
 * uses the database name.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Database.Interfaces;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 数据库客户端: holds the connection config and hands out a new SqlSugarClient on each read
    /// of SqlSugarClient, so every caller may dispose the one it got.
    /// </summary>
    public class MellariaOrmClient : IDBClient
    {
        public MellariaOrmClient(ConnectionConfig config)
        {
            Config = config;
        }

        public ConnectionConfig Config { get; }

        /// <summary>
        /// Each read builds a new client, so two reads give two clients.
        /// </summary>
        public SqlSugarClient SqlSugarClient => new SqlSugarClient(Config);

        public bool TestConnect(out string msg)
        {
            msg = null;
            try
            {
                using (var client = SqlSugarClient)
                {
                    // Any exception from opening the connection or running the query ends up in
                    // msg as false.
                    client.Ado.GetDataTable("SELECT 1");
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        public List<string> ShowDatabases(string sql)
        {
            using (var client = SqlSugarClient)
            {
                // The query runs exactly as given, and the first column of each row is converted
                // to string.
                return client.Ado.SqlQuery<string>(sql);
            }
        }

        public List<string> ShowTables(string dbName, bool includeViews)
        {
            string sql;
            switch (Config.DbType)
            {
                case DbType.Sqlite:
                    // SQLite lists the tables of the open file; dbName is not used.
                    sql = includeViews ? "SELECT name FROM sqlite_master WHERE type IN ('table','view')" : "SELECT name FROM sqlite_master WHERE type = 'table'";
                    break;
                case DbType.MySql:
                    // A null or empty name falls back to the current database via NULLIF and
                    // COALESCE.
                    sql = "SELECT table_name FROM information_schema.tables WHERE table_schema = COALESCE(NULLIF(@db, ''), DATABASE())" + (includeViews ? "" : " AND table_type = 'BASE TABLE'");
                    break;
                default:
                    // All other types list every schema except the system ones; dbName is not
                    // used.
                    sql = "SELECT table_name FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'sys')" + (includeViews ? "" : " AND table_type = 'BASE TABLE'");
                    break;
            }
            using (var client = SqlSugarClient)
            {
                // Only the MySQL query has an @db parameter, so only MySQL gets one; null becomes
                // an empty string.
                return client.Ado.SqlQuery<string>(sql, Config.DbType == DbType.MySql ? new { db = dbName ?? "" } : null);
            }
        }
    }
}
