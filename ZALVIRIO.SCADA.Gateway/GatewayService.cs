/*
 * Serves the configuration tool's remote calls against this process's server host. It reports
 * state, manages user accounts, starts, stops and watches the runtime project, and reads or writes
 * tags, devices and alarms. It also zips projects and logs, starts updates and changes Linux time,
 * network and SSH settings through shell commands. Nearly every call first runs Demand, which
 * reads the caller's token, looks the user up in GatewayUserManager and throws
 * UnauthorizedAccessException when the user or permission is missing. Invoke turns any exception
 * into a failed InvokeMessage. StartRunner and StopProject serialize on _runnerLock;
 * ReportRunnerState stores the runtime's heartbeat, and CheckRunner restarts the project from it
 * while RunnerWanted is set. Alarm changes reach AlarmSubscriptions through the handlers that
 * HookAlarms attaches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.NetService.Helper;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SuperSocket.Rpc;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 网关服务的远程方法（组态工具按名称调用）。除 IsConnection、GetGateWayInfo、GetAllUserNames、
    /// Login、StartRunner 与运行程序的 ReportRunnerState 外，都要求请求头 TokenId 为有效的登录令牌；
    /// 权限名为 "_GatewayService_&lt;方法名&gt;"。没有有效的运行授权时不启动工程；作用于运行中工程的
    /// 调用对本进程 ServerHost 中已加载并运行的工程起作用。
    /// </summary>
    public class GatewayService
    {
        /// <summary>
        /// 网关生成的压缩包（工程、日志）所在目录
        /// </summary>
        public static string Str_OutputBaseDir = Path.Combine(AppContext.BaseDirectory, "Output");

        /// <summary>
        /// 组态工具加密登录密码所用的密钥与向量（与其 GatewayHelper 相同）
        /// </summary>
        private const string DesKey = "KEY_HERE";
        private const string DesIv = "IV_PLACEHOLDER_24_CHARS_";
        /// <summary>
        /// A permission name is this prefix plus a method name. UpLoadProject, StopRunner and
        /// RestartRunner are the only methods whose permission is checked by name, and they match
        /// GetAllPermissionNames.
        /// </summary>
        private const string PermissionPrefix = "_GatewayService_";
        private const string NoPermission = "No Premission: ";
        private const string NotAuthorized = "未检测到有效的运行授权，工程不能启动";

        /// <summary>
        /// Each installed project gets its own subfolder here, named after its .sproj file.
        /// </summary>
        private static readonly string ProjectsDir = Path.Combine(AppContext.BaseDirectory, "Projects");
        /// <summary>
        /// DownLoadProject accepts a zip only from inside this folder.
        /// </summary>
        internal static readonly string DownloadDir = Path.Combine(AppContext.BaseDirectory, "Temp", "Download");
        /// <summary>
        /// The uploaded installer is placed here, and it is AutoStartRunner's working directory.
        /// </summary>
        internal static readonly string UpdateDir = Path.Combine(AppContext.BaseDirectory, "Temp", "Update");

        /// <summary>
        /// Keeps a start and a stop of the server host's project from interleaving.
        /// </summary>
        private readonly object _runnerLock = new object();
        private readonly GatewayConfig _config;
        private readonly GatewayUserManager _users;
        private readonly ApiService _api = new ApiService();
        /// <summary>
        /// Written by the RPC thread in ReportRunnerState and read by CheckRunner. It is null
        /// between a start or stop and the runtime's first report, and CheckRunner does nothing
        /// while it is null.
        /// </summary>
        private volatile RunnerState _lastReport;

        /// <summary>
        /// The alarm records raised or recovered since each alarm subscription's last read, by id.
        /// </summary>
        private readonly AlarmSubscriptions _alarmChanges = new AlarmSubscriptions();

        public GatewayService(GatewayConfig config)
        {
            _config = config;
            // Login tokens expire after the configured number of minutes.
            _users = new GatewayUserManager(TimeSpan.FromMinutes(config.TokenTimeoutMinutes));
        }

        /// <summary>
        /// 运行程序应当在运行（由 StartRunner 启动，未被停止，也未主动退出）
        /// </summary>
        public bool RunnerWanted { get; private set; }

        private static IProject Project
        {
            // Null when no project is loaded, so callers use ?. on it.
            get { return ServerHostManager.GetServerHost().Project; }
        }

        #region 连接与状态

        /// <summary>
        /// Needs no token and answers true whenever the call reaches this service.
        /// </summary>
        public bool IsConnection()
        {
            return true;
        }

        public GatewayStateInfo GetGateWayInfo()
        {
            var project = Project;
            // With no project this is an empty list, so every count comes out 0.
            var objects = project?.Objects.Values.ToList() ?? new List<IBaseObject>();
            var assembly = typeof(GatewayService).Assembly;
            var running = project?.IsRunning == true;
            // Takes the first redundancy module, or null when the project has none.
            var rddc = project?.PlugIns.OfType<RedundancyServer>().FirstOrDefault();
            return new GatewayStateInfo
            {
                MachineName = Environment.MachineName,
                ProjectName = project?.Name,
                ProjectFullPath = project?.ProjectFullPath ?? ServerHostManager.GetStartupProject(),
                ServiceStartTime = project?.StartTime ?? DateTime.MinValue,
                GateWayPowerOnTime = DateTime.Now.AddMilliseconds(-Environment.TickCount64),
                IsRunning = running,
                DeviceCount = objects.OfType<BaseDevice>().Count(),
                IOCount = objects.OfType<IIOTag>().Count(),
                TagCount = objects.OfType<ITag>().Count(t => !(t is IIOTag)),
                ProjectState = (byte)(!running ? 3 : rddc?.IsPrimary == false ? 1 : 0),
                Version = assembly.GetName().Version + "." + File.GetLastWriteTime(assembly.Location).ToString("yyyyMMddHHmmss"),
                FileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version,
                SN = Environment.MachineName,
                OSVersion = RuntimeInformation.OSDescription,
                AuthorizationStatus = IsAuthorized() ? 1 : 0,
                WorkStatus = running ? 0 : 1,
                IsRddcConnected = rddc?.ServiceManager.Connected == true
            };
        }

        /// <summary>
        /// The runtime's heartbeat (ListenMonitor); kept for the watchdog.
        /// </summary>
        public bool ReportRunnerState(RunnerState state)
        {
            // CheckRunner reads ReportTime, ExitReason and IsFatalException from this report.
            _lastReport = state;
            return true;
        }

        #endregion

        #region 用户

        public List<string> GetAllUserNames()
        {
            // Needs no token.
            return _users.Users.Select(u => u.Name).ToList();
        }

        public List<string> GetAllPermissionNames()
        {
            return new List<string> { PermissionPrefix + "UpLoadProject", PermissionPrefix + "StopRunner", PermissionPrefix + "RestartRunner" };
        }

        /// <summary>
        /// Message is the new token on success, else the reason.
        /// </summary>
        public InvokeResult Login(string userName, string password)
        {
            // The password is decrypted first. A null token from the user manager means the name
            // or password did not match.
            var token = _users.Login(userName, Decrypt(password));
            return token == null
                ? new InvokeResult { IsSuccess = false, Message = "用户名或密码错误" }
                : new InvokeResult { IsSuccess = true, Message = token };
        }

        public InvokeResult Logout(string tokenId)
        {
            // Success is reported without checking whether the token was known.
            _users.Logout(tokenId);
            return new InvokeResult { IsSuccess = true };
        }

        /// <summary>
        /// "" for an unknown or timed-out token.
        /// </summary>
        public string GetCurrentUserName(string tokenId)
        {
            return _users.GetUser(tokenId)?.Name ?? string.Empty;
        }

        public InvokeResult ModifyPassword(string tokenId, string oldPassword, string newPassword)
        {
            // Any logged-in user may change their own password; administrator level is not
            // required.
            var user = _users.GetUser(tokenId);
            if (user == null)
            {
                return Failed(NoPermission + "ModifyPassword");
            }
            var oldPlain = Decrypt(oldPassword);
            var newPlain = Decrypt(newPassword);
            // Change runs the lambda over the user list. A null result means success, and any
            // string becomes the failure message through Done.
            return Done(_users.Change(users =>
            {
                // The old password is checked against the stored hash before the new one is hashed
                // in.
                if (user.Password != GatewayUserManager.Hash(oldPlain))
                {
                    return "原密码错误";
                }
                if (string.IsNullOrEmpty(newPlain))
                {
                    return "新密码不能为空";
                }
                user.Password = GatewayUserManager.Hash(newPlain);
                return null;
            }));
        }

        public List<GatewayUser> GetUserInfos(string tokenId)
        {
            // Checks the token passed as an argument, not the request header, and asks only for a
            // valid login.
            Demand(tokenId, null);
            // Copies only name, level and permissions, so password hashes are not returned.
            return _users.Users.Select(u => new GatewayUser { Name = u.Name, UserLevel = u.UserLevel, Permissions = u.Permissions }).ToList();
        }

        public InvokeResult AddUser(string tokenId, string userName, string password, string description)
        {
            // Only administrators may add users, and a new user always gets Normal level.
            return AdminChange(tokenId, users =>
            {
                if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password))
                {
                    return "用户名和密码不能为空";
                }
                if (users.Any(u => u.Name == userName))
                {
                    return "用户已存在";
                }
                // The password is hashed as received, without going through Decrypt.
                users.Add(new GatewayUser { Name = userName, Password = GatewayUserManager.Hash(password), UserLevel = GatewayUserManager.Normal });
                return null;
            });
        }

        public InvokeResult DeleteUser(string tokenId, string userName)
        {
            // The caller is looked up before the change, so an administrator cannot delete their
            // own account.
            var self = _users.GetUser(tokenId);
            return AdminChange(tokenId, users =>
            {
                if (self?.Name == userName)
                {
                    return "不能删除当前登录用户";
                }
                // RemoveAll returns how many users were removed; zero means no user had that name.
                return users.RemoveAll(u => u.Name == userName) > 0 ? null : "用户不存在";
            });
        }

        /// <summary>
        /// level is the level's name: "Normal" or "Administrator".
        /// </summary>
        public InvokeResult UpdateUserLevel(string tokenId, string userName, string level)
        {
            return AdminChange(tokenId, users =>
            {
                var user = users.FirstOrDefault(u => u.Name == userName);
                if (user == null)
                {
                    return "用户不存在";
                }
                if (level != "Normal" && level != "Administrator")
                {
                    return "用户级别无效：" + level;
                }
                // The level name is checked above, so only these two levels can be stored.
                user.UserLevel = level == "Administrator" ? GatewayUserManager.Administrator : GatewayUserManager.Normal;
                return null;
            });
        }

        public InvokeResult UpdateUserInfos(string tokenId, string userName, List<string> permissions)
        {
            return AdminChange(tokenId, users =>
            {
                var user = users.FirstOrDefault(u => u.Name == userName);
                if (user == null)
                {
                    return "用户不存在";
                }
                // Replaces the whole list; a null list clears every permission.
                user.Permissions = permissions ?? new List<string>();
                return null;
            });
        }

        /// <summary>
        /// The new password comes as plain text.
        /// </summary>
        public InvokeResult ResetPassword(string tokenId, string userName, string password)
        {
            return AdminChange(tokenId, users =>
            {
                var user = users.FirstOrDefault(u => u.Name == userName);
                if (user == null)
                {
                    return "用户不存在";
                }
                // An empty password resets the user to GatewayUserManager.DefaultPassword.
                user.Password = GatewayUserManager.Hash(string.IsNullOrEmpty(password) ? GatewayUserManager.DefaultPassword : password);
                return null;
            });
        }

        #endregion

        #region 运行程序

        /// <summary>
        /// The licence and how it is verified are not part of this source, so no licence is found
        /// and the gateway is not authorized to run a project.
        /// </summary>
        public static bool IsAuthorized()
        {
            return false;
        }

        /// <summary>
        /// Refused (logged) while not authorized. Else loads the startup project (current, else
        /// default) into this process's server host, puts the ListenMonitor (when monitoring is
        /// on) into its objects, then inits and starts it, as the runtime program does.
        /// </summary>
        public InvokeMessage StartRunner()
        {
            // The authorization check comes before the lock, so a refused start never touches the
            // host.
            if (!IsAuthorized())
            {
                Logger.Error(NotAuthorized);
                return new InvokeMessage { ErrorMsg = NotAuthorized };
            }
            lock (_runnerLock)
            {
                var host = ServerHost.GetInstance(false);
                // A project that is already running is not reloaded; the call only marks the
                // runner as wanted again.
                if (host.Project?.IsRunning == true)
                {
                    RunnerWanted = true;
                    return new InvokeMessage { IsSuccess = true };
                }
                var projectFile = ServerHostManager.GetStartupProject();
                // Nothing to run when there is neither a current nor a default project.
                if (string.IsNullOrEmpty(projectFile))
                {
                    return new InvokeMessage { ErrorMsg = "没有可运行的工程" };
                }
                if (!host.LoadProject(projectFile))
                {
                    return new InvokeMessage { ErrorMsg = "工程加载失败：" + projectFile };
                }
                var project = host.Project;
                var monitor = ListenMonitor.GetInstance();
                // The monitor reports on the gateway's configured port. Its fatal flag and exit
                // reason are reset so that a previous run's state does not stop or restart the new
                // one.
                if (monitor != null)
                {
                    monitor.Port = _config.Port;
                    monitor.IsFatalException = false;
                    monitor.ExitReason = null;
                    // TryAdd leaves an object already registered under the monitor's FullName in
                    // place.
                    project.Objects.TryAdd(monitor.FullName, monitor);
                }
                // Clearing the last heartbeat makes CheckRunner wait for the new runtime's first
                // report instead of judging it by the old one.
                _lastReport = null;
                // Alarm handlers are attached before Init and Start, so changes made during
                // start-up are gathered too.
                HookAlarms(project);
                project.Init();
                project.Start();
                RunnerWanted = true;
                Logger.Info("工程已启动：" + projectFile);
                return new InvokeMessage { IsSuccess = true, ReturnBody = projectFile };
            }
        }

        public InvokeMessage StopRunner()
        {
            // Needs the StopRunner permission, and the runner is no longer wanted afterwards.
            return Invoke("StopRunner", () =>
            {
                StopProject();
                return new InvokeMessage { IsSuccess = true };
            });
        }

        public InvokeMessage RestartRunner()
        {
            // Needs the RestartRunner permission; the start's result is returned.
            return Invoke("RestartRunner", () => Restart());
        }

        /// <summary>
        /// The runtime asked not to be restarted (an exit reason), or it reported a fatal
        /// exception or no heartbeat for HeartBeatTimeoutSeconds: restarted then.
        /// </summary>
        public void CheckRunner()
        {
            // The volatile field is read once, so every check below uses the same report.
            var report = _lastReport;
            // Nothing is judged until the runtime has reported at least once after a start.
            if (!RunnerWanted || report == null)
            {
                return;
            }
            // The runtime asked to stay stopped, so it is marked as not wanted and later checks
            // return early.
            if (!string.IsNullOrEmpty(report.ExitReason))
            {
                RunnerWanted = false;
                return;
            }
            // For example, with HeartBeatTimeoutSeconds at 30, a report 31 seconds old triggers a
            // restart. Restart stops and starts again, which also clears _lastReport.
            if (report.IsFatalException || DateTime.Now - report.ReportTime > TimeSpan.FromSeconds(_config.HeartBeatTimeoutSeconds))
            {
                Logger.Warn("运行程序无响应或出现致命异常，重新启动");
                Restart();
            }
        }

        /// <summary>
        /// While not authorized the running project is not stopped and the start is refused.
        /// </summary>
        private InvokeMessage Restart()
        {
            // Without authorization nothing is stopped, and StartRunner below returns its refusal.
            if (IsAuthorized())
            {
                StopProject();
            }
            return StartRunner();
        }

        public void StopProject()
        {
            lock (_runnerLock)
            {
                // RunnerWanted is cleared before the host exits, so CheckRunner does not bring the
                // project back.
                RunnerWanted = false;
                ServerHost.Exit();
                _lastReport = null;
            }
        }

        #endregion

        #region 变量与设备

        public object GetTagServer()
        {
            // Needs only a valid login from the request's TokenId header; null is returned when
            // there is no project or no TagServer object.
            Demand(null);
            var project = Project;
            return project != null && project.Objects.TryGetValue("TagServer", out var tagServer) ? tagServer : null;
        }

        /// <summary>
        /// query is "path=&lt;object&gt;&amp;propertyName=&lt;property&gt;"; an enum value comes as its number.
        /// </summary>
        public ValueItem ReadProperty(string query)
        {
            Demand(null);
            // Each &-separated pair splits at its first '=' only, so a value may contain '='. A
            // key without '=' gets "", and a repeated key makes ToDictionary throw. For example,
            // "path=Dev1.T1&propertyName=Value" gives path "Dev1.T1" and propertyName "Value".
            var args = (query ?? string.Empty).Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            // A missing key leaves the variable null, and FindObject then returns null.
            args.TryGetValue("path", out var path);
            args.TryGetValue("propertyName", out var propertyName);
            var obj = FindObject(path);
            if (obj == null)
            {
                return null;
            }
            var value = obj.GetPropertyValue(propertyName);
            // The item's key is the path and property name joined by a dot. An object that is not
            // a tag gets the current time and quality 0.
            return new ValueItem(path + "." + propertyName, value is Enum ? Convert.ToInt32(value) : value)
            {
                TimeStamp = (obj as ITag)?.TimeStamp ?? DateTime.Now,
                QualityStamp = (obj as ITag)?.QualityStamp ?? 0
            };
        }

        public List<ValueItem> ReadTagValues(string[] names)
        {
            Demand(null);
            // Names that are unknown or not tags are dropped, so the result can be shorter than
            // names and positions need not line up.
            return (names ?? new string[0]).Select(name => FindObject(name) is ITag tag
                ? new ValueItem(name, tag.Value) { TimeStamp = tag.TimeStamp, QualityStamp = tag.QualityStamp }
                : null).Where(v => v != null).ToList();
        }

        /// <summary>
        /// "True;..." when written, else "False;&lt;reason&gt;", as the data service's Web API writes it.
        /// </summary>
        public string WriteTagValue(ValueItem item)
        {
            Demand(null);
            // Without a project an empty object table is passed in.
            return WebApiLink.WriteTagValue(Project?.Objects ?? new ConcurrentDictionary<string, IBaseObject>(), item?.Key, item?.Value);
        }

        public int Subscribe(SubSetting setting)
        {
            Demand(null);
            return _api.Subscribe(setting);
        }

        public bool UnSubscribe(int id)
        {
            Demand(null);
            return _api.UnSubscribe(id);
        }

        public SubscribedMessage GetSubscribedMessage(int id)
        {
            Demand(null);
            return _api.GetSubscribedMessage(id);
        }

        /// <summary>
        /// Subscribes the alarm objects ("Alarm.*") of the project.
        /// </summary>
        public long SubscribeAlarm()
        {
            Demand(null);
            // Caches every value of the objects that match "Alarm.*".
            long id = _api.Subscribe(new PullSubSetting { WildCardPatterns = new List<string> { "Alarm.*" }, DataCacheMode = DataCacheMode.AllValue });
            // Only a positive id counts as a subscription, and only then are alarm changes
            // gathered for it.
            if (id > 0)
            {
                HookAlarms(Project);
                // The subscription starts with a snapshot of the alarms not yet recovered.
                _alarmChanges.Add(id, GetAllAlarmRecordsNoRevoceryAlarm());
            }
            return id;
        }

        public bool RemoveSubcribe(long id)
        {
            Demand(null);
            _alarmChanges.Remove(id);
            // The alarm list is dropped for any id. The data subscription is cancelled only for
            // ids that fit an int, because the API's ids are ints.
            return id > 0 && id <= int.MaxValue && _api.UnSubscribe((int)id);
        }

        public List<long> GetCurrentSubscribeId()
        {
            Demand(null);
            return _alarmChanges.Ids;
        }

        /// <summary>
        /// The records raised or recovered since the subscription's last read (its first read starts
        /// with the alarms not yet recovered); empty for an unknown id.
        /// </summary>
        public List<AlarmRecord> GetAllAlarmRecords(long id)
        {
            Demand(null);
            return _alarmChanges.Take(id);
        }

        /// <summary>
        /// The alarms of the project's alarm modules raised and not yet recovered.
        /// </summary>
        public List<AlarmRecord> GetAllAlarmRecordsNoRevoceryAlarm()
        {
            Demand(null);
            // Alarm records from every alarm module are joined; with no project the list is empty.
            return Project?.PlugIns.OfType<AlarmServer>().SelectMany(a => a.AlarmRecords).ToList() ?? new List<AlarmRecord>();
        }

        /// <summary>
        /// Hands the acknowledgement to the project's alarm command; false without one.
        /// </summary>
        public bool AckedAlarm(Dictionary<string, object> keyValues)
        {
            Demand(null);
            var project = Project;
            if (project == null || !project.Objects.TryGetValue("AlarmCommand", out var command))
            {
                return false;
            }
            // Looks up the command's public AckedAlarm(Dictionary<string, object>) method by
            // reflection. Only a boxed true result counts as success.
            var method = command.GetType().GetMethod("AckedAlarm", new[] { typeof(Dictionary<string, object>) });
            return method != null && Equals(method.Invoke(command, new object[] { keyValues }), true);
        }

        public InvokeMessage StartDevice(string deviceName)
        {
            // Device calls need only a valid login.
            return Invoke(null, () => DeviceAction(deviceName, d => d.Start()));
        }

        public InvokeMessage StopDevice(string deviceName)
        {
            return Invoke(null, () => DeviceAction(deviceName, d => d.Stop()));
        }

        public InvokeMessage RestartDevice(string deviceName)
        {
            // Start runs only when Stop returned true, so a failed stop reports failure without
            // starting.
            return Invoke(null, () => DeviceAction(deviceName, d => d.Stop() && d.Start()));
        }

        /// <summary>
        /// The IO devices' states, from the project's IOCommand; empty without one.
        /// </summary>
        public List<DeviceStatusInfo> GetAllDevicesStatuInfo()
        {
            Demand(null);
            return GetIOCommand()?.GetAllDevicesStatuInfo() ?? new List<DeviceStatusInfo>();
        }

        /// <summary>
        /// The IO tags by full name, each with its Key, value, quality, time and write status (null for
        /// an unknown one), from the project's IOCommand.
        /// </summary>
        public List<object> ReadIOTags(string[] names)
        {
            Demand(null);
            return GetIOCommand()?.ReadIOTags(names?.ToList()) ?? new List<object>();
        }

        private IOCore.IOCommand GetIOCommand()
        {
            var project = Project;
            // The as cast gives null when the registered command is not an IOCommand.
            return project != null && project.Commands.TryGetValue("IOCommand", out var command) ? command as IOCore.IOCommand : null;
        }

        /// <summary>
        /// The name of the channel the device uses now; "" for the IO root or a device without one.
        /// </summary>
        public string GetDeviceCurrentChannelName(string deviceFullName)
        {
            Demand(null);
            var device = FindObject(deviceFullName) as BaseDevice;
            // A name that is unknown or not a device, or a device with no controller or channel
            // session, ends the chain with "".
            return (device?.IOController?.Session as IOCore.Channel.Channel)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Forces a redundancy switch on both nodes through the project's RDDC module; false when the
        /// project has none, redundancy is off in its settings, it is not running or the other node
        /// does not answer.
        /// </summary>
        public bool RddcSwitch()
        {
            Demand(null);
            var switched = false;
            // The callback casts its result to bool and stores it. Without a redundancy module,
            // switched stays false.
            Project?.PlugIns.OfType<RedundancyServer>().FirstOrDefault()?.ServiceManager.Switch(r => switched = (bool)r, RDDC.Model.SwitchState.Force);
            return switched;
        }

        #endregion

        #region 工程文件

        /// <summary>
        /// The folder the tool uploads a project zip to before DownLoadProject.
        /// </summary>
        public InvokeMessage GetDownloadProDir()
        {
            return Invoke(null, () =>
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(DownloadDir);
                return new InvokeMessage { IsSuccess = true, ReturnBody = DownloadDir };
            });
        }

        /// <summary>
        /// Installs an uploaded project zip under Projects/&lt;project file name&gt; and makes it the
        /// current project; a running project is stopped first and the new one started.
        /// </summary>
        public InvokeMessage DownLoadProject(string zipFile)
        {
            return Invoke(null, () =>
            {
                // The path is made absolute first, which resolves any ".." segments. Only an
                // existing file strictly inside DownloadDir is accepted.
                var zipPath = Path.GetFullPath(zipFile ?? string.Empty);
                if (!zipPath.StartsWith(DownloadDir + Path.DirectorySeparatorChar) || !File.Exists(zipPath))
                {
                    return new InvokeMessage { ErrorMsg = "工程文件不存在：" + zipFile };
                }
                // A GUID suffix gives each extraction its own folder, so two uploads of the same
                // zip name do not collide.
                var extractDir = Path.Combine(DownloadDir, Path.GetFileNameWithoutExtension(zipPath) + "_" + Guid.NewGuid().ToString("N"));
                try
                {
                    ZipFile.ExtractToDirectory(zipPath, extractDir);
                    // The shallowest .sproj is chosen by counting path separators; for example,
                    // extractDir/A.sproj wins over extractDir/sub/B.sproj.
                    var projectFile = Directory.GetFiles(extractDir, "*.sproj", SearchOption.AllDirectories)
                        .OrderBy(f => f.Count(c => c == Path.DirectorySeparatorChar)).FirstOrDefault();
                    if (projectFile == null)
                    {
                        return new InvokeMessage { ErrorMsg = "压缩包中没有工程文件(.sproj)" };
                    }
                    // Captured before StopProject, which stops unconditionally; the new project is
                    // started only when the old one was running.
                    var wasRunning = Project?.IsRunning == true;
                    StopProject();
                    // An existing project folder with the same name is deleted first, so the new
                    // project replaces it entirely.
                    var targetDir = Path.Combine(ProjectsDir, Path.GetFileNameWithoutExtension(projectFile));
                    if (Directory.Exists(targetDir))
                    {
                        Directory.Delete(targetDir, true);
                    }
                    Directory.CreateDirectory(ProjectsDir);
                    // The whole folder that holds the .sproj is moved. Files above that folder are
                    // removed with the extraction folder afterwards.
                    Directory.Move(Path.GetDirectoryName(projectFile), targetDir);
                    var installed = Path.Combine(targetDir, Path.GetFileName(projectFile));
                    ServerHostManager.SetCurrentProject(installed);
                    Logger.Info("工程已写入：" + installed);
                    return wasRunning ? StartRunner() : new InvokeMessage { IsSuccess = true, ReturnBody = installed };
                }
                finally
                {
                    // Runs on success, failure or exception. When the .sproj was at the zip's root
                    // the extraction folder itself was moved, so the Exists check guards the
                    // delete.
                    File.Delete(zipPath);
                    if (Directory.Exists(extractDir))
                    {
                        Directory.Delete(extractDir, true);
                    }
                }
            });
        }

        /// <summary>
        /// Zips the folder of the project (the current one when no path is given); ReturnBody is
        /// the zip for the tool to fetch.
        /// </summary>
        public InvokeMessage UpLoadProject(string projectPath)
        {
            return Invoke("UpLoadProject", () =>
            {
                // projectPath may name either a .sproj file or a project folder.
                var file = string.IsNullOrEmpty(projectPath) ? ServerHostManager.GetStartupProject() : projectPath;
                var dir = file.EndsWith(".sproj", StringComparison.OrdinalIgnoreCase) ? Path.GetDirectoryName(file) : file;
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                {
                    return new InvokeMessage { ErrorMsg = "工程不存在：" + projectPath };
                }
                // The zip is named after the project folder, for example Output/MyProj_<17-digit
                // time>.zip.
                var zip = NewOutputFile(Path.GetFileName(dir));
                ZipFile.CreateFromDirectory(dir, zip);
                return new InvokeMessage { IsSuccess = true, ReturnBody = zip };
            });
        }

        /// <summary>
        /// Zips the project's IOLink.scfg and TagInfo.scfg (from its Modules folder) at the zip's root.
        /// </summary>
        public InvokeMessage ZipProjectModulesFile(string projectFullPath)
        {
            return Invoke(null, () =>
            {
                // Backslashes become '/' so a Windows-style path still splits on Linux; for
                // example, "C:\P\A.sproj" gives C:/P/Modules.
                var modulesDir = Path.Combine(Path.GetDirectoryName(projectFullPath?.Replace('\\', '/') ?? string.Empty) ?? string.Empty, "Modules");
                // Missing files are skipped, and at least one of the two must exist.
                var files = new[] { "IOLink.scfg", "TagInfo.scfg" }.Select(f => Path.Combine(modulesDir, f)).Where(File.Exists).ToList();
                if (files.Count == 0)
                {
                    return new InvokeMessage { ErrorMsg = "工程中没有 IOLink.scfg 或 TagInfo.scfg：" + projectFullPath };
                }
                var zip = NewOutputFile("Modules");
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // Entries take only the file name, so both files sit at the zip's root.
                    files.ForEach(f => archive.CreateEntryFromFile(f, Path.GetFileName(f)));
                }
                return new InvokeMessage { IsSuccess = true, ReturnBody = zip };
            });
        }

        #endregion

        #region 日志与升级

        /// <summary>
        /// Zips the log files (yyyy-MM-dd.log) of the last Days days, all of them for 3.
        /// </summary>
        public InvokeMessage UpLoadLog(LogInfo logInfo)
        {
            return Invoke(null, () =>
            {
                var logDir = SystemConfigService.GetInstance().SystemConfig.LogConfig.LocalLogPath;
                // from is today minus (days - 1): Days 1 keeps only today's file and Days 2 keeps
                // yesterday's and today's.
                var days = logInfo?.Days ?? 1;
                var from = DateTime.Today.AddDays(1 - days);
                var files = (Directory.Exists(logDir) ? Directory.GetFiles(logDir, "*.log") : new string[0])
                    .Where(f => days >= 3 || (DateTime.TryParse(Path.GetFileNameWithoutExtension(f), out var date) && date >= from)).ToList();
                if (files.Count == 0)
                {
                    return new InvokeMessage { ErrorMsg = "没有日志文件" };
                }
                var zip = NewOutputFile("Log");
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        // The log file is open for writing, so it is read shared.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = archive.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }
                return new InvokeMessage { IsSuccess = true, ReturnBody = zip };
            });
        }

        /// <summary>
        /// Deletes the log zips UpLoadLog made.
        /// </summary>
        public InvokeMessage DeleteLogTmpFile()
        {
            return Invoke(null, () =>
            {
                if (Directory.Exists(Str_OutputBaseDir))
                {
                    // Only names that NewOutputFile("Log") makes match Log_*.zip, so project and
                    // Modules zips stay.
                    foreach (var file in Directory.GetFiles(Str_OutputBaseDir, "Log_*.zip"))
                    {
                        File.Delete(file);
                    }
                }
                return new InvokeMessage { IsSuccess = true };
            });
        }

        public string GetUpdateSoftwareTmpDir()
        {
            // Needs only a valid login.
            Demand(null);
            Directory.CreateDirectory(UpdateDir);
            return UpdateDir;
        }

        /// <summary>
        /// Starts AutoStartRunner from the program folder in the folder of the uploaded
        /// installer; it closes the programs and reinstalls.
        /// </summary>
        public InvokeMessage UpdateSoftware(string fileName)
        {
            return Invoke(null, () =>
            {
                // GetFileName drops any folders in the argument, so only a file directly in
                // UpdateDir is used.
                var installer = Path.Combine(UpdateDir, Path.GetFileName(fileName ?? string.Empty));
                if (!File.Exists(installer))
                {
                    return new InvokeMessage { ErrorMsg = "升级文件不存在：" + fileName };
                }
                var runner = Path.Combine(AppContext.BaseDirectory, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "AutoStartRunner.exe" : "AutoStartRunner");
                if (!File.Exists(runner))
                {
                    return new InvokeMessage { ErrorMsg = "缺少升级程序：" + runner };
                }
                // The process is not waited for, so success only means AutoStartRunner was
                // started.
                Process.Start(new ProcessStartInfo(runner) { WorkingDirectory = UpdateDir, UseShellExecute = false });
                return new InvokeMessage { IsSuccess = true };
            });
        }

        /// <summary>
        /// There is no licence on this gateway and none can be added: every file is refused.
        /// </summary>
        public InvokeMessage AddAuthorization(byte[] content)
        {
            return Invoke(null, () => new InvokeMessage { ErrorMsg = "授权文件无效" });
        }

        #endregion

        #region 系统设置（systemd 与 NetworkManager）

        public NTPInfo GetNTPInfo()
        {
            Demand(null);
            var info = new NTPInfo();
            // Any output other than "yes" counts as time sync being off.
            info.EnableNTPClient = OSCommand.Run("timedatectl", "show -p NTP --value")?.Trim() == "yes";
            const string conf = "/etc/systemd/timesyncd.conf";
            // Trim plus StartsWith("NTP=") skips commented lines such as "#NTP=".
            var line = File.Exists(conf) ? File.ReadAllLines(conf).FirstOrDefault(l => l.Trim().StartsWith("NTP=")) : null;
            // Substring(4) removes "NTP=", and only the first space-separated server is kept; for
            // example, "NTP=host1 host2" gives "host1".
            info.NTPServerIP = line?.Trim().Substring(4).Split(' ').FirstOrDefault() ?? string.Empty;
            const string chrony = "/etc/chrony/chrony.conf";
            // The machine counts as serving time when any chrony line starts with "allow".
            info.EnableNTPServer = File.Exists(chrony) && File.ReadAllLines(chrony).Any(l => l.Trim().StartsWith("allow"));
            return info;
        }

        /// <summary>
        /// Writes the time server into timesyncd.conf and switches time sync on or off; serving
        /// time needs chrony's "allow", which is not written here.
        /// </summary>
        public InvokeMessage SetNTP(NTPInfo info)
        {
            return Invoke(null, () =>
            {
                // Serving time can be asked for only when chrony is already configured for it.
                if (info.EnableNTPServer && !GetNTPInfo().EnableNTPServer)
                {
                    return new InvokeMessage { ErrorMsg = "本机未配置 NTP 服务" };
                }
                const string conf = "/etc/systemd/timesyncd.conf";
                // Existing NTP= lines are removed. A missing file starts as just a [Time] section.
                var lines = File.Exists(conf) ? File.ReadAllLines(conf).Where(l => !l.Trim().StartsWith("NTP=")).ToList() : new List<string> { "[Time]" };
                var index = lines.FindIndex(l => l.Trim() == "[Time]");
                // The server goes directly under [Time], or at the end when there is no such
                // section; for example, ["[Time]"] becomes ["[Time]", "NTP=host1"].
                lines.Insert(index < 0 ? lines.Count : index + 1, "NTP=" + info.NTPServerIP);
                File.WriteAllLines(conf, lines);
                // The restart's result is not checked; the set-ntp result is what the call
                // returns.
                OSCommand.Run("systemctl", "restart systemd-timesyncd");
                return Command("timedatectl", "set-ntp " + (info.EnableNTPClient ? "true" : "false"));
            });
        }

        /// <summary>
        /// This machine's IPv4 network cards (loopback left out).
        /// </summary>
        public List<NetworkInfo> GetNetworkInfo()
        {
            Demand(null);
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .Select(n =>
                {
                    var properties = n.GetIPProperties();
                    // Only the first IPv4 address is used; a card without one gets null Ipv4 and
                    // SubnetMask.
                    var address = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    return new NetworkInfo
                    {
                        Name = n.Name,
                        Description = n.Description,
                        PhysicalAddress = n.GetPhysicalAddress().ToString(),
                        Status = n.OperationalStatus.ToString(),
                        Ipv4 = address?.Address.ToString(),
                        SubnetMask = address?.IPv4Mask.ToString(),
                        GatewayAddresses = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.Address.ToString(),
                        Dns = properties.DnsAddresses.Where(d => d.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(d => d.ToString()).ToList(),
                        IsDHCP = !string.IsNullOrWhiteSpace(OSCommand.Run("nmcli", $"-g DHCP4 device show {n.Name}"))
                    };
                }).ToList();
        }

        /// <summary>
        /// True when this machine's addresses cannot be set from here (no NetworkManager).
        /// </summary>
        public bool NotSupportIPManager()
        {
            // A null result from running nmcli -v is taken as NetworkManager not being present.
            return OSCommand.Run("nmcli", "-v") == null;
        }

        public InvokeMessage SetIp(NetworkInfo info, bool dnsAuto, bool auto)
        {
            return Invoke(null, () =>
            {
                if (auto)
                {
                    // With auto set, the call goes to DHCP and the manual address fields are
                    // ignored.
                    return EnableDHCP(info.Name, info.Ipv4, dnsAuto, info.Dns);
                }
                var ip = string.IsNullOrEmpty(info.EditIpv4) ? info.Ipv4 : info.EditIpv4;
                var prefix = string.IsNullOrEmpty(info.SubnetMask) ? 24
                    : info.SubnetMask.Split('.').Sum(b => Convert.ToString(byte.Parse(b), 2).Count(c => c == '1'));
                // The gateway is quoted, so an empty value clears the gateway setting.
                return Connection(info.Name, $"ipv4.method manual ipv4.addresses {ip}/{prefix} ipv4.gateway \"{info.GatewayAddresses}\" {DnsArgs(dnsAuto, info.Dns)}");
            });
        }

        public InvokeMessage EnableDHCP(string name, string ipv4, bool dnsAuto, List<string> dns)
        {
            // DHCP mode also clears the manually set addresses and gateway.
            return Invoke(null, () => Connection(name, "ipv4.method auto ipv4.addresses \"\" ipv4.gateway \"\" " + DnsArgs(dnsAuto, dns)));
        }

        /// <summary>
        /// 1: no SSH service, 2: stopped, 3: running.
        /// </summary>
        public int GetSSHServerState()
        {
            Demand(null);
            if (!File.Exists("/usr/sbin/sshd"))
            {
                // A missing sshd binary is reported as no SSH service.
                return 1;
            }
            return OSCommand.Run("systemctl", "is-active ssh")?.Trim() == "active" ? 3 : 2;
        }

        public InvokeMessage RestartSSHServer()
        {
            return Invoke(null, () => Command("systemctl", "restart ssh"));
        }

        private static string DnsArgs(bool dnsAuto, List<string> dns)
        {
            // Automatic DNS leaves the manual list empty. Manual DNS ignores the servers DHCP
            // offers and joins the given ones with spaces; for example, [a, b] gives ipv4.dns "a
            // b".
            return $"ipv4.ignore-auto-dns {(dnsAuto ? "no" : "yes")} ipv4.dns \"{(dnsAuto ? string.Empty : string.Join(" ", dns ?? new List<string>()))}\"";
        }

        /// <summary>
        /// Modifies the NetworkManager connection of the interface and brings it up again.
        /// </summary>
        private static InvokeMessage Connection(string interfaceName, string settings)
        {
            // nmcli names the connection the device uses, and that connection is what gets
            // changed.
            var connection = OSCommand.Run("nmcli", $"-g GENERAL.CONNECTION device show \"{interfaceName}\"")?.Trim();
            if (string.IsNullOrEmpty(connection))
            {
                return new InvokeMessage { ErrorMsg = "找不到网卡的连接：" + interfaceName };
            }
            var result = Command("nmcli", $"connection modify \"{connection}\" {settings}");
            // The connection is brought up again only after the modify succeeded, so the new
            // settings take effect.
            return result.IsSuccess ? Command("nmcli", $"connection up \"{connection}\"") : result;
        }

        private static InvokeMessage Command(string fileName, string arguments)
        {
            // RunForError's result is kept as the error message, and null means success.
            var error = OSCommand.RunForError(fileName, arguments);
            return new InvokeMessage { IsSuccess = error == null, ErrorMsg = error };
        }

        #endregion

        #region 帮助

        private static IBaseObject FindObject(string path)
        {
            var project = Project;
            // Objects are found by their exact full name in the project's object table.
            return project != null && path != null && project.Objects.TryGetValue(path, out var obj) ? obj : null;
        }

        /// <summary>
        /// The alarm subscriptions gather the changes of the project's alarm modules (each hooked once).
        /// </summary>
        private void HookAlarms(IProject project)
        {
            project?.PlugIns.OfType<AlarmServer>().ToList().ForEach(a =>
            {
                // Removing the handler before adding it keeps one handler per module, even though
                // StartRunner and SubscribeAlarm both call this.
                a.AlarmChanged -= _alarmChanges.OnAlarmChanged;
                a.AlarmChanged += _alarmChanges.OnAlarmChanged;
            });
        }

        private static InvokeMessage DeviceAction(string deviceName, Func<BaseDevice, bool> action)
        {
            if (!(FindObject(deviceName) is BaseDevice device))
            {
                return new InvokeMessage { ErrorMsg = "设备不存在：" + deviceName };
            }
            // The action's bool decides between success and a failure message naming the device.
            return action(device) ? new InvokeMessage { IsSuccess = true } : new InvokeMessage { ErrorMsg = "设备操作失败：" + deviceName };
        }

        private static string NewOutputFile(string prefix)
        {
            Directory.CreateDirectory(Str_OutputBaseDir);
            // The millisecond timestamp keeps names apart unless two zips with the same prefix are
            // made in the same millisecond.
            return Path.Combine(Str_OutputBaseDir, prefix + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".zip");
        }

        /// <summary>
        /// A password as the tool sends it (DES, Base64); one that does not decrypt matches no user.
        /// </summary>
        private static string Decrypt(string password)
        {
            // An empty or null password is passed through unchanged.
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }
            try
            {
                return SafetyUtil.DesDecrypt(password, DesKey, DesIv);
            }
            catch (Exception)
            {
                // Any decryption failure becomes null instead of an exception.
                return null;
            }
        }

        private string HeaderToken
        {
            get
            {
                string token = null;
                // Without a current request or TokenId header, the token stays null.
                RpcServer.CurrentRequest?.Headers?.TryGetValue("TokenId", out token);
                return token;
            }
        }

        /// <summary>
        /// Throws unless the request's token (or the given one) is valid and its user holds the
        /// method's permission (administrators hold all).
        /// </summary>
        private GatewayUser Demand(string method)
        {
            return Demand(HeaderToken, method);
        }

        private GatewayUser Demand(string token, string method)
        {
            var user = _users.GetUser(token);
            // A null method checks the user with no permission name.
            if (!GatewayUserManager.HasPermission(user, method == null ? null : PermissionPrefix + method))
            {
                throw new UnauthorizedAccessException(NoPermission + (method ?? "login required"));
            }
            return user;
        }

        private InvokeMessage Invoke(string method, Func<InvokeMessage> action)
        {
            try
            {
                // Demand runs inside the try, so a refused call comes back as a failed message
                // rather than an exception.
                Demand(method);
                return action();
            }
            catch (Exception ex)
            {
                // Every failure is logged as a warning before its message is returned.
                Logger.WarnException(ex);
                return new InvokeMessage { IsSuccess = false, ErrorMsg = ex.Message };
            }
        }

        private InvokeResult AdminChange(string token, Func<List<GatewayUser>, string> change)
        {
            var user = _users.GetUser(token);
            // Only administrator level may change users; permission names play no part here.
            if (user?.UserLevel != GatewayUserManager.Administrator)
            {
                return Failed(NoPermission + "administrator required");
            }
            return Done(_users.Change(change));
        }

        private static InvokeResult Done(string error)
        {
            // A null error means the change succeeded.
            return error == null ? new InvokeResult { IsSuccess = true } : Failed(error);
        }

        private static InvokeResult Failed(string message)
        {
            return new InvokeResult { IsSuccess = false, Message = message };
        }

        #endregion
    }
}
