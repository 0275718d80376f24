/*
 * Loads small projects through ServerHost and checks the runtime around them: module loading and
 * error reporting, reports to a gateway monitor, net service links and ApiService subscriptions.
 * WriteProject writes P.sproj and the module files into a temporary directory; each test loads it,
 * drives Init, Start and Stop on the project and closes it in finally. The net service tests link
 * the project to its own NetServer on a free loopback port, so one process plays both nodes.
 * Values and alarms arrive asynchronously there, so those checks use WaitUntil.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.IO.Simulator;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.Helper;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.TaskScheduler;

namespace Tests
{
    /// <summary>
    /// The ServerHost xUnit collection keeps these tests from running in parallel with the others
    /// in that collection.
    /// </summary>
    [Collection("ServerHost")]
    public class RuntimeTests
    {
        /// <summary>The gateway service's side of the monitor link.</summary>
        public class GatewayStandIn
        {
            /// <summary>
            /// Reports arrive on RPC server threads while the test reads them, hence the concurrent
            /// queue.
            /// </summary>
            public readonly ConcurrentQueue<RunnerState> Reports = new ConcurrentQueue<RunnerState>();
            /// <summary>
            /// Records each report in arrival order; the test reads the last one.
            /// </summary>
            public bool ReportRunnerState(RunnerState state) { Reports.Enqueue(state); return true; }
        }

        static void WaitUntil(Func<bool> condition, int ms = 10000)
        {
            // Polls every 50 ms until the condition holds or the deadline passes (10 s by
            // default), then asserts once more so a timeout fails.
            for (var end = DateTime.Now.AddMilliseconds(ms); !condition() && DateTime.Now < end;) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>Writes P.sproj and the module files under Modules/.</summary>
        static string WriteProject(string dir, params (string name, string runType, string content)[] modules)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Modules"));
            // A module with null content gets an entry in the project file but no file of its own.
            foreach (var m in modules.Where(m => m.content != null))
                File.WriteAllText(Path.Combine(dir, "Modules", m.name + ".scfg"), m.content);
            // The backslash is doubled for JSON, so a module named TagServer gets the file name
            // Modules\TagServer.scfg.
            var list = modules.Select(m => $"{{\"Name\":\"{m.name}\",\"RunType\":\"{m.runType}\",\"FileName\":\"Modules\\\\{m.name}.scfg\"}}");
            var file = Path.Combine(dir, "P.sproj");
            File.WriteAllText(file, "{\"Name\":\"P\",\"Modules\":[" + string.Join(",", list) + "]}");
            return file;
        }

        [Fact]
        public void TheRuntimeLoadsAProjectRunsItsModulesAndReportsToTheGateway()
        {
            var dir = Directory.CreateTempSubdirectory("runtime").FullName;
            // Backslashes in the database path are doubled below because the path is written into
            // JSON text.
            var dbFile = Path.Combine(dir, "Task.db");
            // Module files are named with '\\' as on Windows; the Missing module names no type.
            var projectFile = WriteProject(dir,
                ("DataCheck", "ZALVIRIO.SCADA.DataCheck.DataCheckServer,ZALVIRIO.SCADA.DataCheck.dll", null),
                ("Missing", "No.Such.Server,No.Such.dll", null),
                ("TaskScheduler", "ZALVIRIO.SCADA.TaskScheduler.TaskSchedulerServer,ZALVIRIO.SCADA.TaskScheduler.dll",
                    "{\"ServerName\":\"" + dbFile.Replace("\\", "\\\\") + "\"}"));
            var gateway = new GatewayStandIn();
            var gatewayPort = DataServiceTests.FreePort();
            var gatewayServer = new RpcServer(new SocketServerConfig { ListenPort = gatewayPort }, gateway);
            var config = SystemConfigService.GetInstance().SystemConfig;
            var errors = new List<Exception>();
            var host = ServerHost.GetInstance(false);
            // Host errors are collected into a list; the handler is removed in finally so later
            // tests on the host do not feed it.
            EventHandler<ExceptionArgs> onError = (s, e) => errors.Add(e.Exception);
            host.Error += onError;
            try
            {
                // A missing project file makes LoadProject return false, raise exactly one
                // FileNotFoundException and leave no project.
                Assert.False(host.LoadProject(Path.Combine(dir, "None.sproj")));
                Assert.IsType<FileNotFoundException>(Assert.Single(errors));
                Assert.Null(host.Project);

                Assert.True(host.LoadProject(projectFile));
                var project = host.Project;
                // The error count stays at one: the Missing module with no loadable type raises no
                // error and is simply not among the two loaded modules.
                Assert.Single(errors);
                var dataCheck = project.PlugIns.OfType<DataCheckServer>().Single();
                var tasks = project.PlugIns.OfType<TaskSchedulerServer>().Single();
                Assert.Equal(2, project.PlugIns.Count);
                // The TaskScheduler module reads its ServerName from its configuration file.
                Assert.Equal(dbFile, tasks.Config.ServerName);

                // With EnableMortoring off, GetInstance gives no monitor; turned on, it gives one.
                config.EnableMortoring = false;
                Assert.Null(ListenMonitor.GetInstance());
                config.EnableMortoring = true;
                var monitor = ListenMonitor.GetInstance();
                monitor.Port = gatewayPort;
                Assert.True(gatewayServer.Start());
                // The monitor is added to the project's objects here, and the last assertion
                // checks it is still there after the exit report.
                project.Objects.TryAdd(monitor.FullName, monitor);

                // Init alone sets DataCheck's status to Normal and registers its command;
                // TaskCommand is expected only after Start.
                project.Init();
                Assert.Equal(ControllerStatus.Normal, dataCheck.Status);
                Assert.True(project.Commands.ContainsKey("DataCheckCommand"));
                project.Start();
                Assert.True(dataCheck.IsRunning && tasks.IsRunning);
                Assert.True(project.Commands.ContainsKey("TaskCommand"));
                Assert.True(monitor.ClientSendMesssage());
                var report = gateway.Reports.Last();
                Assert.Equal(("P", projectFile, true), (report.ProjectName, report.ProjectFullPath, report.IsRunning));

                project.Stop();
                Assert.False(dataCheck.IsRunning || tasks.IsRunning);
                // The exit call sends one more report that carries the exit reason and marks the
                // runner as stopped.
                MonitorHelper.ExitRunnerKillListener("MenualExitRun");
                report = gateway.Reports.Last();
                Assert.Equal(("MenualExitRun", false), (report.ExitReason, report.IsRunning));
                Assert.Same(monitor, project.Objects["ListenMonitor"]);
            }
            finally
            {
                host.Error -= onError;
                host.CloseProject();
                gatewayServer.Stop();
                // Monitoring is switched off again for any later test that reads the shared system
                // configuration.
                config.EnableMortoring = false;
            }
        }

        [Fact]
        public void TheNetServiceServesAlarmIOAndTagModulesToAServiceOnLoopback()
        {
            var dir = Directory.CreateTempSubdirectory("netservice").FullName;
            var port = DataServiceTests.FreePort();
            var tagServer = new TagServer();
            // The tag file is saved before WriteProject, which writes no file for TagServer
            // because its content is null.
            tagServer.RootTagGroup.Tags.Add(new BoolTag { Name = "Fault" });
            tagServer.SaveAs(Path.Combine(dir, "Modules", "TagServer.scfg"));
            // The one service S1 links the project to its own server; its ConnectionPath names no tag.
            // The alarm module raises "On" while Tag.Fault is true; its alarms are served to the link too.
            var projectFile = WriteProject(dir, ("TagServer", "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", null), ("AlarmServer", "ZALVIRIO.SCADA.Alarm.AlarmServer,ZALVIRIO.SCADA.Alarm.dll",
                "{\"RootGroup\":{\"Name\":\"Alarm\",\"AlarmItems\":[{\"Name\":\"Fault\",\"TagPath\":\"Tag.Fault\",\"TemplateLink\":\"Switch\"}]},\"AlarmTemplate\":{\"Templates\":[{\"Name\":\"Switch\"," +
                "\"RulesTemplate\":[{\"ClassType\":\"DigitalPresetRule\",\"ChildRules\":[{\"ClassType\":\"DigitalCalculatorRuleItem\",\"Name\":\"On\",\"Enable\":true}]}]}]}}"),
                ("NetService", "ZALVIRIO.SCADA.NetService.NetServer,ZALVIRIO.SCADA.NetService.dll",
                "{\"Name\":\"Net\",\"NetServerConfig\":{\"IP\":\"127.0.0.1\",\"Port\":" + port + "},\"NetServices\":[{\"Name\":\"S1\",\"ConnectionPath\":\"Tag.Gone\"," +
                "\"Config\":{\"IP\":\"127.0.0.1\",\"Port\":" + port + ",\"Services\":{\"Alarm\":[{\"GroupFullName\":\"Alarm\",\"IsUsed\":true}]}}," +
                "\"ServiceModules\":[{\"ClassType\":\"AlarmServiceModel\"},{\"ClassType\":\"IOServiceModule\"},{\"ClassType\":\"TagServiceModule\"}]}]}"));
            var host = ServerHost.GetInstance(false);
            Assert.True(host.LoadProject(projectFile));
            var project = host.Project;
            try
            {
                var alarms = (AlarmServer)project.PlugIns["AlarmServer"];
                var connected = new ConcurrentQueue<string>();
                // Each Connected event of the module named Net queues its full name, which is how
                // the test sees S1 come up.
                project.EventManager.EventServer.Subscribe(new EventInfo { ModuleName = "Net", EventName = "Connected" },
                    (i, a) => connected.Enqueue(((ZALVIRIO.SCADA.Common.Event.EventArg)a).FullName));

                project.Init();
                var fault = (ITag)project.Objects["Tag.Fault"];
                // Fault is set before Start, so the alarm is raised as the project starts.
                fault.Value = true;
                project.Start();
                WaitUntil(() => connected.Contains("NetService.Net.S1"));
                // The alarm raised at start and, read from the linked node, its copy; both recover.
                WaitUntil(() => alarms.AlarmRecords.Count == 2);
                // Both records share name, source, trigger time and status, so the copy read over
                // the link matches the local alarm exactly.
                Assert.Single(alarms.AlarmRecords.Select(r => (r.Name, r.AlarmSource, r.TriggerTime, r.AlarmStatus)).Distinct());
                fault.Value = false;
                // Setting Fault false is expected to recover both the local alarm and its copy.
                WaitUntil(() => alarms.AlarmRecords.Count == 0);

                // After a restart the modules subscribe again on the new server and read the alarms again.
                project.Stop();
                // Fault is true again before Start, so after the restart both records reappear.
                fault.Value = true;
                project.Start();
                WaitUntil(() => alarms.AlarmRecords.Count == 2);

                // The linked node's server restarts with the alarm gone: its copy here is read again and recovers.
                var server = project.PlugIns.OfType<NetServer>().Single().SocketApiServer;
                // With the socket server down the local alarm recovers, leaving only the copy,
                // which can be read again only once the server is back.
                server.Stop();
                fault.Value = false;
                WaitUntil(() => alarms.AlarmRecords.Count == 1);
                Assert.True(server.Start());
                // The longer 30 s allowance leaves time for the link to reconnect and read the
                // alarm list again.
                WaitUntil(() => alarms.AlarmRecords.Count == 0, 30000);

                project.Stop();
                // After Stop, a new client to the service port is expected not to connect.
                using var client = new SocketApiClient("127.0.0.1", port);
                Assert.False(client.IsConnection());
            }
            finally
            {
                host.CloseProject();
            }
        }

        [Fact]
        public void TheNetServiceKeepsTheOtherNodesTagsAndIOTagsAsLocalCopiesEqualBothWays()
        {
            var dir = Directory.CreateTempSubdirectory("netcopies").FullName;
            var port = DataServiceTests.FreePort();
            // Node A's tags and Simulator memory tag, saved as their configuration saves them; the
            // service S1 links the project to its own server, so it is node B as well.
            var tagServer = new TagServer();
            // Both Line1 and Line2 get a Cmd tag, but only Line1 is exported below, so Line2 must
            // get no copy.
            foreach (var name in new[] { "Line1", "Line2" })
            {
                var group = new TagGroup { Name = name };
                group.Tags.Add(new Int32Tag { Name = "Cmd" });
                tagServer.RootTagGroup.TagGroups.Add(group);
            }
            tagServer.SaveAs(Path.Combine(dir, "Modules", "TagServer.scfg"));
            var link = new IOLinkServer();
            // A Simulator device in group IO.Line1 with one memory tag on register M1; Cycle is
            // 20.
            var sim = new SimulatorDevice { Name = "Sim1", DeviceGroupName = "IO.Line1", ProtocolConfig = new SimulatorConfig { Cycle = 20 } };
            sim.Channels.Add(sim.CreateDefalutChannel());
            sim.IoTags.Add(new Int32IOTag { Name = "X", Address = new IOAddress { Register = "M1", DataType = DataType.Int32 } });
            link.DAQManager.Devices.Add(sim);
            link.SaveAs(Path.Combine(dir, "Modules", "IOLink.scfg"));
            var projectFile = WriteProject(dir, ("NetService", "ZALVIRIO.SCADA.NetService.NetServer,ZALVIRIO.SCADA.NetService.dll",
                "{\"Name\":\"Net\",\"NetServerConfig\":{\"IP\":\"127.0.0.1\",\"Port\":" + port + "},\"NetServices\":[{\"Name\":\"S1\"," +
                "\"Config\":{\"IP\":\"127.0.0.1\",\"Port\":" + port + ",\"Services\":{\"Tag\":[{\"GroupFullName\":\"Tag.Line1\",\"IsUsed\":true}]," +
                "\"IO\":[{\"GroupFullName\":\"IO.Line1\",\"IsUsed\":true}]}},\"ServiceModules\":[{\"ClassType\":\"IOServiceModule\"},{\"ClassType\":\"TagServiceModule\"}]}]}"),
                ("TagServer", "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", null),
                ("IOLink", "ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll", null));
            var host = ServerHost.GetInstance(false);
            try
            {
                // A exports its chosen groups of S1, B imports them, as the net service view does, and saves.
                Assert.True(host.LoadProject(projectFile));
                var tags = host.Project.PlugIns.OfType<TagServer>().Single();
                var tagCommand = (TagCommand)tags.Command;
                // The export string for Tag.Line1 is fed straight back as S1's import, so the
                // project imports its own group.
                Assert.True(tagCommand.AddServiceModuleGroup("S1", tagCommand.GetNetServiceModuleStr("S1", new List<string> { "Tag.Line1" })));
                Assert.Equal(new[] { "Tag.Line1" }, tagCommand.GetNetServiceGroups("S1"));
                var ioLink = host.Project.PlugIns.OfType<IOLinkServer>().Single();
                var ioCommand = (IOCommand)ioLink.Command;
                // Asking for "IO" is expected to export the group IO.Line1, the one that holds the
                // device.
                Assert.True(ioCommand.AddServiceModuleGroup("S1", ioCommand.GetNetServiceModuleStr("S1", new List<string> { "IO" })));
                Assert.Equal(new[] { "IO.Line1" }, ioCommand.GetNetServiceGroups("S1"));
                // The copy is given 3 before saving; it reloads as 3, but once linked it takes the
                // remote value 0.
                tagCommand.GetNetServiceTag("S1.Tag.Line1.Cmd").Value = 3;
                Assert.True(tags.Save() && ioLink.Save());

                // The second load reads the saved files, now including the S1 copies.
                Assert.True(host.LoadProject(projectFile));
                var project = host.Project;
                project.Init();
                var cmd = (ITag)project.Objects["Tag.Line1.Cmd"];
                var copy = (ITag)project.Objects["S1.Tag.Line1.Cmd"];
                Assert.Equal(3, copy.Value);
                Assert.False(project.Objects.ContainsKey("S1.Tag.Line2.Cmd"));
                var x = (ITag)project.Objects["IO.Line1.Sim1.X"];
                var xCopy = (ITag)project.Objects["S1.IO.Line1.Sim1.X"];
                project.Start();
                // A copy takes the remote value; its value from before the link is not sent.
                WaitUntil(() => Equals(copy.Value, 0));
                // Writes go both ways: local tags reach the copies, and writes to the copies reach
                // the local tags.
                cmd.Value = 7;
                x.Value = 5;
                WaitUntil(() => Equals(copy.Value, 7) && Equals(xCopy.Value, 5));
                copy.Value = 8;
                xCopy.Value = 6;
                WaitUntil(() => Equals(cmd.Value, 8) && Equals(x.Value, 6));

                // After a restart the modules subscribe again.
                project.Stop();
                project.Start();
                // A write after the restart reaching the copy shows the link works again.
                cmd.Value = 9;
                WaitUntil(() => Equals(copy.Value, 9));
                project.Stop();
            }
            finally
            {
                host.CloseProject();
            }
        }

        [Fact]
        public void SubscriptionsKeepTheNewestChangeUnlessAllValuesAreAskedAndWritesSkipWhatIsNoWritableTag()
        {
            var dir = Directory.CreateTempSubdirectory("netapi").FullName;
            var tagServer = new TagServer();
            // RO is read-only, and WriteValues below must skip it.
            foreach (var name in new[] { "A", "B", "RO" }) tagServer.RootTagGroup.Tags.Add(new BoolTag { Name = name, IsReadOnly = name == "RO" });
            tagServer.SaveAs(Path.Combine(dir, "Modules", "TagServer.scfg"));
            var host = ServerHost.GetInstance(false);
            Assert.True(host.LoadProject(WriteProject(dir, ("TagServer", "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", null))));
            try
            {
                host.Project.Init();
                var a = (ITag)host.Project.Objects["Tag.A"];
                var api = new ApiService();
                // "Tag.?" matches the one-letter names A and B but not RO; LastValue keeps only
                // the newest value per tag.
                var newest = api.Subscribe(new PullSubSetting { WildCardPatterns = new List<string> { "Tag.?" }, DataCacheMode = DataCacheMode.LastValue });
                // Tag.None does not exist; AllValue keeps every change in order.
                var all = api.Subscribe(new PullSubSetting { ObjectPaths = new List<string> { "Tag.A", "Tag.None" }, DataCacheMode = DataCacheMode.AllValue });
                // Each call returns the messages queued since the previous call for that
                // subscription.
                Func<int, List<(string, object)>> take = id => api.GetSubscribedMessage(id).Data.Cast<ValueMsg>().Select(m => (m.FullName, m.Value)).ToList();
                // The first read gives the current values of A and B; they are sorted because
                // their order is not fixed.
                Assert.Equal(new[] { ("Tag.A", (object)false), ("Tag.B", false) }, take(newest).OrderBy(m => m.Item1));

                a.Value = true;
                a.Value = false;
                // Returns false because RO is read-only and None is missing, yet B is still
                // written, its 1L stored as true.
                Assert.False(api.WriteValues(new List<ValueMsg>
                {
                    new ValueMsg { FullName = "Tag.B", Value = 1L },
                    new ValueMsg { FullName = "Tag.RO", Value = true },
                    new ValueMsg { FullName = "Tag.None", Value = true }
                }));
                // A changed twice but the newest-value subscription reports only its final false.
                Assert.Equal(new[] { ("Tag.A", (object)false), ("Tag.B", true) }, take(newest));
                // This subscription was not read before, so it holds A's starting value and both
                // changes.
                Assert.Equal(new[] { ("Tag.A", (object)false), ("Tag.A", true), ("Tag.A", false) }, take(all));

                // After unsubscribing, reading that subscription fails while the other keeps
                // working.
                Assert.True(api.UnSubscribe(all));
                Assert.False(api.GetSubscribedMessage(all).Succeed);
                Assert.True(api.GetSubscribedMessage(newest).Succeed);
            }
            finally
            {
                host.CloseProject();
            }
        }
    }
}
