/*
 * Integration tests for the log service. Each test starts a LogServerHost on loopback with freshly
 * picked ports and temporary record and config folders. Entries arrive as log4j UDP datagrams, as
 * JSON over the web API, through RabbitMQ, from the process's own logger, or by pull from another
 * server. The tests then look for them in the daily .slog file, in Sqlite, PostgreSQL or InfluxDB,
 * on a WebSocket, or in a forwarded UDP datagram. WaitFor polls for results that arrive
 * asynchronously. Every started host is stopped in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Npgsql;
using RabbitMQ.Client;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.DataHelper.Core;
using ZALVIRIO.SCADA.Log;
using ZALVIRIO.SCADA.Log.Entry;
using ZALVIRIO.SCADA.Log.RabbitMQ;
using ZALVIRIO.SCADA.Log.Server;
using ZALVIRIO.SCADA.Log.WebAPI;
using ZALVIRIO.SCADA.Log.WebAPI.Models;

namespace Tests
{
    /// <summary>
    /// The log service on loopback, with the PostgreSQL, RabbitMQ and InfluxDB that .ci/services
    /// starts. One collection with the other tests that change the core's log settings, since the
    /// service's record service is reached through one static.
    /// </summary>
    [Collection("ServerHost")]
    public class LogServiceTests
    {
        /// <summary>
        /// The type name and assembly file in the form the classType key carries. Entries sent by
        /// the server must echo it in ClassType.
        /// </summary>
        private const string NormalLogType = "ZALVIRIO.SCADA.Log.Entry.NormalLog,ZALVIRIO.SCADA.Log.dll";
        /// <summary>
        /// The InfluxDB endpoint that the tests expect to be running on loopback.
        /// </summary>
        private const string Influx = "http://127.0.0.1:8086";

        private static int FreePort()
        {
            // Binding to port 0 lets the operating system choose a free port. The port is read and
            // released, and the caller binds it later.
            var listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Every port is picked fresh and each call gets its own record folder, so hosts started in
        /// one test do not collide. The ip parameter lets a second server run on 127.0.0.2.
        /// </summary>
        private static LogServerConfig Config(string ip = "127.0.0.1")
        {
            var config = new LogServerConfig
            {
                IP = ip,
                LogServerPort = FreePort(),
                LogClientPort = FreePort(),
                LogRecordPath = Directory.CreateTempSubdirectory("logrecord").FullName
            };
            config.LogSourcePort = FreePort();
            config.WebSocketConfig.Port = FreePort();
            config.WebApiConfig.Ip = ip;
            config.WebApiConfig.Port = FreePort();
            return config;
        }

        private static LogServerHost Start(LogServerConfig config)
        {
            // Each host gets its own config file in a new temporary folder. SaveConfig writes it
            // before Start reads it.
            var host = new LogServerHost(Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json"));
            host.SaveConfig(config);
            host.Start();
            return host;
        }

        /// <summary>
        /// Polls every 200 ms until the probe's value counts as set or the time runs out. The last
        /// value is returned either way, so the caller's assertion fails on it after a timeout.
        /// </summary>
        private static T WaitFor<T>(Func<T> probe, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            T value;
            while (!IsSet(value = probe()) && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            return value;
        }

        private static bool IsSet<T>(T value)
        {
            // A bool counts as set when true, a collection when non-empty, and anything else when
            // non-null. A List or JArray therefore keeps the wait going while it is empty.
            return value is bool b ? b : value is System.Collections.ICollection c ? c.Count > 0 : value != null;
        }

        private static string DayFile(LogServerConfig config)
        {
            // The day file is named by today's local date in yyyy-MM-dd form with .slog added. A
            // missing file gives an empty string, so Contains checks keep polling instead of
            // throwing.
            var file = Path.Combine(config.LogRecordPath, DateTime.Now.ToString("yyyy-MM-dd") + ".slog");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private static byte[] Datagram(string message, string level = "INFO")
        {
            long ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // A log4j XML event with a millisecond Unix timestamp. The message is inserted without
            // escaping, so callers pass plain text such as GUID hex.
            return Encoding.UTF8.GetBytes($"<log4j:event logger=\"Demo\" level=\"{level}\" timestamp=\"{ms}\" thread=\"1\"><log4j:message>{message}</log4j:message>"
                + "<log4j:properties><log4j:data name=\"log4jmachinename\" value=\"vm\"/></log4j:properties></log4j:event>");
        }

        private static void SendUdp(string ip, int port, byte[] datagram)
        {
            using var client = new UdpClient();
            client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Parse(ip), port));
        }

        private static string Entry(string level, string source, string description, DateTime time, string label = null)
        {
            // The type key is written as lowercase classType, the only spelling the deserializer
            // accepts. A null label becomes a JSON null.
            return new JObject { ["classType"] = NormalLogType, ["Level"] = level, ["Source"] = source, ["Label"] = label, ["Description"] = description, ["TimeStamp"] = time }.ToString();
        }

        private static List<string> Column(DbConnection connection, string sql, string marker = null)
        {
            // The using disposes the connection passed in, so each call needs a new connection
            // object.
            using (connection)
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                if (marker != null)
                {
                    var parameter = command.CreateParameter();
                    // The @d name works with both the Sqlite and the PostgreSQL providers used
                    // here.
                    parameter.ParameterName = "@d";
                    parameter.Value = marker;
                    command.Parameters.Add(parameter);
                }
                using var reader = command.ExecuteReader();
                var values = new List<string>();
                while (reader.Read())
                {
                    // Only the first column is read, as a string.
                    values.Add(reader.GetString(0));
                }
                return values;
            }
        }

        /// <summary>
        /// Product log entries sent through the core logger must reach the server. Each entry is
        /// written to the day file, and only entries at Info or above go to the configured
        /// database, for Sqlite and for PostgreSQL.
        /// </summary>
        [Theory]
        [InlineData(DBType.Sqlite)]
        [InlineData(DBType.PostgreSQL)]
        public void ProductLogReachesTheServerAndIsRecordedInTheDayFileAndTheDatabase(DBType dbType)
        {
            var config = Config();
            // SaveCycle 0 is used for both databases. The Sqlite file sits inside this test's
            // record folder, so nothing is shared between runs.
            config.DBConfig = dbType == DBType.Sqlite
                ? new LogDBConfig { EnableSaveToDB = true, DBType = dbType, DBServer = Path.Combine(config.LogRecordPath, "log.db"), SaveCycle = 0 }
                : new LogDBConfig { EnableSaveToDB = true, DBType = dbType, DBServer = "127.0.0.1", DBName = "postgres", UserName = "postgres", Password = "postgres", SaveCycle = 0 };
            Func<DbConnection> connect = () => dbType == DBType.Sqlite
                ? new SqliteConnection("Data Source=" + config.DBConfig.DBServer)
                : new NpgsqlConnection("Host=127.0.0.1;Database=postgres;Username=postgres;Password=postgres");
            var host = Start(config);
            // The core logger's settings are one shared instance. The old values are kept here and
            // restored in finally, so other tests in the collection see them unchanged.
            var logConfig = SystemConfigService.GetInstance().SystemConfig.LogConfig;
            var old = (logConfig.IsPullMELLARIALog, logConfig.MELLARIALogServerIp, logConfig.MELLARIALogServerPort);
            // The GUID marker separates this run's rows from rows left by earlier runs in the
            // shared PostgreSQL database.
            string marker = Guid.NewGuid().ToString("N");
            try
            {
                (logConfig.IsPullMELLARIALog, logConfig.MELLARIALogServerIp, logConfig.MELLARIALogServerPort) = (true, config.IP, config.LogServerPort);
                ZALVIRIO.SCADA.Common.Log.Logger.Debug("debug " + marker);
                ZALVIRIO.SCADA.Common.Log.Logger.Info("info " + marker);
                var levels = WaitFor(() =>
                {
                    // The LIKE matches descriptions ending with the marker. A DbException, for
                    // example while the table does not exist yet, returns an empty list so that
                    // WaitFor keeps polling.
                    try { return Column(connect(), "SELECT \"Level\" FROM \"NormalLog\" WHERE \"Description\" LIKE '%' || @d", marker); }
                    catch (DbException) { return new List<string>(); }
                });
                // The debug entry reaches the file (threshold Trace) but not the database (Info).
                Assert.Equal(new[] { "INFO" }, levels);
                // The probe returns the file text only once it contains the debug line, and null
                // otherwise, so WaitFor waits for that line specifically.
                Assert.Contains("debug " + marker, WaitFor(() => DayFile(config).Contains("debug " + marker) ? DayFile(config) : null));
            }
            finally
            {
                (logConfig.IsPullMELLARIALog, logConfig.MELLARIALogServerIp, logConfig.MELLARIALogServerPort) = old;
                host.Stop();
            }
        }

        [Fact]
        public void WebApiAnswersRecordsAppendedEntriesAndQueriesThem()
        {
            var config = Config();
            config.DBConfig = new LogDBConfig { EnableSaveToDB = true, DBType = DBType.Influxdb, DBServer = Influx, DBName = "logapi", SaveCycle = 0, LogLevel = LogLevel.Trace };
            // Dropping the database first means the query below sees only this run's entries.
            new InfluxdbHelper(Influx, "logapi", null, null).Query("DROP DATABASE logapi");
            // Query reads the configuration of GetInstance's host; Append reaches the record service
            // built last.
            LogServerHost.ConfigFile = Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json");
            LogServerHost.GetInstance().SaveConfig(config);
            var host = Start(config);
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{config.WebApiConfig.Port}/LogRecord/") };
            Func<string, string, HttpResponseMessage> post = (action, json) => http.PostAsync(action, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            try
            {
                Assert.Equal("true", http.GetStringAsync("IsConnection").Result);
                // Append answers a GET with 405, so the action accepts only POST.
                Assert.Equal(HttpStatusCode.MethodNotAllowed, http.GetAsync("Append").Result.StatusCode);
                Assert.Equal("true", post("NormalLog", Entry("Info", "A", "only answered", DateTime.Now)).Content.ReadAsStringAsync().Result);
                var now = DateTime.Now;
                // Timestamps one to three seconds in the past fall inside the query window of now
                // plus or minus one minute.
                Assert.Equal("true", post("Append", Entry("Error", "A", "pump stopped", now.AddSeconds(-3))).Content.ReadAsStringAsync().Result);
                Assert.Equal("true", post("Append", Entry("Info", "A", "pump started", now.AddSeconds(-2))).Content.ReadAsStringAsync().Result);
                Assert.Equal("true", post("Append", Entry("Error", "B", "valve stuck", now.AddSeconds(-1))).Content.ReadAsStringAsync().Result);
                // An entry without classType is refused.
                Assert.Equal("false", post("Append", "{\"Level\":\"Info\",\"Description\":\"no type\"}").Content.ReadAsStringAsync().Result);
                Assert.Contains("pump started", WaitFor(() => DayFile(config).Contains("pump started") ? DayFile(config) : null));

                // The filter is level "error" and source A. Among the three appended entries only
                // "pump stopped" (Error, A) matches, which shows that the level match ignores
                // case.
                var query = new JObject { ["LogType"] = "NormalLog", ["StartTime"] = now.AddMinutes(-1), ["EndTime"] = now.AddMinutes(1), ["Levels"] = new JArray("error"), ["Srcs"] = new JArray("A") };
                var rows = WaitFor(() => JArray.Parse(post("Query", query.ToString()).Content.ReadAsStringAsync().Result));
                Assert.Equal("pump stopped", ((JObject)Assert.Single(rows))["Description"].ToString());

                // A type name with extra text is answered with 200 and a JSON null body instead of
                // rows.
                query["LogType"] = "NormalLog;drop";
                var refused = post("Query", query.ToString());
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Equal("null", refused.Content.ReadAsStringAsync().Result);
                query["LogType"] = "NormalLog";
                query["Levels"] = new JArray("verbose");
                // An unknown level name makes the query fail with 500. The controller test below
                // shows it as a KeyNotFoundException.
                Assert.Equal(HttpStatusCode.InternalServerError, post("Query", query.ToString()).StatusCode);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void WebSocketClientReceivesEachNewEntry()
        {
            var config = Config();
            var host = Start(config);
            try
            {
                // Connecting is retried until the server's WebSocket listener is up. A failed
                // attempt disposes its client and returns null, so WaitFor tries again.
                using var socket = WaitFor(() =>
                {
                    var client = new ClientWebSocket();
                    try { client.ConnectAsync(new Uri($"ws://127.0.0.1:{config.WebSocketConfig.Port}/"), CancellationToken.None).Wait(); return client; }
                    catch (AggregateException) { client.Dispose(); return null; }
                });
                string marker = Guid.NewGuid().ToString("N");
                SendUdp(config.IP, config.LogServerPort, Datagram(marker, "WARN"));
                // One ReceiveAsync into a 64 KiB buffer is expected to hold the whole entry. The
                // 10-second token ends the wait if nothing arrives.
                var buffer = new byte[65536];
                using var timeout = new CancellationTokenSource(10000);
                var frame = socket.ReceiveAsync(buffer, timeout.Token).Result;
                var entry = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, frame.Count));
                Assert.Equal(marker, entry["Description"].ToString());
                Assert.Equal("WARN", entry["Level"].ToString());
                // Outgoing entries carry their type under ClassType, with a capital C.
                Assert.Equal(NormalLogType, entry["ClassType"].ToString());
            }
            finally
            {
                host.Stop();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EntriesPublishedToRabbitMQAreConsumedAndRecorded(bool declaredBeforeStart)
        {
            var config = Config();
            string id = Guid.NewGuid().ToString("N");
            config.RabbitMQConfig.IsEnable = true;
            config.RabbitMQConfig.HostName = "127.0.0.1";
            config.RabbitMQConfig.ExchangeName = "logex" + id;
            config.RabbitMQConfig.QueueName = "logq" + id;
            // The test uses its own connection to declare, bind and publish. Names made unique
            // with a GUID keep runs apart.
            using var connection = new ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
            using var channel = connection.CreateModel();
            // The service binds and consumes; it does not declare the exchange or the queue.
            Action declare = () =>
            {
                // A topic exchange, not durable, auto-deleted. The queue below is also not
                // durable, not exclusive and auto-deleted.
                channel.ExchangeDeclare(config.RabbitMQConfig.ExchangeName, "topic", false, true, null);
                channel.QueueDeclare(config.RabbitMQConfig.QueueName, false, false, true, null);
                channel.QueueBind(config.RabbitMQConfig.QueueName, config.RabbitMQConfig.ExchangeName, config.RabbitMQConfig.RoutingKey, null);
            };
            // The true case declares before the service starts. The false case declares only after
            // the service has been running against missing names.
            if (declaredBeforeStart) declare();
            var host = Start(config);
            try
            {
                if (!declaredBeforeStart)
                {
                    // While they are missing the service keeps running and tries again every few seconds.
                    Thread.Sleep(8000);
                    // The exchange and queue appear while the service is already running, so its
                    // next retry must bind and consume.
                    declare();
                }
                channel.BasicPublish(config.RabbitMQConfig.ExchangeName, config.RabbitMQConfig.RoutingKey, null, Encoding.UTF8.GetBytes(Entry("Warn", "mq", "from " + id, DateTime.Now)));
                // The id appears in the description, so the wait ends only when the service has
                // consumed and recorded this run's message.
                Assert.Contains("from " + id, WaitFor(() => DayFile(config).Contains(id) ? DayFile(config) : null));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void DeclaringAQueueTheBrokerRefusesEndsWithAFreshChannel()
        {
            string id = Guid.NewGuid().ToString("N");
            // This channel is never started. Its private connection is set by reflection so that
            // the declare method can run against the test's broker.
            var mq = new RabbitMQChannel { RabbitMQConfig = new RabbitMQConfig { HostName = "127.0.0.1", ExchangeName = "logex" + id, QueueName = "logq" + id } };
            using var connection = new ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
            using var channel = connection.CreateModel();
            // The queue already exists, not durable, so the service's durable declaration is refused every time.
            channel.QueueDeclare(mq.RabbitMQConfig.QueueName, false, false, true, null);
            typeof(RabbitMQChannel).GetField("_rabbitMQConnection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mq, connection);
            // The method is checked by whether ReceiveChannel is open afterwards. A refused
            // declaration closes the channel it was made on.
            mq.ReceiveChannel = connection.CreateModel();
            try
            {
                mq.TopicExchange_DeclareAndBind();
                // An open channel here means the refused declaration ended with a replacement
                // channel.
                Assert.True(mq.ReceiveChannel.IsOpen);
            }
            finally
            {
                // The queue and exchange are deleted through the test's own channel whatever the
                // outcome.
                channel.QueueDelete(mq.RabbitMQConfig.QueueName);
                channel.ExchangeDelete(mq.RabbitMQConfig.ExchangeName);
            }
        }

        /// <summary>
        /// Server B names A as a remote source. A datagram sent to A must arrive unchanged at B's
        /// log client port on 127.0.0.2.
        /// </summary>
        [Fact]
        public void LogServerPullsTheLogsOfItsRemoteSourceOverRpc()
        {
            // Both servers use the same log client port: A listens on it, B pulls from A there.
            var a = Config("127.0.0.1");
            var b = Config("127.0.0.2");
            b.LogClientPort = a.LogClientPort;
            b.RemoteLogSources = new List<string> { a.IP };
            // This socket stands in for a client at B's log client port and catches what B
            // forwards. The 300 ms timeout turns an empty wait into a SocketException, which the
            // probe maps to null.
            using var forwarded = new UdpClient(new IPEndPoint(IPAddress.Parse(b.IP), b.LogClientPort));
            forwarded.Client.ReceiveTimeout = 300;
            var hostA = Start(a);
            var hostB = Start(b);
            try
            {
                var datagram = Datagram(Guid.NewGuid().ToString("N"));
                // Logs sent before B has connected are not kept, so A gets the log until B passes it on.
                var received = WaitFor(() =>
                {
                    // The datagram is sent again on each round, because sends made before B is
                    // connected to A are lost.
                    SendUdp(a.IP, a.LogServerPort, datagram);
                    try { var from = new IPEndPoint(IPAddress.Any, 0); return forwarded.Receive(ref from); }
                    catch (SocketException) { return null; }
                });
                // The forwarded bytes must equal the sent datagram exactly.
                Assert.Equal(datagram, received);
            }
            finally
            {
                hostB.Stop();
                hostA.Stop();
            }
        }

        /// <summary>
        /// B starts with no sources. A is added through the socket client on B's source port, after
        /// which B pulls A's logs and lists A.
        /// </summary>
        [Fact]
        public void SourceAddedThroughTheLogSocketClientIsPulledAndListed()
        {
            // B starts without sources; the gateway tool's client adds A on B's source port.
            var a = Config("127.0.0.1");
            var b = Config("127.0.0.2");
            b.LogClientPort = a.LogClientPort;
            using var forwarded = new UdpClient(new IPEndPoint(IPAddress.Parse(b.IP), b.LogClientPort));
            forwarded.Client.ReceiveTimeout = 300;
            var hostA = Start(a);
            var hostB = Start(b);
            try
            {
                // LogSocketClient is a process-wide instance, so its Port is set for B before each
                // Connect.
                var client = LogSocketClient.GetInstance();
                client.Port = b.LogSourcePort;
                client.Connect();
                // The list is read right after Connect. B has no sources yet, so it is empty.
                Assert.Empty(client.IpList);
                client.Send(new Dictionary<string, List<string>> { ["AddSource"] = new List<string> { a.IP } });
                client.DisConnect();
                var datagram = Datagram(Guid.NewGuid().ToString("N"));
                var received = WaitFor(() =>
                {
                    SendUdp(a.IP, a.LogServerPort, datagram);
                    try { var from = new IPEndPoint(IPAddress.Any, 0); return forwarded.Receive(ref from); }
                    catch (SocketException) { return null; }
                });
                Assert.Equal(datagram, received);
                // Connecting again refreshes IpList, which must now hold A.
                client.Connect();
                Assert.True(client.IpList.ContainsKey(a.IP));
                client.DisConnect();
            }
            finally
            {
                hostB.Stop();
                hostA.Stop();
            }
        }

        /// <summary>
        /// A port saved while the host runs takes effect only after Restart. A datagram to the old
        /// port must not reach the day file, and one to the new port must.
        /// </summary>
        [Fact]
        public void SavedPortAppliesAfterRestart()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json");
            var host = new LogServerHost(file);
            host.SaveConfig(Config());
            host.Start();
            try
            {
                var config = host.GetConfig();
                int oldPort = config.LogServerPort;
                config.LogServerPort = FreePort();
                host.SaveConfig(config);
                host.Restart();
                Assert.True(host.IsStarted);
                // A new host reading the same file sees the new port, so SaveConfig wrote it to
                // disk.
                Assert.Equal(config.LogServerPort, new LogServerHost(file).GetConfig().LogServerPort);
                SendUdp(config.IP, oldPort, Datagram("to old port"));
                SendUdp(config.IP, config.LogServerPort, Datagram("to new port"));
                var text = WaitFor(() => DayFile(config).Contains("to new port") ? DayFile(config) : null);
                Assert.Contains("to new port", text);
                // The old-port datagram was sent first. By the time the new one is recorded, the
                // old one would have been recorded too if anything still listened there.
                Assert.DoesNotContain("to old port", text);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void EntryJsonIsReadByClassTypeAndWrittenWithoutRuntimeState()
        {
            // classType with the full type and assembly picks OperationLogEntry and fills its own
            // UserName.
            var entry = JsonHelper.JsonDeserialize<BaseLogEntry>("{\"classType\":\"ZALVIRIO.SCADA.Log.Entry.OperationLogEntry,ZALVIRIO.SCADA.Log.dll\",\"UserName\":\"u1\",\"Level\":\"Info\"}");
            Assert.Equal("u1", Assert.IsType<OperationLogEntry>(entry).UserName);
            // A bare class name such as UserLogEntry also resolves.
            Assert.IsType<UserLogEntry>(JsonHelper.JsonDeserialize<BaseLogEntry>("{\"classType\":\"UserLogEntry\"}"));
            // The type key is read as classType only.
            Assert.ThrowsAny<Exception>(() => JsonHelper.JsonDeserialize<BaseLogEntry>("{\"ClassType\":\"" + NormalLogType + "\"}"));

            // Serializing writes ClassType and nested MetaData, and leaves out ObjectState and
            // Parent.
            var json = JObject.Parse(JsonHelper.JsonSerialize(new NormalLog { Level = "Info", Description = "d", MetaData = new Dictionary<string, object> { ["Host"] = "vm" } }));
            Assert.Equal(NormalLogType, json["ClassType"].ToString());
            Assert.Equal("vm", json["MetaData"]["Host"].ToString());
            Assert.Null(json["ObjectState"]);
            Assert.Null(json["Parent"]);
        }

        [Fact]
        public void QueryKeepsEntriesOfTheTypeRangeLevelsSourcesLabelsAndTags()
        {
            // The InfluxDB settings are saved as GetInstance's config, which the controller's
            // Query reads. Five entries are then inserted directly.
            var config = Config();
            config.DBConfig = new LogDBConfig { DBType = DBType.Influxdb, DBServer = Influx, DBName = "logquery" };
            LogServerHost.ConfigFile = Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json");
            LogServerHost.GetInstance().SaveConfig(config);
            var influx = new InfluxdbHelper(Influx, config.DBConfig.DBName, null, null);
            influx.Query("DROP DATABASE logquery");
            influx.EnsureDataBaseExists(config.DBConfig.DBName);
            var t = DateTime.Now.AddMinutes(-10);
            Assert.True(influx.InsertRange(new BaseLogEntry[]
            {
                new NormalLog { Level = "WARN", Source = "A", Label = "x", Description = "pump hot", TimeStamp = t.AddSeconds(1) },
                new NormalLog { Level = "error", Source = "A", Label = "y", Description = "pump, \"dry\" run", TimeStamp = t.AddSeconds(2) },
                new NormalLog { Level = "Error", Source = "B", Label = "x", Description = "valve", TimeStamp = t.AddSeconds(3) },
                new NormalLog { Level = "Info", Source = "A", Label = "x", Description = "pump ok", TimeStamp = t.AddSeconds(4) },
                new NormalLog { Level = "Warn", Source = "A", Label = "x", Description = "pump late", TimeStamp = t.AddSeconds(60) }
            }, "NormalLog"));
            // Each query uses the window from t to t plus 30 s, so the fifth entry at t plus 60 s
            // never matches. LogType defaults to NormalLog.
            Func<LogQueryModel, List<string>> query = model =>
            {
                model.LogType = model.LogType ?? "NormalLog";
                model.StartTime = t;
                model.EndTime = t.AddSeconds(30);
                return ((List<Dictionary<string, object>>)new LogRecordController().Query(model)).Select(r => r["Description"].ToString()).ToList();
            };

            Assert.Equal(new[] { "pump hot", "pump, \"dry\" run", "valve", "pump ok" }, query(new LogQueryModel()));
            // Levels match without regard to case. Warn and ERROR select WARN, error and Error,
            // but not Info.
            Assert.Equal(new[] { "pump hot", "pump, \"dry\" run", "valve" }, query(new LogQueryModel { Levels = new List<string> { "Warn", "ERROR" } }));
            // Source A with label x selects "pump hot" (t+1) and "pump ok" (t+4). IsDesc reverses
            // them by time.
            Assert.Equal(new[] { "pump ok", "pump hot" }, query(new LogQueryModel { Srcs = new List<string> { "A" }, Lbls = new List<string> { "x" }, IsDesc = true }));
            // Each tag is a regular expression on the description. "pump, \"dry\" run" fails
            // because of the comma, and "valve" fails on the prefix.
            Assert.Equal(new[] { "pump hot", "pump ok" }, query(new LogQueryModel { Tags = new List<string> { "^pump [a-z]+$" } }));
            Assert.Empty(query(new LogQueryModel { LogType = "OperationLog" }));
            // A type name with extra text gives null, not an empty list.
            Assert.Null(new LogRecordController().Query(new LogQueryModel { LogType = "NormalLog where 1=1" }));
            // A level outside the known names throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => query(new LogQueryModel { Levels = new List<string> { "notice" } }));
        }

        /// <summary>
        /// Entries with an already stored timestamp are skipped for that table. MetaData and
        /// ClassType are left out of the columns.
        /// </summary>
        [Fact]
        public void DatabaseStoreSkipsARepeatedTimeStampAndLeavesOutIgnoredProperties()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("logdb").FullName, "log.db");
            var db = new DBHelper(DBType.Sqlite, file, null, null, null);
            var time = DateTime.Now;
            db.InsertRange(new BaseLogEntry[]
            {
                new NormalLog { Level = "Info", Description = "first", TimeStamp = time, MetaData = new Dictionary<string, object> { ["k"] = 1 } },
                new NormalLog { Level = "Info", Description = "same time", TimeStamp = time },
                new NormalLog { Level = "Warn", Description = "later", TimeStamp = time.AddMilliseconds(1) }
            });
            // The same timestamp in OperationLog is kept, because the check applies per table.
            db.InsertRange(new[] { new OperationLogEntry { Level = "Info", UserName = "u1", TimeStamp = time } });

            Assert.Equal(new[] { "first", "later" }, Column(new SqliteConnection("Data Source=" + file), "SELECT Description FROM NormalLog ORDER BY TimeStamp"));
            Assert.Equal(new[] { "u1" }, Column(new SqliteConnection("Data Source=" + file), "SELECT UserName FROM OperationLog"));
            var columns = Column(new SqliteConnection("Data Source=" + file), "SELECT name FROM pragma_table_info('NormalLog')");
            Assert.DoesNotContain("MetaData", columns);
            Assert.DoesNotContain("ClassType", columns);
            Assert.Contains("MethodName", columns);
        }
    }
}
