using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ScadaEnvironment;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.SuperSocket.Rpc;

namespace Tests
{
    /// <summary>
    /// The gateway management tool's channel (GatewaySocketChannel) against MELLARIAListener run from
    /// a folder the test makes, as GatewayViewModel and DownloadProFileTransferHelper use it.
    /// </summary>
    public class GatewayConfigTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("gatewayconfig").FullName;
        private readonly int _port;
        private readonly Process _listener;

        public GatewayConfigTests()
        {
            _port = DataServiceTests.FreePort();
            var bin = AppContext.BaseDirectory;
            var deps = JObject.Parse(File.ReadAllText(Path.Combine(bin, "MELLARIAListener.deps.json")));
            var files = deps["targets"].First.First.Children<JProperty>().SelectMany(t => (t.Value["runtime"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                .Select(p => Path.GetFileName(p.Name)).Concat(new[] { "MELLARIAListener", "MELLARIAListener.deps.json", "MELLARIAListener.runtimeconfig.json" });
            // What the test's ASP.NET framework supplies is not in the test folder: it is taken from that framework.
            var web = Path.GetDirectoryName(typeof(Microsoft.Extensions.Options.Options).Assembly.Location);
            foreach (var file in files.Distinct()) File.Copy(Path.Combine(File.Exists(Path.Combine(bin, file)) ? bin : web, file), Path.Combine(_dir, file));
            Directory.CreateDirectory(Path.Combine(_dir, "Config"));
            File.WriteAllText(Path.Combine(_dir, "Config", "GatewayConfig.json"), "{\"Port\":" + _port + "}");
            _listener = Process.Start(new ProcessStartInfo(Path.Combine(_dir, "MELLARIAListener")) { WorkingDirectory = _dir, UseShellExecute = false });
        }

        public void Dispose()
        {
            _listener.Kill(true);
            _listener.WaitForExit(10000);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TheToolConnectsLogsInWritesAProjectIsRefusedItsStartReadsTheStateAndFindsTheGateway()
        {
            using (var channel = new GatewaySocketChannel("127.0.0.1", _port))
            {
                for (var end = DateTime.Now.AddSeconds(20); !channel.Connection && DateTime.Now < end;) Thread.Sleep(100);
                Assert.True(channel.Connection);

                // GatewayViewModel.CheckAuthorize: the password DES-encrypted, the token kept for the session.
                var login = channel.ExecRemoteMethod<InvokeResult>("Login", new object[] { "admin", GatewayHelper.DesEncrypt("123456") });
                Assert.True(login.IsSuccess, login.Message);
                TokenHelper.AddToken(channel.SessionId, login.Message, "admin");
                Assert.Equal("admin", channel.ExecRemoteMethod<string>("GetCurrentUserName", new object[] { login.Message }));

                // DownloadProFileTransferHelper.StartDownloadPro: the project copied without the files
                // its Modules do not list, zipped; the zip then goes to GetDownloadProDir (the file
                // transfer is copied here) and DownLoadProject installs it.
                var project = Directory.CreateTempSubdirectory("P").FullName;
                File.WriteAllText(Path.Combine(project, "P.sproj"), "{\"Name\":\"P\",\"Modules\":[]}");
                Directory.CreateDirectory(Path.Combine(project, "Modules"));
                File.WriteAllText(Path.Combine(project, "Modules", "Old.scfg"), "{}");
                var dir = channel.ExecRemoteMethod<InvokeMessage>("GetDownloadProDir").ReturnBody;
                var copy = FolderAndFileHelper.CopyFolder(project, OSCommand.GetSystemTmpDir(), Path.Combine(project, "Modules", "Old.scfg"));
                ZipHelper.Compress(copy, copy + ".zip", true, false);
                var remote = Path.Combine(dir, Path.GetFileName(copy) + ".zip");
                File.Move(copy + ".zip", remote);
                Directory.Delete(copy, true);
                var installed = channel.ExecRemoteMethod<InvokeMessage>("DownLoadProject", new object[] { remote }, null, 60000);
                Assert.True(installed.IsSuccess, installed.ErrorMsg);
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(installed.ReturnBody), "Modules", "Old.scfg")));

                // GatewayViewModel.StartRunner is refused (the gateway is not authorized), then its Scan reads the state.
                Assert.Contains("授权", channel.ExecRemoteMethod<InvokeMessage>("StartRunner", timeout: 20000).ErrorMsg);
                var state = channel.GetGateWayStateInfo();
                Assert.Equal((null, false, WorkStatus.NotStart, 0), (state.ProjectName, state.IsRunning, state.WorkStatus, state.AuthorizationStatus));
                Assert.Empty(channel.ExecRemoteMethod<List<DeviceStatusInfo>>("GetAllDevicesStatuInfo"));
                Assert.NotNull(channel.ExecRemoteMethod<List<NetworkInfo>>("GetNetworkInfo"));

                // The search (GatewayManageView.AddGataway): the gateway answers on its port (UDP) with its name.
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    udp.Client.ReceiveTimeout = 5000;
                    udp.Send(System.Text.Encoding.ASCII.GetBytes("Who is SMCD gateway\r\n"), new IPEndPoint(IPAddress.Loopback, _port));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(Environment.MachineName, System.Text.Encoding.UTF8.GetString(udp.Receive(ref from)));
                }
                Directory.Delete(project, true);
                // A later test's channel may be given the same port, and so the same session.
                TokenHelper.RemoveToken(channel.SessionId);
            }
        }
    }
}
