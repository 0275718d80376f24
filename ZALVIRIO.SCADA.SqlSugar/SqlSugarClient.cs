using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 数据库操作客户端. Each command opens its own connection and closes it again, except inside
    /// Ado.UseTran, where all commands share the transaction's connection. So a disposed client
    /// can still be used: Dispose only ends an open transaction.
    /// One client is meant for one thread at a time.
    /// </summary>
    public class SqlSugarClient : IDisposable
    {
        private DbConnection _tranConnection;
        private DbTransaction _transaction;

        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            Dialect = new SqlDialect(config.DbType);
            Ado = new AdoProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public ConnectionConfig CurrentConnectionConfig { get; }

        public AdoProvider Ado { get; }

        public CodeFirstProvider CodeFirst { get; }

        internal SqlDialect Dialect { get; }

        public SugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(this);
        }

        public SugarInsertable<T> Insertable<T>(T entity) where T : class, new()
        {
            return new SugarInsertable<T>(this, entity);
        }

        public SugarUpdateable<T> Updateable<T>(T entity) where T : class, new()
        {
            return new SugarUpdateable<T>(this, entity);
        }

        /// <summary>
        /// Deletes the rows matched by Where, or every row of the table without Where.
        /// </summary>
        public SugarDeleteable<T> Deleteable<T>() where T : class, new()
        {
            return new SugarDeleteable<T>(this, null);
        }

        /// <summary>
        /// Deletes the entity's row, found by its primary key.
        /// </summary>
        public SugarDeleteable<T> Deleteable<T>(T entity) where T : class, new()
        {
            return new SugarDeleteable<T>(this, new List<T> { entity });
        }

        public SugarDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new()
        {
            return new SugarDeleteable<T>(this, entities);
        }

        internal TResult Execute<TResult>(string sql, SqlParameters parameters, Func<DbCommand, TResult> run)
        {
            DbConnection connection = _tranConnection ?? Open();
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Transaction = _transaction;
                    foreach (var p in parameters)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = p.Key;
                        parameter.Value = p.Value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    return run(command);
                }
            }
            finally
            {
                if (connection != _tranConnection)
                    connection.Dispose();
            }
        }

        internal int ExecuteNonQuery(string sql, SqlParameters parameters)
        {
            return Execute(sql, parameters, c => c.ExecuteNonQuery());
        }

        private DbConnection Open()
        {
            DbConnection connection = Dialect.CreateConnection(CurrentConnectionConfig.ConnectionString);
            connection.Open();
            return connection;
        }

        internal void RunInTransaction(Action action)
        {
            if (_transaction != null)
            {
                action();
                return;
            }
            _tranConnection = Open();
            _transaction = _tranConnection.BeginTransaction();
            try
            {
                action();
                _transaction.Commit();
            }
            catch
            {
                _transaction.Rollback();
                throw;
            }
            finally
            {
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            _transaction?.Dispose();
            _tranConnection?.Dispose();
            _transaction = null;
            _tranConnection = null;
        }

        /// <summary>
        /// Converts a value read from the database to the property's type (SQLite gives back text
        /// for dates and 64-bit integers for whole numbers).
        /// </summary>
        internal static object ToPropertyValue(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (t.IsInstanceOfType(value))
                return value;
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (t == typeof(DateTime) && value is string text)
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                EndTransaction();
            }
        }
    }

    /// <summary>
    /// 事务
    /// </summary>
    public class AdoProvider
    {
        private readonly SqlSugarClient _client;

        internal AdoProvider(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Runs the action in one transaction: committed when it returns, rolled back and the
        /// exception passed on when it throws. Nested calls join the outer transaction.
        /// </summary>
        public void UseTran(Action action)
        {
            _client.RunInTransaction(action);
        }

        /// <summary>
        /// Runs a command; each public property of parameters is passed as @PropertyName, each entry
        /// of a dictionary as @Key. Returns the rows affected.
        /// </summary>
        public int ExecuteCommand(string sql, object parameters = null)
        {
            return _client.ExecuteNonQuery(sql, ToParameters(parameters));
        }

        /// <summary>
        /// The rows of a query, parameters passed as in ExecuteCommand. Columns are of type object
        /// and hold the values as the provider reads them (DBNull for NULL).
        /// </summary>
        public DataTable GetDataTable(string sql, object parameters = null)
        {
            return _client.Execute(sql, ToParameters(parameters), command =>
            {
                var table = new DataTable();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    var values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return table;
            });
        }

        /// <summary>
        /// The first column of each row of a query, converted to T.
        /// </summary>
        public List<T> SqlQuery<T>(string sql, object parameters = null)
        {
            return GetDataTable(sql, parameters).Rows.Cast<DataRow>().Select(row => (T)SqlSugarClient.ToPropertyValue(row[0], typeof(T))).ToList();
        }

        private static SqlParameters ToParameters(object parameters)
        {
            var list = new SqlParameters();
            if (parameters is IDictionary<string, object> dictionary)
                list.AddRange(dictionary.Select(e => new KeyValuePair<string, object>("@" + e.Key, e.Value)));
            else if (parameters != null)
                list.AddRange(parameters.GetType().GetProperties().Select(p => new KeyValuePair<string, object>("@" + p.Name, p.GetValue(parameters))));
            return list;
        }
    }

    /// <summary>
    /// 建表
    /// </summary>
    public class CodeFirstProvider
    {
        private readonly SqlSugarClient _client;

        internal CodeFirstProvider(SqlSugarClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Creates the entity's table when it does not exist yet; an existing table is left as it is.
        /// </summary>
        public void InitTables<T>()
        {
            var entity = EntityInfo.Get(typeof(T));
            var parameters = new SqlParameters();
            _client.ExecuteNonQuery(_client.Dialect.CreateTableIfMissing(entity, parameters), parameters);
        }
    }
}
