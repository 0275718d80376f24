/*
 * Exercises the history module end to end and in parts. First, a project made of a tag module and
 * a history module records tag changes into a SQLite file, and a scheduled aggregation writes
 * per-second totals. Next, the recorded values of a tag are queried back over HTTP through the
 * proxy fixture, once from SQLite and once from InfluxDB. The remaining tests check the SQL
 * store's bucketing and range replacement, the continuous-query text and duration helpers,
 * InfluxDB policies and queries against a local server, and the per-module data-source rules.
 * Tests sharing the "ServerHost" collection never run in parallel, so they take turns with the one
 * server host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.DataHelper.Enums;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.HDA.Manager;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.HDA.Server;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.SqlSugar;
using DbType = ZALVIRIO.SCADA.SqlSugar.DbType;

namespace Tests
{
    /// <summary>The history module run by a project on the tags of its tag module, then the aggregation and query rules.</summary>
    [Collection("ServerHost")]
    public class HDATests : IClassFixture<APIProxyFixture>
    {
        /// <summary>
        /// Assembly-qualified type name used to load the history module, both in the project built
        /// through CreateProject and in the project file the trend test writes by hand.
        /// </summary>
        private const string RunType = "ZALVIRIO.SCADA.HDA.HDAServer,ZALVIRIO.SCADA.HDA.dll";

        /// <summary>
        /// Shared by all tests of the class through IClassFixture; only the trend test sends
        /// requests through its client.
        /// </summary>
        private readonly APIProxyFixture _proxy;

        public HDATests(APIProxyFixture proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// A SQLite database config. The file path goes in ServerName, and a default
        /// DatabaseStrategies instance is set.
        /// </summary>
        private static DatabaseConfig Sqlite(string file) => new DatabaseConfig { Config = new CustConfig { ServerName = file }, DatabaseStrategies = new DatabaseStrategies() };

        /// <summary>
        /// Reads a table straight from the SQLite file through SqlSugar's Ado layer, independently
        /// of the history code. Each row is flattened to its values joined by "|". For example, the
        /// row (Tag.T1, 10) becomes "Tag.T1|10", so whole result sets compare as string lists.
        /// </summary>
        private static List<string> Rows(string file, string sql) =>
            new SqlSugarClient(new ConnectionConfig { DbType = DbType.Sqlite, ConnectionString = "Data Source=" + file }).Ado.GetDataTable(sql)
                .Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();

        private static Interval Span(int duration, AggregateTimeUnit unit) => new Interval { Duration = duration, AggregateTimeUnit = unit };

        /// <summary>
        /// Source and target use the same database, and grouping is by the TagName tag. Each method
        /// name becomes one aggregation of Value into the column "Value_" + method, so "max" gives
        /// Value_max.
        /// </summary>
        private static QueryRuleConfig Rule(DatabaseConfig db, string source, string target, params string[] methods)
        {
            var rule = new QueryRuleConfig { Name = "PerSecond", SrcDbConfig = db, DesDbConfig = db, SourceMearsuremnt = source, DestinationMearsuremnt = target, Tags = "TagName" };
            rule.AggregationStuffs.AddRange(methods.Select(m => new AggregationStuff { ColumnName = "Value", MethodName = m, OtherName = "Value_" + m }));
            return rule;
        }

        [Fact]
        public void Project_records_tag_history_to_sqlite_and_aggregates_it_by_interval()
        {
            // Each run gets its own temporary folder, so the database and project files start
            // empty. The finally block deletes the folder again.
            var dir = Directory.CreateTempSubdirectory("hda").FullName;
            var db = Path.Combine(dir, "History.db");
            var projectFile = Path.Combine(dir, "P.sproj");
            // The host is process-wide. It is closed in finally even when an assertion fails, so
            // the next test in the collection can load its own project.
            var host = ServerHostManager.GetServerHost();
            try
            {
                // The history data source added below names its source module "TagServer", so that
                // module name has to match here.
                Assert.True(host.CreateProject("P", "", projectFile, new List<ModuleInfo> { new ModuleInfo { Name = "TagServer", FileName = "Modules/TagInfo.scfg", RunType = "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll" },
                    new ModuleInfo { Name = "HDA", FileName = "Modules/HDA.scfg", RunType = RunType } }));
                // The tags, what the tag view registers and the aggregation view saves.
                var tags = (ZALVIRIO.SCADA.Tag.TagServer)host.Project.PlugIns["TagServer"];
                // T1 has no range. T2 gets the range 0..100 because its dead zone of 10 is taken
                // as a share of that range.
                tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T1" });
                tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T2", MaxValue = 100.0, MinValue = 0.0 });
                Assert.True(tags.Save());
                var hda = (HDAServer)host.Project.PlugIns["HDA"];
                // Keys are "Tag." plus the tag name, the same keys the tags have in
                // project.Objects after Init.
                var settings = new[]
                {
                    KeyValuePair.Create("Tag.T1", new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemand }),
                    KeyValuePair.Create("Tag.T2", new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemand, DeadZone = 10 })
                };
                // The last argument is true. With false, as in the last test, the module file is
                // not written.
                Assert.True(HDAConfigHelper.AddDataSource(HDAConfigHelper.CreateNewDataSource(settings, "TagServer", Sqlite(db)), hda, true));
                var rule = Rule(Sqlite(db), "TagServer", "TagServerPerSecond", "count", "sum", "max");
                // Values are grouped into 1 s buckets. With Resample set, the query re-runs every
                // 200 ms over the last minute, so the polling loop below sees final totals well
                // inside its time limit.
                rule.GroupInterval = Span(1, AggregateTimeUnit.s);
                rule.Resample = true;
                rule.EveryInterval = Span(200, AggregateTimeUnit.ms);
                rule.ForInterval = Span(1, AggregateTimeUnit.m);
                hda.HDAConfig.DataAggregationSource.DataAggregations.Add(new DataAggregation { Name = "PerSecond", QueryRuleConfig = rule });
                Assert.True(hda.Save());
                // Closing and reloading makes the checks below read the configuration from disk,
                // not the objects built above.
                host.CloseProject();

                Assert.True(host.LoadProject(projectFile));
                var project = host.Project;
                var saved = ((HDAServer)project.PlugIns["HDA"]).HDAConfig;
                Assert.Equal(10, saved.DataSources.Single().TagSettings["Tag.T2"].DeadZone);
                Assert.Equal(db, saved.DataSources[0].DatabaseConfig.Config.ServerName);
                Assert.Equal(200, saved.DataAggregationSource.DataAggregations["PerSecond"].QueryRuleConfig.EveryInterval.Duration);
                // The tag objects are looked up only after Init.
                Assert.True(project.Init());
                var t1 = (ITag)project.Objects["Tag.T1"];
                var t2 = (ITag)project.Objects["Tag.T2"];
                Assert.True(project.Start());

                foreach (var value in new[] { 10.0, 20.0, 30.0, 30.0 })
                    t1.Value = value; // the repeated value is not recorded
                foreach (var value in new[] { 50.0, 55.0, 70.0 })
                    t2.Value = value; // 55 is within 10 % of the range 0..100
                // Rows are ordered by rowid, which is insertion order. Start writes both tags' 0,
                // then T1 adds 10, 20, 30 with the second 30 dropped. For T2, 55 differs from the
                // last recorded 50 by 5, below 10% of 100, so it is dropped. 70 differs from 50 by
                // 20, so it is kept. The rows are read right after the writes, with no wait.
                Assert.Equal(new[] { "Tag.T1|0", "Tag.T2|0", "Tag.T1|10", "Tag.T1|20", "Tag.T1|30", "Tag.T2|50", "Tag.T2|70" }, // the values at the start first
                    Rows(db, "SELECT \"TagName\", \"Value\" FROM \"TagServer\" ORDER BY rowid"));

                // A tag's values can fall into several one-second buckets, so counts and sums are
                // added across buckets and the maximum is taken across them. T1: 0, 10, 20, 30
                // gives 4, 60 and 30. T2: 0, 50, 70 gives 3, 120 and 70.
                const string totals = "SELECT \"TagName\", SUM(\"Value_count\"), SUM(\"Value_sum\"), MAX(\"Value_max\") FROM \"TagServerPerSecond\" GROUP BY \"TagName\" ORDER BY \"TagName\"";
                var expected = new[] { "Tag.T1|4|60|30", "Tag.T2|3|120|70" };
                List<string> aggregated = null;
                // Polls up to 50 times at 100 ms intervals, about 5 s in total, until the totals
                // match. aggregated stays null until the first read succeeds.
                for (int i = 0; i < 50 && !expected.SequenceEqual(aggregated ?? new List<string>()); i++)
                {
                    Thread.Sleep(100);
                    try { aggregated = Rows(db, totals); } catch (Exception) { } // the table comes with the first run
                }
                Assert.Equal(expected, aggregated);

                // After Stop a tag change is no longer recorded, so the count stays at the 7 rows
                // checked above.
                Assert.True(project.Stop());
                t1.Value = 99.0;
                Assert.Equal(7, Rows(db, "SELECT 1 FROM \"TagServer\"").Count);
            }
            finally
            {
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task History_trend_through_the_api_proxy_gives_a_tags_recorded_values_by_interval(bool onInfluxDb)
        {
            var dir = Directory.CreateTempSubdirectory("hda").FullName;
            var host = ServerHostManager.GetServerHost();
            // The database is dropped before and after the run, so no points from an earlier run
            // reach the queries. This happens in the SQLite case too, so both cases contact the
            // local InfluxDB server.
            var influx = new InfluxDbClient(new InfluxDbConnectionConfig { ServerName = "http://127.0.0.1:8086", DatabaseName = "hdatrend" });
            influx.Query("DROP DATABASE hdatrend", null);
            try
            {
                var tags = new ZALVIRIO.SCADA.Tag.TagServer();
                var line = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "Line1" };
                // The tag inside group Line1 is addressed as Tag.Line1.T1. Its InitValue of 1.5 is
                // the start value that the mean query below finds.
                line.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T1", InitValue = 1.5 });
                tags.RootTagGroup.TagGroups.Add(line);
                tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
                var hda = new HDAServer();
                // Loading a path that has no file yet gives a fresh configuration, as the last
                // test checks.
                hda.Load(Path.Combine(dir, "Modules", "HDA.scfg"));
                var db = onInfluxDb ? new DatabaseConfig { Config = new InfluxDbConnectionConfig { ServerName = "http://127.0.0.1:8086", DatabaseName = "hdatrend" } } : Sqlite(Path.Combine(dir, "History.db"));
                var everyUpdate = new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemandWithConsistentOnChange };
                Assert.True(HDAConfigHelper.AddDataSource(HDAConfigHelper.CreateNewDataSource(new[] { KeyValuePair.Create("Tag.Line1.T1", everyUpdate) }, "TagServer", db), hda, true));
                var dataService = new DataServer();
                dataService.Load(Path.Combine(dir, "Modules", "DataService.scfg"));
                var port = DataServiceTests.FreePort();
                // The Web API link listens on a free port. The proxy route below forwards every
                // request to that port.
                dataService.DataLinkGroup.DataLinks.OfType<WebApiLink>().Single().LinkConfig = new WebApiConfig { Enable = true, Port = port };
                Assert.True(dataService.Save());
                // The project file is written by hand. The backslashes in the module paths are
                // escaped twice, once for C# and once for JSON.
                File.WriteAllText(Path.Combine(dir, "Demo.sproj"), "{\"Name\":\"Demo\",\"Modules\":["
                    + "{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"},"
                    + "{\"Name\":\"HDA\",\"RunType\":\"" + RunType + "\",\"FileName\":\"Modules\\\\HDA.scfg\"},"
                    + "{\"Name\":\"DataService\",\"RunType\":\"ZALVIRIO.SCADA.DataService.DataServer,ZALVIRIO.SCADA.DataService.dll\",\"FileName\":\"Modules\\\\DataService.scfg\"}]}");
                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                Assert.True(host.Project.Init());
                Assert.True(host.Project.Start());

                // The HMI server's route table for the project: every call to the data service's Web API.
                var id = Guid.NewGuid().ToString();
                // The guid identifies this route table. Post sends it as the app-id header so the
                // proxy applies this table to each request.
                var table = new JsonObject { ["guid"] = id, ["routes"] = new JsonArray(new JsonObject { ["upstreamPathTemplate"] = "/*", ["downstreamPathTemplate"] = "/*", ["downstreamAddress"] = $"http://127.0.0.1:{port}", ["proxyStrategy"] = "mellaria" }) };
                (await _proxy.Client.PutAsync("api/register", new StringContent(table.ToJsonString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                // Returns the response body whatever the status, so a failed call shows up in the
                // assertion that reads it.
                async Task<string> Post(string path, object body)
                {
                    using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
                    request.Headers.Add("app-id", id);
                    return await (await _proxy.Client.SendAsync(request)).Content.ReadAsStringAsync();
                }
                // Posts a queryByInterval request for one topic and reads the array under that
                // topic's key in the response, taking each point's Value as a double.
                async Task<List<double>> Trend(DateTime start, DateTime end, string topic, int aggregate, int interval, int timeUnit, int maxCount, bool isDesc) =>
                    ((JArray)JObject.Parse(await Post("history-trend/queryByInterval", new { topics = new[] { topic }, startTime = start, endTime = end, aggregate, interval, timeUnit, maxCount, isDesc }))[topic])
                        .Select(p => (double)p["Value"]).ToList();

                // Taken before the writes, so every write falls inside the query window and the
                // start value recorded at Start falls before it.
                var before = DateTime.Now;
                foreach (var value in new[] { 10, 20, 30 })
                {
                    Thread.Sleep(5); // each write in its own millisecond
                    Assert.Contains("Tag.Line1.T1", await Post("writeTopicValue", new { key = "Tag.Line1.T1", value }));
                }
                var end = DateTime.Now.AddMinutes(1);
                // With 1 ms buckets, the three writes land in separate buckets holding 10, 20 and
                // 30. In descending order with at most 2 points, the result is 30 then 20.
                Assert.Equal(new[] { 30.0, 20.0 }, await Trend(before, end, "Tag.Line1.T1", (int)AggregationMethod.max, 1, (int)AggregateTimeUnit.ms, 2, true));
                // One hour-long bucket counts the three writes. The start value lies before the
                // window and is not counted.
                Assert.Equal(new[] { 3.0 }, await Trend(before, end, "Tag.Line1.T1", (int)AggregationMethod.count, 1, (int)AggregateTimeUnit.h, 9, false));
                Assert.Equal(new[] { 1.5 }, await Trend(before.AddHours(-1), before, "Tag.Line1.T1", (int)AggregationMethod.mean, 1, (int)AggregateTimeUnit.m, 9, false)); // the start value
                // An unknown topic gives an empty array rather than an error.
                Assert.Empty(await Trend(before, end, "Tag.None", (int)AggregationMethod.mean, 1, (int)AggregateTimeUnit.m, 9, false));
            }
            finally
            {
                host.CloseProject();
                influx.Query("DROP DATABASE hdatrend", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Aggregation_groups_by_interval_start_and_tag_and_replaces_the_target_range()
        {
            var dir = Directory.CreateTempSubdirectory("hda").FullName;
            try
            {
                var db = Path.Combine(dir, "History.db");
                // The SQL store is used directly, without a project or a running module.
                var store = new SqlHistoryStore(Sqlite(db).Config);
                // A fixed UTC start makes the bucket bounds exact Unix milliseconds.
                var t0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                store.Write("Tags", "A", 1, t0);
                store.Write("Tags", "B", 10.5, t0.AddSeconds(10));
                store.Write("Tags", "A", "text", t0.AddSeconds(20)); // no number: left out of the aggregates
                store.Write("Tags", "A", true, t0.AddSeconds(59.999)); // a boolean is 1
                store.Write("Tags", "A", 5, t0.AddSeconds(60));
                store.Write("Tags", "A", 7, t0.AddSeconds(120)); // outside [from, to)
                // Median is requested, but the expected columns below hold no Value_median, so
                // this store leaves that method out.
                var rule = Rule(Sqlite(db), "Tags", "PerMinute", "count", "mean", "max", "median");
                rule.GroupInterval = Span(1, AggregateTimeUnit.m);
                long from = HistoryStore.ToUnixMs(t0), to = HistoryStore.ToUnixMs(t0.AddMinutes(2));

                // Bucket [from, from+60000): A has 1 and true counted as 1, with "text" skipped,
                // giving count 2, mean 1 and max 1. B gives 1, 10.5 and 10.5. Bucket from+60000:
                // A's 5 gives 1, 5 and 5. A's 7 at 120 s equals to, and the range is half-open.
                // The time column holds each bucket's start in Unix ms.
                var rows = store.Aggregate(rule, from, to);
                Assert.Equal(new[] { "time", "TagName", "Value_count", "Value_mean", "Value_max" }, rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                var expected = new[] { $"{from}|A|2|1|1", $"{from}|B|1|10.5|10.5", $"{from + 60000}|A|1|5|5" };
                Assert.Equal(expected, rows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(r => r));

                // Called twice with the same rows, the table still holds one copy. Replace swaps
                // out the rows in [from, to) rather than appending.
                store.Replace(rule, rows, from, to);
                store.Replace(rule, rows, from, to);
                Assert.Equal(expected, Rows(db, "SELECT * FROM \"PerMinute\"").OrderBy(r => r));
                // An empty table over [from+60000, to) deletes only the second-minute row and
                // keeps the two rows of the first minute.
                store.Replace(rule, new DataTable(), from + 60000, to);
                Assert.Equal(expected.Take(2), Rows(db, "SELECT * FROM \"PerMinute\"").OrderBy(r => r));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Query_rule_as_continuous_query_and_retention_policy_durations()
        {
            var rule = new QueryRuleConfig
            {
                Name = "cq1", SrcDbName = "src", DesDbName = "des", SourceMearsuremnt = "TagServer", SourceRetentionPolicyName = "Tag",
                DestinationMearsuremnt = "m1", AggregateFuns = "mean(Value) as \"Value_mean\"", GroupInterval = Span(5, AggregateTimeUnit.m), FillType = FillType.none
            };
            // Entries are already quoted, and they appear in the GROUP BY clause exactly as given.
            rule.Tagslist.Add("\"TagName\"");
            // Only the generated query text is checked here.
            var client = new InfluxDbClient(new InfluxDbConnectionConfig());
            // With no RetentionPolicyName, the INTO target leaves the policy empty ("des".."m1"),
            // while the source names its policy "Tag".
            Assert.Equal("CREATE CONTINUOUS QUERY \"cq1\" ON \"src\" BEGIN SELECT mean(Value) as \"Value_mean\" INTO \"des\"..\"m1\" FROM \"src\".\"Tag\".\"TagServer\" GROUP BY time(5m),\"TagName\" fill(none) END",
                client.GetContinuousQuery(rule));
            // With Resample set, RESAMPLE EVERY and FOR appear before BEGIN. With
            // RetentionPolicyName set, "week" fills the INTO target's policy slot.
            rule.Resample = true;
            rule.EveryInterval = Span(1, AggregateTimeUnit.m);
            rule.ForInterval = Span(1, AggregateTimeUnit.h);
            rule.RetentionPolicyName = "week";
            rule.FillType = FillType.@null;
            Assert.Equal("CREATE CONTINUOUS QUERY \"cq1\" ON \"src\" RESAMPLE EVERY 1m FOR 1h BEGIN SELECT mean(Value) as \"Value_mean\" INTO \"des\".\"week\".\"m1\" FROM \"src\".\"Tag\".\"TagServer\" GROUP BY time(5m),\"TagName\" fill(null) END",
                client.GetContinuousQuery(rule));

            // "48h0m0s" and "2d" give 48, "1w" gives 168, "0s" gives 0, and "1h30m" gives 1, so
            // minutes are dropped to whole hours.
            Assert.Equal(new[] { 48, 48, 168, 0, 1 }, new[] { "48h0m0s", "2d", "1w", "0s", "1h30m" }.Select(RetentionPolicy.ConvertDurationToHours));
            // Durations below 48 hours get 1h shards, 48 through 4320 get 24h, and above 4320 get
            // 168h. A duration of 0 also gets 168h.
            Assert.Equal(new[] { "1h", "24h", "24h", "168h", "168h" }, new[] { 47, 48, 4320, 4321, 0 }.Select(RetentionPolicy.GetShardGroupDuration));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), Span(1500, AggregateTimeUnit.ms).ToTimeSpan());
        }

        [Fact]
        public void On_influxdb_records_go_under_the_strategy_policy_and_a_saved_aggregation_becomes_a_continuous_query()
        {
            // Needs a local InfluxDB server. The test database is dropped before the run and again
            // in finally.
            var config = new InfluxDbConnectionConfig { ServerName = "http://127.0.0.1:8086", DatabaseName = "hdatest" };
            var client = new InfluxDbClient(config);
            client.Query("DROP DATABASE hdatest", null);
            try
            {
                // Create picks the store from the config type. The strategy's policy "Tag" with
                // ExpirationTime 2 becomes a 48-hour policy, as checked below.
                var store = HistoryStore.Create(new DatabaseConfig { Config = config, DatabaseStrategies = new DatabaseStrategies { RpName = "Tag", ExpirationTime = 2 } }); // days, as the strategy view edits it
                store.Write("TagServer", "Tag.T1", 1.5, DateTime.Now);
                // The string value is written to the Text field, while the number goes to Value.
                // Both go into measurement TagServer under policy Tag, with TagName as the only
                // tag key.
                store.Write("TagServer", "Tag.S", "on \"1\"", DateTime.Now);
                Assert.Equal(48, RetentionPolicy.ConvertDurationToHours(client.GetRetentionPolicies("hdatest").Single(p => p.Name == "Tag").Duration));
                Assert.Equal(new[] { "Text", "Value" }, client.ShowFields("hdatest", "TagServer", "Tag").OrderBy(f => f));
                Assert.Equal(new[] { "TagName" }, client.ShowTags("hdatest", "TagServer"));
                Assert.Equal(new[] { "TagServer" }, client.ShowMeasurements("hdatest"));

                Assert.True(client.CreateRetentionPolicy("hdatest", new RetentionPolicy { Name = "week", Duration = "168h" }));
                // GetShardGroupDuration(72) gives 24h. The policy is altered to 72h with
                // replication 1 and is not made the default.
                Assert.True(client.AlterRetentionPolicy("week", "hdatest", "72h", RetentionPolicy.GetShardGroupDuration(72), 1, false));
                Assert.Equal("72h0m0s", client.GetRetentionPolicies("hdatest").Single(p => p.Name == "week").Duration);

                var rule = new QueryRuleConfig
                {
                    Name = "hdatest_cq", SrcDbConfig = new DatabaseConfig { Config = config }, SrcDbName = "hdatest", DesDbName = "hdatest", SourceMearsuremnt = "TagServer",
                    SourceRetentionPolicyName = "Tag", RetentionPolicyName = "week", DestinationMearsuremnt = "PerMinute", AggregateFuns = "mean(Value) as \"Value_mean\"",
                    GroupInterval = Span(1, AggregateTimeUnit.m)
                };
                var aggregations = new Dictionary<string, DataAggregation> { { "a", new DataAggregation { Name = "a", QueryRuleConfig = rule } } };
                // A new worker is made each time. Creating the same rule a second time with a
                // changed function must leave one query, not two.
                new AggregationsWorker(new Dictionary<string, RPConfig>(), aggregations).CreateAggregation(aggregations);
                rule.AggregateFuns = "max(Value) as \"Value_max\""; // saved again: replaced
                new AggregationsWorker(new Dictionary<string, RPConfig>(), aggregations).CreateAggregation(aggregations);
                // SHOW CONTINUOUS QUERIES returns one series per database. Each value row of the
                // hdatest series holds a query's name at index 0 and its text at index 1.
                var queries = client.Query("SHOW CONTINUOUS QUERIES", null).Where(s => s["name"].ToString() == "hdatest").SelectMany(s => s["values"]).ToList();
                Assert.Contains("max(Value)", Assert.Single(queries)[1].ToString());
                Assert.True(client.DropRetentionPolicy("hdatest", "week"));
                Assert.DoesNotContain("week", client.GetRetentionPoliciesName("hdatest"));
            }
            finally
            {
                client.Query("DROP DATABASE hdatest", null);
            }
        }

        [Fact]
        public void Modules_register_one_source_each_and_a_new_module_file_has_both_nodes()
        {
            var dir = Directory.CreateTempSubdirectory("hda").FullName;
            try
            {
                var file = Path.Combine(dir, "HDA.scfg");
                var hda = new HDAServer();
                // Load of a missing file still returns true and builds both configuration nodes,
                // but does not create the file.
                Assert.True(hda.Load(file));
                Assert.NotNull(hda.HDAConfig.DataAggregationSource);
                Assert.NotNull(hda.HDAConfig.ExtionItemGroup);
                // An unknown module gives false and a null config. A null module also gives false.
                Assert.False(HDAConfigHelper.TryGetDatabaseConfig(hda, "Alarm", out var none));
                Assert.Null(none);
                Assert.False(HDAConfigHelper.TryGetDataSource(null, "Alarm", out _));

                // This data source is registered by module name only, without a tag list.
                var alarm = HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("Alarm", new DatabaseConfig());
                alarm.DatabaseConfig.DatabaseStrategies.RpName = "Alarm"; // as the alarm view does next
                Assert.True(HDAConfigHelper.AddDataSource(alarm, hda, false));
                var timer = new DispatcherSetting { DispatcherPattern = DispatcherPattern.Timer };
                // Tag.A appears twice. The later setting, timer, is the one kept, as checked
                // below.
                var tags = new[] { KeyValuePair.Create("Tag.A", new DispatcherSetting()), KeyValuePair.Create("Tag.A", timer) };
                // A second data source for the same module "Alarm" does not add an entry. The
                // single entry afterwards holds the new tag settings.
                Assert.True(HDAConfigHelper.AddDataSource(HDAConfigHelper.CreateNewDataSource(tags, "Alarm", Sqlite("a.db")), hda, false));
                Assert.Single(hda.HDAConfig.DataSources);
                Assert.True(HDAConfigHelper.TryGetTagDispatcherSettings(hda, "Alarm", out var settings));
                Assert.Same(timer, settings.Single().Value);
                // Both AddDataSource calls passed false, so nothing was written to disk.
                Assert.False(File.Exists(file));
                Assert.False(HDAConfigHelper.AddDataSource(alarm, null, true));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
