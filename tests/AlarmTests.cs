/*
 * Integration tests that write a project to disk as JSON, load and start it through the shared
 * server host, drive tag values, then check which alarm records the alarm module raises,
 * acknowledges, recovers and stores. Run and StartWithHistory write the project file and each
 * module's configuration into a fresh temporary directory, start the project and hand back the
 * running AlarmServer. Every test closes the project and deletes its directory in a finally block,
 * so the one host is free for the next test. Templates pick rule kinds by their ClassType text,
 * and items link a tag path to a template by name. Results are read from AlarmRecords (the active
 * alarms), from AlarmChanged, or from the stored history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.IO.Simulator;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace Tests
{
    /// <summary>The alarm module run by a project, then the alarm rule kinds it evaluates.</summary>
    [Collection("ServerHost")]
    public class AlarmTests
    {
        /// <summary>
        /// Assembly-qualified type the project loads for the module named AlarmServer; both project
        /// writers use it, and the timing test repeats the same text inline.
        /// </summary>
        private const string RunType = "ZALVIRIO.SCADA.Alarm.AlarmServer,ZALVIRIO.SCADA.Alarm.dll";

        /// <summary>
        /// Writes a project whose alarm module holds one item per (tag, template) pair, runs it with
        /// the tag module holding the given tags (and the IO link module, if given) and hands the
        /// running server to the body.
        /// </summary>
        private static void Run(string templates, (string tag, string template)[] items, ITag[] tags, Action<AlarmServer, string> body, IOLinkServer link = null)
        {
            // Each call gets its own directory, deleted in the finally, so projects of different
            // tests never share files.
            var dir = Directory.CreateTempSubdirectory("alarm").FullName;
            // Item names join the template and the tag path without dots, e.g.
            // ("IO.Line1.Sim1.T1", "Limits") gives "LimitsOnIOLine1Sim1T1", which the first test
            // sees as the source "Alarm.Line1.LimitsOnIOLine1Sim1T1"; $$ lets single braces stay
            // JSON while {{ }} interpolate.
            var itemsJson = string.Join(",", items.Select(i => $$"""{ "Name": "{{i.template}}On{{i.tag.Replace(".", "")}}", "TagPath": "{{i.tag}}", "TemplateLink": "{{i.template}}" }"""));
            // The IO link entry carries its own trailing comma and is spliced in only when a link
            // is given, so the module array stays valid JSON without it.
            File.WriteAllText(Path.Combine(dir, "Demo.sproj"),
                $$"""{ "Name": "Demo", "Modules": [ { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" }, {{(link == null ? "" : "{ \"Name\": \"IOLink\", \"RunType\": \"ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll\", \"FileName\": \"Modules/IOLink.scfg\" },")}} { "Name": "AlarmServer", "RunType": "{{RunType}}", "FileName": "Modules\\Alarm.scfg" } ] }""");
            // The Modules directory must exist before the link and tag configurations are saved
            // into it.
            Directory.CreateDirectory(Path.Combine(dir, "Modules"));
            link?.SaveAs(Path.Combine(dir, "Modules", "IOLink.scfg"));
            var tagServer = new ZALVIRIO.SCADA.Tag.TagServer();
            foreach (var tag in tags) tagServer.RootTagGroup.Tags.Add(tag);
            // The tag configuration is written by the tag module's own SaveAs, so its format is
            // the one the project loads.
            Assert.True(tagServer.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg")));
            // Every item goes into one group, Line1, under the root group Alarm; the templates
            // text is spliced in as given, so it must hold comma-separated template objects.
            File.WriteAllText(Path.Combine(dir, "Modules", "Alarm.scfg"),
                $$"""{ "RootGroup": { "Name": "Alarm", "AlarmGroups": [ { "Name": "Line1", "AlarmItems": [ {{itemsJson}} ] } ] }, "AlarmTemplate": { "Templates": [ {{templates}} ] } }""");
            // The host is a single shared instance, which is why each test must close its project
            // before another loads one.
            var host = ServerHostManager.GetServerHost();
            try
            {
                // Load, Init and Start run in this order, each asserted, so a failing step stops
                // the test before the body runs against a half-started project.
                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                Assert.True(host.Project.Init());
                Assert.True(host.Project.Start());
                // The plug-in is found by the module Name written in the project file.
                body((AlarmServer)host.Project.PlugIns["AlarmServer"], dir);
            }
            finally
            {
                // Runs even when the body fails an assertion, so a broken test never leaves its
                // project loaded in the shared host.
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>The tag module's tag Tag.&lt;name&gt; of the running project.</summary>
        private static ITag Tag(string name)
        {
            // Tags of the tag module are keyed by full path with the "Tag." prefix, e.g.
            // Tag("Min") finds "Tag.Min".
            return (ITag)ServerHostManager.GetServerHost().Project.Objects["Tag." + name];
        }

        /// <summary>
        /// Names are sorted so comparisons with expected arrays do not depend on the order in which
        /// alarms were raised.
        /// </summary>
        private static string[] Active(AlarmServer server)
        {
            return server.AlarmRecords.Select(r => r.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Writes and starts a project of the HDA module (the alarm history on the given database, as
        /// the alarm configuration view registers it), the tag module holding the tag, the alarm module
        /// of the given file and the further modules given; hands back the running alarm module.
        /// </summary>
        private static AlarmServer StartWithHistory(string dir, IConnectionConfig history, ITag tag, string alarm, string more = "")
        {
            // CreateDirectory returns the directory whether or not it already exists, and its path
            // is reused for every module file.
            var modules = Directory.CreateDirectory(Path.Combine(dir, "Modules")).FullName;
            var hda = new HDAServer();
            hda.Load(Path.Combine(modules, "HDA.scfg"));
            // The history data source is created by subscribing to the module named AlarmServer,
            // so that name must match the alarm module's Name in the project file written below.
            HDAConfigHelper.AddDataSource(HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("AlarmServer", new DatabaseConfig { Config = history }), hda, false);
            Assert.True(hda.SaveAs(Path.Combine(modules, "HDA.scfg")));
            var tags = new ZALVIRIO.SCADA.Tag.TagServer();
            tags.RootTagGroup.Tags.Add(tag);
            Assert.True(tags.SaveAs(Path.Combine(modules, "TagInfo.scfg")));
            // The alarm configuration is written exactly as the caller passes it.
            File.WriteAllText(Path.Combine(modules, "Alarm.scfg"), alarm);
            // The extra modules text is appended after the alarm entry, so it must begin with a
            // comma, as the HMI test's text does.
            File.WriteAllText(Path.Combine(dir, "P.sproj"), $$"""
                { "Name": "P", "Modules": [ { "Name": "HDA", "RunType": "ZALVIRIO.SCADA.HDA.HDAServer,ZALVIRIO.SCADA.HDA.dll", "FileName": "Modules/HDA.scfg" },
                  { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" },
                  { "Name": "AlarmServer", "RunType": "{{RunType}}", "FileName": "Modules/Alarm.scfg" }{{more}} ] }
                """);
            // Unlike Run, this helper leaves the project running; its callers close it in their
            // own finally blocks.
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
            Assert.True(host.Project.Init());
            Assert.True(host.Project.Start());
            return (AlarmServer)host.Project.PlugIns["AlarmServer"];
        }

        [Fact]
        public void Project_runs_the_alarm_module_raising_and_clearing_limit_alarms_and_saves_it()
        {
            // Hi raises above 80 at level 1 (read back as Caution) with content "high"; Low
            // compares against the live value of Tag.Min at level 3 (Serious), the kind read back
            // as Lessthan; HiHi is disabled, so 95 raises only Hi. DeadBand 2 applies to recovery.
            const string template = """
                { "Name": "Limits", "AlarmType": 0, "RulesTemplate": [ { "ClassType": "AnalogLimitRule", "DeadBand": 2, "ChildRules": [
                  { "ClassType": "AnalogCalculatorRuleItem", "Name": "Hi", "CalculationType": 2, "LimitValue": "80", "AlarmLevel": 1, "AlarmContent": "high", "Enable": true },
                  { "ClassType": "AnalogCalculatorRuleItem", "Name": "Low", "CalculationType": 4, "LimitValue": "Tag.Min", "AlarmLevel": 3, "Enable": true },
                  { "ClassType": "AnalogCalculatorRuleItem", "Name": "HiHi", "CalculationType": 2, "LimitValue": "90", "Enable": false } ] } ] }
                """;
            // The alarmed tag is a memory tag of a Simulator device: a written value reads back.
            var link = new IOLinkServer();
            var sim = new SimulatorDevice { Name = "Sim1", DeviceGroupName = "IO.Line1", ProtocolConfig = new SimulatorConfig { Cycle = 20 } };
            sim.Channels.Add(sim.CreateDefalutChannel());
            // The memory register M1 holds a double, so a written value reads back through the
            // device's polling.
            sim.IoTags.Add(new DoubleIOTag { Name = "T1", Address = new IOAddress { Register = "M1", DataType = DataType.Double } });
            link.DAQManager.Devices.Add(sim);
            link.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO.Line1" });
            // With the lower limit at -10, Low stays quiet until the test raises Min to 30.
            var min = new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "Min", InitValue = -10.0 }; // below the unwritten memory tag (null, read as 0)
            Run(template, new[] { ("IO.Line1.Sim1.T1", "Limits") }, new ITag[] { min }, (server, dir) =>
            {
                // Collects every status change in the order the module reports it, checked after
                // the project stops.
                var changes = new List<(string, AlarmStatus)>();
                server.AlarmChanged += (s, r) => changes.Add((r.Name, r.AlarmStatus));
                Assert.Empty(server.AlarmRecords);
                // IO tags are keyed by device group, device and tag name.
                var t1 = (IIOTag)ServerHostManager.GetServerHost().Project.Objects["IO.Line1.Sim1.T1"];
                // The write reaches the tag through the simulator's cycle, so the helper polls up
                // to five seconds for both the read-back value and the exact active set.
                void Write(double value, params string[] active)
                {
                    t1.Value = value;
                    Assert.True(SpinWait.SpinUntil(() => Equals(t1.Value, value) && Active(server).SequenceEqual(active), 5000));
                }

                Write(95.0, "Hi"); // HiHi is off
                var hi = Assert.Single(server.AlarmRecords);
                Assert.Equal(("Hi", "Alarm.Line1.LimitsOnIOLine1Sim1T1", "IO.Line1.Sim1.T1", AlarmLevel.Caution, "high", AlarmRuleType.AnalogLimit),
                    (hi.Name, hi.AlarmSource, hi.LinkAlarmPath, hi.AlarmLevel, hi.AlarmContent, hi.AlarmRuleType));
                // The limit is 80 with dead band 2, so Hi recovers only below 78: 79 keeps it and
                // 77 clears it.
                Write(79.0, "Hi"); // within the dead band
                Write(77.0);
                // Because the limit text is a tag path, raising Tag.Min to 30 moves the lower
                // limit with no change to the configuration.
                Tag("Min").Value = 30.0; // the lower limit follows its tag
                // 25 is below the new limit of 30, so Low raises while Hi stays recovered.
                Write(25.0, "Low");
                ((AlarmCommand)server.Command).AddAlarm(); // the EAP's alarm ends at stop too

                // Stopping ends every active alarm: Low and the EAP's alarm close with
                // AlarmRevoceryUnknow, unlike Hi, which had recovered by value with AlarmRevocery.
                Assert.True(ServerHostManager.GetServerHost().Project.Stop());
                Assert.Empty(server.AlarmRecords);
                // The record handed out at raise time is the same object that later carries its
                // recovery status.
                Assert.Equal(AlarmStatus.AlarmRevocery, hi.AlarmStatus);
                Assert.Equal(new[] { ("Hi", AlarmStatus.Triggered), ("Hi", AlarmStatus.AlarmRevocery), ("Low", AlarmStatus.Triggered), ("EAP", AlarmStatus.Triggered),
                    ("Low", AlarmStatus.AlarmRevoceryUnknow), ("EAP", AlarmStatus.AlarmRevoceryUnknow) }, changes);

                // After the stop the configuration is edited in memory, saved and reloaded into a
                // separate AlarmServer to check that the condition and template survive the round
                // trip.
                var item = server.AlarmManager.RootGroup.AlarmGroups["Line1"].AlarmItems[0];
                item.ConditionConfig = new AlarmExpressionConditionConfig { Expression = "Tag.Run", AlarmCondition = ExpressionCondition.KeepToFalse };
                // Save writes back to the file the module was loaded from, which the fresh server
                // then reads.
                Assert.True(server.Save());
                var reloaded = new AlarmServer();
                reloaded.Load(Path.Combine(dir, "Modules", "Alarm.scfg"));
                var again = reloaded.AlarmManager.RootGroup.AlarmGroups["Line1"].AlarmItems[0];
                Assert.Equal(("IO.Line1.Sim1.T1", "Limits"), (again.TagPath, again.TemplateLink));
                var condition = Assert.IsType<AlarmExpressionConditionConfig>(again.ConditionConfig);
                Assert.Equal(("Tag.Run", ExpressionCondition.KeepToFalse), (condition.Expression, condition.AlarmCondition));
                // Templates are keyed by name in DicRuleTemplate, and child rule items by their
                // Name.
                var rule = Assert.IsType<AnalogLimitRule>(Assert.Single(reloaded.AlarmManager.DicRuleTemplate["Limits"].RulesTemplate));
                Assert.Equal(2, rule.DeadBand);
                var low = Assert.IsType<AnalogCalculatorRuleItem>(rule.ChildRules["Low"]);
                // The limit is kept as the text "Tag.Min", not as the value it resolved to while
                // running.
                Assert.Equal(("Tag.Min", CalculationType.Lessthan, AlarmLevel.Serious), (low.LimitValue, low.CalculationType, low.AlarmLevel));
            }, link);
        }

        [Fact]
        public async Task The_HMI_acknowledges_alarms_and_reads_their_history_through_the_API_proxy()
        {
            var dir = Directory.CreateTempSubdirectory("alarmhmi").FullName;
            var modules = Directory.CreateDirectory(Path.Combine(dir, "Modules")).FullName;
            // The data service's Web API.
            var data = new DataServer();
            // Loading and saving the data service configuration first gives a file that holds
            // exactly one Web API link, which Single asserts before the link gets its port.
            data.Load(Path.Combine(modules, "DataService.scfg"));
            // A free port keeps the Web API from clashing with other listeners on the machine.
            var port = DataServiceTests.FreePort();
            data.DataLinkGroup.DataLinks.OfType<WebApiLink>().Single().LinkConfig = new WebApiConfig { Enable = true, Port = port };
            Assert.True(data.SaveAs(Path.Combine(modules, "DataService.scfg")));
            var host = ServerHostManager.GetServerHost();
            // The proxy fixture is disposed when the test method ends, after the finally has
            // closed the project.
            using var proxy = new APIProxyFixture();
            try
            {
                // The alarm history is stored in a database file inside the test directory, so it
                // is deleted with it; the item Alarm.A1 links Tag.Run to a digital template whose
                // single rule item On has level 2, and the data service module is appended to the
                // project.
                var server = StartWithHistory(dir, new CustConfig { ServerName = Path.Combine(dir, "alarm.db") }, new ZALVIRIO.SCADA.Tag.BoolTag { Name = "Run" }, """
                    { "RootGroup": { "Name": "Alarm", "AlarmItems": [ { "Name": "A1", "TagPath": "Tag.Run", "TemplateLink": "Switch" } ] },
                      "AlarmTemplate": { "Templates": [ { "Name": "Switch", "AlarmType": 1, "RulesTemplate": [ { "ClassType": "DigitalPresetRule", "ChildRules": [
                        { "ClassType": "DigitalCalculatorRuleItem", "Name": "On", "AlarmLevel": 2, "Enable": true } ] } ] } ] } }
                    """, """, { "Name": "DataService", "RunType": "ZALVIRIO.SCADA.DataService.DataServer,ZALVIRIO.SCADA.DataService.dll", "FileName": "Modules/DataService.scfg" }""");
                var run = (ITag)host.Project.Objects["Tag.Run"];
                // The HMI server's route table for the project: the mellaria strategy to the data service.
                var id = Guid.NewGuid();
                // The route table, registered under a fresh guid, forwards every path to the data
                // service's Web API with the mellaria proxy strategy.
                var table = $$"""{"guid":"{{id}}","routes":[{"upstreamPathTemplate":"/*","downstreamPathTemplate":"/*","downstreamAddress":"http://127.0.0.1:{{port}}","proxyStrategy":"mellaria"}]}""";
                (await proxy.Client.PutAsync("api/register", new StringContent(table, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                // Requests carry that guid in the app-id header so the proxy applies the
                // registered table; the body text comes back unchecked, so the asserts compare raw
                // response text.
                async Task<string> Hmi(string path, string json)
                {
                    using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
                    request.Headers.Add("app-id", id.ToString());
                    return await (await proxy.Client.SendAsync(request)).Content.ReadAsStringAsync();
                }
                // Times use the round-trip "o" format, and isDesc asks for the newest records
                // first, at most 10 of them.
                string Query(DateTime start, DateTime end, string filter) =>
                    $$"""{"startTime":"{{start:o}}","endTime":"{{end:o}}","filter":{{filter}},"maxCount":10,"isDesc":true}""";

                // Taken before the alarm is raised so the queried range holds all its history
                // records.
                var from = DateTime.Now;
                run.Value = true;
                // The record is asserted right after the write, with no waiting, so evaluation
                // happens within the value change.
                var raised = Assert.Single(server.AlarmRecords);
                // An acknowledgement names the alarm by source and trigger time; $$$ is needed
                // because the JSON itself uses double braces.
                string Ack(string source) => $$$"""{"KeyValues":{"AlarmSource":"{{{source}}}","TriggerTime":"{{{raised.TriggerTime:o}}}"}}""";
                // An unknown source acknowledges nothing and the API answers "false"; the right
                // one answers "true".
                Assert.Equal("false", await Hmi("realtime-alarm/ackedAlarm", Ack("Alarm.Other")));
                Assert.Equal("true", await Hmi("realtime-alarm/ackedAlarm", Ack("Alarm.A1")));
                Assert.Equal(AlarmStatus.Acked, Assert.Single(server.AlarmRecords).AlarmStatus);
                run.Value = false;
                // Recovering the acknowledged alarm removes it from the active records.
                Assert.Empty(server.AlarmRecords);

                // Raised, acknowledged and recovered, newest first; the status filter; a range with none.
                var history = JArray.Parse(await Hmi("history-alarm/queryHistoryAlarm", Query(from, DateTime.Now, "{}")));
                // Newest first: recovery, acknowledgement and raise are three separate history
                // records of the same alarm.
                Assert.Equal(new[] { AlarmStatus.AlarmRevocery, AlarmStatus.Acked, AlarmStatus.Triggered }, history.Select(r => r["AlarmStatus"].ToObject<AlarmStatus>()));
                Assert.All(history, r => Assert.Equal(("On", "Alarm.A1", "Tag.Run"), ((string)r["Name"], (string)r["AlarmSource"], (string)r["LinkAlarmPath"])));
                // The status and level filter narrows the three records to the one raised, whose
                // trigger time must match the live record's.
                var triggered = Assert.Single(JArray.Parse(await Hmi("history-alarm/queryHistoryAlarm", Query(from, DateTime.Now, """{"status":[0],"levels":[2]}"""))));
                Assert.Equal(raised.TriggerTime, triggered["TriggerTime"].ToObject<DateTime>());
                // A range two days back holds no records, and the API answers with an empty JSON
                // array.
                Assert.Equal("[]", await Hmi("history-alarm/queryHistoryAlarm", Query(from.AddDays(-2), from.AddDays(-1), "{}")));
            }
            finally
            {
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Records_of_one_item_at_one_time_all_stay_in_its_history_on_InfluxDB()
        {
            var dir = Directory.CreateTempSubdirectory("alarminflux").FullName;
            // Needs an InfluxDB server at the configured address; the database is dropped first so
            // the series count below starts from nothing.
            var config = new InfluxDbConnectionConfig { ServerName = "http://127.0.0.1:8086", DatabaseName = "alarmhistory" };
            var influx = new InfluxDbClient(config);
            influx.Query("DROP DATABASE alarmhistory", null);
            var host = ServerHostManager.GetServerHost();
            try
            {
                // One value crosses both limits of the item's template.
                var server = StartWithHistory(dir, config, new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T" }, """
                    { "RootGroup": { "Name": "Alarm", "AlarmItems": [ { "Name": "A", "TagPath": "Tag.T", "TemplateLink": "Limits" } ] },
                      "AlarmTemplate": { "Templates": [ { "Name": "Limits", "RulesTemplate": [ { "ClassType": "AnalogLimitRule", "ChildRules": [
                        { "ClassType": "AnalogCalculatorRuleItem", "Name": "H1", "CalculationType": 2, "LimitValue": "1", "Enable": true },
                        { "ClassType": "AnalogCalculatorRuleItem", "Name": "H2", "CalculationType": 2, "LimitValue": "2", "Enable": true } ] } ] } ] } }
                    """);
                var t = (ITag)host.Project.Objects["Tag.T"];
                var from = DateTime.Now;
                // 10 crosses both limits (1 and 2) at once and 0 recovers both, so four records
                // can fall within the same millisecond.
                t.Value = 10.0;
                t.Value = 0.0;
                // The query returns the four records oldest first, raises before recoveries and H1
                // before H2.
                var history = ((AlarmCommand)server.Command).QueryAlarmRecord(from, DateTime.Now, null, 0, false);
                Assert.Equal(new[] { ("H1", AlarmStatus.Triggered), ("H2", AlarmStatus.Triggered), ("H1", AlarmStatus.AlarmRevocery), ("H2", AlarmStatus.AlarmRevocery) },
                    history.Select(r => (r.Name, r.AlarmStatus)));
                // Each rule item and status of the item is a series of its own, so records of one millisecond never overwrite each other.
                Assert.Equal(4, influx.Query("SHOW SERIES FROM \"AlarmServer\"", "alarmhistory").SelectMany(s => s["values"]).Count());
            }
            finally
            {
                // The dropped and refilled InfluxDB database is left in place; only the project
                // and directory are cleaned up.
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Deviation_condition_and_rate_rules()
        {
            // Dev watches 50 plus or minus 5 with dead band 1; Seven compares with the number 7
            // while Bad's limit "abc" is no number; Rise is a one-way rate limit of 1 and Still
            // raises on a rate below 0.5.
            const string templates = """
                { "Name": "Deviation", "RulesTemplate": [ { "ClassType": "AnalogDeviationRule", "DeadBand": 1, "ChildRules": [
                  { "ClassType": "DeviationRuleItem", "Name": "Dev", "LimitValue": "50", "DeviationValue": "5", "Enable": true } ] } ] },
                { "Name": "Condition", "RulesTemplate": [ { "ClassType": "AnalogConditionRule", "ChildRules": [
                  { "ClassType": "AnalogCalculatorRuleItem", "Name": "Seven", "CalculationType": 1, "LimitValue": 7, "Enable": true },
                  { "ClassType": "AnalogCalculatorRuleItem", "Name": "Bad", "CalculationType": 2, "LimitValue": "abc", "Enable": true } ] } ] },
                { "Name": "Rate", "RulesTemplate": [ { "ClassType": "AnalogRateRule", "ChildRules": [
                  { "ClassType": "RateOfChangeRuleItem", "Name": "Rise", "LimitValue": 1, "IsOneWay": true, "RateOneWayType": 1, "ROCUnitType": 4, "Enable": true },
                  { "ClassType": "RateOfChangeLowRuleItem", "Name": "Still", "LimitValue": 0.5, "ROCUnitType": 4, "Enable": true } ] } ] }
                """;
            // A is a dynamic tag, so it takes a text too.
            var tags = new ITag[] { new ZALVIRIO.SCADA.Tag.DynamicTag { Name = "A", InitValue = 50.0 }, new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "B" },
                new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "C", InitValue = 10.0 } };
            Run(templates, new[] { ("Tag.A", "Deviation"), ("Tag.B", "Condition"), ("Tag.C", "Rate") }, tags, (server, dir) =>
            {
                // The short sleep keeps successive writes apart in time before the rate rules see
                // them; the active set is checked at once, filtered to the one tag's items.
                void Expect(string tag, object value, params string[] active)
                {
                    Thread.Sleep(2);
                    Tag(tag).Value = value;
                    Assert.Equal(active, server.AlarmRecords.Where(r => r.LinkAlarmPath == "Tag." + tag).Select(r => r.Name).OrderBy(n => n).ToArray());
                }
                // 55 lies inside 45 to 55, so Dev stays quiet; 44.9 falls below 45 and raises it.
                Expect("A", 55.0);
                Expect("A", 44.9, "Dev");
                // Back inside by only 0.5, less than the dead band of 1, so Dev stays; 46 is
                // inside by 1 and clears it.
                Expect("A", 45.5, "Dev"); // back inside the band, but not by the dead band
                Expect("A", 46.0);
                // A text on the dynamic tag raises no deviation alarm.
                Expect("A", "x");
                Expect("B", 7.00000001, "Seven"); // a limit that is no number never raises
                // Far above 7, Seven recovers, and Bad still never raises.
                Expect("B", 1000.0);
                // A step of 1 from 10 to 11 raises Rise.
                Expect("C", 11.0, "Rise");
                Expect("C", 10.0); // one way: a fall is no rise
                // A tiny rise is below Still's rate limit of 0.5, so Still raises while Rise stays
                // quiet.
                Expect("C", 10.00000001, "Still"); // too slow a rise
            });
        }

        [Fact]
        public void A_condition_a_delay_and_a_no_change_limit_decide_when_items_raise()
        {
            // No HDA module here; the project holds only the tag and alarm modules.
            var dir = Directory.CreateTempSubdirectory("alarmtime").FullName;
            var tags = new ZALVIRIO.SCADA.Tag.TagServer();
            foreach (var name in new[] { "A", "B", "C", "D", "E" }) tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = name });
            foreach (var name in new[] { "Run", "Halt" }) tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.BoolTag { Name = name });
            Assert.True(tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg")));
            // A is checked while Tag.Run is true, E too but recovers when it is not; D from Tag.Run true to Tag.Halt true;
            // B raises past 80 held one second; C raises held still two seconds.
            File.WriteAllText(Path.Combine(dir, "Modules", "Alarm.scfg"), """
                { "RootGroup": { "Name": "Alarm", "AlarmItems": [
                    { "Name": "A", "TagPath": "Tag.A", "TemplateLink": "Limit", "ConditionConfig": { "ClassType": "AlarmExpressionConditionConfig",
                      "Expression": "mellaria.GetPropertyValue('Tag.Run', 'Value')", "AlarmCondition": "KeepToTrue" } },
                    { "Name": "E", "TagPath": "Tag.E", "TemplateLink": "Limit", "ConditionConfig": { "ClassType": "AlarmExpressionConditionConfig",
                      "Expression": "mellaria.GetPropertyValue('Tag.Run', 'Value')", "IsRecoveryAlarm": true } },
                    { "Name": "D", "TagPath": "Tag.D", "TemplateLink": "Limit", "ConditionConfig": { "ClassType": "AlarmStartStopConditionConfig",
                      "StartExpression": "mellaria.GetPropertyValue('Tag.Run', 'Value')", "StartAlarmCondition": "True",
                      "StopExpression": "mellaria.GetPropertyValue('Tag.Halt', 'Value')", "StopAlarmCondition": "True" } },
                    { "Name": "B", "TagPath": "Tag.B", "TemplateLink": "Delayed" }, { "Name": "C", "TagPath": "Tag.C", "TemplateLink": "Still" } ] },
                  "AlarmTemplate": { "Templates": [
                    { "Name": "Limit", "RulesTemplate": [ { "ClassType": "AnalogLimitRule", "ChildRules": [
                      { "ClassType": "AnalogCalculatorRuleItem", "Name": "Hi", "CalculationType": 2, "LimitValue": "80", "Enable": true },
                      { "ClassType": "AnalogCalculatorRuleItem", "Name": "HiHi", "CalculationType": 2, "LimitValue": "90", "Enable": true } ] } ] },
                    { "Name": "Delayed", "RulesTemplate": [ { "ClassType": "AnalogLimitRule", "DelayInterval": 1, "ChildRules": [
                      { "ClassType": "AnalogCalculatorRuleItem", "Name": "Hi", "CalculationType": 2, "LimitValue": "80", "Enable": true } ] } ] },
                    { "Name": "Still", "RulesTemplate": [ { "ClassType": "AnalogRateRule", "ChildRules": [
                      { "ClassType": "RateOfChangeLowRuleItem", "Name": "NoChange", "NoChangeLowLimit": 2, "ROCUnitType": 1, "Enable": true } ] } ] } ] } }
                """);
            File.WriteAllText(Path.Combine(dir, "P.sproj"), """
                { "Name": "P", "Modules": [ { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" },
                  { "Name": "AlarmServer", "RunType": "ZALVIRIO.SCADA.Alarm.AlarmServer,ZALVIRIO.SCADA.Alarm.dll", "FileName": "Modules/Alarm.scfg" } ] }
                """);
            var host = ServerHostManager.GetServerHost();
            try
            {
                Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
                Assert.True(host.Project.Init());
                Assert.True(host.Project.Start());
                // Raised lists one source per active record, so an item with two raised rule items
                // appears twice.
                var server = (AlarmServer)host.Project.PlugIns["AlarmServer"];
                string[] Raised() => server.AlarmRecords.Select(r => r.AlarmSource).ToArray();

                // A, D and E wait for Tag.Run, which is still false, so none of them raise yet.
                Tag("A").Value = 95.0;
                Tag("B").Value = 95.0;
                Tag("D").Value = 85.0;
                Tag("E").Value = 95.0;
                // B returns below 80 after about 600 ms, short of its one-second delay, so it
                // never raises.
                Thread.Sleep(600);
                Tag("B").Value = 50.0; // back before its delay
                Thread.Sleep(800);
                // About 1.4 seconds have passed, which is short of C's two-second no-change limit,
                // so nothing is raised.
                Assert.Empty(Raised());
                // Run true enables A, E and D, which raise from their held values within the wait.
                Tag("Run").Value = true;
                Tag("B").Value = 95.0;
                Assert.True(SpinWait.SpinUntil(() => new[] { "Alarm.A", "Alarm.D", "Alarm.E" }.All(Raised().Contains), 3000));
                // B was written to 95 again only just now, so its one-second delay has not passed.
                Assert.DoesNotContain("Alarm.B", Raised());
                Assert.True(SpinWait.SpinUntil(() => Raised().Contains("Alarm.B") && Raised().Contains("Alarm.C"), 5000));
                // A new value ends C's no-change alarm at once.
                Tag("C").Value = 1.0;
                Assert.DoesNotContain("Alarm.C", Raised());
                // After Run turns false, A keeps its alarms (Hi and HiHi at 96), E recovers, and D
                // recovers at 50 while its start condition stays true.
                Tag("Run").Value = false;
                Tag("A").Value = 96.0; // stays raised
                Tag("E").Value = 96.0; // recovers
                Tag("D").Value = 50.0; // still between its start and stop: recovers
                Assert.Equal(new[] { "Alarm.A", "Alarm.A" }, Raised().Where(s => s != "Alarm.B" && s != "Alarm.C"));
                Tag("D").Value = 85.0;
                // Once Halt is true D is stopped: 85 raised Hi before the stop, and 95 afterwards
                // adds no HiHi.
                Tag("Halt").Value = true;
                Tag("D").Value = 95.0; // stopped: Hi stays, HiHi is not raised
                Assert.Equal("Hi", server.AlarmRecords.Single(r => r.AlarmSource == "Alarm.D").Name);
            }
            finally
            {
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Digital_preset_and_change_and_string_rules()
        {
            // Switch raises On for true and Off for false, plus BoolChanged on a change; Text
            // raises Fault on exactly "FAULT" and Changed on any change.
            const string templates = """
                { "Name": "Switch", "AlarmType": 1, "RulesTemplate": [ { "ClassType": "DigitalPresetRule", "ChildRules": [
                  { "ClassType": "DigitalCalculatorRuleItem", "Name": "On", "Enable": true },
                  { "ClassType": "DigitalCalculatorRuleItem", "Name": "Off", "Enable": true },
                  { "ClassType": "DigitagChangedRuleItem", "Name": "BoolChanged", "Enable": true } ] } ] },
                { "Name": "Text", "AlarmType": 2, "RulesTemplate": [ { "ClassType": "StringPresetRule", "ChildRules": [
                  { "ClassType": "StringCalculatorRuleItem", "Name": "Fault", "LimitValue": "FAULT", "Enable": true } ] },
                  { "ClassType": "StringChangedRule", "ChildRules": [ { "ClassType": "StringChangedRuleItem", "Name": "Changed", "Enable": true } ] } ] }
                """;
            // Sw is a dynamic tag, so it takes a text too.
            var tags = new ITag[] { new ZALVIRIO.SCADA.Tag.DynamicTag { Name = "Sw", InitValue = true }, new ZALVIRIO.SCADA.Tag.StringTag { Name = "Text", InitValue = "OK" } };
            Run(templates, new[] { ("Tag.Sw", "Switch"), ("Tag.Text", "Text") }, tags, (server, dir) =>
            {
                string[] On(string tag) => server.AlarmRecords.Where(r => r.LinkAlarmPath == "Tag." + tag).Select(r => r.Name).OrderBy(n => n).ToArray();
                // The initial value true raises On as soon as the project starts.
                Assert.Equal(new[] { "On" }, On("Sw"));
                Tag("Sw").Value = false;
                // true to false raises Off and BoolChanged together.
                Assert.Equal(new[] { "BoolChanged", "Off" }, On("Sw"));
                // The text "False" is read as the same false, so Off stays and BoolChanged
                // recovers with no change.
                Tag("Sw").Value = "False";
                Assert.Equal(new[] { "Off" }, On("Sw"));
                // The initial text "OK" raises nothing.
                Assert.Empty(On("Text"));
                Tag("Text").Value = "FAULT";
                Assert.Equal(new[] { "Changed", "Fault" }, On("Text"));
                // Lower-case "fault" does not match "FAULT", so Fault recovers, while the new
                // change keeps Changed raised.
                Tag("Text").Value = "fault";
                Assert.Equal(new[] { "Changed" }, On("Text"));
            });
        }

        [Fact]
        public void Items_without_their_tag_or_template_stay_idle_and_an_unreadable_file_loads_empty()
        {
            // One item links a tag that does not exist, the other a template that does not exist,
            // and the one template holds no rules.
            Run("""{ "Name": "Empty", "RulesTemplate": [] }""", new[] { ("Tag.Missing", "Empty"), ("Tag.T", "NoSuchTemplate") },
                new ITag[] { new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T", InitValue = 1 } }, (server, dir) =>
            {
                // The module still runs with both items idle and no records.
                Assert.True(server.IsRunning);
                Assert.Empty(server.AlarmRecords);
                var broken = Path.Combine(dir, "Broken.scfg");
                File.WriteAllText(broken, "not json");
                var empty = new AlarmServer();
                // Load reports success for a file that is not JSON and leaves an empty
                // configuration.
                Assert.True(empty.Load(broken));
                Assert.Empty(empty.AlarmManager.RootGroup.AlarmItems);
                // Even empty, the root group carries the full name Alarm.
                Assert.Equal("Alarm", empty.AlarmManager.RootGroup.FullName);
            });
        }
    }
}
