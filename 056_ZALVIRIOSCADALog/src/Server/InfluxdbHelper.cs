/*
 * Writes log entries to InfluxDB 1.x and queries them back, each request a blocking POST through
 * one shared HttpClient. InsertRange turns entries into line-protocol lines by reflection through
 * ToLine, FieldValue and Escape, and posts them to /write. The database, retention and query calls
 * post InfluxQL to /query. Send adds the credentials, throws on a non-success status and parses
 * the JSON answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.Log.Entry;

namespace ZALVIRIO.SCADA.Log.Server
{
    /// <summary>
    /// InfluxDB 1.x over its HTTP API. An entry is written as one point: its DbColumn(IsPrimaryKey)
    /// time is the point's time, DbColumn(IsIndex) properties are tags, the other stored
    /// properties fields; empty values are left out.
    /// </summary>
    public class InfluxdbHelper
    {
        private static readonly HttpClient Client = new HttpClient();
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string _server;
        private readonly string _dbName;
        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// The server is given as http://host:port; without a scheme http is taken.
        /// </summary>
        public InfluxdbHelper(string server, string dbName, string userName, string password)
        {
            _server = (server.Contains("://") ? server : "http://" + server).TrimEnd('/');
            _dbName = dbName;
            _userName = userName;
            _password = password;
        }

        public void EnsureDataBaseExists(string dbName)
        {
            Send("/query", new Dictionary<string, string> { { "q", $"CREATE DATABASE \"{dbName}\"" } });
        }

        /// <summary>
        /// Sets how long the default policy keeps points; 0 hours keeps them for ever.
        /// </summary>
        public void AlterRetentionPolicies(int hours)
        {
            // For example 720 hours gives DURATION 720h, and 0 or a negative count gives INF.
            Send("/query", new Dictionary<string, string> { { "q", $"ALTER RETENTION POLICY \"autogen\" ON \"{_dbName}\" DURATION {(hours > 0 ? hours + "h" : "INF")} DEFAULT" } });
        }

        /// <summary>
        /// False when the server refused or could not be reached.
        /// </summary>
        public bool InsertRange(BaseLogEntry[] items, string measurement)
        {
            try
            {
                // Entries with no field give null and are dropped, and the rest are joined one
                // point per line.
                var lines = items.Select(item => ToLine(item, measurement)).Where(line => line != null);
                Send("/write?precision=ns&db=" + Uri.EscapeDataString(_dbName), null, string.Join("\n", lines));
                return true;
            }
            catch (Exception)
            {
                // Any failure, from reflection or from the request, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// The rows of every series the query gives, each a column name to value map; a refused
        /// query throws.
        /// </summary>
        public object Query(string influxQl)
        {
            var result = Send("/query", new Dictionary<string, string> { { "db", _dbName }, { "q", influxQl } });
            var rows = new List<Dictionary<string, object>>();
            foreach (var statement in result["results"] ?? new JArray())
            {
                if (statement["error"] != null)
                    throw new InvalidOperationException(statement["error"].ToString());
                foreach (var series in statement["series"] ?? new JArray())
                {
                    var columns = series["columns"].Select(c => c.ToString()).ToList();
                    foreach (var values in series["values"] ?? new JArray())
                    {
                        // Names and values are paired by position, so columns [time, msg] with
                        // values [t, "x"] give {time: t, msg: "x"}.
                        rows.Add(columns.Select((c, i) => new KeyValuePair<string, object>(c, values[i].ToObject<object>())).ToDictionary(p => p.Key, p => p.Value));
                    }
                }
            }
            return rows;
        }

        private JObject Send(string path, Dictionary<string, string> form, string body = null)
        {
            var content = form != null ? (HttpContent)new FormUrlEncodedContent(form) : new StringContent(body, Encoding.UTF8);
            // The user and password go as u and p query parameters. They are joined with & when
            // the path already has a query, as /write does, and with ? otherwise; no user name
            // sends none.
            string auth = string.IsNullOrEmpty(_userName) ? "" : $"{(path.Contains("?") ? "&" : "?")}u={Uri.EscapeDataString(_userName)}&p={Uri.EscapeDataString(_password ?? "")}";
            using (var response = Client.PostAsync(_server + path + auth, content).GetAwaiter().GetResult())
            {
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException($"{(int)response.StatusCode} {text}");
                // An empty answer body gives an empty object rather than a parse error.
                return string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            }
        }

        private static string ToLine(object item, string measurement)
        {
            var tags = new StringBuilder();
            var fields = new List<string>();
            long time = 0;
            foreach (var p in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = p.GetCustomAttribute<DbColumnAttribute>(true) ?? new DbColumnAttribute();
                // Ignored properties and indexers are treated as empty, because GetValue cannot
                // read an indexer without an index. Null and empty-string values are skipped, so
                // they become neither tag nor field.
                object value = column.IsIgnore || p.GetIndexParameters().Length > 0 ? null : p.GetValue(item);
                if (value == null || value as string == "")
                    continue;
                if (column.IsPrimaryKey && value is DateTime timeStamp)
                    time = (timeStamp.ToUniversalTime() - Epoch).Ticks * 100;
                else if (column.IsIndex)
                    tags.Append(',').Append(Escape(p.Name)).Append('=').Append(Escape(Convert.ToString(value, CultureInfo.InvariantCulture)));
                else
                    fields.Add(Escape(p.Name) + "=" + FieldValue(value));
            }
            // A line needs at least one field, so an entry with only a time and tags yields null.
            if (fields.Count == 0)
                return null;
            // The result has the form m,tag=a f=1i 1000000000: the measurement with its tags, a
            // space, the fields, a space, the time.
            return $"{Escape(measurement)}{tags} {string.Join(",", fields)} {time}";
        }

        private static string FieldValue(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case int _:
                case long _:
                // Integer types take the i suffix, so 5 becomes 5i; other types, such as byte,
                // reach the default case and are written as quoted strings.
                case short _: return Convert.ToString(value, CultureInfo.InvariantCulture) + "i";
                case double _:
                case float _:
                case decimal _: return Convert.ToString(value, CultureInfo.InvariantCulture);
                case DateTime d: return "\"" + d.ToUniversalTime().ToString("o") + "\"";
                // Backslashes and quotes are escaped so the value stays one string field: a"b
                // becomes "a\"b".
                default: return "\"" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
        }

        /// <summary>
        /// Commas, equal signs and spaces are escaped in names and tag values.
        /// </summary>
        private static string Escape(string text)
        {
            // Backslashes are doubled first, so the ones added afterwards are not doubled again:
            // "a b,c" becomes "a\ b\,c".
            return text.Replace("\\", "\\\\").Replace(",", "\\,").Replace("=", "\\=").Replace(" ", "\\ ").Replace("\n", "\\n");
        }
    }
}
