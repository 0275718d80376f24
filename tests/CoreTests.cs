/*
 * Covers the server host, the custom event plug-in, logging and the event bus. WriteProject writes
 * a project file listing modules and, optionally, each module's JSON file. A test loads that file
 * through ServerHost, drives the project as an IController (Init, Start, later Stop) and closes
 * the project at the end. The logging test changes the system log configuration and restores the
 * old values in its finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.EventBus.Interface;
using ZALVIRIO.SCADA.Server;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so the project loads and closes here never
    /// overlap with other ServerHost tests.
    /// </summary>
    [Collection("ServerHost")]
    public class CoreTests
    {
        /// <summary>
        /// A module RunType is a type name and an assembly file, separated by a comma.
        /// </summary>
        private const string CustomEventRunType = "ZALVIRIO.SCADA.CustomEvent.CustomEventServer,ZALVIRIO.SCADA.CustomEvent.dll";

        /// <summary>
        /// Each tuple becomes one module entry. A null content writes no module file, which is how
        /// a module with an uncreatable type is set up. Values are pasted into the JSON unescaped,
        /// so they must not contain quotes or backslashes.
        /// </summary>
        private static string WriteProject(string dir, params (string name, string runType, string file, string content)[] modules)
        {
            var list = new List<string>();
            foreach (var m in modules)
            {
                list.Add($"{{\"Name\":\"{m.name}\",\"RunType\":\"{m.runType}\",\"FileName\":\"{m.file}\"}}");
                if (m.content != null)
                {
                    File.WriteAllText(Path.Combine(dir, m.file), m.content);
                }
            }
            var projectFile = Path.Combine(dir, "P.sproj");
            // One module gives
            // {"Name":"P","Modules":[{"Name":"CustomEventServer","RunType":"...","FileName":"CustomEvent.json"}]}.
            File.WriteAllText(projectFile, "{\"Name\":\"P\",\"Modules\":[" + string.Join(",", list) + "]}");
            return projectFile;
        }

        [Fact]
        public void CustomEventProjectFiresItemEventsByFullNameAndRefusesOtherNames()
        {
            var dir = Directory.CreateTempSubdirectory("customevent").FullName;
            var projectFile = WriteProject(dir, ("CustomEventServer", CustomEventRunType, "CustomEvent.json",
                "{\"Name\":\"CustomEvent\",\"Groups\":[{\"Name\":\"G1\",\"Items\":[{\"Name\":\"E1\"}]}]}"));
            var host = ServerHost.GetInstance(false);
            Assert.True(host.LoadProject(projectFile));
            var project = ServerHostManager.GetServerHost().Project;
            var controller = (IController)project;
            controller.Init();
            controller.Start();

            var fired = new List<CustomEnventArg>();
            // Every EventTrigger raised by module CustomEvent is collected here, in firing order.
            project.EventManager.EventServer.Subscribe(new EventInfo { ModuleName = "CustomEvent", EventName = "EventTrigger" },
                (info, arg) => fired.Add((CustomEnventArg)arg));
            var command = (CustEventCommand)project.Objects["CustEventCommand"];

            // Only the full name module.group.item fires. E2 is not defined yet and
            // "CustomEvent.G1" names a group, so both return false and add nothing, which leaves
            // two fired events.
            Assert.True(command.CustomEventTrigger("CustomEvent.G1.E1", "{\"a\":1}"));
            Assert.True(command.CustomEventTriggerObj("CustomEvent.G1.E1", new Dictionary<string, int> { { "b", 2 } }));
            Assert.False(command.CustomEventTrigger("CustomEvent.G1.E2"));
            Assert.False(command.CustomEventTrigger("CustomEvent.G1"));
            Assert.Equal(2, fired.Count);
            Assert.All(fired, e => Assert.Equal("CustomEvent.G1.E1", e.FullName));
            Assert.Equal("{\"a\":1}", fired[0].ObjData);
            // The object overload serializes its data to JSON, so the dictionary { b = 2 } arrives
            // as {"b":2}.
            Assert.Equal("{\"b\":2}", fired[1].ObjData);

            // After Stop, E2 is added to G1 and saved into the module file. Reloading the project
            // must read the items back in order E1, E2 and derive E2's full name.
            controller.Stop();
            var server = (CustomEventServer)project.PlugIns["CustomEventServer"];
            Assert.Equal(CustomEventRunType, server.ClassType);
            server.RootGroup.Groups["G1"].Items.Add(new CustomEventItem { Name = "E2" });
            Assert.True(server.Save());
            host.CloseProject();
            Assert.True(host.LoadProject(projectFile));
            var reloaded = (CustomEventServer)ServerHostManager.GetServerHost().Project.PlugIns["CustomEventServer"];
            Assert.Equal(new List<string> { "E1", "E2" }, reloaded.RootGroup.Groups["G1"].Items.Keys);
            Assert.Equal("CustomEvent.G1.E2", reloaded.RootGroup.Groups["G1"].Items["E2"].FullName);
            host.CloseProject();
        }

        [Fact]
        public void LoggerWritesModuleLogsToTheDayFileAndSendsThemToTheLogServer()
        {
            var dir = Directory.CreateTempSubdirectory("corelog").FullName;
            var logConfig = SystemConfigService.GetInstance().SystemConfig.LogConfig;
            // The log configuration is shared by the whole process, so its four fields are saved
            // here and put back in finally.
            var old = (logConfig.LocalLogPath, logConfig.IsPullMELLARIALog, logConfig.MELLARIALogServerIp, logConfig.MELLARIALogServerPort);
            // Binding to port 0 on loopback yields a free port that stands in as the log server.
            // The 5-second receive timeout makes Receive throw instead of blocking forever.
            using var logServer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            logServer.Client.ReceiveTimeout = 5000;
            logConfig.LocalLogPath = Path.Combine(dir, "Log");
            logConfig.MELLARIALogServerIp = "127.0.0.1";
            logConfig.MELLARIALogServerPort = ((IPEndPoint)logServer.Client.LocalEndPoint).Port;
            logConfig.IsPullMELLARIALog = true;
            try
            {
                // One module type cannot be created and one module file is not JSON: the project
                // loads the rest, and both faults are logged.
                var projectFile = WriteProject(dir,
                    ("Missing", "No.Such.Server,No.Such.dll", "Missing.json", null),
                    ("CustomEventServer", CustomEventRunType, "CustomEvent.json", "not json"));
                var host = ServerHost.GetInstance(false);
                Assert.True(host.LoadProject(projectFile));
                // The uncreatable module yields no plug-in. The CustomEvent module still loads,
                // with a root group named CustomEvent, even though its file cannot be parsed.
                var server = (CustomEventServer)Assert.Single(host.Project.PlugIns);
                Assert.Equal("CustomEvent", server.RootGroup.Name);
                host.CloseProject();

                // Log lines go to a file named after the current day, yyyy-MM-dd.log, under
                // LocalLogPath.
                var text = File.ReadAllText(Path.Combine(dir, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
                // The ERROR line names module Missing and quotes its RunType. The WARN line and
                // the JsonReaderException come from the unparsable CustomEvent.json.
                Assert.Contains("[ERROR] 模块 Missing 创建失败：No.Such.Server,No.Such.dll", text);
                Assert.Contains("[WARN] ", text);
                Assert.Contains("JsonReaderException", text);

                // Other log entries may arrive first, so datagrams are read until one mentions
                // Missing or five seconds have passed.
                var end = DateTime.Now.AddSeconds(5);
                string datagram;
                do
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    datagram = Encoding.UTF8.GetString(logServer.Receive(ref from));
                }
                while (!datagram.Contains("Missing") && DateTime.Now < end);
                // Each datagram is a log4j XML event, with the level carried as an attribute.
                Assert.StartsWith("<log4j:event", datagram);
                Assert.Contains("level=\"ERROR\"", datagram);
            }
            finally
            {
                (logConfig.LocalLogPath, logConfig.IsPullMELLARIALog, logConfig.MELLARIALogServerIp, logConfig.MELLARIALogServerPort) = old;
            }
        }

        [Fact]
        public void EventServerRunsHandlersOnlyForRegisteredEvents()
        {
            // Trigger returns false while an event is unregistered. After Register, a new
            // EventInfo with the same module and event names reaches the handler, so events are
            // matched by name, not by instance. The unregistered "Other" is refused, which leaves
            // only the value 2.
            IEventServer server = new EventBusServer();
            var info = new EventInfo { ModuleName = "M", EventName = "E" };
            var args = new List<object>();
            server.Subscribe(info, (i, a) => args.Add(a));

            Assert.False(server.Trigger(info, 1));
            server.Register(new EventInfo { ModuleName = "M", EventName = "E", FilterType = "Common" });
            Assert.True(server.Trigger(new EventInfo { ModuleName = "M", EventName = "E" }, 2));
            Assert.False(server.Trigger(new EventInfo { ModuleName = "M", EventName = "Other" }, 3));
            Assert.Equal(new List<object> { 2 }, args);
        }
    }
}
