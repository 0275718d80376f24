/*
 * Runs the gateway service on an RPC server inside the test process and drives it through the
 * tool's GatewaySocketChannel. The constructor starts the server on a free port, waits for the
 * channel, logs in and records the token against the channel's session. Dispose undoes these steps
 * in reverse and closes whatever project the shared ServerHost singleton holds. Each test writes a
 * project into its temp folder and uses Run to load and start it in that singleton. It then checks
 * what the channel reports about tags, IO, alarms or redundancy. The ServerHost collection keeps
 * these tests from running in parallel with others that share the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.IO.Simulator;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;
using ZALVIRIO.SCADA.Tag;

namespace Tests
{
    /// <summary>
    /// The gateway service in this process, on its RPC server as GatewayServiceManager joins them,
    /// and the tool's GatewaySocketChannel. The gateway runs no project while it is not authorized,
    /// so each test loads and starts its project in this process's server host itself.
    /// </summary>
    [Collection("ServerHost")]
    public class GatewayHostTests : IDisposable
    {
        /// <summary>
        /// Per-test folder: Run writes P.sproj and the Modules files here, and Dispose deletes the
        /// whole tree.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("gatewayhost").FullName;
        private readonly RpcServer _server;
        private readonly GatewaySocketChannel _channel;

        public GatewayHostTests()
        {
            var port = DataServiceTests.FreePort();
            // The socket server and the GatewayService config get the same free port.
            _server = new RpcServer(new SocketServerConfig { ListenPort = port }, new GatewayService(new GatewayConfig { Port = port }));
            Assert.True(_server.Start());
            _channel = new GatewaySocketChannel("127.0.0.1", port);
            // Polls every 100 ms for up to 20 seconds with no assert of its own, so a channel that
            // never connects shows up as a failure of the login call below.
            for (var end = DateTime.Now.AddSeconds(20); !_channel.Connection && DateTime.Now < end;) Thread.Sleep(100);
            // On success the login's Message carries the session token. AddToken files it under
            // the channel's SessionId, as the tool does after logging in.
            var login = _channel.ExecRemoteMethod<InvokeResult>("Login", new object[] { "admin", GatewayHelper.DesEncrypt("123456") });
            TokenHelper.AddToken(_channel.SessionId, login.Message, "admin");
        }

        public void Dispose()
        {
            // A later test's channel may be given the same port, and so the same session.
            TokenHelper.RemoveToken(_channel.SessionId);
            // The token is removed while the channel is still open, then the channel and server
            // are shut. The project that Run loaded into the singleton is closed last.
            _channel.Dispose();
            _server.Stop();
            ServerHost.GetInstance(false).CloseProject();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes P.sproj with a tag module holding Tag.Line1.Run and the given further module, loads
        /// it into the server host and starts it.
        /// </summary>
        private void Run(string module = "")
        {
            // The Modules array is closed only by the concatenation, so a caller's module text
            // that starts with a comma becomes a further element. With the default empty string
            // the project holds just the TagServer.
            File.WriteAllText(Path.Combine(_dir, "P.sproj"), """
                { "Name": "P", "Modules": [ { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" }
                """ + module + "] }");
            // One group Line1 holding one BoolTag Run gives the tag Tag.Line1.Run, so the first
            // test reads a TagCount of 1.
            var tags = new TagServer();
            tags.RootTagGroup.TagGroups.Add(new TagGroup { Name = "Line1" });
            tags.RootTagGroup.TagGroups[0].Tags.Add(new BoolTag { Name = "Run" });
            tags.SaveAs(Path.Combine(_dir, "Modules", "TagInfo.scfg"));
            var host = ServerHost.GetInstance(false);
            Assert.True(host.LoadProject(Path.Combine(_dir, "P.sproj")));
            // && skips Start when Init fails, and the assert then fails either way.
            Assert.True(host.Project.Init() && host.Project.Start());
        }

        [Fact]
        public void TheToolReadsWritesAndSubscribesTheTagsOfTheRunningProjectAndStopsIt()
        {
            Run();
            // Neither started nor restarted by the gateway: the running project stays as it is.
            Assert.Contains("授权", _channel.ExecRemoteMethod<InvokeMessage>("StartRunner").ErrorMsg);
            Assert.False(_channel.ExecRemoteMethod<InvokeMessage>("RestartRunner").IsSuccess);
            var info = _channel.ExecRemoteMethod<GatewayStateInfo>("GetGateWayInfo");
            Assert.Equal(("P", true, 1), (info.ProjectName, info.IsRunning, info.TagCount));
            Assert.NotNull(_channel.ExecRemoteMethod<JObject>("GetTagServer")["RootTagGroup"]);

            // With DataCacheMode.AllValue the server keeps each value change under the returned
            // id; an id above zero means the subscription was made.
            var id = _channel.Subscribe(new PullSubSetting { WildCardPatterns = new List<string> { "Tag.*" }, DataCacheMode = DataCacheMode.AllValue });
            Assert.True(id > 0);
            // The string "true" is accepted for the bool tag. The reply is split on ';' and
            // upper-cased, and one part must read TRUE.
            Assert.Contains("TRUE", _channel.ExecRemoteMethod<string>("WriteTagValue", new object[] { new ValueItem("Tag.Line1.Run", "true") }).ToUpper().Split(';'));
            // Writing a tag that does not exist gives a reply starting with False.
            Assert.StartsWith("False", _channel.ExecRemoteMethod<string>("WriteTagValue", new object[] { new ValueItem("Tag.Line1.None", true) }));
            Assert.Equal(true, _channel.ReadProperty("Tag.Line1.Run", "Value").Value);
            var messages = _channel.GetSubscribedMessage(id);
            // The cache gives back both values in order: the tag's initial false, then the written
            // true.
            Assert.Equal(new object[] { false, true }, messages.Data.OfType<ValueMsg>().Select(m => m.Value));
            Assert.True(_channel.UnSubscribe(id));
            // After UnSubscribe the id is no longer known, so fetching its messages fails.
            Assert.False(_channel.GetSubscribedMessage(id).Succeed);

            Assert.True(_channel.ExecRemoteMethod<InvokeMessage>("StopRunner").IsSuccess);
            Assert.False(_channel.ExecRemoteMethod<GatewayStateInfo>("GetGateWayInfo").IsRunning);
        }

        [Fact]
        public void TheIOTabReadsEachIOTagAsAnObjectKeyedByItsFullName()
        {
            // The IO module's file: a simulator IO.Sim1 with the memory tag Mem.
            var sim = new SimulatorDevice { Name = "Sim1", DeviceGroupName = "IO", ProtocolConfig = new SimulatorConfig { Cycle = 50 } };
            // The simulator device needs a channel before its tag can be read; the Int32 tag sits
            // at register M1.
            sim.Channels.Add(sim.CreateDefalutChannel());
            sim.IoTags.Add(new Int32IOTag { Name = "Mem", Address = new IOAddress { Register = "M1", DataType = DataType.Int32 } });
            var link = new IOLinkServer();
            link.DAQManager.Devices.Add(sim);
            Assert.True(link.SaveAs(Path.Combine(_dir, "Modules", "IOLink.scfg")));
            // The leading comma appends IOLink after TagServer in the Modules array Run writes.
            Run(""", { "Name": "IOLink", "RunType": "ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll", "FileName": "Modules/IOLink.scfg" }""");

            // GatewayIOViewModel: each item read is a JSON object whose Key names the IO tag.
            Assert.True(_channel.Write(new ValueItem("IO.Sim1.Mem", 7)).IsSuccess);
            // ReadIO returns one item for the one name. Its text is JSON, parsed into a
            // dictionary, so a whole number comes back as a long, hence 7L below.
            Func<Dictionary<string, object>> read = () => JsonHelper.JsonDeserialize<Dictionary<string, object>>(_channel.ReadIO(new List<string> { "IO.Sim1.Mem" }).Single().ToString());
            // The written value is read back only after the simulator's next 50 ms cycle, so this
            // polls for up to 5 seconds.
            for (var end = DateTime.Now.AddSeconds(5); !Equals(read()["Value"], 7L) && DateTime.Now < end;) Thread.Sleep(100);
            Assert.Equal(("IO.Sim1.Mem", 7L), ((string)read()["Key"], read()["Value"]));
        }

        [Fact]
        public void TheAlarmTabReadsTheAlarmsTheRunningProjectRaises()
        {
            // A project whose alarm module raises "On" while Tag.Line1.Run is true.
            Directory.CreateDirectory(Path.Combine(_dir, "Modules"));
            // Alarm group Line1 has item Run linked to Tag.Line1.Run through template Switch. Its
            // digital rule item On is what the test expects to be raised.
            File.WriteAllText(Path.Combine(_dir, "Modules", "Alarm.scfg"), """
                { "RootGroup": { "Name": "Alarm", "AlarmGroups": [ { "Name": "Line1", "AlarmItems": [ { "Name": "Run", "TagPath": "Tag.Line1.Run", "TemplateLink": "Switch" } ] } ] },
                  "AlarmTemplate": { "Templates": [ { "Name": "Switch", "AlarmType": 1, "RulesTemplate": [ { "ClassType": "DigitalPresetRule", "ChildRules": [
                    { "ClassType": "DigitalCalculatorRuleItem", "Name": "On", "Enable": true } ] } ] } ] } }
                """);
            Run(""", { "Name": "AlarmServer", "RunType": "ZALVIRIO.SCADA.Alarm.AlarmServer,ZALVIRIO.SCADA.Alarm.dll", "FileName": "Modules/Alarm.scfg" }""");

            // GatewayAlarmViewModel: the standby snapshot, and the changes of its subscription.
            var id = _channel.ExecRemoteMethod<long>("SubscribeAlarm");
            // The new subscription id must appear among the server's current ones before records
            // are read for it.
            Assert.Contains(id, _channel.ExecRemoteMethod<List<long>>("GetCurrentSubscribeId"));
            Assert.Empty(_channel.ExecRemoteMethod<List<AlarmRecord>>("GetAllAlarmRecords", new object[] { id }));
            Assert.StartsWith("True", _channel.ExecRemoteMethod<string>("WriteTagValue", new object[] { new ValueItem("Tag.Line1.Run", true) }));
            // Once the tag is true exactly one unrecovered alarm exists. Its AlarmSource is the
            // group path Alarm.Line1.Run and its LinkAlarmPath is the tag.
            var alarm = Assert.Single(_channel.ExecRemoteMethod<List<AlarmRecord>>("GetAllAlarmRecordsNoRevoceryAlarm"));
            Assert.Equal(("On", "Alarm.Line1.Run", "Tag.Line1.Run"), (alarm.Name, alarm.AlarmSource, alarm.LinkAlarmPath));
            Assert.Equal("On", Assert.Single(_channel.ExecRemoteMethod<List<AlarmRecord>>("GetAllAlarmRecords", new object[] { id })).Name);
        }

        [Fact]
        public void TheToolSeesTheRedundancyLinkAndSwitchesPrimaryAndBackupOnBothNodes()
        {
            // This node's RDDC module, primary, and the other node's module on its own file.
            int local = DataServiceTests.FreePort(), remote = DataServiceTests.FreePort();
            string Settings(int own, int peer, string primary) => $$"""{ "Enabled": true, "Communication": { "Local": { "Port": {{own}} }, "Remote": { "IPs": [ "127.0.0.1" ], "Port": {{peer}} } }, "ProvidedServices": { "DefaultPrimary": {{primary}} } }""";
            Directory.CreateDirectory(Path.Combine(_dir, "Modules"));
            File.WriteAllText(Path.Combine(_dir, "Modules", "RDDC.scfg"), Settings(local, remote, "true"));
            // The other node's file sits outside Modules and is loaded by a separate
            // RedundancyServer in this process, not by the project.
            File.WriteAllText(Path.Combine(_dir, "Other.scfg"), Settings(remote, local, "false"));
            var other = new RedundancyServer();
            other.Load(Path.Combine(_dir, "Other.scfg"));
            other.Start();
            try
            {
                Run(""", { "Name": "RDDC", "RunType": "ZALVIRIO.SCADA.RDDC.RedundancyServer,ZALVIRIO.SCADA.RDDC.dll", "FileName": "Modules/RDDC.scfg" }""");
                Func<GatewayStateInfo> info = () => _channel.ExecRemoteMethod<GatewayStateInfo>("GetGateWayInfo");
                // The link needs time to form; this polls for up to 10 seconds.
                for (var end = DateTime.Now.AddSeconds(10); !info().IsRddcConnected && DateTime.Now < end;) Thread.Sleep(100);
                Assert.Equal((true, (byte)0), (info().IsRddcConnected, info().ProjectState));
                Assert.True(_channel.ExecRemoteMethod<bool>("RddcSwitch"));
                // ProjectState reads 0 while this node is primary and 1 after RddcSwitch, when the
                // other node reports itself primary.
                Assert.Equal(((byte)1, true), (info().ProjectState, other.IsPrimary));
            }
            finally
            {
                // Stops the other node even when an assert fails; this node's module is closed
                // with the project in Dispose.
                other.Stop();
            }
        }
    }
}
