/*
 * Integration tests for the SuperSocket and WebSocket servers on free local ports. WebSocket tests
 * connect a ClientWebSocket to a NetRun. They check the WsWrapperManager session count, pushed
 * messages, echo and cleanup on close or stop. RPC tests call RpcTestService methods by name
 * through RpcClient and read each call's outcome from GetLastRequestResult. A socket test starts
 * its client before any server exists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.SuperSocket;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;
using ZALVIRIO.SCADA.WebSocket;
using ZALVIRIO.SCADA.WebSocket.Run;
using ZALVIRIO.SCADA.WebSocket.WebSocketWrapper;
using Xunit;

namespace Tests
{
    /// <summary>The service an RpcServer exposes in these tests.</summary>
    public class RpcTestService
    {
        /// <summary>
        /// Called with wrong argument types at one point, to check that a bad call yields default
        /// and a failure result.
        /// </summary>
        public int Add(int a, int b) => a + b;
        /// <summary>
        /// Returns the TokenId header of the request being served, so headers set on the client's
        /// RpcPara reach the server.
        /// </summary>
        public string Token() => RpcServer.CurrentRequest.Headers["TokenId"];
        /// <summary>
        /// Declared with the base type SubSetting, so echoing a PullSubSetting checks that the
        /// derived type survives the round trip.
        /// </summary>
        public SubSetting Echo(SubSetting setting) => setting;
        /// <summary>
        /// The exception's message comes back to the client as the error message of its last
        /// result.
        /// </summary>
        public bool Fail() => throw new InvalidOperationException("no device");
    }

    public class SuperSocketTests
    {
        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 s), then asserts once more so a timeout
        /// fails the test.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a single frame of up to 4096 bytes and cancels after 5 s. It returns null when the
        /// server sends a close frame, so a longer message would be cut off.
        /// </summary>
        static async Task<string> ReceiveText(ClientWebSocket ws)
        {
            var buffer = new byte[4096];
            var r = await ws.ReceiveAsync(buffer, new CancellationTokenSource(5000).Token);
            return r.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(buffer, 0, r.Count);
        }

        [Fact]
        public async Task WebSocketClientReceivesNewEntriesAndIsDroppedOnClose()
        {
            int port = DataServiceTests.FreePort();
            var manager = new WsWrapperManager();
            var run = new NetRun(manager, new WsConfig { Port = port });
            run.Start();
            try
            {
                using var ws = new ClientWebSocket();
                await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/log"), CancellationToken.None);
                // The session is registered asynchronously after the handshake, hence the polling.
                WaitUntil(() => manager.GetAllSession().Count == 1);
                // what the log service does with each new entry
                const string entry = "{\"Level\":\"Info\",\"Description\":\"日志 1\"}";
                // Sends through the server-side sessions, as a log push would.
                foreach (var session in manager.GetAllSession()) session.Send(entry);
                Assert.Equal(entry, await ReceiveText(ws));
                // The server sends text from the client back unchanged.
                await ws.SendAsync(Encoding.UTF8.GetBytes("ping"), WebSocketMessageType.Text, true, CancellationToken.None);
                Assert.Equal("ping", await ReceiveText(ws));
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                // Closing from the client must remove its session from the manager.
                WaitUntil(() => manager.GetAllSession().Count == 0);
            }
            finally { run.Stop(); }
        }

        [Fact]
        public async Task WebSocketStopClosesClientsAndFreesThePort()
        {
            int port = DataServiceTests.FreePort();
            var manager = new WsWrapperManager();
            var run = new NetRun(manager, new WsConfig { Port = port });
            run.Start();
            using var ws = new ClientWebSocket();
            await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
            WaitUntil(() => manager.GetAllSession().Count == 1);
            // Stop must close open clients; a null from ReceiveText means a close frame arrived.
            run.Stop();
            Assert.Null(await ReceiveText(ws));

            // A fresh manager and NetRun on the same port show that Stop released the listening
            // socket.
            manager = new WsWrapperManager();
            var again = new NetRun(manager, new WsConfig { Port = port });
            again.Start();
            try
            {
                using var ws2 = new ClientWebSocket();
                await ws2.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
                WaitUntil(() => manager.GetAllSession().Count == 1);
            }
            finally { again.Stop(); }
        }

        [Fact]
        public void RpcCallsAMethodByNameAndReportsAnUnknownOne()
        {
            int port = DataServiceTests.FreePort();
            var server = new RpcServer(new SocketServerConfig { ListenPort = port }, new RpcTestService());
            Assert.True(server.Start());
            // Created after the server started, so the first call can connect at once.
            using var client = new RpcClient("127.0.0.1", port, false);
            try
            {
                // The last argument is the call timeout, 5000 here.
                Assert.Equal(5, client.Call<int>(new RpcPara { MethodName = "Add", Paras = new object[] { 2, 3 } }, 5000));
                var headers = new Dictionary<string, string> { ["TokenId"] = "t-1" };
                Assert.Equal("t-1", client.Call<string>(new RpcPara { MethodName = "Token", Headers = headers }, 5000));
                // a derived parameter arrives as itself
                var sent = new PullSubSetting { Source = "gw", WildCardPatterns = new List<string> { "Tag.*" } };
                var echo = Assert.IsType<PullSubSetting>(client.Call<SubSetting>(new RpcPara { MethodName = "Echo", Paras = new object[] { sent } }, 5000));
                Assert.Equal("Tag.*", echo.WildCardPatterns[0]);

                // An unknown method name returns default, null for string, instead of throwing;
                // the reason is kept per method name.
                Assert.Null(client.Call<string>(new RpcPara { MethodName = "Login", Paras = new object[] { "u", "p" } }, 5000));
                var last = client.GetLastRequestResult("Login");
                Assert.False(last.IsSuccess);
                Assert.True(last.Error.SearchError("method is not found", true));
                // Results are stored per method name, so the failed Login leaves the earlier Add
                // result in place.
                Assert.True(client.GetLastRequestResult("Add").IsSuccess);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void RpcFailuresGiveDefaultAndTheReason()
        {
            int port = DataServiceTests.FreePort();
            using var offline = new RpcClient("127.0.0.1", port, false);
            // With no server listening, the call returns false (the default of bool) and records a
            // failure.
            Assert.False(offline.Call<bool>(new RpcPara { MethodName = "IsConnection" }, 2000));
            Assert.False(offline.GetLastRequestResult("IsConnection").IsSuccess);

            var server = new RpcServer(new SocketServerConfig { ListenPort = port }, new RpcTestService());
            server.Start();
            try
            {
                // The same client, created while offline, reaches the server once it starts.
                Assert.False(offline.Call<bool>(new RpcPara { MethodName = "Fail" }, 5000));
                Assert.Equal("no device", offline.GetLastRequestResult("Fail").Error.Message);
                // "x" cannot be an int argument for Add, so the call yields 0 and an unsuccessful
                // result.
                Assert.Equal(0, offline.Call<int>(new RpcPara { MethodName = "Add", Paras = new object[] { "x", 1 } }, 5000));
                Assert.False(offline.GetLastRequestResult("Add").IsSuccess);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void SocketClientWaitsForTheServerAndReceivesItsMessages()
        {
            int port = DataServiceTests.FreePort();
            var received = new List<string>();
            var client = new SocketClient(new SocketClientConfig { Ip = "127.0.0.1", Port = port });
            client.MessageRecevied += (s, e) => { lock (received) received.Add(Encoding.UTF8.GetString(e.AppMessage.Datas)); };
            // Started before any server listens; the 300 ms sleep lets it fail at least once, so
            // the test shows it keeps retrying.
            client.ConnectAsync();
            Thread.Sleep(300);

            var server = new SocketServer(new SocketServerConfig { ListenPort = port, MaxConnectionNumber = 100 });
            Assert.True(server.Start());
            var busy = new SocketServer(new SocketServerConfig { ListenPort = port });
            // A second server on a port already in use reports failure from Start.
            Assert.False(busy.Start());
            try
            {
                WaitUntil(() => server.OnLineConnections.Count == 1);
                // Only connected connections are sent the message.
                foreach (var connection in server.OnLineConnections)
                    if (connection.Value.Connected) connection.Value.SendMessage(new SocketMessage { Body = Encoding.UTF8.GetBytes("<log4j:event/>") });
                WaitUntil(() => { lock (received) return received.Count == 1; });
                Assert.Equal("<log4j:event/>", received[0]);
            }
            finally
            {
                // The client disconnects before the server stops, so the client does not try to
                // reconnect against a stopped server.
                client.DisConnect();
                server.Stop();
            }
        }
    }
}
