/*
 * Builds data service projects on disk and runs them through the shared ServerHost, with tags
 * written through the project's object table and the results read back where they land. Those
 * places are a local mosquitto broker, local RabbitMQ queues or the Web API's HTTP port. Each
 * end-to-end test follows the same order: save the module files, write the .sproj, subscribe or
 * declare queues, then LoadProject, Init and Start. Only after that are tags changed, and the
 * finally block closes the project before the broker and folder are removed. The last three tests
 * run DataServer saving, format filling and TopicPublisher dispatch without a host, using the
 * local Tag and Channel doubles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Cache;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.DataService.RabbitMQ;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataService.WebAPI;

namespace Tests
{
    /// <summary>The data service module: links configured and saved, an MQTT link, a RabbitMQ link and the IOT service run through ServerHost against local brokers, then the format and dispatch rules.</summary>
    [Collection("ServerHost")]
    public class DataServiceTests
    {
        /// <summary>
        /// Type name and assembly, comma-separated, as a project module entry's RunType names the
        /// DataServer module to load.
        /// </summary>
        private const string RunType = "ZALVIRIO.SCADA.DataService.DataServer,ZALVIRIO.SCADA.DataService.dll";

        /// <summary>A tag as the tag module puts it into the project.</summary>
        private class Tag : BaseObject, ITag
        {
            /// <summary>
            /// Backing value for Value; ValueType reports object, so the tag accepts ints, doubles
            /// and strings alike in the dispatch test.
            /// </summary>
            private object _value;
            public object Value
            {
                get => _value;
                // Raises ValueChanged on every set, even when the value is unchanged, so writing 1
                // twice reaches the publisher twice.
                set { _value = value; ValueChanged?.Invoke(this, new TagChangedEventArgs { Tag = this, Value = value }); }
            }
            public Type ValueType => typeof(object);
            public object InitValue { get; set; }
            public bool IsSaveInitValue { get; set; }
            public bool IsReadOnly { get; set; }
            public bool IsSysTag { get; set; }
            public string ExtendedDomain { get; set; }
            public ushort QualityStamp { get; set; }
            public DateTime TimeStamp { get; set; }
            public event EventHandler<TagChangedEventArgs> ValueChanged;
        }

        /// <summary>
        /// Captures what TopicPublisher sends instead of reaching a broker; Open and Close do
        /// nothing.
        /// </summary>
        private class Channel : IDataChannel
        {
            /// <summary>
            /// Each publish is stored as topic, a space, then the message, so tests split on the
            /// first space to get the payload.
            /// </summary>
            public readonly ConcurrentQueue<string> Sent = new ConcurrentQueue<string>();
            public void Open() { }
            public void Close() { }
            public void Publish(TopicItem item, string topic, string message) => Sent.Enqueue(topic + " " + message);
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused loopback port; the port is read and the
        /// listener released so a broker, the Web API or the MES server can bind it next.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls the condition every 20 ms and fails the test with "timed out" once 10 seconds have
        /// passed without it becoming true.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Every message the broker on port passes on, as "topic payload".</summary>
        private static async Task<ConcurrentQueue<string>> SubscribeAll(IMqttClient subscriber, int port)
        {
            var received = new ConcurrentQueue<string>();
            // The handler is attached before connecting so no message that arrives right after the
            // subscription is lost.
            subscriber.ApplicationMessageReceivedAsync += e =>
            {
                received.Enqueue(e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build();
            // The broker process may not be listening yet, so a failed connect surfaces as
            // AggregateException from Wait and the attempt is repeated until WaitFor's 10 seconds
            // run out.
            WaitFor(() => { try { subscriber.ConnectAsync(options).Wait(); return true; } catch (AggregateException) { return false; } });
            // The "#" filter matches every topic, so the queue gets both templated and
            // default-topic messages.
            await subscriber.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter("#").Build());
            return received;
        }

        [Fact]
        public async Task Project_publishes_tag_values_over_a_configured_mqtt_link_to_a_local_broker()
        {
            var port = FreePort();
            // A fresh mosquitto on the free port gives each test its own broker; output is
            // redirected so it does not mix with test output.
            using var broker = Process.Start(new ProcessStartInfo("mosquitto", "-p " + port) { RedirectStandardError = true, RedirectStandardOutput = true });
            var dir = Directory.CreateTempSubdirectory("dataservice").FullName;
            var host = ServerHostManager.GetServerHost();
            using var subscriber = new MqttClientFactory().CreateMqttClient();
            try
            {
                // Configured as the views do it, then saved in the project's Modules folder.
                var server = new DataServer();
                server.Load(Path.Combine(dir, "Modules", "DataService.scfg"));
                // IsLinkMQTTStatus names a tag the link writes its connection state to; the test
                // waits on it before changing values.
                var mqtt = new GroupLink { Name = "Mqtt1", LinkConfig = new MqttLinkConfig { Enable = true, Ip = "127.0.0.1", Port = port, IsLinkMQTTStatus = "Tag.Online" } };
                // $Key$ is the item name. $Value$ sits inside quotes here, yet a numeric value
                // comes out unquoted, and $Tag.T1#Description$ reads the tag's Description
                // property.
                mqtt.Templates.Add(new Template
                {
                    Name = "Json",
                    TopicTemplate = new CustomFormat { Format = "plant/$Key$" },
                    MessageTemplate = new JsonFormat { Format = "{\"name\":\"$Key$\",\"value\":\"$Value$\",\"unit\":\"$Tag.T1#Description$\"}" }
                });
                var line = new BaseDataServiceGroup { Name = "Line1" };
                // OnDemandWithConsistentOnChange with DeadZone 0.5 publishes a change only when it
                // moves at least that far from the last value sent.
                line.Items.Add(new MqttItem { Name = "Temp", FullTagPath = "Tag.T1", TemplateName = "Json", PublishQosLevel = 1,
                    DispatcherConfig = new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemandWithConsistentOnChange, DeadZone = 0.5 } });
                // With no template and no dispatcher setting, Raw goes out on the default topic
                // DataService/link/group/item with the bare value on every change.
                line.Items.Add(new MqttItem { Name = "Raw", FullTagPath = "Tag.T1" });
                mqtt.Groups.Add(line);
                server.DataLinkGroup.DataLinks.Add(mqtt);
                // An enabled RabbitMQ link with no broker settings is saved too; the test only
                // checks that it survives loading, in its saved order.
                server.DataLinkGroup.DataLinks.Add(new GroupLink { Name = "RabbitMQ1", LinkConfig = new RabbitMQLinkConfig { Enable = true } });
                Assert.True(server.Save());
                // Tag.T1's Description "°C" is what the message template's #Description variable
                // reads back.
                var tags = new ZALVIRIO.SCADA.Tag.TagServer();
                tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T1", Description = "°C" });
                tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.BoolTag { Name = "Online" });
                Assert.True(tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg")));
                // The two FileName entries use different separators (one slash, one escaped
                // backslash), and the project loads both.
                File.WriteAllText(Path.Combine(dir, "Demo.sproj"),
                    $$"""{ "Name": "Demo", "Modules": [ { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" }, { "Name": "DataService", "RunType": "{{RunType}}", "FileName": "Modules\\DataService.scfg" } ] }""");

                // Subscribing before the project starts means nothing published at start-up is
                // missed.
                var received = await SubscribeAll(subscriber, port);

                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                var project = host.Project;
                Assert.True(project.Init());
                var t1 = (ITag)project.Objects["Tag.T1"];
                var online = (ITag)project.Objects["Tag.Online"];
                Assert.True(project.Start());
                // Values written before the link reports Online would be published before the MQTT
                // client is connected.
                WaitFor(() => Equals(online.Value, true));
                t1.Value = 20.0;
                t1.Value = 20.25; // within the dead zone of Temp
                // 21.5 is 1.5 away from the last sent 20.0, beyond the 0.5 dead zone, so Temp
                // publishes it.
                t1.Value = 21.5;
                // Five messages expected: Temp sends 20.0 and 21.5, and Raw sends all three
                // values.
                WaitFor(() => received.Count >= 5);
                Assert.Equal(new[] { "plant/Temp {\"name\":\"Temp\",\"value\":20.0,\"unit\":\"°C\"}", "plant/Temp {\"name\":\"Temp\",\"value\":21.5,\"unit\":\"°C\"}" },
                    received.Where(m => m.StartsWith("plant/")));
                // Raw has no JSON template, so values go out as plain text, with 20.0 shown as
                // "20".
                Assert.Equal(new[] { "DataService/Mqtt1/Line1/Raw 20", "DataService/Mqtt1/Line1/Raw 20.25", "DataService/Mqtt1/Line1/Raw 21.5" },
                    received.Where(m => m.StartsWith("DataService/")));

                Assert.True(project.Stop());
                // Stopping the project sets the link's status tag back to false.
                Assert.Equal(false, online.Value);
                var links = ((DataServer)project.PlugIns["DataService"]).DataLinkGroup.DataLinks;
                // The default WebAPI link comes first, followed by the saved links in the order
                // they were added.
                Assert.Equal(new[] { "WebAPI", "Mqtt1", "RabbitMQ1" }, links.Select(l => l.Name));
            }
            finally
            {
                // The project is closed before the broker is killed and before the folder it reads
                // from is deleted.
                host.CloseProject();
                broker.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Project_publishes_tag_values_to_the_local_rabbitmq_queues_of_an_enabled_rabbitmq_link()
        {
            var dir = Directory.CreateTempSubdirectory("dataservice").FullName;
            var host = ServerHostManager.GetServerHost();
            // A new id is built into every SendTopic and queue name, so runs never share queues on
            // the local RabbitMQ.
            var id = Guid.NewGuid().ToString("N");
            using var connection = new RabbitMQ.Client.ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
            using var consumer = connection.CreateModel();
            // Per link name, item A's default queue is SendTopic/DataService/link/G/A (not
            // durable, auto-delete), and item B's custom topic gives SendTopic/b (durable, not
            // auto-delete). The order is Rmq A, Rmq b, Off A, Off b.
            var queues = new[] { "Rmq", "Off" }.SelectMany(name => new[] { (name + id + "/DataService/" + name + "/G/A", false, true), (name + id + "/b", true, false) }).ToList();
            try
            {
                var tags = new ZALVIRIO.SCADA.Tag.TagServer();
                var line = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "Line1" };
                line.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "A" });
                line.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "B" });
                line.Tags.Add(new ZALVIRIO.SCADA.Tag.BoolTag { Name = "Online" });
                tags.RootTagGroup.TagGroups.Add(line);
                tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
                var server = new DataServer();
                server.Load(Path.Combine(dir, "Modules", "DataService.scfg"));
                GroupLink Link(string name, bool enable)
                {
                    // Both links write their connection status to Tag.Line1.Online; only the
                    // enabled one ever sets it.
                    var link = new GroupLink { Name = name, LinkConfig = new RabbitMQLinkConfig { Enable = enable, HostName = "127.0.0.1", SendTopic = name + id, IsLinkRMQStatus = "Tag.Line1.Online" } };
                    var group = new BaseDataServiceGroup { Name = "G" };
                    // AutoDelete and Durable on the items decide how the link declares each queue,
                    // and they match the flags the consumer declares below.
                    group.Items.Add(new RabbitMQItem { Name = "A", FullTagPath = "Tag.Line1.A", AutoDelete = true });
                    group.Items.Add(new RabbitMQItem { Name = "B", FullTagPath = "Tag.Line1.B", CustomTopic = "b", Durable = true });
                    link.Groups.Add(group);
                    server.DataLinkGroup.DataLinks.Add(link);
                    return link;
                }
                // The Off link is saved disabled, so its two queues must stay empty.
                Link("Rmq", true);
                Link("Off", false);
                Assert.True(server.Save());
                File.WriteAllText(Path.Combine(dir, "Demo.sproj"), "{\"Name\":\"Demo\",\"Modules\":["
                    + "{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"},"
                    + "{\"Name\":\"DataService\",\"RunType\":\"" + RunType + "\",\"FileName\":\"Modules\\\\DataService.scfg\"}]}");
                // The consumer's queues, declared as the items say; a link declaring them otherwise would fail.
                queues.ForEach(q => consumer.QueueDeclare(q.Item1, q.Item2, false, q.Item3, null));
                // Drains a queue with auto-acknowledge until BasicGet returns null, so each call
                // returns only the messages not yet taken.
                List<string> Take(string queue)
                {
                    var messages = new List<string>();
                    for (var got = consumer.BasicGet(queue, true); got != null; got = consumer.BasicGet(queue, true))
                    {
                        messages.Add(System.Text.Encoding.UTF8.GetString(got.Body));
                    }
                    return messages;
                }

                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                var project = host.Project;
                Assert.True(project.Init());
                Assert.True(project.Start());
                var online = (ITag)project.Objects["Tag.Line1.Online"];
                // Setting values before the link is connected would lose them, so the test waits
                // for the status tag.
                WaitFor(() => Equals(online.Value, true));
                ((ITag)project.Objects["Tag.Line1.A"]).Value = 1.5;
                ((ITag)project.Objects["Tag.Line1.B"]).Value = 2;
                ((ITag)project.Objects["Tag.Line1.A"]).Value = 3;
                var a = new List<string>();
                var b = new List<string>();
                // Take empties the queue on each call, so results are added up across polls until
                // A has two messages and b has one.
                WaitFor(() => { a.AddRange(Take(queues[0].Item1)); b.AddRange(Take(queues[1].Item1)); return a.Count >= 2 && b.Count >= 1; });
                // Each item's queue holds only its own tag's values, in the order they were
                // written.
                Assert.Equal(new[] { "1.5", "3" }, a);
                Assert.Equal(new[] { "2" }, b);
                Assert.True(project.Stop());
                Assert.Equal(false, online.Value);
                // Indexes 2 and 3 are the disabled link's queues; nothing reached them.
                Assert.Empty(Take(queues[2].Item1).Concat(Take(queues[3].Item1)));
            }
            finally
            {
                host.CloseProject();
                // Queues are deleted on cleanup even when not empty or still in use, because
                // durable b would otherwise outlast the test.
                queues.ForEach(q => consumer.QueueDelete(q.Item1, false, false));
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task Iot_service_reports_its_entities_properties_over_mqtt_by_their_report_mode_while_enabled()
        {
            var port = FreePort();
            using var broker = Process.Start(new ProcessStartInfo("mosquitto", "-p " + port) { RedirectStandardError = true, RedirectStandardOutput = true });
            var dir = Directory.CreateTempSubdirectory("iotservice").FullName;
            var host = ServerHostManager.GetServerHost();
            using var subscriber = new MqttClientFactory().CreateMqttClient();
            try
            {
                var tags = new ZALVIRIO.SCADA.Tag.TagServer();
                var line = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "Line1" };
                // Four double tags start at 0.0, which the timer-driven properties P3 and P4
                // report first.
                foreach (var name in new[] { "A", "B", "C", "D" })
                {
                    line.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = name });
                }
                tags.RootTagGroup.TagGroups.Add(line);
                tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
                // One entity as the IOT view saves it, one as the move from a data service link writes it.
                var iot = new ZALVIRIO.SCADA.IOTService.IOTServiceManage
                {
                    ServerConfig = new ZALVIRIO.SCADA.IOTService.TargetServerConfig { Enable = true, MqttServer = "127.0.0.1", MqttPort = port, MqttID = "GW1", GatewaySN = "GW1", Reporter = "R" },
                    Entitys = { new ZALVIRIO.SCADA.IOTService.EntityEto { Id = "E1", Properties = { new ZALVIRIO.SCADA.IOTService.Property { Id = "P1", TagPath = "Tag.Line1.A",
                        DispatcherConfig = new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemandWithConsistentOnChange, DeadZone = 1 } } } } },
                    PropertyUpdataModel = Newtonsoft.Json.Linq.JArray.Parse("""
                        [ { "Id": "E2", "Properties": [ { "Id": "P2", "LinkTag": "Tag.Line1.B", "ReportMode": { "Deadband": 0.5, "Interval": 0, "Type": "ValueChanged" } },
                                                        { "Id": "P3", "LinkTag": "Tag.Line1.C", "ReportMode": { "Deadband": 0, "Interval": 200, "Type": "Timer" } },
                                                        { "Id": "P4", "LinkTag": "Tag.Line1.D", "ReportMode": { "Deadband": 0.5, "Interval": 200, "Type": "All" } } ] } ]
                        """)
                };
                // E1 uses a DispatcherSetting with dead zone 1. E2's properties come from the JSON
                // model with report modes: ValueChanged with deadband 0.5, Timer every 200 ms, and
                // All, which combines both.
                iot.SaveAs(Path.Combine(dir, "Modules", "IOTService.scfg"));
                File.WriteAllText(Path.Combine(dir, "Demo.sproj"), "{\"Name\":\"Demo\",\"Modules\":["
                    + "{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"},"
                    + "{\"Name\":\"IOTService\",\"RunType\":\"ZALVIRIO.SCADA.IOTService.IOTServiceManage,ZALVIRIO.SCADA.IOTService.dll\",\"FileName\":\"Modules\\\\IOTService.scfg\"}]}");
                // Messages are published on MqttID/entity id, with a payload holding the id, the
                // reporter and one property value.
                var received = await SubscribeAll(subscriber, port);

                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                var project = host.Project;
                Assert.True(project.Init());
                Assert.True(project.Start());
                // The first P3 timer report of C's starting 0.0, plus any P4 report, shows the
                // service is connected and reporting.
                WaitFor(() => received.Contains("GW1/E2 {\"id\":\"E2\",\"reporter\":\"R\",\"P3\":0.0}") && received.Any(m => m.Contains("\"P4\"")));
                // A goes 1.0, 1.5, 3.0 against E1's dead zone 1, and B goes 1.0, 1.2, 2.0 against
                // P2's deadband 0.5. C changes once, and D moves only 0.3.
                foreach (var (tag, value) in new[] { ("A", 1.0), ("A", 1.5), ("A", 3.0), ("B", 1.0), ("B", 1.2), ("B", 2.0), ("C", 7.0), ("D", 0.3) })
                {
                    ((ITag)project.Objects["Tag.Line1." + tag]).Value = value;
                }
                Thread.Sleep(500); // P4's interval passes twice with D within its dead band
                ((ITag)project.Objects["Tag.Line1.D"]).Value = 2.0;
                // Waits until P2 has reported twice, P3 has reported C's 7.0 and P4 has reported
                // twice.
                WaitFor(() => received.Count(m => m.Contains("\"P2\"")) >= 2 && received.Contains("GW1/E2 {\"id\":\"E2\",\"reporter\":\"R\",\"P3\":7.0}") && received.Count(m => m.Contains("\"P4\"")) >= 2);
                // 1.5 is only 0.5 from the last sent 1.0 and inside the dead zone of 1, so E1
                // reports just 1.0 and 3.0.
                Assert.Equal(new[] { "GW1/E1 {\"id\":\"E1\",\"reporter\":\"R\",\"P1\":1.0}", "GW1/E1 {\"id\":\"E1\",\"reporter\":\"R\",\"P1\":3.0}" }, received.Where(m => m.StartsWith("GW1/E1 ")));
                // The value is the text after the payload's last colon, with the closing brace
                // removed, which works because the property is the last key. B's 1.2 stays within
                // 0.5 of 1.0 and is not reported.
                Assert.Equal(new[] { "1.0", "2.0" }, received.Where(m => m.Contains("\"P2\"")).Select(m => m.Split(':').Last().TrimEnd('}')));
                // P4 reports its first 0.0 and then D's 2.0; the timer ticks while D sits at 0.3
                // add nothing, since 0.3 is inside the 0.5 deadband.
                Assert.Equal(new[] { "0.0", "2.0" }, received.Where(m => m.Contains("\"P4\"")).Select(m => m.Split(':').Last().TrimEnd('}')));
                Assert.True(project.Stop());

                // Switched off, the module reports nothing.
                ((ZALVIRIO.SCADA.IOTService.IOTServiceManage)project.PlugIns["IOTService"]).ServerConfig.Enable = false;
                // The flag was changed on the loaded module after Stop, so this Start runs with
                // reporting turned off.
                Assert.True(project.Start());
                // Cleared after Start, so leftover messages from the first run cannot count.
                received.Clear();
                ((ITag)project.Objects["Tag.Line1.A"]).Value = 9.0;
                // 600 ms covers several timer periods of P3 and P4, yet nothing may arrive.
                Thread.Sleep(600);
                Assert.Empty(received);
            }
            finally
            {
                host.CloseProject();
                broker.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task Web_api_link_reads_and_writes_tags_and_serves_topics_alarms_and_recipes_until_stopped()
        {
            var dir = Directory.CreateTempSubdirectory("dataservice").FullName;
            var host = ServerHostManager.GetServerHost();
            using var http = new HttpClient();
            try
            {
                var tags = new ZALVIRIO.SCADA.Tag.TagServer();
                var line = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "Line1" };
                // Tag.Line1.Code is written, read, watched by alarm A1 and filled from the recipe.
                line.Tags.Add(new ZALVIRIO.SCADA.Tag.StringTag { Name = "Code" });
                tags.RootTagGroup.TagGroups.Add(line);
                tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
                var recipes = new ZALVIRIO.SCADA.Recipe.RecipeServer();
                var recipe = new ZALVIRIO.SCADA.Recipe.Recipe { Name = "R1" };
                // Record A's only value "X1" lines up with the one element, which is linked to
                // Tag.Line1.Code.
                recipe.AddRecipeElement(new ZALVIRIO.SCADA.Recipe.Element { Name = "Code", DataType = typeof(string), LinkTagFullName = "Tag.Line1.Code" });
                recipe.AddRecipeRecord(new ZALVIRIO.SCADA.Recipe.Record { Name = "A", Values = new object[] { "X1" } });
                var group = new ZALVIRIO.SCADA.Recipe.RecipeGroup { Name = "Line1" };
                group.Recipes.Add(recipe);
                recipes.RootGroup.RecipeGroups.Add(group);
                recipes.SaveAs(Path.Combine(dir, "Modules", "Recipe.scfg"));
                var server = new DataServer();
                server.Load(Path.Combine(dir, "Modules", "DataService.scfg"));
                var port = FreePort();
                // The WebAPI link that Load creates by default is the only one, and it gets a free
                // port here.
                server.DataLinkGroup.DataLinks.OfType<WebApiLink>().Single().LinkConfig = new WebApiConfig { Enable = true, Port = port };
                Assert.True(server.Save());
                File.WriteAllText(Path.Combine(dir, "Demo.sproj"), "{\"Name\":\"Demo\",\"Modules\":["
                    + "{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"},"
                    + "{\"Name\":\"RecipeServer\",\"RunType\":\"ZALVIRIO.SCADA.Recipe.RecipeServer,ZALVIRIO.SCADA.Recipe.dll\",\"FileName\":\"Modules\\\\Recipe.scfg\"},"
                    + "{\"Name\":\"AlarmServer\",\"RunType\":\"ZALVIRIO.SCADA.Alarm.AlarmServer,ZALVIRIO.SCADA.Alarm.dll\",\"FileName\":\"Modules\\\\Alarm.scfg\"},"
                    + "{\"Name\":\"DataService\",\"RunType\":\"" + RunType + "\",\"FileName\":\"Modules\\\\DataService.scfg\"}]}");
                // A string preset alarm on Tag.Line1.Code whose Fault rule has the limit value
                // "FAULT"; writing that string raises it.
                File.WriteAllText(Path.Combine(dir, "Modules", "Alarm.scfg"), """
                    { "RootGroup": { "Name": "Alarm", "AlarmItems": [ { "Name": "A1", "TagPath": "Tag.Line1.Code", "TemplateLink": "Text" } ] },
                      "AlarmTemplate": { "Templates": [ { "Name": "Text", "AlarmType": 2, "RulesTemplate": [ { "ClassType": "StringPresetRule", "ChildRules": [
                        { "ClassType": "StringCalculatorRuleItem", "Name": "Fault", "LimitValue": "FAULT", "Enable": true } ] } ] } ] } }
                    """);
                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                Assert.True(host.Project.Init());
                Assert.True(host.Project.Start());

                // Every call is a JSON POST under /dataservice/webapi/, returning the status and
                // raw body.
                async Task<(HttpStatusCode, string)> Post(string path, string json)
                {
                    var reply = await http.PostAsync($"http://127.0.0.1:{port}/dataservice/webapi/{path}", new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
                    return (reply.StatusCode, await reply.Content.ReadAsStringAsync());
                }
                // A successful write returns a quoted string of "True;" followed by the key.
                Assert.Equal((HttpStatusCode.OK, "\"True;Tag.Line1.Code\""), await Post("WriteTagValue", "{\"Key\":\"Tag.Line1.Code\",\"Value\":\"W\"}"));
                Assert.Equal((HttpStatusCode.OK, "\"W\""), await Post("IO/ReadTag", "[\"Tag.Line1.Code\"]"));
                // An unknown key returns status OK too, with "False;" and a message naming the
                // key.
                Assert.Equal((HttpStatusCode.OK, "\"False;变量不存在：Tag.None\""), await Post("WriteTagValue", "{\"Key\":\"Tag.None\",\"Value\":1}"));
                // The body of the subscribe reply is used unquoted as the subscription id in the
                // calls after it.
                var id = (await Post("Alarm/SubscribeAlarm", "[]")).Item2;
                Assert.Equal((HttpStatusCode.OK, "true"), await Post("Alarm/SubIDIsValid", $"[{id}]"));
                await Post("WriteTagValue", "{\"Key\":\"Tag.Line1.Code\",\"Value\":\"FAULT\"}");
                // Writing FAULT raised the alarm, and the first fetch for the subscription
                // contains the Fault record.
                Assert.Contains("\"Name\":\"Fault\"", (await Post("Alarm/GetAllAlarmRecords", $"[{id}]")).Item2);
                // A second fetch returns an empty list, so records are handed out once per
                // subscription.
                Assert.Equal((HttpStatusCode.OK, "[]"), await Post("Alarm/GetAllAlarmRecords", $"[{id}]"));
                // Loading recipe R1's record A writes "X1" to the linked tag, which the next read
                // shows.
                Assert.Equal((HttpStatusCode.OK, "true"), await Post("Recipe/LoadToTag", "[\"Recipe.Line1.R1\",\"A\"]"));
                Assert.Equal((HttpStatusCode.OK, "\"X1\""), await Post("IO/ReadTag", "[\"Tag.Line1.Code\"]"));
                // A Properties search with Tag.Line1 as ModelId lists the tag paths under that
                // group.
                Assert.Equal((HttpStatusCode.OK, "[\"Tag.Line1.Code\"]"), await Post("SearchTopics", "{\"SearchMode\":\"Properties\",\"StartPosition\":0,\"MaxSize\":9,\"ModelId\":\"Tag.Line1\"}"));
                // Unknown routes get 404 rather than an error body.
                Assert.Equal(HttpStatusCode.NotFound, (await Post("Recipe/Nothing", "[]")).Item1);

                Assert.True(host.Project.Stop());
                // After Stop nothing listens on the port, so the request itself fails.
                await Assert.ThrowsAsync<HttpRequestException>(() => Post("IO/ReadTag", "[\"Tag.Line1.Code\"]"));
            }
            finally
            {
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Saved_links_keep_their_kinds_and_a_missing_or_broken_file_gives_the_webapi_link()
        {
            var dir = Directory.CreateTempSubdirectory("dataservice").FullName;
            try
            {
                var file = Path.Combine(dir, "DataService.scfg");
                var server = new DataServer { Name = "DataService" };
                // A missing file loads successfully and gives only the default WebApiLink.
                Assert.True(server.Load(file));
                Assert.IsType<WebApiLink>(Assert.Single(server.DataLinkGroup.DataLinks));
                var link = new GroupLink { Name = "Opc", LinkConfig = new OPCUAServerLinkConfig { Port = 7780 } };
                // The message template is an XmlFormat with '%' as its variable symbol; both must
                // come back after reload.
                link.Templates.Add(new Template { Name = "T", MessageTemplate = new XmlFormat { VariableSymbol = '%' } });
                var group = new BaseDataServiceGroup { Name = "G" };
                group.Groups.Add(new BaseDataServiceGroup { Name = "Sub" });
                // P sits in subgroup Sub, so its full name has both group names.
                group.Groups[0].Items.Add(new OPCUAServerAddrItem { Name = "P", DataType = "Double" });
                group.Items.Add(new RabbitMQItem { Name = "R", Durable = true });
                group.Items.Add(new QueueItem { Name = "Q", RWModel = "WriteOnly" });
                link.Groups.Add(group);
                server.DataLinkGroup.DataLinks.Add(link);
                // A second link of another kind, so each link's config type must be restored from
                // the file.
                server.DataLinkGroup.DataLinks.Add(new GroupLink { Name = "Q1", LinkConfig = new QueueLinkConfig { SendMode = SendMode.Oneway } });
                server.SaveAs(file);

                var loaded = new DataServer { Name = "DataService" };
                loaded.Load(file);
                var opc = (GroupLink)loaded.DataLinkGroup.DataLinks["Opc"];
                Assert.Equal(7780, Assert.IsType<OPCUAServerLinkConfig>(opc.LinkConfig).Port);
                Assert.Equal(SendMode.Oneway, ((QueueLinkConfig)loaded.DataLinkGroup.DataLinks["Q1"].LinkConfig).SendMode);
                Assert.IsType<WebApiConfig>(loaded.DataLinkGroup.DataLinks["WebAPI"].LinkConfig);
                // GetItems returns G's own items (R, Q) before those of its subgroups (P).
                Assert.Equal(new[] { "R", "Q", "P" }, opc.GetItems().Select(i => i.Name));
                Assert.True(Assert.IsType<RabbitMQItem>(opc.GetItems()[0]).Durable);
                Assert.IsType<QueueItem>(opc.GetItems()[1]);
                Assert.Equal("Double", Assert.IsType<OPCUAServerAddrItem>(opc.GetItems()[2]).DataType);
                // Full names join the module name, link, groups and item with dots.
                Assert.Equal("DataService.Opc.G.Sub.P", opc.GetItems()[2].FullName);
                // Templates sit under the link's Templates node in the name path.
                Assert.Equal("DataService.Opc.Templates.T", opc.Templates["T"].FullName);
                Assert.Equal('%', Assert.IsType<XmlFormat>(opc.Templates["T"].MessageTemplate).VariableSymbol);

                // Text that is not JSON makes Load fall back to the defaults.
                File.WriteAllText(file, "not json");
                var broken = new DataServer();
                // Load still returns true for the broken file, and the single WebAPI link is all
                // it has.
                Assert.True(broken.Load(file));
                Assert.IsType<WebApiLink>(Assert.Single(broken.DataLinkGroup.DataLinks));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Formats_fill_their_variables_by_kind_and_read_back_by_format_type()
        {
            var time = new DateTime(2024, 3, 5, 9, 7, 4, 120);
            // Stands in for tag lookup: for path Tag.A the value is the property name plus "@A",
            // while other variables resolve by name, and an unknown name gives null.
            Func<string, string, object> values = (path, name) =>
                path == "Tag.A" ? name + "@A" : name switch { "Value" => 1.5, "On" => true, "Text" => "a<b&\"c\"", "Time" => time, _ => null };

            // One JSON field per case: number, bool, string needing escapes, time, mixed text, and
            // a variable with no value.
            var json = new JsonFormat { Format = "{\"v\":\"$Value$\",\"on\":\"$On$\",\"t\":\"$Text$\",\"at\":\"$Time$\",\"mix\":\"$Value$ of $Tag.A#Unit$\",\"x\":\"$Nope$\"}" };
            // Quotes go when a whole quoted variable is a number or bool, a string is
            // JSON-escaped, and time prints with milliseconds. Mixed text keeps its quotes with
            // the value inside, and $Nope$ stays as written because it resolves to null.
            Assert.Equal("{\"v\":1.5,\"on\":true,\"t\":\"a<b&\\\"c\\\"\",\"at\":\"2024-03-05 09:07:04.120\",\"mix\":\"1.5 of Unit@A\",\"x\":\"$Nope$\"}", json.Fill(values));
            // The format is not valid JSON, so variables are replaced as text, and the unpaired $
            // is left alone.
            Assert.Equal("value=1.5 $", new JsonFormat { Format = "value=$Value$ $" }.Fill(values)); // not JSON: filled as text
            // XML formats escape <, & and quotes in filled values.
            Assert.Equal("<v>a&lt;b&amp;&quot;c&quot;</v>", new XmlFormat { Format = "<v>$Text$</v>" }.Fill(values));
            // With % as variable symbol and ':' as key-value symbol, $5 is plain text and
            // %Tag.A#Unit% is not read as a key lookup.
            var custom = new CustomFormat { Format = "cost $5 %Value% %Tag.A:Unit% %Tag.A#Unit%", VariableSymbol = '%', KeyValueSymbol = ':' };
            // %Tag.A:Unit% reads property Unit of Tag.A, giving "Unit@A", while the # form stays
            // as written.
            Assert.Equal("cost $5 1.5 Unit@A %Tag.A#Unit%", custom.Fill(values));

            // A serialised format records its kind, so deserialising as IFormat restores a
            // CustomFormat.
            Assert.IsType<CustomFormat>(JsonHelper.JsonDeserialize<IFormat>(JsonHelper.JsonSerialize(custom)));
            // FormatType may be given as a number, and 1 reads as JSON here.
            Assert.IsType<JsonFormat>(JsonHelper.JsonDeserialize<IFormat>("{\"FormatType\":1,\"Format\":\"{}\"}"));
            // FormatType may also be a name, and other fields such as VariableSymbol are read with
            // it.
            var xml = JsonHelper.JsonDeserialize<IFormat>("{\"FormatType\":\"Xml\",\"VariableSymbol\":\"!\"}");
            Assert.Equal('!', Assert.IsType<XmlFormat>(xml).VariableSymbol);
        }

        [Fact]
        public void Items_are_published_by_their_dispatch_pattern_on_their_topic()
        {
            // The local Tag fires ValueChanged on every set, which drives TopicPublisher without a
            // project.
            var tag = new Tag { Name = "T" };
            var objects = new Dictionary<string, IBaseObject> { ["Tag.T"] = tag };
            var link = new GroupLink { Name = "L" };
            link.Templates.Add(new Template { Name = "Topic", TopicTemplate = new CustomFormat { Format = "t/$Key$" } });
            var group = new BaseDataServiceGroup { Name = "G" };
            // Every added item uses the Topic template, so its topic is t/ plus the item name,
            // with a timer interval of 150 ms.
            void Add(string name, DispatcherPattern pattern, double deadZone = 0, string rw = "ReadOnly", string path = "Tag.T") =>
                group.Items.Add(new TopicItem { Name = name, FullTagPath = path, RWModel = rw, TemplateName = "Topic",
                    DispatcherConfig = new DispatcherSetting { DispatcherPattern = pattern, DeadZone = deadZone, Interval = 150 } });
            Add("Every", DispatcherPattern.OnDemand);
            Add("Band", DispatcherPattern.OnDemandWithConsistentOnChange, 1);
            // Never, the WriteOnly consumer and the item whose tag is missing must publish
            // nothing.
            Add("Never", DispatcherPattern.Never);
            Add("Consumer", DispatcherPattern.OnDemand, rw: "WriteOnly");
            Add("Missing", DispatcherPattern.OnDemand, path: "Tag.None");
            // Own has no template, so its CustomTopic "own" is the topic, and a default
            // DispatcherSetting publishes every change.
            group.Items.Add(new TopicItem { Name = "Own", FullTagPath = "Tag.T", CustomTopic = "own", DispatcherConfig = new DispatcherSetting() });
            link.Groups.Add(group);
            var channel = new Channel();
            // The lookup returns null for paths not in the dictionary, which is how Missing gets
            // no tag.
            var publisher = new TopicPublisher(link, channel, path => objects.GetValueOrDefault(path));
            publisher.Start();
            // Five sets, including a repeat and a string, one after another.
            foreach (var value in new object[] { 1, 1, 1.5, 2.5, "x" })
            {
                tag.Value = value;
            }
            // Once stopped, the publisher ignores the later set to 9.
            publisher.Stop();
            tag.Value = 9;
            // OnDemand publishes each of the five sets, the repeated 1 included.
            Assert.Equal(new[] { "1", "1", "1.5", "2.5", "x" }, channel.Sent.Where(m => m.StartsWith("t/Every")).Select(m => m.Split(' ')[1]));
            // With dead zone 1: the first 1 is sent, the repeat and 1.5 are within 1 of it, 2.5 is
            // 1.5 away, and "x", not a number, is sent.
            Assert.Equal(new[] { "1", "2.5", "x" }, channel.Sent.Where(m => m.StartsWith("t/Band")).Select(m => m.Split(' ')[1]));
            Assert.Equal(5, channel.Sent.Count(m => m.StartsWith("own ")));
            // 13 = Every's 5 + Band's 3 + Own's 5, so the three silent items sent nothing.
            Assert.Equal(13, channel.Sent.Count);

            // On a timer: every period, or only when the value moved since the last one sent.
            group.Items.Clear();
            // Timer publishes the current value every interval, whether or not it changed.
            Add("Timer", DispatcherPattern.Timer);
            // OnDemandAtTimerRate checks each interval but sends only when the value differs from
            // the last one sent.
            Add("Rate", DispatcherPattern.OnDemandAtTimerRate);
            var timed = new Channel();
            publisher = new TopicPublisher(link, timed, path => objects.GetValueOrDefault(path));
            publisher.Start();
            // At least three timer ticks while the tag still holds 9 from before.
            WaitFor(() => timed.Sent.Count(m => m.StartsWith("t/Timer")) >= 3);
            tag.Value = 10;
            // Two ticks of 10 prove Timer keeps resending an unchanged value.
            WaitFor(() => timed.Sent.Count(m => m.StartsWith("t/Timer 10")) >= 2);
            publisher.Stop();
            // Rate sent 9 once at its first tick and 10 once after the change, despite the many
            // ticks.
            Assert.Equal(new[] { "t/Rate 9", "t/Rate 10" }, timed.Sent.Where(m => m.StartsWith("t/Rate")));
        }
    }
}
