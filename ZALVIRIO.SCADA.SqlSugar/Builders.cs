/*
 * Fluent builders that turn entity operations into parameterized SQL and run it through
 * SqlSugarClient. Each builder takes table and column data from EntityInfo and gets quoting and
 * SELECT syntax from the client's dialect. Query and delete conditions come from ExpressionToSql,
 * which adds their values to the builder's parameter list. Nothing runs until First, ToList or
 * ExecuteCommand is called, and each of these sends exactly one statement, except a delete by
 * entities, which sends one per entity.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 查询. Where, OrderBy and Take may come in any order; the SQL always filters, then sorts,
    /// then limits.
    /// </summary>
    public class SugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly EntityInfo _entity = EntityInfo.Get(typeof(T));
        private readonly SqlParameters _parameters = new SqlParameters();
        private readonly List<string> _where = new List<string>();
        private readonly List<string> _orderBy = new List<string>();
        private int? _take;

        internal SugarQueryable(SqlSugarClient client)
        {
            _client = client;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            // Each condition is translated at once, so captured variables are read when Where is
            // called, not when the query runs.
            _where.Add(new ExpressionToSql(_client.Dialect, _entity, _parameters).Predicate(expression));
            return this;
        }

        public SugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            string column = new ExpressionToSql(_client.Dialect, _entity, _parameters).Column(expression);
            // Keys are sorted in call order, with the first OrderBy as the primary key.
            _orderBy.Add(column + (type == OrderByType.Desc ? " DESC" : " ASC"));
            return this;
        }

        public SugarQueryable<T> Take(int count)
        {
            // A later Take replaces an earlier one; First ignores it.
            _take = count;
            return this;
        }

        /// <summary>
        /// The first row, or null when none matches.
        /// </summary>
        public T First()
        {
            // The limit is always 1, whatever Take set.
            return Read(1).FirstOrDefault();
        }

        public List<T> ToList()
        {
            return Read(_take);
        }

        private List<T> Read(int? take)
        {
            var parameters = new SqlParameters();
            // Working on a copy means the limit parameter never ends up in _parameters, so First
            // and ToList can both run on the same builder; with two Where values at @p0 and @p1,
            // the limit becomes @p2.
            parameters.AddRange(_parameters);
            string takeParam = take.HasValue ? parameters.Add(take.Value) : null;
            string sql = _client.Dialect.Select(
                string.Join(", ", _entity.Columns.Select(c => _client.Dialect.Quote(c.Name))),
                _client.Dialect.Quote(_entity.TableName),
                string.Join(" AND ", _where),
                string.Join(", ", _orderBy),
                takeParam);
            return _client.Execute(sql, parameters, command =>
            {
                var list = new List<T>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        foreach (var column in _entity.Columns)
                        {
                            // Values are found by column name, so the column order of the result
                            // does not matter; ToPropertyValue converts NULL and provider types to
                            // the property's type.
                            object value = reader.GetValue(reader.GetOrdinal(column.Name));
                            column.Property.SetValue(item, SqlSugarClient.ToPropertyValue(value, column.Property.PropertyType));
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }
    }

    /// <summary>
    /// 插入; identity columns are left to the database.
    /// </summary>
    public class SugarInsertable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly T _entity;

        internal SugarInsertable(SqlSugarClient client, T entity)
        {
            _client = client;
            _entity = entity;
        }

        /// <summary>
        /// Returns the number of rows inserted.
        /// </summary>
        public int ExecuteCommand()
        {
            var info = EntityInfo.Get(typeof(T));
            var parameters = new SqlParameters();
            // The values list follows the same order as the column list, because both come from
            // one filtered list.
            var columns = info.Columns.Where(c => !c.IsIdentity).ToList();
            var values = columns.Select(c => parameters.Add(c.Property.GetValue(_entity))).ToList();
            // For an entity with identity Id, Name and Value this gives INSERT INTO the quoted
            // table (Name, Value) VALUES (@p0, @p1).
            string sql = $"INSERT INTO {_client.Dialect.Quote(info.TableName)} ({string.Join(", ", columns.Select(c => _client.Dialect.Quote(c.Name)))}) VALUES ({string.Join(", ", values)})";
            return _client.ExecuteNonQuery(sql, parameters);
        }
    }

    /// <summary>
    /// 更新: writes every stored column of the row found by the entity's primary key.
    /// </summary>
    public class SugarUpdateable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly T _entity;

        internal SugarUpdateable(SqlSugarClient client, T entity)
        {
            _client = client;
            _entity = entity;
        }

        /// <summary>
        /// Returns the number of rows updated (0 when no row has the key).
        /// </summary>
        public int ExecuteCommand()
        {
            var info = EntityInfo.Get(typeof(T));
            // A keyless entity throws here, before any SQL is sent.
            info.CheckPrimaryKey();
            var parameters = new SqlParameters();
            var dialect = _client.Dialect;
            // SET values are added before the key values, so for key Id and columns Name and Value
            // the statement is SET Name = @p0, Value = @p1 WHERE Id = @p2.
            string set = string.Join(", ", info.Columns.Where(c => !c.IsPrimaryKey && !c.IsIdentity)
                .Select(c => $"{dialect.Quote(c.Name)} = {parameters.Add(c.Property.GetValue(_entity))}"));
            string where = string.Join(" AND ", info.PrimaryKeys
                .Select(c => $"{dialect.Quote(c.Name)} = {parameters.Add(c.Property.GetValue(_entity))}"));
            return _client.ExecuteNonQuery($"UPDATE {dialect.Quote(info.TableName)} SET {set} WHERE {where}", parameters);
        }
    }

    /// <summary>
    /// 删除: the given entities by primary key, else the rows matched by Where, else all rows.
    /// </summary>
    public class SugarDeleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient _client;
        private readonly List<T> _entities;
        private readonly EntityInfo _info = EntityInfo.Get(typeof(T));
        private readonly SqlParameters _parameters = new SqlParameters();
        private readonly List<string> _where = new List<string>();

        internal SugarDeleteable(SqlSugarClient client, List<T> entities)
        {
            _client = client;
            _entities = entities;
        }

        public SugarDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            _where.Add(new ExpressionToSql(_client.Dialect, _info, _parameters).Predicate(expression));
            return this;
        }

        /// <summary>
        /// Returns the number of rows deleted.
        /// </summary>
        public int ExecuteCommand()
        {
            var dialect = _client.Dialect;
            string table = dialect.Quote(_info.TableName);
            // A null list means a delete by condition; with entities, conditions added by Where
            // are not applied.
            if (_entities == null)
            {
                string where = _where.Count > 0 ? " WHERE " + string.Join(" AND ", _where) : "";
                return _client.ExecuteNonQuery($"DELETE FROM {table}{where}", _parameters);
            }
            _info.CheckPrimaryKey();
            int count = 0;
            foreach (var entity in _entities)
            {
                // Each entity gets its own parameters and its own statement, so every delete
                // starts again at @p0.
                var parameters = new SqlParameters();
                string where = string.Join(" AND ", _info.PrimaryKeys
                    .Select(c => $"{dialect.Quote(c.Name)} = {parameters.Add(c.Property.GetValue(entity))}"));
                // Statements run one by one and join a transaction only if the caller opened one
                // with UseTran; the total counts the deleted rows.
                count += _client.ExecuteNonQuery($"DELETE FROM {table} WHERE {where}", parameters);
            }
            return count;
        }
    }
}
