/*
 * Stores and aggregates tag history in either a relational database or InfluxDB, behind one
 * abstract interface that Create picks from the database configuration. Writers call Write with a
 * tag's value and time, and the shared helpers turn times into Unix milliseconds and values into
 * either a number or text. The SQL store creates each measurement's table on first use and builds
 * aggregation queries by bucketing its millisecond time column; Aggregate and Replace also let a
 * rule copy aggregated rows into another table. The InfluxDB store writes line protocol into the
 * configured database and retention policy and leaves bucketing to the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Database.Sugar;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.SqlSugar;
using DbType = ZALVIRIO.SCADA.SqlSugar.DbType;

namespace ZALVIRIO.SCADA.HDA.Server
{
    /// <summary>
    /// 历史库：一条记录为时间（Unix 毫秒）、变量全名 TagName、数值 Value（布尔记为 1/0）或文本 Text
    /// </summary>
    public abstract class HistoryStore
    {
        /// <summary>
        /// InfluxDB for an InfluxDB connection, else a relational database; null without a connection.
        /// </summary>
        public static HistoryStore Create(DatabaseConfig config)
        {
            if (config?.Config is InfluxDbConnectionConfig influx)
                return new InfluxHistoryStore(influx, config.DatabaseStrategies);
            return config?.Config == null ? null : new SqlHistoryStore(config.Config);
        }

        /// <summary>
        /// A key keeps records of one tag at one time apart (on InfluxDB one more tag of the point).
        /// </summary>
        public abstract void Write(string measurement, string tagName, object value, DateTime time, string key = null);

        /// <summary>
        /// The Text of the measurement's records in [from, to], oldest first.
        /// </summary>
        public abstract List<string> Read(string measurement, DateTime from, DateTime to);

        /// <summary>
        /// The tag's numbers in [from, to) aggregated by method per interval (aligned to whole
        /// intervals since 1970, the point's time its start), oldest first; an interval without
        /// records gives no point.
        /// </summary>
        public abstract List<HistoryPoint> Query(string measurement, string tagName, AggregationMethod method, Interval interval, DateTime from, DateTime to);

        public static long ToUnixMs(DateTime time)
        {
            // ToUniversalTime treats Unspecified times as local and keeps UTC times, so 1970-01-01
            // 00:00:01 UTC gives 1000.
            return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Numbers and booleans as a double, anything else null.
        /// </summary>
        public static double? ToNumber(object value)
        {
            // Checked before IConvertible because bool implements it too.
            if (value is bool b)
                return b ? 1 : 0;
            // Numeric strings stay text: "12" is stored in Text, not Value. Enums are IConvertible
            // and become their underlying number, and null gives null.
            if (value is IConvertible && !(value is string) && !(value is DateTime) && !(value is char))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return null;
        }
    }

    /// <summary>
    /// 关系数据库（Sqlite、MySql、SqlServer、PostgreSQL）：每个测量一张表，首次写入时建表
    /// </summary>
    public class SqlHistoryStore : HistoryStore
    {
        private readonly DbType _dbType;
        private readonly SqlSugarClient _client;
        /// <summary>
        /// Holds the names of tables known to exist, filled by EnsureTable. It is also the lock
        /// that serializes table creation and every write of this store.
        /// </summary>
        private readonly HashSet<string> _tables = new HashSet<string>();

        public SqlHistoryStore(IConnectionConfig config)
        {
            // A missing DbType falls back to Sqlite. The name is matched ignoring case, and a name
            // that is not a DbType member makes Enum.Parse throw.
            _dbType = (DbType)Enum.Parse(typeof(DbType), config.DbType?.DbName ?? nameof(DbType.Sqlite), true);
            _client = new SqlSugarClient(SugarConnection.Create(_dbType, config.ServerName, config.DatabaseName, config.UserName, config.Password));
        }

        public override void Write(string measurement, string tagName, object value, DateTime time, string key = null)
        {
            // The insert stays inside the lock together with table creation, so writes through one
            // store never run at the same time.
            lock (_tables)
            {
                EnsureHistoryTable(measurement);
                double? number = ToNumber(value);
                // For a non-null value exactly one of Value and Text is filled; a null value
                // leaves both null.
                _client.Ado.ExecuteCommand($"INSERT INTO {Quote(measurement)} ({Quote("time")}, {Quote("TagName")}, {Quote("Value")}, {Quote("Text")}) VALUES (@time, @tag, @value, @text)",
                    new { time = ToUnixMs(time), tag = tagName, value = number, text = number == null ? value?.ToString() : null });
            }
        }

        public override List<string> Read(string measurement, DateTime from, DateTime to)
        {
            lock (_tables)
            {
                EnsureHistoryTable(measurement);
            }
            // Reads every tag of the measurement with both ends inclusive; rows written as numbers
            // have a null Text and appear as null entries.
            return _client.Ado.SqlQuery<string>($"SELECT {Quote("Text")} FROM {Quote(measurement)} WHERE {Quote("time")} >= @from AND {Quote("time")} <= @to ORDER BY {Quote("time")}",
                new { from = ToUnixMs(from), to = ToUnixMs(to) });
        }

        public override List<HistoryPoint> Query(string measurement, string tagName, AggregationMethod method, Interval interval, DateTime from, DateTime to)
        {
            lock (_tables)
            {
                EnsureHistoryTable(measurement);
            }
            // The single aggregation is aliased "Value", so the result has two columns: the bucket
            // start "time" at index 0 and the aggregate at index 1.
            var rule = new QueryRuleConfig { SourceMearsuremnt = measurement, GroupInterval = interval };
            rule.AggregationStuffs.Add(new AggregationStuff { ColumnName = "Value", MethodName = method.ToString(), OtherName = "Value" });
            // Milliseconds are turned back into local time, and rows are sorted here because the
            // GROUP BY query gives no order.
            return Aggregate(rule, ToUnixMs(from), ToUnixMs(to), tagName).Rows.Cast<DataRow>().Select(r => new HistoryPoint
            {
                Time = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(r[0])).LocalDateTime,
                Value = r[1] is DBNull ? null : Convert.ToDouble(r[1], CultureInfo.InvariantCulture)
            }).OrderBy(p => p.Time).ToList();
        }

        /// <summary>
        /// The rule's aggregations of the source measurement's rows in [from, to) (of one TagName
        /// when tagName is given), one row a group interval (its start time in "time") and group
        /// value; an empty interval gives no row. Methods other than those of AggregationMethod are
        /// left out.
        /// </summary>
        public DataTable Aggregate(QueryRuleConfig rule, long from, long to, string tagName = null)
        {
            // A bucket starts at the time minus its remainder by the interval. With a one-minute
            // group (60000 ms), time 125000 falls in bucket 120000.
            long group = (long)rule.GroupInterval.ToTimeSpan().TotalMilliseconds;
            string bucket = $"({Quote("time")} - {Quote("time")} % {group})";
            var groups = GroupColumns(rule).Select(Quote).ToList();
            var functions = new List<string>();
            foreach (var stuff in rule.AggregationStuffs)
            {
                // MethodName must match an AggregationMethod name exactly, because this
                // Enum.TryParse is case-sensitive. Unknown methods and empty columns are skipped,
                // not rejected.
                if (!System.Enum.TryParse(stuff.MethodName, out AggregationMethod method) || string.IsNullOrEmpty(stuff.ColumnName))
                    continue;
                // mean maps to SQL AVG; every other method is sent as its name in upper case.
                string function = method == AggregationMethod.mean ? "AVG" : method.ToString().ToUpperInvariant();
                functions.Add($"{function}({Quote(stuff.ColumnName)}) AS {Quote(Alias(stuff))}");
            }
            // The column order is fixed as time, then the rule's group columns, then the
            // aggregates. Replace relies on this order when it types the columns.
            string select = string.Join(", ", new[] { bucket + " AS " + Quote("time") }.Concat(groups).Concat(functions));
            string groupBy = string.Join(", ", new[] { bucket }.Concat(groups));
            // The range is half-open, unlike Read, so adjacent runs over [a, b) and [b, c) never
            // count a row twice.
            string where = $"{Quote("time")} >= @from AND {Quote("time")} < @to" + (tagName == null ? "" : $" AND {Quote("TagName")} = @tag");
            return _client.Ado.GetDataTable($"SELECT {select} FROM {Quote(rule.SourceMearsuremnt)} WHERE {where} GROUP BY {groupBy}",
                tagName == null ? new { from, to } : new { from, to, tag = tagName });
        }

        /// <summary>
        /// Replaces the rows of the rule's target measurement in [from, to) with the given ones.
        /// </summary>
        public void Replace(QueryRuleConfig rule, DataTable rows, long from, long to)
        {
            string table = rule.DestinationMearsuremnt;
            var columns = rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            var groups = GroupColumns(rule);
            lock (_tables)
            {
                // The first column is taken to be time and skipped, since EnsureTable adds it;
                // group columns become text and the rest double. An existing table is not altered,
                // so its columns must already match.
                EnsureTable(table, columns.Skip(1).Select(c => (c, groups.Contains(c) ? "VARCHAR(255)" : "DOUBLE PRECISION")).ToArray());
                string names = string.Join(", ", columns.Select(Quote));
                // Parameters are named by column position (@p0, @p1, ...), matching the
                // row.ItemArray order below.
                string values = string.Join(", ", columns.Select((c, i) => "@p" + i));
                // The delete and the inserts share one transaction, so the range is replaced as a
                // whole by the given rows.
                _client.Ado.UseTran(() =>
                {
                    _client.Ado.ExecuteCommand($"DELETE FROM {Quote(table)} WHERE {Quote("time")} >= @from AND {Quote("time")} < @to", new { from, to });
                    foreach (DataRow row in rows.Rows)
                    {
                        var parameters = row.ItemArray.Select((v, i) => new KeyValuePair<string, object>("p" + i, v is DBNull ? null : v));
                        _client.Ado.ExecuteCommand($"INSERT INTO {Quote(table)} ({names}) VALUES ({values})", parameters.ToDictionary(p => p.Key, p => p.Value));
                    }
                });
            }
        }

        private static List<string> GroupColumns(QueryRuleConfig rule)
        {
            // Tags " a, b,,c" gives [a, b, c]; null gives no group columns.
            return (rule.Tags ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
        }

        private static string Alias(AggregationStuff stuff)
        {
            // Without OtherName the output column is named ColumnName_MethodName, for example
            // Value_mean.
            return string.IsNullOrEmpty(stuff.OtherName) ? stuff.ColumnName + "_" + stuff.MethodName : stuff.OtherName;
        }

        private void EnsureHistoryTable(string measurement)
        {
            EnsureTable(measurement, ("TagName", "VARCHAR(255)"), ("Value", "DOUBLE PRECISION"), ("Text", "TEXT"));
        }

        /// <summary>
        /// Creates the table with "time" and the given columns when it is missing.
        /// </summary>
        private void EnsureTable(string table, params (string name, string type)[] columns)
        {
            // The set is updated only after the CREATE succeeds, so a failed creation is tried
            // again on the next call.
            if (_tables.Contains(table))
                return;
            string body = $"{Quote(table)} ({Quote("time")} BIGINT NOT NULL{string.Concat(columns.Select(c => ", " + Quote(c.name) + " " + c.type))})";
            // SQL Server gets an OBJECT_ID check on the bare table name instead of CREATE TABLE IF
            // NOT EXISTS, which the other dialects use.
            if (_dbType == DbType.SqlServer)
                _client.Ado.ExecuteCommand($"IF OBJECT_ID(@table, N'U') IS NULL CREATE TABLE {body}", new { table });
            else
                _client.Ado.ExecuteCommand($"CREATE TABLE IF NOT EXISTS {body}");
            _tables.Add(table);
        }

        private string Quote(string name)
        {
            // Each dialect doubles its own closing quote inside the name; for MySql, a`b becomes
            // `a``b`.
            switch (_dbType)
            {
                case DbType.MySql: return "`" + name.Replace("`", "``") + "`";
                case DbType.SqlServer: return "[" + name.Replace("]", "]]") + "]";
                default: return "\"" + name.Replace("\"", "\"\"") + "\"";
            }
        }
    }

    /// <summary>
    /// InfluxDB：TagName 为标签，Value 或 Text 为字段；写入数据库配置的库，以及存储策略的保留策略
    /// （没有时按过期时间（天，0 为永久）新建）
    /// </summary>
    public class InfluxHistoryStore : HistoryStore
    {
        private readonly InfluxDbClient _client;
        private readonly string _dbName;
        private readonly string _rpName;

        public InfluxHistoryStore(InfluxDbConnectionConfig config, DatabaseStrategies strategies)
        {
            _client = new InfluxDbClient(config);
            _dbName = config.DatabaseName;
            // Without strategies or a policy name, _rpName stays null and no retention policy is
            // created.
            _rpName = strategies?.RpName;
            _client.CreateDatabase(_dbName);
            // An existing policy with that name is reused as it is; its duration is not changed.
            if (!string.IsNullOrEmpty(_rpName) && !_client.GetRetentionPoliciesName(_dbName).Contains(_rpName))
            {
                int days = strategies.ExpirationTime;
                // ExpirationTime 30 gives the duration "30d"; 0 or less gives "INF", which keeps
                // data forever.
                _client.CreateRetentionPolicy(_dbName, new RetentionPolicy { Name = _rpName, Duration = days > 0 ? days + "d" : "INF" });
            }
        }

        public override void Write(string measurement, string tagName, object value, DateTime time, string key = null)
        {
            double? number = ToNumber(value);
            // Numbers are written in round-trip format with no i suffix, so Value is always a
            // float field. Text is quoted, with backslashes and double quotes escaped.
            string field = number != null
                ? "Value=" + number.Value.ToString("R", CultureInfo.InvariantCulture)
                : "Text=\"" + (value?.ToString() ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            // Measurement "m 1", tag "a=b" and value 2.5 give "m\ 1,TagName=a\=b Value=2.5"
            // followed by the milliseconds. The optional key becomes a second tag named Key.
            _client.Write(_dbName, _rpName, $"{Escape(measurement, false)},TagName={Escape(tagName, true)}{(key == null ? "" : ",Key=" + Escape(key, true))} {field} {ToUnixMs(time)}");
        }

        public override List<string> Read(string measurement, DateTime from, DateTime to)
        {
            // Millisecond bounds are multiplied by 1,000,000 because InfluxQL compares integer
            // times in nanoseconds. Both ends are inclusive and every tag is read.
            return _client.Query($"SELECT \"Text\" FROM {InfluxDbClient.Id(_dbName)}.{InfluxDbClient.Id(_rpName)}.{InfluxDbClient.Id(measurement)} WHERE time >= $from AND time <= $to", _dbName,
                new { from = ToUnixMs(from) * 1000000, to = ToUnixMs(to) * 1000000 }).SelectMany(s => s["values"]).Select(row => (string)row[1]).ToList();
        }

        public override List<HistoryPoint> Query(string measurement, string tagName, AggregationMethod method, Interval interval, DateTime from, DateTime to)
        {
            string source = $"{InfluxDbClient.Id(_dbName)}.{InfluxDbClient.Id(_rpName)}.{InfluxDbClient.Id(measurement)}";
            // InfluxDB aligns GROUP BY time buckets to the epoch, and fill(none) drops empty
            // buckets, which matches the SQL store's bucketing. The method name is used directly
            // as the InfluxQL function.
            var series = _client.Query($"SELECT {method}(\"Value\") FROM {source} WHERE \"TagName\" = $tag AND time >= $from AND time < $to GROUP BY time({(long)interval.ToTimeSpan().TotalMilliseconds}ms) fill(none)",
                _dbName, new { tag = tagName, from = ToUnixMs(from) * 1000000, to = ToUnixMs(to) * 1000000 });
            // Column 0 of each row is the bucket start and column 1 the aggregate.
            return series.SelectMany(s => s["values"]).Select(row => new HistoryPoint { Time = ((DateTime)row[0]).ToLocalTime(), Value = (double?)row[1] }).ToList();
        }

        private static string Escape(string text, bool isTag)
        {
            // Commas and spaces are escaped in measurements and tags, equals signs only in tags,
            // as line protocol requires.
            text = text.Replace(",", "\\,").Replace(" ", "\\ ");
            return isTag ? text.Replace("=", "\\=") : text;
        }
    }

    /// <summary>
    /// 历史曲线的一个点：时间间隔的起点与其聚合值
    /// </summary>
    public class HistoryPoint
    {
        public DateTime Time { get; set; }

        public double? Value { get; set; }
    }
}
