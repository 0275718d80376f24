/*
 * Tests four EAP link device kinds against local peers: a log-file device reading CSV files from a
 * folder, a socket device reading INI text from a TCP peer, a Web API device polling or receiving
 * JSON, and a web service device calling a SOAP operation. The local Tag helper uses the register
 * as the lookup path into the parsed content. Serve supplies HTTP peers. Each test starts its
 * devices, waits through WaitFor and stops them in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.EAP.LogFile;
using ZALVIRIO.SCADA.IO.EAP.SOCKET;
using ZALVIRIO.SCADA.IO.EAP.Webapi;
using ZALVIRIO.SCADA.IO.EAP.WebService;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class EAPLinkDriverTests
    {
        /// <summary>
        /// The register is a path into the content, such as a CSV column header, an INI
        /// Section.Key, a JSON path like items[0].id, or an XML element path like Oven/Temp.
        /// </summary>
        private static T Tag<T>(string name, string register) where T : IIOTag, new()
            => new T { Name = name, Address = new IOAddress { Register = register, Cycle = 50 } };

        /// <summary>
        /// Quality and value must match together. Equals compares boxed values, so the expected
        /// value must have the tag's type: 21.5 (double) for a DoubleIOTag, 7 (int) for an
        /// Int32IOTag.
        /// </summary>
        private static bool Good(IIOTag tag, object value) => tag.QualityStamp == (ushort)DataQuality.Good && Equals(tag.Value, value);

        /// <summary>
        /// An HTTP peer on a free loopback port: answers every request with what the handler returns for it.
        /// </summary>
        private static HttpListener Serve(Func<HttpListenerRequest, string, string> answer, out string url)
        {
            url = "http://127.0.0.1:" + DataServiceTests.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The request body is read in full before the handler runs, so a handler can look at a
            // POST body such as the SOAP envelope.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes(answer(context.Request, body));
                    context.Response.OutputStream.Write(reply);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void ALogFileDeviceTakesTheLastCsvRowOfEachNewFileMovesItToHistoryAndDropsExpiredHistory()
        {
            var data = Directory.CreateTempSubdirectory("eaplog").FullName;
            var history = Directory.CreateTempSubdirectory("eaphistory").FullName;
            var expired = Path.Combine(history, "old.csv");
            File.WriteAllText(expired, "Temp\n1");
            // With LogExpireDay = 3, a history file last written ten days ago is past its expiry
            // and must be deleted.
            File.SetLastWriteTime(expired, DateTime.Now.AddDays(-10));
            // The padded header " Temp " still matches register "Temp". Only the last row (L2,
            // 21.5, 4) is taken, not L1.
            File.WriteAllText(Path.Combine(data, "run1.csv"), "Lot, Temp ,Count\nL1,20.5,3\nL2,21.5,4\n");
            var device = new LogFileDevice
            {
                Name = "Oven",
                ProtocolConfig = new LogFileConfig { DataFileConfig = new FileConfig { LogLocation = data }, HistoryFileConfig = new FileConfig { LogLocation = history }, LogExpireDay = 3, ReadCycle = 50, ContentType = "Csv" }
            };
            var (lot, temp, count, missing) = (Tag<StringIOTag>("Lot", "Lot"), Tag<DoubleIOTag>("Temp", "Temp"), Tag<Int32IOTag>("Count", "Count"), Tag<Int32IOTag>("Missing", "Pressure"));
            foreach (var tag in new IIOTag[] { lot, temp, count, missing })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Good(lot, "L2") && Good(temp, 21.5) && Good(count, 4)));
                // No column is named Pressure, so that tag turns Bad while the others are Good.
                Assert.Equal((ushort)DataQuality.Bad, missing.QualityStamp);
                Assert.True(WaitFor(() => File.Exists(Path.Combine(history, "run1.csv")) && !File.Exists(expired)));
                // A processed file is moved out of the data folder into history, so the folder is
                // empty before run2.csv is written.
                Assert.Empty(Directory.GetFiles(data));
                File.WriteAllText(Path.Combine(data, "run2.csv"), "Lot,Temp,Count\nL3,22,5\n");
                Assert.True(WaitFor(() => Good(lot, "L3") && Good(count, 5)));
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void ASocketDeviceTakesIniKeysFromWhatItsTcpPeerSends()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The device connects to the listener through its net channel, so the test accepts the
            // connection only after Start.
            var device = new SocketDevice { Name = "Press", ProtocolConfig = new SocketConfig { ContentType = "Ini" } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            var (state, speed, good) = (Tag<StringIOTag>("State", "Status.State"), Tag<DoubleIOTag>("Speed", "Speed"), Tag<Int32IOTag>("Good", "Count.Good"));
            foreach (var tag in new IIOTag[] { state, speed, good })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                using var peer = listener.AcceptTcpClient();
                // "State = Run" is trimmed to Run. Speed sits under [Status] but is read by its
                // bare key, while State and Good use Section.Key.
                peer.GetStream().Write(Encoding.UTF8.GetBytes("[Status]\r\nState = Run\r\nSpeed=12.5\r\n[Count]\r\nGood=7\r\n"));
                Assert.True(WaitFor(() => Good(state, "Run") && Good(speed, 12.5) && Good(good, 7)));
                // The second message uses bare \n line endings and carries only [Count], yet Good
                // still updates to 8.
                peer.GetStream().Write(Encoding.UTF8.GetBytes("[Count]\nGood=8\n"));
                Assert.True(WaitFor(() => Good(good, 8)));
            }
            finally
            {
                device.Stop();
                listener.Stop();
            }
        }

        [Fact]
        public void AWebApiDevicePollsJsonFromItsUrlOrTakesWhatIsPushedToIt()
        {
            // GET requests get the JSON document, and any other method gets an empty body.
            using var server = Serve((request, body) => request.HttpMethod == "GET" ? "{\"data\":{\"temp\":21.5,\"state\":\"Run\"},\"items\":[{\"id\":3}]}" : "", out var url);
            var poll = new WebApiDevice { Name = "Mes", ProtocolConfig = new WebApiConfig { Url = url + "api/status", ContentType = "Json", UpdateType = UpdateType.Poll } };
            // data.none is not in the document, so that tag turns Bad.
            var (temp, state, id, none) = (Tag<DoubleIOTag>("Temp", "data.temp"), Tag<StringIOTag>("State", "data.state"), Tag<Int32IOTag>("Id", "items[0].id"), Tag<DoubleIOTag>("None", "data.none"));
            foreach (var tag in new IIOTag[] { temp, state, id, none })
                poll.IoTags.Add(tag);
            // The push device listens on its own URL rather than calling one, so it needs a free
            // port of its own.
            var pushUrl = "http://127.0.0.1:" + DataServiceTests.FreePort() + "/eap/";
            var push = new WebApiDevice { Name = "Eqp", ProtocolConfig = new WebApiConfig { Url = pushUrl, ContentType = "Json", UpdateType = UpdateType.Push } };
            var pushed = Tag<Int32IOTag>("Count", "count");
            push.IoTags.Add(pushed);
            poll.Start();
            push.Start();
            try
            {
                Assert.True(WaitFor(() => Good(temp, 21.5) && Good(state, "Run") && Good(id, 3)));
                Assert.Equal((ushort)DataQuality.Bad, none.QualityStamp);
                using var client = new HttpClient();
                // The post waits for Normal channel status, so that the push device is listening
                // when the request arrives.
                Assert.True(WaitFor(() => push.ChannelStatus == ChannelStatus.Normal));
                client.PostAsync(pushUrl, new StringContent("{\"count\":9}")).Result.EnsureSuccessStatusCode();
                Assert.True(WaitFor(() => Good(pushed, 9)));
            }
            finally
            {
                poll.Stop();
                push.Stop();
            }
        }

        [Fact]
        public void AWebServiceDeviceCallsTheUrlsOperationOverSoapAndTakesXmlElementsFromItsResult()
        {
            // These capture the SOAPAction header and the path of the latest request. The handler
            // answers only when the body holds a GetStatus element in the tempuri.org namespace.
            string action = null, path = null;
            using var server = Serve((request, body) =>
            {
                (action, path) = (request.Headers["SOAPAction"], request.Url.AbsolutePath);
                // The result is XML escaped inside GetStatusResult. The device must unescape it
                // before reading Oven/Temp (30) and State (Idle).
                return body.Contains("<GetStatus xmlns=\"http://tempuri.org/\"") ? "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<GetStatusResponse xmlns=\"http://tempuri.org/\"><GetStatusResult>&lt;Status&gt;&lt;Oven&gt;&lt;Temp&gt;30&lt;/Temp&gt;&lt;/Oven&gt;&lt;State&gt;Idle&lt;/State&gt;&lt;/Status&gt;</GetStatusResult></GetStatusResponse></soap:Body></soap:Envelope>" : "";
            }, out var url);
            var device = new WebServiceDevice { Name = "Mes", ProtocolConfig = new WebServiceConfig { Url = url + "Service.asmx/GetStatus", ContentType = "Xml" } };
            var (temp, state) = (Tag<Int32IOTag>("Temp", "Oven/Temp"), Tag<StringIOTag>("State", "State"));
            device.IoTags.Add(temp);
            device.IoTags.Add(state);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Good(temp, 30) && Good(state, "Idle")));
                // The operation is the last segment of the URL. The request goes to the remaining
                // path, /Service.asmx, with a quoted SOAPAction of namespace plus operation.
                Assert.Equal(("\"http://tempuri.org/GetStatus\"", "/Service.asmx"), (action, path));
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
