/*
 * Keeps one gateway's status in bindable properties, refreshed by a background poll, and drives
 * login, the gateway info view and service commands over a remote channel. Start builds the
 * channel from IP and launches Scan, which reads the gateway state about every eleven seconds and
 * drops the login when the service restarts or the token times out. Login state lives in
 * TokenHelper under the channel's session id. TokenId reads it back, and setting IsAuthorize to
 * false clears it and closes the info view. SetDispatcher must supply the UI dispatcher before
 * commands run, and Dispose stops the poll and releases the channel and engines under the same
 * lock Scan uses.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.View;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.RemoteLink;
using ZALVIRIO.SCADA.SuperSocket.Client;
using ZALVIRIO.SCADA.SuperSocket.Client.DownLoad;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// The only constructor does nothing, so SetDispatcher and Start must run before the commands
    /// or the poll exist.
    /// </summary>
    public class GatewayViewModel : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This class only disposes it, in Dispose, together with the channel and the download
        /// engine.
        /// </summary>
        public ITransferEngine Engine;
        public DownLoadEngine DownLoadEngine;
        /// <summary>
        /// Loop flag for Scan. Start sets it before the poll thread starts, and Dispose clears it,
        /// so the loop ends once its current sleep returns.
        /// </summary>
        bool _scaning;
        /// <summary>
        /// UI dispatcher given by SetDispatcher. Worker code queues view work through it, and
        /// Dispose sets it to null under the lock.
        /// </summary>
        Dispatcher _dispatcher;
        string _sn;
        string _name;
        string _userName;
        string _ip;
        WorkStatus _workStatus;
        bool _isRddcConnected;
        DateTime _startTime;
        DateTime _gatewayStartTime;
        string _version;
        string _oSVersion;
        string _FileVersion;
        string _projectName;
        string _projectFullPath;
        string _description;
        /// <summary>
        /// Backing field for the login flag; the property setter does more than store it.
        /// </summary>
        bool _isAuthorize;
        string _gatewayAuthorize;
        int _DeviceCount;
        int _IOCount;
        int _AlarmCount;
        int _TagCount;
        string _projectState;

        public UICommand StartServerCommand { get; set; }

        public UICommand StopServerCommand { get; set; }

        public UICommand RestartServerCommand { get; set; }
        public UICommand RedundancyCommand { get; set; }
        public UICommand ModifyPassWordCommand { get; set; }

        /// <summary>
        /// Raised on the UI queue by Scan after local login state has been dropped because the
        /// service restarted or the token timed out.
        /// </summary>
        internal event EventHandler RefreshView;
        /// <summary>
        /// Created by Start when still null, from the host part of IP. Owned by this object and
        /// disposed in Dispose.
        /// </summary>
        public IGatewayChannel Channel { get; set; }


        /// <summary>
        /// Hooks set by the view. SendLocalCommand shows the animation, sets its text and stops it
        /// on every exit, and each hook is skipped when null.
        /// </summary>
        public Action ShowAnimation { get; set; }
        public Action StopAnimation { get; set; }
        public Action<string> SetAnimationMsg { get; set; }
        private Visibility _lightOnVisibility;
        private Visibility _lightOffVisibility;
        /// <summary>
        /// Usernames from the gateway, each keyed by itself; GetAllUserName refills this same
        /// instance in place.
        /// </summary>
        private Dictionary<string, string> _DicUsers = new Dictionary<string, string>();
        private string _UsersText;

        public GatewayViewModel()
        {
        }

        /// <summary>
        /// Setters without an equality check, like this one, raise PropertyChanged every time Scan
        /// assigns them, even when the value is the same.
        /// </summary>
        public string SN
        {
            get { return _sn; }
            set
            {
                _sn = value;
                OnPropertyChanged(nameof(SN));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                OnPropertyChanged(nameof(IP));
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so Scan can assign it on every pass.
        /// </summary>
        public WorkStatus WorkStatus
        {
            get { return _workStatus; }
            set
            {
                if (_workStatus != value)
                {
                    _workStatus = value;
                    OnPropertyChanged(nameof(WorkStatus));
                }
            }
        }

        public bool IsRddcConnected
        {
            get { return _isRddcConnected; }
            set
            {
                if (_isRddcConnected != value)
                {
                    _isRddcConnected = value;
                    OnPropertyChanged(nameof(IsRddcConnected));
                }
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        public DateTime GatewayStartTime
        {
            get { return _gatewayStartTime; }
            set
            {
                _gatewayStartTime = value;
                OnPropertyChanged(nameof(GatewayStartTime));
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public string OSVersion
        {
            get { return _oSVersion; }
            set
            {
                _oSVersion = value;
                OnPropertyChanged(nameof(OSVersion));
            }
        }

        public string FileVersion
        {
            get { return _FileVersion; }
            set
            {
                if (value != _FileVersion)
                {
                    _FileVersion = value;
                    OnPropertyChanged(nameof(FileVersion));
                }
            }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                if (!Equals(_projectName, value))
                {
                    _projectName = value;
                    OnPropertyChanged(nameof(ProjectName));
                }
            }
        }

        public string ProjectFullPath
        {
            get { return _projectFullPath; }
            set
            {
                if (value != _projectFullPath)
                {
                    _projectFullPath = value;
                    OnPropertyChanged(nameof(ProjectFullPath));
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Setting false has logout side effects: a remote Logout when a token is held, local token
        /// removal and closing of the info view. Setting true only stores and notifies. The setter
        /// is private, so only this class changes it.
        /// </summary>
        public bool IsAuthorize
        {
            get { return _isAuthorize; }
            private set
            {
                _isAuthorize = value;
                if (!value)
                {
                    // TokenId is read before RemoveToken below, so the remote call still gets the
                    // current token.
                    if (!string.IsNullOrEmpty(TokenId))
                    {
                        Channel.ExecRemoteMethod<InvokeResult>(
                            "Logout",
                            new object[] { TokenHelper.GetToken(Channel.SessionId) }
                        );
                    }

                    TokenHelper.RemoveToken(Channel.SessionId);
                    // Also runs from worker threads (Scan and the restart and stop tasks);
                    // CloseIfViewOpen then queues the close on the dispatcher.
                    CloseIfViewOpen();
                }

                OnPropertyChanged(nameof(IsAuthorize));
            }
        }

        public string GatewayAuthorize
        {
            get { return _gatewayAuthorize; }
            set
            {
                if (value != _gatewayAuthorize)
                {
                    _gatewayAuthorize = value;
                    OnPropertyChanged(nameof(GatewayAuthorize));
                }
            }
        }

        public int DeviceCount
        {
            get
            {
                return _DeviceCount;
            }
            set
            {
                if (value != _DeviceCount)
                {
                    _DeviceCount = value;
                    OnPropertyChanged(nameof(DeviceCount));
                }
            }
        }

        public int IOCount
        {
            get
            {
                return _IOCount;
            }
            set
            {
                if (value != _IOCount)
                {
                    _IOCount = value;
                    OnPropertyChanged(nameof(IOCount));
                }
            }
        }

        public int AlarmCount
        {
            get
            {
                return _AlarmCount;
            }
            set
            {
                if (value != _AlarmCount)
                {
                    _AlarmCount = value;
                    OnPropertyChanged(nameof(AlarmCount));
                }
            }
        }

        public int TagCount
        {
            get
            {
                return _TagCount;
            }
            set
            {
                if (value != _TagCount)
                {
                    _TagCount = value;
                    OnPropertyChanged(nameof(TagCount));
                }
            }
        }

        /// <summary>
        /// Numeric state from the last poll; unlike ProjectState it raises no PropertyChanged.
        /// </summary>
        public ProjectState InnerProjectState { get; set; }

        /// <summary>
        /// Display text built from the same byte by GetProjectStateStr.
        /// </summary>
        public string ProjectState
        {
            get
            {
                return _projectState;
            }
            set
            {
                if (value != _projectState)
                {
                    _projectState = value;
                    OnPropertyChanged(nameof(ProjectState));
                }
            }
        }

        public Visibility LightOnVisibility
        {
            get
            {
                return _lightOnVisibility;
            }
            set
            {
                if (_lightOnVisibility != value)
                {
                    _lightOnVisibility = value;
                    OnPropertyChanged(nameof(LightOnVisibility));
                }
            }
        }
        public Visibility LightOffVisibility
        {
            get
            {
                return _lightOffVisibility;
            }
            set
            {
                if (_lightOffVisibility != value)
                {
                    _lightOffVisibility = value;
                    OnPropertyChanged(nameof(LightOffVisibility));
                }
            }
        }
        /// <summary>
        /// Compares by reference, so refilling the existing dictionary, as GetAllUserName does,
        /// raises no change notice.
        /// </summary>
        public Dictionary<string, string> DicUsers
        {
            get
            {
                return _DicUsers;
            }
            set
            {
                if (value != _DicUsers)
                {
                    _DicUsers = value;
                    OnPropertyChanged(nameof(DicUsers));
                }
            }
        }
        /// <summary>
        /// Looked up in TokenHelper by the channel's session id on every read and never cached
        /// here.
        /// </summary>
        public string TokenId => TokenHelper.GetToken(Channel?.SessionId);
        /// <summary>
        /// The token is removed before IsAuthorize is set to false, so the setter finds no token
        /// and sends no second remote Logout.
        /// </summary>
        public void Logout()
        {
            if (!string.IsNullOrEmpty(TokenId))
            {
                Channel.ExecRemoteMethod<InvokeResult>(
                    "Logout",
                    new object[] { TokenHelper.GetToken(Channel.SessionId) }
                );
            }

            TokenHelper.RemoveToken(Channel.SessionId);
            IsAuthorize = false;
        }
        public string UsersText
        {
            get
            {
                return _UsersText;
            }
            set
            {
                if (value != _UsersText)
                {
                    _UsersText = value;
                    OnPropertyChanged(nameof(UsersText));
                }
            }
        }
        /// <summary>
        /// Takes the same lock as Scan's state update, so disposal never runs while a poll result
        /// is being applied. The loop itself stops at its next check of _scaning.
        /// </summary>
        public void Dispose()
        {
            _scaning = false;
            lock (this)
            {
                CloseIfViewOpen();
                _dispatcher = null;
                Channel?.Dispose();
                DownLoadEngine?.Dispose();
                Engine?.Dispose();
            }
        }

        /// <summary>
        /// Enabled only while the channel is connected and the last poll reported the redundancy
        /// link as connected.
        /// </summary>
        bool CanRedundancy()
        {
            return Channel?.Connection == true && IsRddcConnected == true;
        }

        /// <summary>
        /// Asks for confirmation first. The bool the gateway returns is not read, and any exception
        /// is logged and shown instead of thrown.
        /// </summary>
        object Redundancy(params object[] paremeters)
        {
            try
            {
                if (ScadaWorkbenchManager.AskQuestion("冗余切换时,可能会退出当前界面,是否继续?"))
                {
                    Channel.ExecRemoteMethod<bool>("RddcSwitch");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e);
            }

            return null;
        }

        bool CanRestartServer()
        {
            return true;
        }

        /// <summary>
        /// After confirmation, the work runs on a thread-pool task, so the long wait in
        /// SendLocalCommand does not block the UI thread. The command itself returns at once.
        /// </summary>
        object RestartServer(params object[] paremeters)
        {
            try
            {
                if (ScadaWorkbenchManager.AskQuestion("重启服务时,将退出当前界面,是否继续?"))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (SendLocalCommand("RestartRunner", "正在重启……"))
                        {
                            // Only on success is login state dropped. The dispatcher then stops
                            // the animation and closes this gateway's info view, whose key is the
                            // view type name with IP appended.
                            IsAuthorize = false;
                            // Invoke blocks the task until the UI thread has run it; _dispatcher
                            // must already be set.
                            _dispatcher.Invoke(() =>
                            {
                                StopAnimation?.Invoke();
                                ScadaWorkbenchManager.Close("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP);
                            });
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e);
            }

            return null;
        }

        bool CanStopServer()
        {
            return Channel?.Connection == true;
        }

        /// <summary>
        /// Same flow as RestartServer, using StopRunner; a failed call leaves the login and the
        /// view untouched.
        /// </summary>
        object StopServer(params object[] paremeters)
        {
            try
            {
                if (ScadaWorkbenchManager.AskQuestion("停止服务后请重新登录"))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        if (SendLocalCommand("StopRunner", "正在停止……"))
                        {
                            IsAuthorize = false;
                            _dispatcher.Invoke(new Action(() =>
                            {
                                StopAnimation?.Invoke();
                                ScadaWorkbenchManager.Close("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP);
                            }));
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e);
            }

            return null;
        }

        /// <summary>
        /// Enabled only when the channel is not connected, which includes a null Channel.
        /// </summary>
        bool CanStartServer()
        {
            return Channel?.Connection != true;
        }

        /// <summary>
        /// Runs on the calling thread and ignores the success flag; any error text is already shown
        /// by SendLocalCommand.
        /// </summary>
        object StartServer(params object[] paremeters)
        {
            try
            {
                SendLocalCommand("StartRunner", "正在启动……");
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e);
            }

            return null;
        }

        /// <summary>
        /// Called from Start, so the command properties stay null until Start runs. Each CanExecute
        /// reads the channel and the poll state.
        /// </summary>
        void InitCommand()
        {
            StartServerCommand = new UICommand(StartServer, CanStartServer, null, "开始服务");
            StopServerCommand = new UICommand(StopServer, CanStopServer, null, "停止服务");
            RestartServerCommand = new UICommand(RestartServer, CanRestartServer, null, "重新启动");
            RedundancyCommand = new UICommand(Redundancy, CanRedundancy, null, "冗余切换");
            ModifyPassWordCommand = new UICommand(ModifyPassword, () => { return true; }, null, "修改密码");
        }
        /// <summary>
        /// Opens the password dialog modally; when it returns true, the session is closed without a
        /// prompt through Logout(false).
        /// </summary>
        object ModifyPassword(params object[] paremeters)
        {
            ModifyPassWordView view = new ModifyPassWordView(this);
            view.UserName = UserName;
            view.Channel = Channel;
            var dia = view.ShowDialog();
            if (dia == true)
            {
                Logout(false);
            }
            return null;
        }
        /// <summary>
        /// Sends Login. On success it stores the token from the reply's Message under the channel
        /// session id together with userName, and returns the gateway's own result.
        /// </summary>
        internal InvokeResult CheckAuthorize(string userName, string password)
        {
            InvokeResult res = new InvokeResult { IsSuccess = false };
            try
            {
                var invokeResult = Channel.ExecRemoteMethod<InvokeResult>("Login", new object[] { userName, password });
                if (invokeResult?.IsSuccess == true)
                {
                    res.IsSuccess = true;
                    TokenHelper.AddToken(Channel.SessionId, invokeResult.Message, userName);
                    return invokeResult;
                }
                else
                {
                    Logger.Warn(invokeResult?.Message);

                    // When the gateway reports that it has no Login method, the login counts as
                    // successful and no token is stored.
                    var response = Channel.GetLastRequestResult("Login");
                    if (response?.Error?.SearchError("Method is not found", true) == true)
                    {
                        res.IsSuccess = true;
                        return res;
                    }
                    else
                    {
                        Logger.Error(invokeResult?.Message);
                        // A failure with a null reply gets a fixed fallback message.
                        return invokeResult ?? new InvokeResult { IsSuccess = false, Message = "登录出现异常" };
                    }
                }
               
            }
            catch (Exception e)
            {
                // Any exception, including one from a null Channel, ends here and returns
                // IsSuccess false with this message.
                res.Message = "登录出现异常";
                Logger.Warn("登录出现异常" + e.Message);
            }
            return res;
        }

        /// <summary>
        /// Returns true only when logged in and the gateway answers GetCurrentUserName with an
        /// empty string. A null answer, a null Channel or an exception all give false.
        /// </summary>
        bool CheckTokenTimeout(string tokenid)
        {
            InvokeResult res = new InvokeResult { IsSuccess = false };
            try
            {
                if (!IsAuthorize) return false;
                var username =Channel?. ExecRemoteMethod<string>("GetCurrentUserName", new object[] { tokenid });

                if (username == string.Empty)
                {
                    Logger.Warn("当前用户token超时！");
                    return true;

                }
            }
            catch (Exception e)
            {
                res.Message = "检查token异常";
                Logger.Warn("检查token异常" + e.Message);
            }
            return false;
        }
        /// <summary>
        /// Maps each name to itself, so ["a","b"] gives {a:a, b:b}. A null array gives an empty
        /// dictionary. A repeated name makes Dictionary.Add throw ArgumentException, which the
        /// catch passes on unchanged.
        /// </summary>
        public Dictionary<string, string> ConvertToDictionary(string[] users)
        {
            Dictionary<string, string> Dic = new Dictionary<string, string>();
            try
            {
                if (users != null)
                {
                    for (int i = 0; i < users.Length; i++)
                    {
                        Dic.Add(users[i], users[i]);
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
            return Dic;
        }
        /// <summary>
        /// Checks run in order. An already open info view for this IP is only brought forward.
        /// Otherwise the service must be Running. A stored token then counts as logged in, and the
        /// login path runs only without one.
        /// </summary>
        internal void OpenGatewayInfo()
        {
            if (ScadaWorkbenchManager.HasView("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP))
            {
                ScadaWorkbenchManager.ShowView("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP);
                return;
            }

            if (WorkStatus != WorkStatus.Running)
            {
                ScadaWorkbenchManager.ShowMessage("SMDC服务未启动", "提示");
                return;
            }
            // Reuses a token stored earlier for this session id, so the dialog is not shown again.
            if (TokenId.Length > 0)
            {
                IsAuthorize = true;
            }
            if (!IsAuthorize)
            {
                // Fills DicUsers for the login dialog; its outcome is then read back through
                // GetLastRequestResult.
                GetAllUserName();

                var response = Channel.GetLastRequestResult("GetAllUserNames");
                var errorString = response?.Error?.SearchError("Method is not found", true);
                // A gateway without GetAllUserNames is opened without any login.
                if (errorString == true)
                {

                    OpenGatewayInfoWindow();
                    IsAuthorize = true;
                }
                else
                {
                    CheckAuthorizeView view = new CheckAuthorizeView(this);
                    // Owned by the main window so the modal dialog stays above it.
                    view.Owner = Application.Current.MainWindow;
                    var res = view.ShowDialog();
                    if (res == true)
                    {
                        // The chosen user is taken from UsersText, and IsAuthorize is set only
                        // after the view is opened.
                        UserName = UsersText;
                        OpenGatewayInfoWindow();
                        IsAuthorize = true;
                    }
                }

            }
            else
            {
                OpenGatewayInfoWindow();
            }
        }
        /// <summary>
        /// Does nothing unless logged in. With askQuestion false it logs out without a prompt, as
        /// ModifyPassword does.
        /// </summary>
        public void Logout(bool askQuestion)
        {
            if (!IsAuthorize) return;
            if (!askQuestion || (askQuestion && ScadaWorkbenchManager.AskQuestion("注销当前会话")))
            {
                Channel.ExecRemoteMethod<InvokeResult>(
                    "Logout",
                    new object[] { TokenHelper.GetToken(Channel.SessionId) }
                );
                IsAuthorize = false;
                TokenHelper.RemoveToken(Channel.SessionId);
                CloseIfViewOpen();

                IsAuthorize = false;
            }
        }
        /// <summary>
        /// Does nothing when the channel is not connected.
        /// </summary>
        void OpenGatewayInfoWindow()
        {
            if (Channel.Connection)
            {

                GatewayView view = new GatewayView(this);
                ScadaWorkbenchManager.ShowView(view.Name, view.Id, view, GatewayView.ImagePath);
            }
        }
        /// <summary>
        /// Only the first call creates the channel and the poll thread; later calls just rebuild
        /// the commands.
        /// </summary>
        internal void Start()
        {
            if (Channel == null)
            {
                // Keeps only the part of IP before the first colon and uses port 7668. For
                // example, "gw01:5000" becomes host "gw01", and an IP without a colon is used
                // whole.
                Channel = new GatewaySocketChannel(IP.Split(':')[0], 7668);
                _scaning = true;
                // The thread is not marked as background, so it keeps the process alive until
                // Dispose clears _scaning.
                new System.Threading.Thread(Scan).Start();
            }
            InitCommand();
        }

        public void StartRunner()
        {
            SendLocalCommand("StartRunner", "正在启动……");
        }

        /// <summary>
        /// Calls a parameterless remote method with a timeout of 20000 and returns true only when a
        /// reply came back with IsSuccess true. Any ErrorMsg is shown even on success, and
        /// exceptions are turned into false.
        /// </summary>
        public bool SendLocalCommand(string functionName, string actionName = "")
        {
            ShowAnimation?.Invoke();
            SetAnimationMsg?.Invoke(actionName);
            try
            {
                // Throws when Channel is null; the catch below turns that into false.
                var result = Channel.ExecRemoteMethod<InvokeMessage>(functionName, timeout: 20000);
                if (!string.IsNullOrEmpty(result?.ErrorMsg))
                {
                    ScadaWorkbenchManager.ShowMessage(result.ErrorMsg);
                }
                StopAnimation?.Invoke();
                return result?.IsSuccess == true;
            }
            catch
            {
                StopAnimation?.Invoke();
                return false;
            }
        }

        /// <summary>
        /// Poll loop on its own thread. While connected it applies the state and then sleeps 10000
        /// plus 1000 ms, about 11 s per poll. While disconnected or after an exception it sleeps
        /// only 1 s.
        /// </summary>
        void Scan()
        {
            while (_scaning)
            {
                try
                {
                    // The lamp properties are set outside the lock.
                    if (Channel.Connection)
                    {
                        LightOnVisibility = Visibility.Visible;
                        LightOffVisibility = Visibility.Collapsed;
                        // Fetched outside the lock, so a slow reply does not hold up Dispose.
                        var state = Channel.GetGateWayStateInfo();
                        lock (this)
                        {
                            if (state != null)
                            {
                                WorkStatus = (WorkStatus)state.WorkStatus;
                                var tokenTimeout = CheckTokenTimeout(TokenId);
                                // Either condition drops the login: a token timeout while logged
                                // in, or a service start time that differs from the last one seen.
                                // On the first pass StartTime is still default(DateTime), which
                                // equals DateTime.MinValue, so any reported start time counts as a
                                // change.
                                if ((IsAuthorize & tokenTimeout) || (state.ServiceStartTime != DateTime.MinValue &&
                                    StartTime != state.ServiceStartTime))
                                {
                                    bool viewIsExisted = false;
                                    //重启
                                    _dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (ScadaWorkbenchManager.HasView("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP))
                                        {
                                            viewIsExisted = true;
                                        }
                                    }));
                                    // The setter drops the token and queues the close of the info
                                    // view before RefreshView is queued below.
                                    IsAuthorize = false;
                                    TokenHelper.RemoveToken(Channel.SessionId);

                                    // Raised from the UI queue, after the close queued above,
                                    // so a view that was just closed is not reloaded.
                                    _dispatcher.BeginInvoke(new Action(() => RefreshView?.Invoke(null, new EventArgs())));
                                }

                                // DateTime.MinValue means no start time, so StartTime keeps its
                                // old value and the restart check keeps comparing against it.
                                if (state.ServiceStartTime != DateTime.MinValue)
                                    StartTime = state.ServiceStartTime;
                                ProjectName = state.ProjectName;
                                ProjectFullPath = state.ProjectFullPath;
                                Version = state.Version;
                                GatewayAuthorize = GetAuthorizationStatusStr(state.AuthorizationStatus);
                                TagCount = state.TagCount;
                                AlarmCount = state.AlarmCount;
                                DeviceCount = state.DeviceCount;
                                IOCount = state.IOCount;
                                InnerProjectState = (ProjectState)state.ProjectState;
                                // Both the raw byte and its display text are kept.
                                ProjectState = GetProjectStateStr(state.ProjectState);
                                GatewayStartTime = state.GateWayPowerOnTime;
                                OSVersion = state.OSVersion;
                                SN = state.SN;
                                IsRddcConnected = state.IsRddcConnected;
                                FileVersion = state.FileVersion;

                                // An empty machine name keeps the previous Name.
                                if (!string.IsNullOrEmpty(state.MachineName))
                                {
                                    Name = state.MachineName;
                                }
                            }
                            else
                            {
                                // A null state is treated like a lost connection, but the lamps
                                // keep the connected setting made above.
                                WorkStatus = WorkStatus.Disconnected;
                                GatewayAuthorize = GetAuthorizationStatusStr(4);
                            }
                        }
                        // Reached only while connected, and added to the 1000 ms sleep at the end
                        // of each pass.
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        LightOnVisibility = Visibility.Collapsed;
                        LightOffVisibility = Visibility.Visible;
                        WorkStatus = WorkStatus.Disconnected;
                        GatewayAuthorize = GetAuthorizationStatusStr(4);
                    }
                }
                catch (Exception)
                {
                    // Any exception in a pass, including one from a null Channel, marks the
                    // gateway disconnected, and the loop keeps running.
                    WorkStatus = WorkStatus.Disconnected;
                    GatewayAuthorize = GetAuthorizationStatusStr(4);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Values 0 to 2 have their own text; 3 and any other byte share one text.
        /// </summary>
        string GetProjectStateStr(byte projectState)
        {
            switch (projectState)
            {
                case 0:
                    return "工作状态";
                case 1:
                    return "备用状态";
                case 2:
                    return "切换状态";
                case 3:
                    return "未知状态";
                default:
                    return "未知状态";
            }
        }

        /// <summary>
        /// Values 0 to 3 have their own text. 4 and any value outside 0 to 4 share one text, which
        /// Scan uses whenever no state is available.
        /// </summary>
        public static string GetAuthorizationStatusStr(int authorizationStatus)
        {
            switch (authorizationStatus)
            {
                case 0:
                    return "未授权";
                case 1:
                    return "已授权";
                case 2:
                    return "授权过期";
                case 3:
                    return "非法操作";
                case 4:
                    return "未知";
                default:
                    return "未知";
            }
        }
        /// <summary>
        /// Closes this gateway's info view, if it is open, using the key built from the view type
        /// name and IP. Nothing happens when no dispatcher is set.
        /// </summary>
        internal void CloseIfViewOpen()
        {
            Action close = () =>
            {
                if (ScadaWorkbenchManager.HasView("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP))
                {
                    ScadaWorkbenchManager.Close("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + IP);
                }
            };
            // On the UI thread the view is closed at once, before the caller goes on (Dispose then
            // disposes the channel); a worker, which may hold the lock, does not wait for it.
            if (_dispatcher?.CheckAccess() == true)
            {
                close();
            }
            else
            {
                _dispatcher?.BeginInvoke(close);
            }
        }

        /// <summary>
        /// Must run before restart, stop or Scan's restart branch queue UI work, and before
        /// CloseIfViewOpen can close anything.
        /// </summary>
        internal void SetDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }
        /// <summary>
        /// A null reply leaves DicUsers as it was. Otherwise it is cleared and refilled in place,
        /// skipping repeated names, so no PropertyChanged is raised for it.
        /// </summary>
        public void GetAllUserName()
        {
            var users = Channel.ExecRemoteMethod<List<string>>("GetAllUserNames");
            if (users != null)
            {
                DicUsers.Clear();
                foreach (var s in users)
                {
                    if (!DicUsers.ContainsKey(s))
                    {
                        DicUsers.Add(s, s);
                    }
                }
            }
        }
    }
}
