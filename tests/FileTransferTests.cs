using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.SuperSocket.Client;
using ZALVIRIO.SCADA.SuperSocket.Client.DownLoad;
using ZALVIRIO.SCADA.SuperSocket.Rpc;

namespace Tests
{
    /// <summary>
    /// The gateway service runs as its own process (as in GatewayTests) with its RPC and file
    /// transfer ports free; files go through the engines the gateway management view uses.
    /// </summary>
    public class FileTransferTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("transfer").FullName;
        private readonly int _port = DataServiceTests.FreePort();
        private readonly int _transferPort = DataServiceTests.FreePort();
        private readonly Process _listener;
        private readonly RpcClient _client;
        private string _token = "";

        public FileTransferTests()
        {
            var bin = AppContext.BaseDirectory;
            var deps = JObject.Parse(File.ReadAllText(Path.Combine(bin, "MELLARIAListener.deps.json")));
            // The files to copy are the runtime entries of the first target in the listener's
            // deps.json, plus its executable and its two json files. Distinct drops names listed
            // by more than one library.
            var files = deps["targets"].First.First.Children<JProperty>().SelectMany(l => (l.Value["runtime"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                .Select(p => Path.GetFileName(p.Name)).Concat(new[] { "MELLARIAListener", "MELLARIAListener.deps.json", "MELLARIAListener.runtimeconfig.json" });
            // What the test's ASP.NET framework supplies is not in the test folder: it is taken from that framework.
            var web = Path.GetDirectoryName(typeof(Microsoft.Extensions.Options.Options).Assembly.Location);
            // Each file is taken from the test output if it is there, and from the framework
            // folder otherwise.
            foreach (var file in files.Distinct()) File.Copy(Path.Combine(File.Exists(Path.Combine(bin, file)) ? bin : web, file), Path.Combine(_dir, file));
            Directory.CreateDirectory(Path.Combine(_dir, "Config"));
            // The listener is started in _dir, beside this Config folder, and uses both ports from
            // it.
            File.WriteAllText(Path.Combine(_dir, "Config", "GatewayConfig.json"), "{\"Port\":" + _port + ",\"TransferPort\":" + _transferPort + "}");
            _listener = Process.Start(new ProcessStartInfo(Path.Combine(_dir, "MELLARIAListener")) { WorkingDirectory = _dir, UseShellExecute = false });
            _client = new RpcClient("127.0.0.1", _port, false);
            // The loop waits up to 20 seconds for the RPC connection. Before login, Call sends an
            // empty token.
            for (var end = DateTime.Now.AddSeconds(20); !Call<bool>("IsConnection") && DateTime.Now < end;) Thread.Sleep(100);
            // The password goes DES-encrypted. The Message of the login result is the token that
            // every later call sends.
            _token = Call<InvokeResult>("Login", "admin", SafetyUtil.DesEncrypt("123456", "KEY_HERE", "IV_PLACEHOLDER_24_CHARS_")).Message;
        }

        public void Dispose()
        {
            _client.Dispose();
            // Kill(true) ends the whole process tree, and the wait lets the files be released
            // before the folder is deleted.
            _listener.Kill(true);
            _listener.WaitForExit(10000);
            Directory.Delete(_dir, true);
        }

        private T Call<T>(string method, params object[] paras) =>
            _client.Call<T>(new RpcPara { MethodName = method, Paras = paras, Headers = new Dictionary<string, string> { { "TokenId", _token } } }, 15000);

        /// <summary>Uploads as DownloadProFileTransferHelper.StartDownloadPro does; the first event's name.</summary>
        private string UpLoad(string localFile, string remoteFile)
        {
            var done = new TaskCompletionSource<string>();
            long sent = 0;
            using (var engine = TransferEngineFactory.CreateTransferEngine())
            {
                engine.FileUploadingEvents.FileExist += args => true;
                engine.FileUploadingEvents.TransferStep += args => sent = args.TransferLen;
                // TrySetResult keeps only the first event. A completion is Short unless the last
                // step reached the local file's full length.
                engine.FileUploadingEvents.TransferComplete += args => done.TrySetResult(sent == new FileInfo(localFile).Length ? "Complete" : "Short");
                engine.FileUploadingEvents.TransferError += args => done.TrySetResult("Error");
                var err = "";
                engine.StartUpLoad("127.0.0.1", _transferPort, localFile, remoteFile, ref err);
                // The 15-second bound turns a transfer that never raises an event into a failure
                // instead of a hang.
                Assert.True(done.Task.Wait(15000));
                return done.Task.Result;
            }
        }

        /// <summary>Downloads as StartUploadPro does; the first event's name.</summary>
        private string DownLoad(string remoteFile, string localFile)
        {
            var done = new TaskCompletionSource<string>();
            using (var engine = new DownLoadEngine())
            {
                engine.TransferComplete += args => done.TrySetResult("Complete");
                engine.TransferError += args => done.TrySetResult("Error");
                engine.TransferFileNotExist += args => done.TrySetResult("NotExist:" + args.FileName);
                engine.Init("127.0.0.1", _transferPort, remoteFile, localFile);
                engine.BeginDownLoad();
                Assert.True(done.Task.Wait(15000));
                return done.Task.Result;
            }
        }

        [Fact]
        public void AProjectZipIsUploadedInstalledThenZippedAgainAndDownloaded()
        {
            var project = Directory.CreateTempSubdirectory("proj").FullName;
            File.WriteAllText(Path.Combine(project, "P.sproj"), "{\"Name\":\"P\",\"Modules\":[]}");
            var zip = project + ".zip";
            ZipFile.CreateFromDirectory(project, zip);

            // The upload goes into the gateway's download folder, which DownLoadProject installs
            // from.
            var remote = Path.Combine(Call<InvokeMessage>("GetDownloadProDir").ReturnBody, "P.zip");
            Assert.Equal("Complete", UpLoad(zip, remote));
            var installed = Call<InvokeMessage>("DownLoadProject", remote);
            Assert.True(installed.IsSuccess, installed.ErrorMsg);
            // The project is installed as _dir/Projects/<name>/<name>.sproj.
            Assert.Equal(Path.Combine(_dir, "Projects", "P", "P.sproj"), installed.ReturnBody);

            // UpLoadProject zips the installed project and returns the zip's path on the gateway,
            // which is then downloaded.
            var output = Call<InvokeMessage>("UpLoadProject", installed.ReturnBody).ReturnBody;
            var local = Path.Combine(project, "back", "P.zip");
            Assert.Equal("Complete", DownLoad(output, local));
            Assert.Contains("P.sproj", ZipFile.OpenRead(local).Entries.Select(e => e.FullName));
        }

        [Fact]
        public void AMissingOrOutsideFileIsReportedAndAnUploadOutsideTheGatewayFoldersIsRefused()
        {
            var local = Path.Combine(_dir, "Output", "x.zip");
            // NotExist carries the requested remote path, and no local file is created.
            Assert.Equal("NotExist:" + local, DownLoad(local, Path.Combine(_dir, "x.zip")));
            Assert.False(File.Exists(Path.Combine(_dir, "x.zip")));
            var config = Path.Combine(_dir, "Config", "GatewayConfig.json");
            // An existing file outside the gateway's transfer folders is also reported as NotExist
            // and is not sent.
            Assert.StartsWith("NotExist", DownLoad(config, Path.Combine(_dir, "y.json")));

            // An upload into Projects is refused with Error, and nothing is written there.
            Assert.Equal("Error", UpLoad(config, Path.Combine(_dir, "Projects", "evil.json")));
            Assert.False(File.Exists(Path.Combine(_dir, "Projects", "evil.json")));
        }
    }
}
