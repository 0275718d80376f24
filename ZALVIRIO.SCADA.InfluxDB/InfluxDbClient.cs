using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.InfluxDB.Entities;

namespace ZALVIRIO.SCADA.InfluxDB
{
    /// <summary>
    /// InfluxDB 1.x 客户端（HTTP 接口）：库、测量、字段、保留策略、连续查询与写入。
    /// A statement the server refuses throws InvalidOperationException with its message.
    /// </summary>
    public class InfluxDbClient : IDBClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly InfluxDbConnectionConfig _config;

        /// <summary>
        /// ServerName is http://host:port; without a scheme http is taken.
        /// </summary>
        public InfluxDbClient(InfluxDbConnectionConfig config)
        {
            _config = config;
        }

        public bool TestConnect(out string msg)
        {
            msg = null;
            try
            {
                Send(HttpMethod.Get, "/ping", null, null);
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        public List<string> ShowDatabases()
        {
            return Column("SHOW DATABASES", null, "name");
        }

        public bool CreateDatabase(string dbName)
        {
            Query($"CREATE DATABASE {Id(dbName)}", null);
            return true;
        }

        /// <summary>
        /// InfluxDB lists its databases by its own statement; the query is not used.
        /// </summary>
        public List<string> ShowDatabases(string sql)
        {
            return ShowDatabases();
        }

        /// <summary>
        /// The measurements of the database (InfluxDB has no views).
        /// </summary>
        public List<string> ShowTables(string dbName, bool includeViews)
        {
            return ShowMeasurements(dbName);
        }

        public List<string> ShowMeasurements(string dbName)
        {
            return Column($"SHOW MEASUREMENTS ON {Id(dbName)}", dbName, "name");
        }

        /// <summary>
        /// The field keys of the measurement under the retention policy.
        /// </summary>
        public List<string> ShowFields(string dbName, string measurement, string rpName)
        {
            return Column($"SHOW FIELD KEYS ON {Id(dbName)} FROM {Id(rpName)}.{Id(measurement)}", dbName, "fieldKey");
        }

        public List<string> ShowTags(string dbName, string measurement)
        {
            return Column($"SHOW TAG KEYS ON {Id(dbName)} FROM {Id(measurement)}", dbName, "tagKey");
        }

        public List<RetentionPolicy> GetRetentionPolicies(string dbName)
        {
            var policies = new List<RetentionPolicy>();
            foreach (var series in Query($"SHOW RETENTION POLICIES ON {Id(dbName)}", dbName))
            {
                var columns = series["columns"].Select(c => c.ToString()).ToList();
                foreach (var row in series["values"] ?? new JArray())
                {
                    policies.Add(new RetentionPolicy { Name = row[columns.IndexOf("name")].ToString(), Duration = row[columns.IndexOf("duration")].ToString() });
                }
            }
            return policies;
        }

        public List<string> GetRetentionPoliciesName(string dbName)
        {
            return GetRetentionPolicies(dbName).Select(rp => rp.Name).ToList();
        }

        /// <summary>
        /// Replication 1, shard group length as the database would choose for the duration.
        /// </summary>
        public bool CreateRetentionPolicy(string dbName, RetentionPolicy retentionPolicy)
        {
            string shard = RetentionPolicy.GetShardGroupDuration(RetentionPolicy.ConvertDurationToHours(retentionPolicy.Duration));
            Query($"CREATE RETENTION POLICY {Id(retentionPolicy.Name)} ON {Id(dbName)} DURATION {retentionPolicy.Duration} REPLICATION 1 SHARD DURATION {shard}", dbName);
            return true;
        }

        public bool AlterRetentionPolicy(string rpName, string dbName, string duration, string shardDuration, int replication, bool isDefault)
        {
            Query($"ALTER RETENTION POLICY {Id(rpName)} ON {Id(dbName)} DURATION {duration} REPLICATION {replication} SHARD DURATION {shardDuration}{(isDefault ? " DEFAULT" : "")}", dbName);
            return true;
        }

        public bool DropRetentionPolicy(string dbName, string rpName)
        {
            Query($"DROP RETENTION POLICY {Id(rpName)} ON {Id(dbName)}", dbName);
            return true;
        }

        /// <summary>
        /// The CREATE CONTINUOUS QUERY statement of the rule: on the source database, RESAMPLE EVERY
        /// and FOR when Resample is set, selecting AggregateFuns from the source measurement under
        /// its retention policy into the target one, grouped by the group interval and Tagslist.
        /// An empty retention policy name means the database's default policy.
        /// </summary>
        public string GetContinuousQuery(QueryRuleConfig config)
        {
            string resample = config.Resample ? $" RESAMPLE EVERY {config.EveryInterval} FOR {config.ForInterval}" : "";
            string groupBy = "time(" + config.GroupInterval + ")" + string.Concat((config.Tagslist ?? new List<string>()).Select(t => "," + t));
            return $"CREATE CONTINUOUS QUERY {Id(config.Name)} ON {Id(config.SrcDbName)}{resample} BEGIN SELECT {config.AggregateFuns}"
                + $" INTO {Id(config.DesDbName)}.{Id(config.RetentionPolicyName)}.{Id(config.DestinationMearsuremnt)}"
                + $" FROM {Id(config.SrcDbName)}.{Id(config.SourceRetentionPolicyName)}.{Id(config.SourceMearsuremnt)}"
                + $" GROUP BY {groupBy} fill({config.FillType}) END";
        }

        /// <summary>
        /// Replaces the continuous query of the rule's name; false with the server's message when
        /// the new one is refused.
        /// </summary>
        public bool CreateOrUpdateQueryRule(QueryRuleConfig config, out string error)
        {
            error = null;
            try
            {
                var existing = Query("SHOW CONTINUOUS QUERIES", null).Where(series => series["name"]?.ToString() == config.SrcDbName)
                    .SelectMany(series => series["values"] ?? new JArray()).Select(row => row[0].ToString());
                if (existing.Contains(config.Name))
                {
                    Query($"DROP CONTINUOUS QUERY {Id(config.Name)} ON {Id(config.SrcDbName)}", config.SrcDbName);
                }
                Query(GetContinuousQuery(config), config.SrcDbName);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes points in line protocol with millisecond times, under the retention policy when
        /// one is given.
        /// </summary>
        public void Write(string dbName, string rpName, string lines)
        {
            string path = "/write?precision=ms&db=" + Uri.EscapeDataString(dbName)
                + (string.IsNullOrEmpty(rpName) ? "" : "&rp=" + Uri.EscapeDataString(rpName));
            Send(HttpMethod.Post, path, null, lines);
        }

        /// <summary>
        /// The series of the statement's result; the statement's $name values are the members of
        /// parameters, when given.
        /// </summary>
        public List<JToken> Query(string influxQl, string dbName, object parameters = null)
        {
            var form = new Dictionary<string, string> { { "q", influxQl } };
            if (!string.IsNullOrEmpty(dbName))
                form["db"] = dbName;
            if (parameters != null)
                form["params"] = JObject.FromObject(parameters).ToString(Newtonsoft.Json.Formatting.None);
            var result = Send(HttpMethod.Post, "/query", form, null);
            var series = new List<JToken>();
            foreach (var statement in result?["results"] ?? new JArray())
            {
                if (statement["error"] != null)
                    throw new InvalidOperationException(statement["error"].ToString());
                series.AddRange(statement["series"] ?? new JArray());
            }
            return series;
        }

        private List<string> Column(string influxQl, string dbName, string column)
        {
            var values = new List<string>();
            foreach (var series in Query(influxQl, dbName))
            {
                int index = series["columns"].Select(c => c.ToString()).ToList().IndexOf(column);
                values.AddRange((series["values"] ?? new JArray()).Select(row => row[index].ToString()));
            }
            return values;
        }

        private JObject Send(HttpMethod method, string path, Dictionary<string, string> form, string body)
        {
            string server = _config.ServerName ?? "";
            server = (server.Contains("://") ? server : "http://" + server).TrimEnd('/');
            form = form ?? new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(_config.UserName))
            {
                form["u"] = _config.UserName;
                form["p"] = _config.Password;
            }
            string uri = server + path;
            using (var request = new HttpRequestMessage(method, uri))
            using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(_config.Timeout > 0 ? _config.Timeout : 30)))
            {
                if (body != null)
                {
                    request.RequestUri = new Uri(uri + (form.Count > 0 ? "&" + new FormUrlEncodedContent(form).ReadAsStringAsync().Result : ""));
                    request.Content = new StringContent(body);
                }
                else if (method == HttpMethod.Post)
                {
                    request.Content = new FormUrlEncodedContent(form);
                }
                using (var response = Http.SendAsync(request, cancel.Token).Result)
                {
                    string text = response.Content.ReadAsStringAsync().Result;
                    JObject json = string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
                    if (!response.IsSuccessStatusCode)
                        throw new InvalidOperationException(json?["error"]?.ToString() ?? response.StatusCode.ToString());
                    return json;
                }
            }
        }

        /// <summary>
        /// A quoted identifier; nothing for an empty name (the default retention policy).
        /// </summary>
        private static string Id(string name)
        {
            return string.IsNullOrEmpty(name) ? "" : "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
