using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Database.Sugar;
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.DataHelper.Core
{
    /// <summary>
    /// 数据库帮助类: writes entities to the table that DbTable (else SugarTable, else the class name)
    /// names, one column per property that DbColumn does not ignore; a table is created on its first
    /// write. The database type is taken by name (MySql, SqlServer, Sqlite, PostgreSQL; any other
    /// throws). For SQLite, server is the database file path.
    /// </summary>
    public class DBHelper
    {
        private readonly SqlSugarClient _client;
        private readonly ConcurrentDictionary<Type, EntityInfo> _tables = new ConcurrentDictionary<Type, EntityInfo>();

        public DBHelper(Enum dbType, string server, string dbName, string userName, string password)
        {
            var type = (DbType)Enum.Parse(typeof(DbType), dbType.ToString());
            _client = new SqlSugarClient(SugarConnection.Create(type, server, dbName, userName, password));
        }

        /// <summary>
        /// Inserts the items, all of one type, in one transaction. A row whose primary key is stored
        /// already is skipped (except on SQL Server, where the whole batch then fails and throws).
        /// </summary>
        public void InsertRange<T>(T[] items)
        {
            if (items.Length == 0) return;
            var info = _tables.GetOrAdd(items[0].GetType(), CreateTable);
            var dialect = _client.Dialect;
            string columns = string.Join(", ", info.Columns.Select(c => dialect.Quote(c.Name)));
            _client.Ado.UseTran(() =>
            {
                foreach (var item in items)
                {
                    var parameters = new SqlParameters();
                    string values = string.Join(", ", info.Columns.Select(c => parameters.Add(c.Property.GetValue(item))));
                    _client.ExecuteNonQuery(InsertSql(dialect.Quote(info.TableName), columns, values), parameters);
                }
            });
        }

        private string InsertSql(string table, string columns, string values)
        {
            switch (_client.CurrentConnectionConfig.DbType)
            {
                case DbType.Sqlite: return $"INSERT OR IGNORE INTO {table} ({columns}) VALUES ({values})";
                case DbType.MySql: return $"INSERT IGNORE INTO {table} ({columns}) VALUES ({values})";
                case DbType.PostgreSQL: return $"INSERT INTO {table} ({columns}) VALUES ({values}) ON CONFLICT DO NOTHING";
                default: return $"INSERT INTO {table} ({columns}) VALUES ({values})";
            }
        }

        /// <summary>
        /// A column is NOT NULL when it is the primary key or SugarColumn says IsNullable = false.
        /// </summary>
        private EntityInfo CreateTable(Type type)
        {
            var info = new EntityInfo
            {
                TableName = type.GetCustomAttribute<DbTableAttribute>(true)?.TableName ?? type.GetCustomAttribute<SugarTableAttribute>(true)?.TableName ?? type.Name,
                Columns = new List<EntityColumn>()
            };
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = p.GetCustomAttribute<DbColumnAttribute>(true) ?? new DbColumnAttribute();
                if (column.IsIgnore || !p.CanRead || p.GetIndexParameters().Length > 0)
                    continue;
                var sugar = p.GetCustomAttribute<SugarColumnAttribute>(true);
                info.Columns.Add(new EntityColumn { Property = p, Name = p.Name, IsPrimaryKey = column.IsPrimaryKey, IsNullable = sugar?.IsNullable ?? true });
            }
            var parameters = new SqlParameters();
            _client.ExecuteNonQuery(_client.Dialect.CreateTableIfMissing(info, parameters), parameters);
            return info;
        }
    }
}
