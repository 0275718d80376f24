/*
 * Runs MELLARIAListener as a separate process from a temporary folder that holds its runtime files
 * and a Config/GatewayConfig.json naming a free port. Each test drives it over RpcClient the way
 * the tool's channel does. The constructor builds the folder and calls Launch, which starts the
 * process and waits for IsConnection; Dispose closes the client, kills the process and deletes the
 * folder. Every RPC goes through Call, which sends the current _token as the TokenId header. Login
 * is the only place _token is replaced, so the order of logins decides whose rights a call runs
 * with. One test kills the listener and relaunches it in the same folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.Tag;

namespace Tests
{
    /// <summary>
    /// MELLARIAListener runs as its own process from a folder each test makes; the client speaks
    /// as the development tool's GatewaySocketChannel does (TokenId header, DES passwords).
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// The listener's program folder: the constructor fills it, Start uses it as the working
        /// directory, and Dispose deletes it along with everything the gateway wrote there.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("gateway").FullName;
        private readonly int _port = DataServiceTests.FreePort();
        private Process _listener;
        private RpcClient _client;
        /// <summary>
        /// Empty until a Login succeeds. A failed login keeps the previous value, so later calls
        /// still run as the last user who logged in successfully.
        /// </summary>
        private string _token = "";

        public GatewayTests()
        {
            // The program folder: the listener with the files its deps.json names, and its port.
            var bin = AppContext.BaseDirectory;
            var deps = JObject.Parse(File.ReadAllText(Path.Combine(bin, "MELLARIAListener.deps.json")));
            // Takes the first target's libraries and, for each library with a runtime section, the
            // file names of its assemblies with their folders dropped. Libraries with no runtime
            // section add nothing.
            var files = deps["targets"].First.First.Children<JProperty>().SelectMany(l => (l.Value["runtime"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                .Select(p => Path.GetFileName(p.Name)).Concat(new[] { "MELLARIAListener", "MELLARIAListener.deps.json", "MELLARIAListener.runtimeconfig.json" });
            // What the test's ASP.NET framework supplies is not in the test folder: it is taken from that framework.
            var web = Path.GetDirectoryName(typeof(Microsoft.Extensions.Options.Options).Assembly.Location);
            // Distinct matters here because File.Copy without overwrite throws if two libraries
            // name the same file.
            foreach (var file in files.Distinct()) File.Copy(Path.Combine(File.Exists(Path.Combine(bin, file)) ? bin : web, file), Path.Combine(_dir, file));
            Directory.CreateDirectory(Path.Combine(_dir, "Config"));
            // With a free port of 5123 this writes {"Port":5123}. The relative Config folder
            // resolves against the working directory set in Start.
            File.WriteAllText(Path.Combine(_dir, "Config", "GatewayConfig.json"), "{\"Port\":" + _port + "}");
            Launch();
        }

        /// <summary>
        /// Polls IsConnection every 100 ms for up to 20 seconds. The loop only waits, so a listener
        /// that never answers shows up in the calling test's assertions.
        /// </summary>
        private void Launch()
        {
            _listener = Start();
            _client = new RpcClient("127.0.0.1", _port, false);
            for (var end = DateTime.Now.AddSeconds(20); !Call<bool>("IsConnection") && DateTime.Now < end;) Thread.Sleep(100);
        }

        /// <summary>
        /// The client is closed before the process is killed, and Kill(true) takes the whole
        /// process tree. The wait for exit comes before the deletion of the folder that holds the
        /// program's own files.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            _listener.Kill(true);
            _listener.WaitForExit(10000);
            Directory.Delete(_dir, true);
        }

        private Process Start() => Process.Start(new ProcessStartInfo(Path.Combine(_dir, "MELLARIAListener")) { WorkingDirectory = _dir, UseShellExecute = false });

        /// <summary>
        /// Every call carries a 15-second timeout and the TokenId header, which is an empty string
        /// before any login.
        /// </summary>
        private T Call<T>(string method, params object[] paras) =>
            _client.Call<T>(new RpcPara { MethodName = method, Paras = paras, Headers = new Dictionary<string, string> { { "TokenId", _token } } }, 15000);

        /// <summary>As the tool's GatewayHelper encrypts passwords for a gateway of this version.</summary>
        private static string Des(string text) => SafetyUtil.DesEncrypt(text, "KEY_HERE", "IV_PLACEHOLDER_24_CHARS_");

        private InvokeResult Login(string user, string password)
        {
            // The password travels DES-encrypted. On success, the gateway's Message is the session
            // token.
            var result = Call<InvokeResult>("Login", user, Des(password));
            if (result.IsSuccess) _token = result.Message;
            return result;
        }

        [Fact]
        public void TheServiceStartsASecondCopyExitsAndAClientLogsInAndGetsItsInfo()
        {
            // A second copy started from the same folder must end by itself within 20 seconds,
            // while the first keeps serving.
            using (var second = Start())
            {
                Assert.True(second.WaitForExit(20000));
            }
            Assert.False(_listener.HasExited);
            Assert.True(Call<bool>("IsConnection"));
            // An unknown method yields the default value, and its error is read back from the
            // client's last result for that method name.
            Assert.Null(Call<GatewayStateInfo>("NoSuchMethod"));
            Assert.True(_client.GetLastRequestResult("NoSuchMethod").Error.SearchError("Method is not found"));
            var refused = Call<InvokeMessage>("StartRunner");
            // Before any login, StartRunner is answered with the authorization refusal text.
            Assert.Equal((false, "未检测到有效的运行授权，工程不能启动"), (refused.IsSuccess, refused.ErrorMsg));

            Assert.True(Login("admin", "123456").IsSuccess);
            Assert.Equal("admin", Call<string>("GetCurrentUserName", _token));
            var info = Call<GatewayStateInfo>("GetGateWayInfo");
            Assert.Equal(Environment.MachineName, info.MachineName);
            Assert.True(long.Parse(info.Version.Split('.').Last()) > 20210903000000);
            Assert.Equal((null, false, 1, 0), (info.ProjectName, info.IsRunning, info.WorkStatus, info.AuthorizationStatus));
        }

        [Fact]
        public void AProjectIsDownloadedButTheGatewayRunsItNeitherAtLaunchNorOnRequestAndItIsUploaded()
        {
            // The tool's project: a tag module, zipped and put where the gateway takes uploads
            // (the file transfer itself is not part of the RPC).
            var project = Directory.CreateTempSubdirectory("proj").FullName;
            // After the C# and JSON escapes, the module's FileName reaches the gateway as
            // Modules\TagInfo.scfg, with a single backslash.
            File.WriteAllText(Path.Combine(project, "P.sproj"),
                "{\"Name\":\"P\",\"Modules\":[{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"}]}");
            new TagServer().SaveAs(Path.Combine(project, "Modules", "TagInfo.scfg"));

            Assert.True(Login("admin", "123456").IsSuccess);
            var dir = Call<InvokeMessage>("GetDownloadProDir").ReturnBody;
            // The zip is created directly in the gateway's download folder, since both run on this
            // machine.
            ZipFile.CreateFromDirectory(project, Path.Combine(dir, "P.zip"));
            // ReturnBody is the path of the installed .sproj. Below, it serves both as the
            // expected ProjectFullPath and as the argument to the zip calls.
            var installed = Call<InvokeMessage>("DownLoadProject", Path.Combine(dir, "P.zip")).ReturnBody;
            Assert.EndsWith("P.sproj", installed);

            // Launched again with the project current: the start at launch is refused and logged.
            _client.Dispose();
            // Killing the process and calling Launch again makes the new process start with the
            // downloaded project as its current one.
            _listener.Kill(true);
            _listener.WaitForExit(10000);
            Launch();
            var log = Path.Combine(_dir, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // The log is opened with FileShare.ReadWrite because the running listener still has
            // today's log open for writing. Each call reads the file from the start.
            Func<string> read = () => { using var r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)); return r.ReadToEnd(); };
            for (var end = DateTime.Now.AddSeconds(20); !read().Contains("未检测到有效的运行授权") && DateTime.Now < end;) Thread.Sleep(100);
            Assert.Contains("未检测到有效的运行授权", read());
            Assert.True(Login("admin", "123456").IsSuccess);
            Assert.False(Call<InvokeMessage>("StartRunner").IsSuccess);
            Assert.Contains("授权", Call<InvokeMessage>("RestartRunner").ErrorMsg);
            var info = Call<GatewayStateInfo>("GetGateWayInfo");
            // After the refused start, ProjectName stays null while ProjectFullPath already names
            // the installed project.
            Assert.Equal((null, false, installed), (info.ProjectName, info.IsRunning, info.ProjectFullPath));

            var modules = Call<InvokeMessage>("ZipProjectModulesFile", installed).ReturnBody;
            // Only the module file is zipped, stored under its bare name without the Modules
            // folder.
            Assert.Equal(new[] { "TagInfo.scfg" }, ZipFile.OpenRead(modules).Entries.Select(e => e.FullName));
            var upload = Call<InvokeMessage>("UpLoadProject", installed);
            Assert.Contains("P.sproj", ZipFile.OpenRead(upload.ReturnBody).Entries.Select(e => e.FullName));
        }

        [Fact]
        public void UsersChangeAndResetPasswordsAndAreAddedRaisedAndDeletedAndAWrongPasswordIsRefused()
        {
            // The failed login leaves _token empty, so GetTagServer is denied and returns null.
            Assert.False(Login("admin", "wrong").IsSuccess);
            Assert.Null(Call<object>("GetTagServer"));
            Assert.Contains("Premission", _client.GetLastRequestResult("GetTagServer").Error.Message);

            Assert.True(Login("admin", "123456").IsSuccess);
            var admin = _token;
            // ModifyPassword takes the token and the old and new passwords, both DES-encrypted.
            // This first attempt fails on the wrong old password.
            Assert.False(Call<InvokeResult>("ModifyPassword", _token, Des("bad"), Des("s3cret")).IsSuccess);
            Assert.True(Call<InvokeResult>("ModifyPassword", _token, Des("123456"), Des("s3cret")).IsSuccess);
            Assert.False(Login("admin", "123456").IsSuccess);
            Assert.True(Login("admin", "s3cret").IsSuccess);
            // Unlike ModifyPassword, ResetPassword takes the new password in plain text.
            Assert.True(Call<InvokeResult>("ResetPassword", _token, "admin", "123456").IsSuccess);
            Assert.True(Login("admin", "123456").IsSuccess);

            Assert.True(Call<InvokeResult>("AddUser", _token, "op", "pw", "").IsSuccess);
            Assert.False(Call<InvokeResult>("AddUser", _token, "op", "pw", "").IsSuccess);
            Assert.True(Login("op", "pw").IsSuccess);
            // _token is now op's, so op is refused both deleting admin and uploading.
            Assert.False(Call<InvokeResult>("DeleteUser", _token, "admin").IsSuccess);
            Assert.False(Call<InvokeMessage>("UpLoadProject", "").IsSuccess);
            // The token from the first admin login still works after two later logins and a
            // password change.
            _token = admin;
            Assert.True(Call<InvokeResult>("UpdateUserLevel", _token, "op", "Administrator").IsSuccess);
            Assert.True(Call<InvokeResult>("UpdateUserInfos", _token, "op", new List<string> { "_GatewayService_UpLoadProject" }).IsSuccess);
            var op = Call<JArray>("GetUserInfos", _token).Single(u => (string)u["Name"] == "op");
            // Raising op to Administrator reads back as UserLevel 2, and its permission list holds
            // exactly the one granted entry.
            Assert.Equal((2, "_GatewayService_UpLoadProject"), ((int)op["UserLevel"], (string)op["Permissions"].Single()));
            Assert.True(Call<InvokeResult>("DeleteUser", _token, "op").IsSuccess);
            Assert.False(Login("op", "pw").IsSuccess);
        }

        [Fact]
        public void LogsAreZippedAndUploadedAndNtpInfoIsRead()
        {
            Assert.True(Login("admin", "123456").IsSuccess);
            // With Days = 1, the zip holds a single entry: today's log.
            var zip = Call<InvokeMessage>("UpLoadLog", new LogInfo { Days = 1 }).ReturnBody;
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + ".log", ZipFile.OpenRead(zip).Entries.Single().FullName);
            Assert.True(Call<InvokeMessage>("DeleteLogTmpFile").IsSuccess);
            Assert.False(File.Exists(zip));
            Assert.NotNull(Call<NTPInfo>("GetNTPInfo"));
            Assert.False(Call<InvokeMessage>("AddAuthorization", new byte[] { 1, 2, 3 }).IsSuccess);
        }
    }
}
