/*
 * Starts LogServerHost instances on loopback with free ports and drives the settings view models
 * against them. Start writes a config with fresh ports to the given file before starting the host,
 * and IsConnection probes the Web API. The first test checks that saved ports reach both the file
 * and the restarted host. The second checks the port range rules without starting a host. The
 * ServerHost collection keeps these tests from running in parallel with others in that collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using MELLARIALogService.ViewModel;
using Xunit;
using ZALVIRIO.SCADA.Log;

namespace Tests
{
    /// <summary>
    /// The log service program's settings views (077) on a log server host on loopback: their Save
    /// as the program's window runs it (view models' Save, SaveConfig, Restart), and the Range rule
    /// that the window checks before saving.
    /// </summary>
    [Collection("ServerHost")]
    public class LogServiceViewModelTests
    {
        /// <summary>
        /// With the defaults, the loop runs once with port 0 and returns the port the system
        /// picked. With 7666 to 7888, it tries each port in turn and returns the first that binds,
        /// throwing if none does.
        /// </summary>
        private static int FreePort(int from = 0, int to = 0)
        {
            for (int port = from; port <= to; port++)
            {
                try
                {
                    var listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                    port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("no free port");
        }

        private static LogServerHost Start(string file)
        {
            var host = new LogServerHost(file);
            var config = host.GetConfig();
            config.IP = "127.0.0.1";
            config.LogServerPort = FreePort();
            config.LogClientPort = FreePort();
            config.LogRecordPath = Directory.CreateTempSubdirectory("logrecord").FullName;
            config.WebApiConfig.Ip = "127.0.0.1";
            config.WebApiConfig.Port = FreePort();
            config.WebSocketConfig.Port = FreePort();
            // The edited config is saved to the file before Start, so the host comes up on these
            // ports.
            host.SaveConfig(config);
            host.Start();
            return host;
        }

        private static string IsConnection(int port)
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // A failed or timed-out request surfaces from Result as an AggregateException and
            // gives null.
            try { return http.GetStringAsync($"http://127.0.0.1:{port}/LogRecord/IsConnection").Result; }
            catch (AggregateException) { return null; }
        }

        [Fact]
        public void SavedPortsAreWrittenAndTheRestartedHostServesOnThem()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json");
            var host = Start(file);
            try
            {
                int oldPort = host.GetConfig().WebApiConfig.Port;
                Assert.Equal("true", IsConnection(oldPort));
                var rabbitMQ = new RabbitMQConfigViewModel(host);
                var webApi = new WebApiConfigViewModel(host) { Port = FreePort(7666, 7888) };
                var webSocket = new WebSocketConfigViewModel(host);
                // Starting the search just above the Web API port keeps the two ports apart within
                // 7666 to 7888.
                webSocket.Port = FreePort(webApi.Port + 1, 7888);
                Assert.Equal("", rabbitMQ.Error + webApi.Error + webSocket.Error);
                rabbitMQ.Save();
                webApi.Save();
                webSocket.Save();
                // The host's config is written to the file only after all three view models have
                // saved into it; the restart then picks up the new ports.
                host.SaveConfig(host.GetConfig());
                host.Restart();

                // A fresh host reading the same file shows that the ports were persisted, not only
                // held in memory.
                var saved = new LogServerHost(file).GetConfig();
                Assert.Equal((webApi.Port, webSocket.Port), (saved.WebApiConfig.Port, saved.WebSocketConfig.Port));
                Assert.Equal("true", IsConnection(webApi.Port));
                Assert.Null(IsConnection(oldPort));
                using var socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri($"ws://127.0.0.1:{webSocket.Port}/"), CancellationToken.None).Wait(10000);
                Assert.Equal(WebSocketState.Open, socket.State);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void PortOutsideTheRangeIsReportedAndWithinItIsNot()
        {
            var host = new LogServerHost(Path.Combine(Directory.CreateTempSubdirectory("logconfig").FullName, "LogServerConfig.json"));
            var webApi = new WebApiConfigViewModel(host) { Port = 7889 };
            var webSocket = new WebSocketConfigViewModel(host) { Port = 7665 };
            // 7889 is one above the accepted range and 7665 one below it. 7888 and 7666 are
            // accepted further down, so both ends of the range are inclusive.
            Assert.Contains("端口设置不正确", webApi.Error);
            Assert.Contains("端口设置不正确", webSocket.Error);
            Assert.NotEqual("", webApi["Port"]);
            webApi.Port = 7888;
            webSocket.Port = 7666;
            Assert.Equal("", webApi.Error + webSocket.Error);
            // The RabbitMQ port keeps only 7777 to 7888; another value leaves the previous port.
            var rabbitMQ = new RabbitMQConfigViewModel(host) { Port = 7800 };
            rabbitMQ.Port = 7889;
            Assert.Equal(7800, rabbitMQ.Port);
        }
    }
}
