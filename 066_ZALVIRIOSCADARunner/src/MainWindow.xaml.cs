/*
 * Hosts the runner's main window. It loads a SCADA project into a ServerHost, starts and stops it
 * on background tasks, and shows the project's devices, tags, redundancy and toolkit views in
 * tabs, plus a tray icon menu. The constructor builds the view model, tray icon and a one-second
 * timer. The Loaded handler maximises the window and calls StartServer, whose background
 * StartDirect loads the project on first use through InitProject and then adds tabs on the UI
 * thread. Start, stop and restart share the _isClick guard and a progress overlay that
 * StopAnimation removes when each task ends. Closing only hides the window; the tray Exit item
 * stops the server and then ends the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Controls.Primitives;
using LiveCharts;
using LiveCharts.Wpf;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.ElectronToolKitView.View;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.Runner.Controls;
using ZALVIRIO.SCADA.Runner.Helper;
using ZALVIRIO.SCADA.Runner.Resources;
using ZALVIRIO.SCADA.Runner.View;
using ZALVIRIO.SCADA.Runner.ViewModel;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SysConfigure.View;
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.ProgressBars;
using ZALVIRIO.SCADA.UICommon.UIAttribute;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using Timer = System.Timers.Timer;

namespace ZALVIRIO.SCADA.Runner
{
    /// <summary>
    ///     MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// These texts are used both as context-menu headers and as case labels in
        /// TreeViewItem_Click, so the header text is what selects the start or stop action;
        /// changing one changes both.
        /// </summary>
        private const string StartDeviceDisplayName = "启动设备";
        private const string StopDeviceDisplayName = "停止设备";
        /// <summary>
        /// Set by Close; once true, the next StopAnimation ends the process after the running task
        /// finishes.
        /// </summary>
        private bool _exited;
        /// <summary>
        /// Mirrors TabControl.SelectedIndex on every selection change.
        /// </summary>
        private int _tabControlSelectedIndex;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Window width and height as laid out before MainWindow_OnLoaded enlarges the window to
        /// the work area; ShowOrHideWindow restores them when the window comes back from the tray.
        /// </summary>
        private double _height;
        private Rect _rcnormal;
        private double _width;
        /// <summary>
        /// Bound as the DataContext, shared with the timer thread and the background start and stop
        /// tasks, which set its IsRunning and CanStart flags.
        /// </summary>
        private readonly ProjectViewModel _projectViewModel;
        /// <summary>
        /// Created by InitProject in run mode, or taken from ServerHost.GetInstance otherwise;
        /// stays null until the first start.
        /// </summary>
        private ServerHost _serverHost;

        /// <summary>
        /// A System.Timers.Timer, so its Elapsed handler runs on a pool thread rather than the UI
        /// thread.
        /// </summary>
        private readonly Timer _timer;

        public static RoutedUICommand BinaryCommand = new RoutedUICommand();
        public static RoutedUICommand OctalCommand = new RoutedUICommand();
        public static RoutedUICommand HexCommand = new RoutedUICommand();
        public static RoutedUICommand DecCommand = new RoutedUICommand();
        public static RoutedUICommand OpenLogDirCommand = new RoutedUICommand();
        /// <summary>
        /// Guard shared by StartServer, StopServer and ReStart: set on the UI thread before a task
        /// starts and cleared in that task's finally block, so a second request made while one is
        /// running is ignored.
        /// </summary>
        private bool _isClick;
        /// <summary>
        /// Created once by AddTagItem and kept, so it can be reattached to TagItem after StopServer
        /// clears that tab.
        /// </summary>
        private TagTreeDataGridView _tagTreeDataGridView { get; set; }
        /// <summary>
        /// Stays null unless the redundancy plugin is enabled; the timer syncs it and StopDirect
        /// stops it when set.
        /// </summary>
        private RDDCView _rddcView;

        /// <summary>
        /// When true, StartDirect loads the startup project itself on first start; when false it
        /// uses the existing ServerHost instance.
        /// </summary>
        public bool IsRunModel { get; set; }

        private readonly AuthHelper _authHelper = new AuthHelper();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Registered first so that later ScadaWindowManager.ShowWindow and ShowMessage calls
            // in this window have a display to use.
            ScadaWindowManager.Register(new WindowDisplay(), typeof(IWindowDisplay));

            _authHelper.Start();

            IsRunModel = true;

            _projectViewModel = new ProjectViewModel();
            // Set before InitializeComponent so the XAML bindings find the view model as soon as
            // the elements are built.
            DataContext = _projectViewModel;

            // Runs before InitializeComponent, so the elements created from XAML are built after
            // the language override is in place.
            InitLanguage();
            InitializeComponent();
            string ver = "10.0.0.20251215100147";
            // Only the first two dot-separated parts go into the title, so "a.b.c.d" shows as
            // "a.b".
            string[] verDetail = ver.Split('.');
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, giving "(64-bit)" or
            // "(32-bit)".
            Title = string.Format(Resource.SIESCADAManage, verDetail[0] + "." + verDetail[1]) + string.Format("({0}-bit)", (IntPtr.Size * 8));
            

            // Called after Title is set, because the tray tooltip copies the window title.
            InitNotifyIcon();
            ShowInTaskbar = true;
            Visibility = Visibility.Visible;

            _timer = new Timer {Interval = 1000};
            _timer.Elapsed += _timer_Elapsed;
            // Starts ticking right away; the handler clears ElapsedTime while the project is not
            // running.
            _timer.Enabled = true;

            //添加数据类型DataGrid的ComboBoxColumn
            var listViewcomboEdit = new DataGridColComboBox(LanguageKeys.GetContent("DataType"), "ValueTypeIndex", "ValueTypeDic",
                "ValueTypeText");
            // Index 1 puts the data-type combo column second, after the first XAML-defined column.
            IoDataGrid.Columns.Insert(1, listViewcomboEdit.CreateColumn());
        }

        /// <summary>
        /// Runs on the background thread started by StartServer, so all UI work at the end is sent
        /// through Dispatcher.Invoke. Each NotifyError call ends the process, so the steps after a
        /// failed check never run.
        /// </summary>
        private void InitProject()
        {
            string project = ServerHostManager.GetStartupProject();
            string demoproject = ServerHostManager.GetDemoProject();
            // Falls back to the demo project only when no startup project is configured and the
            // demo file exists on disk.
            if (string.IsNullOrWhiteSpace(project) && File.Exists(demoproject))
            {
                project = demoproject;
            }

            if (string.IsNullOrEmpty(project))
            {
                NotifyError("获取工程启动路径失败，请在开发工具配置默认工程");
            }

            if (!File.Exists(project))
            {
                NotifyError("工程文件不存在，加载失败");
            }

            _serverHost = ServerHost.GetInstance(false);
            _serverHost.Error += _serverHost_Error;
            // Errors raised by the host are routed to _serverHost_Error, which shows the message
            // and exits.
            _serverHost.LoadProject(project);
            if (_serverHost.Project == null)
            {
                NotifyError("工程加载失败");
            }

          
            if (ListenMonitor.GetInstance() != null)
            {
                // TryAdd keeps any object already stored under the monitor's FullName rather than
                // replacing it.
                _serverHost.Project.Objects.TryAdd(((BaseObject)ListenMonitor.GetInstance()).FullName, (IBaseObject)       ListenMonitor.GetInstance());
            }

            ((IController)_serverHost.Project)?.Init();
            // Each plugin carrying RunnerConfigNameAttribute names one of its own properties; if
            // that property holds a List of UserNotifyIconMenu, it becomes tray menu entries.
            // These entries come before Setting, Hide and Exit because AddSysMenu runs after the
            // loop. InitProject only runs while _serverHost is null, so the tray menu is filled
            // once.
            Dispatcher.Invoke((Action)(()=> {
                _projectViewModel.SetProject(_serverHost.Project);
                
                    
                
                foreach (IPlugIn plugIn in _serverHost.Project.PlugIns)
                {
                    RunnerConfigNameAttribute uia = (((object)plugIn).GetType().GetCustomAttributes(typeof(RunnerConfigNameAttribute), false)).FirstOrDefault()
                        as RunnerConfigNameAttribute;
                    if (uia != null)
                    {
                        string configName = uia.ConfigName;
                        
                        List<UserNotifyIconMenu> option=
                            ((IBaseObject) plugIn).GetPropertyValue(configName) as List<UserNotifyIconMenu>;
                        if (option != null)
                        {
                            _notifyIcon.ContextMenuStrip.Items.AddRange(GetUserMenuItems(option));
                        }          
                        
                    }
                }

                AddSysMenu();

            }),new object[]{});
            
        }

        /// <summary>
        /// Builds one tray item per entry, then recurses into each entry's ChildConfigs for its
        /// drop-down items. An empty ChildConfigs list ends the recursion with an empty array.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem[] GetUserMenuItems(List<UserNotifyIconMenu> commands)
        {
            System.Windows.Forms.ToolStripMenuItem[] children = new System.Windows.Forms.ToolStripMenuItem[commands.Count];
            for (int i = 0; i < commands.Count; i++)
            {
                UserNotifyIconMenu commad = commands[i];
                System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem(commad.Command.DisplayName);
                children[i] = item;
                // Each lambda captures its own commad from the loop body, so every item runs its
                // own command with the clicked item as argument.
                item.Click += (s, e) => ((Common.Command.Command)commad.Command).Execute(s);
                children[i].DropDownItems.AddRange(GetUserMenuItems(commands[i].ChildConfigs));
            }
            return children;
        }

        /// <summary>
        /// Logs and shows the message, tells the listener to stop, then ends the process with exit
        /// code 0; callers never get control back.
        /// </summary>
        private void NotifyError(string error)
        {
            Logger.Error(error);
            System.Windows.MessageBox.Show(error, "错误提示", MessageBoxButton.OK);
            MonitorHelper.ExitRunnerKillListener("MenualExitRun");
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Ends the process on any error the ServerHost reports, after logging it and showing its
        /// message.
        /// </summary>
        private void _serverHost_Error(object sender, ExceptionArgs e)
        {
            Logger.ErrorException(e.Exception);
            System.Windows.MessageBox.Show(e.Exception.Message, "错误提示", MessageBoxButton.OK);
            System.Environment.Exit(0);
        }

        /// <summary>
        ///     Initializes the language.
        /// </summary>
        private void InitLanguage()
        {
            try
            {
                // OverrideMetadata for a type can only be applied once per process. The empty
                // catch lets the window still open if the override fails, and the UI then keeps
                // WPF's default language.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch
            {
            }
        }

        /// <summary>
        ///     任务栏图标
        /// </summary>
        private void InitNotifyIcon()
        {
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Text = Title,
                Visible = true
            };

            _notifyIcon.BalloonTipTitle = Resource.SIESCADAServiceStatus;
            // Uses the icon embedded in the running executable.
            _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

        }

        /// <summary>
        /// The Hide item is named Open_HideItem so MainWindow_OnClosing can find and click it;
        /// ShowOrHideWindow switches its text between Hide and Open.
        /// </summary>
        private void AddSysMenu()
        {

            System.Windows.Forms.ToolStripMenuItem menuItemShow = new System.Windows.Forms.ToolStripMenuItem("Hide") { Name = "Open_HideItem" };
            menuItemShow.Click += Show;
            System.Windows.Forms.ToolStripMenuItem menuItemExit = new System.Windows.Forms.ToolStripMenuItem("Exit");
            menuItemExit.Click += Close;
            System.Windows.Forms.ToolStripMenuItem menuItemSetting = new System.Windows.Forms.ToolStripMenuItem("Setting");
            menuItemSetting.Click += SetConfig;
            System.Windows.Forms.ToolStripMenuItem[] commands = { menuItemSetting, menuItemShow, menuItemExit };
            _notifyIcon.ContextMenuStrip.Items.AddRange(commands);
            // Only a left double-click toggles the window; the sender is the NotifyIcon, not a
            // menu item, so the Hide/Open text is not updated by this path.
            _notifyIcon.MouseDoubleClick += (o, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Show(o, e);
                }
            };
        }

       

        /// <summary>
        /// The item is disabled while the window is built and enabled again once Show returns; Show
        /// is not modal, so that happens straight away.
        /// </summary>
        private void ElectronToolKitMenuItem_Click(object sender, EventArgs e)
        {
            
            (sender as System.Windows.Forms.ToolStripMenuItem).Enabled = false;
            var elecMenu = sender as System.Windows.Forms.ToolStripMenuItem;
            ElectronToolKitWindow elecWindow =new ElectronToolKitWindow();
            elecWindow.Owner = this;
            elecWindow.Show();
            elecMenu.Enabled = true;
        }

        /// <summary>
        /// Handles the Click event of the SetConfigMenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void SetConfig(object sender, EventArgs e)
        {
            // The settings content view shares the config view's view model, so edits made in it
            // go to the same settings object.
            SmomSystemConfigView configView = new SmomSystemConfigView();
            configView.ViewModel.SettingTitle = "运行时设置";
            configView.ViewModel.SettingContent = new SettingView { DataContext = configView.ViewModel };
            ScadaWindowManager.ShowWindow(configView.CreateWindowSetting());
            
        }

        /// <summary>
        ///     Handles the Elapsed event of the _timer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs" /> instance containing the event data.</param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer threads do not inherit the UI culture. Copying it lets the Resource day, hour,
            // minute and second texts match the UI language; a thread's culture is read on that
            // thread only, so the UI thread reads it.
            CultureInfo uiCulture = System.Windows.Application.Current.Dispatcher.Invoke(() => Thread.CurrentThread.CurrentUICulture);
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Thread.CurrentThread.CurrentCulture = uiCulture;
            // Example: if StartTime was 1 day, 2 hours, 3 minutes and 4 seconds ago, ElapsedTime
            // becomes "1", Resource.Day, "2", Resource.Hour, "3", Resource.Minute, "4",
            // Resource.Second joined together.
            TimeSpan span = DateTime.Now - _projectViewModel.StartTime;
            if (_projectViewModel.IsRunning)
            {
                _projectViewModel.ElapsedTime = span.Days + Resource.Day + span.Hours + Resource.Hour + span.Minutes +
                                                Resource.Minute + span.Seconds + Resource.Second;
                _projectViewModel.IOViewModel.SynDeviceStatus();

                if (_rddcView != null)
                {
                    _rddcView.Sync();
                }

                // ItemsSource belongs to the UI element, so it is read through the dispatcher. It
                // holds a list only after IoTreeView_SelectedItemChanged has shown a device group.
                List<BaseDevice> deviceList = Dispatcher.Invoke(() => DeviceState.ItemsSource as List<BaseDevice>);
                if (deviceList != null)
                {
                    // The three counts split every device exactly once: disabled, enabled with a
                    // Normal channel, and enabled with any other status. For 5 devices with 1
                    // disabled and 3 healthy, the chart shows 1, 3 and 1.
                    int disableQty = deviceList.Count(t => !t.Enable);
                    int runningQty = deviceList.Count(t => t.Enable && t.ChannelStatus == ChannelStatus.Normal);
                    int errorQty = deviceList.Count(t => t.Enable && t.ChannelStatus != ChannelStatus.Normal);

                    // UI线程同步异步执行通道统计状态
                    Dispatcher.Invoke((Action)(()=> {
                        // Each series holds a single value, so slot 0 is overwritten in place on
                        // every tick.
                        DisableSerial.Values[0] = (double)disableQty;
                        RunSerial.Values[0] = (double)runningQty;
                        ErrorSerial.Values[0] = (double)errorQty;
                    }), new object[]{});
                               
                }
            }
            else
            {
                _projectViewModel.ElapsedTime = string.Empty;
            }
        }

        /// <summary>
        ///     托盘图标双击显示窗体
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Show(object sender, EventArgs e)
        {
            // Shared by the tray Hide/Open item and the double-click handler. Passing the sender
            // on lets a menu item's caption be switched.
            ShowOrHideWindow(sender);
        }

        /// <summary>
        ///     退出界面
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Close(object sender, EventArgs e)
        {
            //检查是否启用退出验证
            if (!CheckPassword("退出服务验证", "程序退出需要权限验证，请输入密码："))
            {
                return;
            }

            // Set before StopServer so that the StopAnimation run by the stop task ends the
            // process. If another start or stop is already running, StopServer returns at once,
            // but that task's own StopAnimation still sees this flag.
            _exited = true;
            // Stops the one-second refresh before the view model is disposed.
            _timer.Close();

            _projectViewModel.Dispose();
            Visibility = Visibility.Collapsed;
            StopServer();
        }

        /// <summary>
        /// Toggles between the tray and the screen. Hiding collapses the window and removes it from
        /// the taskbar. Showing restores the size saved in MainWindow_OnLoaded, gives back a border
        /// if the style was None, and activates the window in the Normal state.
        /// </summary>
        private void ShowOrHideWindow(object sender)
        {
            if (Visibility == Visibility.Visible)
            {
                ShowInTaskbar = false;
                Visibility = Visibility.Collapsed;
                Hide();
                var item = sender as System.Windows.Forms.ToolStripMenuItem;
                if (item != null)
                {
                    item.Text = "Open";
                }
            }
            else
            {
                if (WindowStyle == WindowStyle.None)
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
                Width = _width;
                Height = _height;
                Visibility = Visibility.Visible;
                ShowInTaskbar = true;
                Activate();
                var item = sender as System.Windows.Forms.ToolStripMenuItem;
                if (item != null)
                {
                    item.Text = "Hide";
                }
                base.Show();
                WindowState = WindowState.Normal;
            }
        }

        //弹出式密码验证
        private bool CheckPassword(string title, string description)
        {
            // The password prompt is shown only when the system configuration's
            // RunnerExitNeedPassword flag is on. Exit, stop and restart all use this same flag.
            var systemConfig = new SystemConfigViewModel(SystemConfigService.GetInstance().SystemConfig);
            var enablePass = systemConfig.RunnerExitNeedPassword;

            if (enablePass)
            {
                var passDlg = new FrmPasswordCheck(description);
                var result = ScadaWindowManager.ShowWindow(passDlg.CreateWindowSetting(title));
                // Only a result equal to false blocks the action; any other result lets it go on.
                if (result == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///     Handles the Loaded event of the MainWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The designed size is saved before the window is stretched, so ShowOrHideWindow can
            // restore it later.
            _width = Width;
            _height = Height;
            _rcnormal = new Rect(Left, Top, Width, Height);
            Left = 0;
            Top = 0;
            // WorkArea leaves out the taskbar, so the window fills the screen without covering it.
            var scr = SystemParameters.WorkArea;
            Width = scr.Width;
            Height = scr.Height;

            // The server starts as soon as the window is loaded, without a click.
            StartServer();
        }

        /// <summary>
        ///     主窗口关闭
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs" /> instance containing the event data.</param>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A visible window is not closed: clicking the Open_HideItem tray entry hides it (and
            // switches that entry's text to Open), and Cancel keeps it alive. Only a close while
            // hidden goes through, and it then disposes the view model and detaches the error
            // handler.
            if (Visibility == Visibility.Visible)
            {
                foreach (object obj in _notifyIcon.ContextMenuStrip.Items)
                {
                    System.Windows.Forms.ToolStripMenuItem item = obj as System.Windows.Forms.ToolStripMenuItem;
                    if (item != null)
                    {
                        if (item != null)
                        {
                            if (item.Name == "Open_HideItem")
                            {
                                item.PerformClick();
                            }
                        }
                    }
                   
                }
                e.Cancel = true;
            }
            else
            {
                _projectViewModel.Dispose();
                _serverHost.Error -= _serverHost_Error;
            }
        }

        /// <summary>
        /// Goes through the same _isClick guard as the automatic start in MainWindow_OnLoaded.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("启动服务");
            StartServer();
        }

        /// <summary>
        ///     启动Server
        /// </summary>
        private void StartServer()
        {
            // A start, stop or restart is already running; this request is dropped.
            if (_isClick)
            {
                return;
            }
            _isClick = true;
            _projectViewModel.CanStart = false;
            _projectViewModel.IsRunning = false;

            // The project is loaded and started off the UI thread; the overlay added next stays
            // until StartDirect's finally calls StopAnimation.
            Task.Factory.StartNew(StartDirect);
            StartAnimation("正在启动中...");
        }

        /// <summary>
        ///     Tab控件动态添加电子套件
        /// </summary>
        private void AddElectronItem()
        {
            // The tab header text is used as the marker, so the toolkit tab is added once no
            // matter how often the server is restarted.
            bool isExit = false;
            foreach (var item in TabControl.Items)
            {
                if (item is TabItem)
                {
                    if ((item as TabItem).Header.ToString() == "电子套件")
                    {
                        isExit = true;
                    }

                }
               
            }
            if (!isExit)
            {
                MainView mainView = new MainView();
                // Static flag, set before Init so the view is built for the running environment.
                MainViewModel.IsRunningEnv = true;
                TabItem tabItem = new TabItem();
                tabItem.Header = "电子套件";
                // StartDirect calls this only when the plugin collection has an ElectronToolKit
                // key.
                mainView.Init(ServerHostManager.GetServerHost().Project.PlugIns["ElectronToolKit"]);
                mainView.DeviceInfoSync.DeviceDataGridView.DataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                mainView.DeviceInfoSync.DeviceDataGridView.DataGrid.MinRowHeight = 25;
                tabItem.Content = mainView.DeviceInfoSync;
                TabControl.Items.Add(tabItem);
            }
            
        }

        /// <summary>
        ///     停止Server
        /// </summary>
        private void StopServer()
        {
            // Same guard as StartServer, so a stop requested during a start or restart is ignored.
            if (_isClick)
            {
                return;
            }
            _isClick = true;
            _projectViewModel.CanStart = false;
            _projectViewModel.IsRunning = false;
            
            // 清空tag数据页
            TagItem.Content = null;
            
            
            // The overlay added next stays until StopDirect's finally block removes it.
            Task.Factory.StartNew(StopDirect);
            StartAnimation("正在停止中...");
        }

        /// <summary>
        /// Each call adds a new overlay on top of MainGrid's children; StopAnimation removes only
        /// the last child.
        /// </summary>
        private void StartAnimation(string content)
        {
            ProgressBarCore core = new ProgressBarCore();
            core.ShowValue(content);
            MainGrid.Children.Add(core);
        }

        private void StopAnimation()
        {
            // The last child is removed only when it is a progress overlay, so other children of
            // MainGrid are left alone.
            if (MainGrid.Children[MainGrid.Children.Count - 1] is ProgressBarCore)
            {
                MainGrid.Children.RemoveAt(MainGrid.Children.Count - 1);
            }

            // After the exit path has stopped the server, the listener is told and the current
            // process is killed instead of closing normally.
            if (_exited)
            {
                //增加强制停止
                MonitorHelper.ExitRunnerKillListener("MenualExitRun");
                // kill current process
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        ///     重启Server
        /// </summary>
        private void ReStart()
        {
            // Checked before the password prompt, so no prompt appears while another operation is
            // running.
            if (_isClick)
            {
                return;
            }

            //检查是否启用重启验证
            if (!CheckPassword("重启服务验证", "重启功能需要权限验证，请输入密码："))
            {
                return;
            }

            _isClick = true;
            _projectViewModel.CanStart = false;
            _projectViewModel.IsRunning = false;

            // Stops and restarts the loaded project without reloading it. The finally block clears
            // the guard, marks the project running and removes the overlay on every path,
            // including when Stop or Start throws.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ((IController)_serverHost.Project)?.Stop();
                    IProject project = _serverHost.Project;
                    if (project == null)
                    {
                        // The finally block still runs on this early return.
                        return;
                    }
                    ((IController)project).Start();
                }
                finally
                {
                    _projectViewModel.IsRunning = true;
                    _isClick = false;
                    Dispatcher.Invoke((Action)StopAnimation, new object[] { });
                }
            });

            StartAnimation("正在重启中...");
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("停止服务");
            //检查是否启用了运行时编辑保护
            if (!CheckPassword("停止服务验证", "停止功能需要权限验证，请输入密码："))
            {
                return;
            }

            StopServer();
        }

        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("重启服务");
            ReStart();
        }

        /// <summary>
        /// Walks up the visual tree until it reaches an element whose exact type is T; derived
        /// types do not match. It returns null when no ancestor matches.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source;
        }

        private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _tabControlSelectedIndex = TabControl.SelectedIndex;
        }

        /// <summary>
        ///     设置Tag变量Value按钮——监控
        /// </summary>
        /// <param name="sender">
        ///     <see cref="System.Object" />.
        /// </param>
        /// <param name="e">
        ///     <see cref="RoutedEventArgs" />.
        /// </param>
        private void Btn_Value_Click(object sender, RoutedEventArgs e)
        {
            // Uses the grid's current row, not the clicked button's row.
            IOTagViewModel tag = (IOTagViewModel)IoDataGrid.CurrentItem;
            if (tag == null)
            {
                return;
            }

            // Read-only tags open no write dialog.
            if (tag.ReadWriteMode == ReadWriteMode.ReadOnly)
            {
                return;
            }

            WriteTagValueView writeTagValueView = new WriteTagValueView(tag);
            writeTagValueView.Owner = this;
            if (writeTagValueView.ShowDialog() == true)
            {
                // The value is written only when the dialog closes with true.
                tag.Value = writeTagValueView.Value;
            }
        }

        /// <summary>
        ///     Handles the Closed event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Disposing the tray icon removes it from the notification area once the window is
            // gone.
            _notifyIcon?.Dispose();
            _authHelper.Stop();
        }

        /// <summary>
        ///     IO设备树控件选择项改变事件
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void IoTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Two cases: when the node maps to a single device in the project objects, the device
            // info panel and a start/stop/channel context menu are shown. Otherwise all devices in
            // the group are listed with a pie chart of their device types.
            TreeNodeBaseViewModel item = IoTreeView.SelectedItem as TreeNodeBaseViewModel;
            if (item == null)
            {
                return;
            }
            _projectViewModel.IOViewModel?.ChangeSelectDevice(item.GetFullPathNameToRoot());

            ConcurrentDictionary<string, IBaseObject> objs = ServerHostManager.GetServerHost()?.Project?.Objects;
            if (objs == null)
            {
                return;
            }
            // The dot only decides between the root and a group. With a dot, the first five
            // characters are dropped, so "Root.Line1" becomes "IO.Line1"; without one, the name is
            // "IO".
            int index = item.GroupName.IndexOf('.');
            string deviceFullName = index >= 0 ? "IO." + item.GroupName.Substring(5) : "IO";
            if (objs.ContainsKey(deviceFullName))
            {
                BaseDevice device = objs[deviceFullName] as BaseDevice;
                if (device != null)
                {
                    if (device != null)
                    {
                        Counter.Visibility = Visibility.Collapsed;
                        IOInfo.Visibility = Visibility.Visible;
                        // The context menu is rebuilt for each selected device, so it never lists
                        // another device's channels.
                        TreeViewContextMenu.Items.Clear();
                        MenuItem miStartDevice = new MenuItem{Header = StartDeviceDisplayName};
                        TreeViewContextMenu.Items.Add(miStartDevice);
                        miStartDevice.Click += TreeViewItem_Click;

                        MenuItem miStopDevice = new MenuItem { Header = StopDeviceDisplayName };
                        TreeViewContextMenu.Items.Add(miStopDevice);
                        miStopDevice.Click += TreeViewItem_Click;
                        TreeViewContextMenu.Items.Add(new System.Windows.Controls.Separator());
                        device.Channels.ForEach(c =>
                        {
                            // Non-virtual channels show their shared key in brackets;
                            // TreeViewItem_Click strips that part again before switching.
                            string name = (c is VirtualChannel)? c.Name: $"{c.Name}({c.SharedKey()})";
                            MenuItem menuItem = new MenuItem {Header = name};
                            TreeViewContextMenu.Items.Add(menuItem);
                            menuItem.Click += TreeViewItem_Click;
                        });
                        return;
                    }
                }
            }

            List<BaseDevice> deviceList = new List<BaseDevice>();
            // At the root every device whose FullName starts with "IO" is listed. For a group, the
            // device with that exact name is listed along with every device whose DeviceGroupName
            // starts with it.
            deviceList = deviceFullName == "IO"
                ? objs.Values.OfType<BaseDevice>()
                    .Where(t => t.FullName.StartsWith(deviceFullName)).ToList()
                : objs.Values.OfType<BaseDevice>()
                    .Where(t => t.FullName == deviceFullName || t.DeviceGroupName.StartsWith(deviceFullName)).ToList();
            // The timer reads this list through the dispatcher to count device states.
            DeviceState.ItemsSource = deviceList;
                Counter.Visibility = Visibility.Visible;
                IOInfo.Visibility = Visibility.Collapsed;


                // Groups by DeviceType, one pie slice per type; for example 3 devices of type A
                // and 2 of type B give two slices of 3 and 2.
                var transfer = from t in deviceList.ToLookup(t => t.DeviceType)
                select new { t.Key, Count = t.Count() };
                ProtocolGroup.Series.Clear();
                ProtocolGroup.Series.AddRange(from t in transfer
                select new PieSeries { Values = new ChartValues<int> { t.Count }, Title = t.Key});
        }

        private void TreeViewItem_Click(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                TreeNodeBaseViewModel node = IoTreeView.SelectedItem as TreeNodeBaseViewModel;
                // The device name is built the same way as in IoTreeView_SelectedItemChanged, but
                // without the dot check; this menu only exists after a single device was selected
                // there.
                string deviceFullName = "IO." + node.GroupName.Substring(5);

                ConcurrentDictionary<string, IBaseObject> objs = ServerHostManager.GetServerHost()?.Project?.Objects;
                if (objs == null)
                {
                    return;
                }

                // The IOCommand object carries out the start, stop and channel-switch requests;
                // when it is missing, each case does nothing.
                IOCommand command = objs["IOCommand"] as IOCommand;

                string cmd = Convert.ToString(menuItem.Header);
                switch (cmd)
                {
                    case StartDeviceDisplayName:
                        if (command != null)
                        {
                            command.StartDevice(deviceFullName);
                        }

                        break;
                    case StopDeviceDisplayName:
                        if (command != null)
                        {
                            command.StopDevice(deviceFullName);
                        }

                        break;
                    default:
                        string channelName = Convert.ToString(menuItem.Header);
                        // The channel name is cut before its shared key in brackets, so "A(B)"
                        // becomes "A"; a virtual channel's entry is its name alone.
                        int pos = channelName.IndexOf("(");
                        if (pos > 0)
                        {
                            channelName = channelName.Substring(0, pos);
                        } 
                        if (command != null)
                        {
                            command.SwitchChannel(deviceFullName, channelName);
                        }

                        break;
                }
            }
        }
        

        /// <summary>
        /// Can-execute check for the binary and octal views: bool, DateTime, string, float and
        /// double tags are refused. As a side effect it refreshes the tick mark on the radix menu.
        /// </summary>
        private void CanClick(object sender, CanExecuteRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                if (io.OriginalTagType == typeof(bool) || io.OriginalTagType == typeof(DateTime) ||
                    io.OriginalTagType == typeof(string) || io.OriginalTagType == typeof(float) ||
                    io.OriginalTagType == typeof(double))
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
                // Runs every time WPF re-queries the command, so the tick follows the selected
                // tag's current format.
                AddConfirmLogo(io);
            }
        }

        private void AlwaysClick(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// 对菜单打钩
        /// </summary>
        /// <param name="io"></param>
        private void AddConfirmLogo(IOTagViewModel io)
        {       
            // Puts the Confirm icon on the single Me menu item whose header equals the tag's
            // ChangeTypeText and clears the icon on all others. It expects every entry in Me to be
            // a MenuItem.
            foreach (var contextMenu in Me.Items)
            {
                if ((contextMenu as MenuItem).Header.ToString() == io.ChangeTypeText)
                {
                    BitmapImage b = new BitmapImage(new Uri("Images/Confirm.png", UriKind.Relative));
                    (contextMenu as MenuItem).Icon = new System.Windows.Controls.Image{Source = b, Width = 24, Height = 24};
                }
                else
                {
                    (contextMenu as MenuItem).Icon = null;
                }
            }
        }

        /// <summary>
        /// Format index used here: 0 binary, 1 octal, 2 decimal, 3 hexadecimal.
        /// </summary>
        private void ExecuteBinary(object sender, ExecutedRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                io.ChangeTypeIndex = 0;
            }
        }

        private void ExecuteOctal(object sender, ExecutedRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                io.ChangeTypeIndex = 1;
            }
        }

        private void ExecuteHex(object sender, ExecutedRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                io.ChangeTypeIndex = 3;
            }
        }

        private void ExecuteDec(object sender, ExecutedRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                io.ChangeTypeIndex = 2;
            }
        }

        /// <summary>
        /// Hexadecimal and decimal are also allowed for float and double tags; only bool, DateTime
        /// and string are refused.
        /// </summary>
        private void HexCanClick(object sender, CanExecuteRoutedEventArgs e)
        {
            var io = IoDataGrid.SelectedItem as IOTagViewModel;
            if (io != null)
            {
                if (io.OriginalTagType == typeof(bool) || io.OriginalTagType == typeof(DateTime) ||
                    io.OriginalTagType == typeof(string))
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }

                AddConfirmLogo(io);
            }
        }

        /// <summary>
        ///     tag变量视图，addCode
        /// </summary>
        private void AddTagItem()
        {

            // The view is created once from the TagServer plugin and reused on later starts.
            if (_tagTreeDataGridView == null)
            {
                _tagTreeDataGridView = new TagTreeDataGridView(_serverHost.Project.PlugIns["TagServer"] as TagServer);
                _tagTreeDataGridView.CustomTreeDataGridView.CustomDataGridView.DataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                _tagTreeDataGridView.CustomTreeDataGridView.CustomDataGridView.DataGrid.IsReadOnly = true;
                _tagTreeDataGridView.CustomTreeDataGridView.CustomDataGridView.DataGrid.MinRowHeight = 25;
            }

            // StopServer sets this to null, so each new start reattaches the cached view.
            if (TagItem.Content == null)
            {
                TagItem.Content = _tagTreeDataGridView;
            }
        }

        /// <summary>
        ///     冗余视图，addCode
        /// </summary>
        private void AddRddcItem()
        {
            // The redundancy tab is added only when the plugin exists and its settings are
            // enabled, and only once, since _rddcView is kept.
            var rddc = _serverHost.Project.PlugIns["RDDC"] as RedundancyServer;
            if (rddc != null)
            {
                if (rddc.Settings.Enabled)
                {
                    if (_rddcView == null)
                    {
                        _rddcView = new RDDCView(rddc);
                        TabControl.Items.Add(new TabItem() { Header = "冗余", Content = _rddcView });
                    }
                }
            }
        }

        private void CommandBinding_CanExecuteOpenLogDir(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_ExecutedOpenLogDir(object sender, ExecutedRoutedEventArgs e)
        {
            OpenLogDir();
        }

        /// <summary>
        ///     打开日志文件目录
        /// </summary>
        private void OpenLogDir()
        {
            try
            {
                // Any exception here, including from Process.Start, is logged instead of being
                // shown.
                string path = SystemConfigService.GetInstance().SystemConfig.LogConfig.LocalLogPath;
                if (string.IsNullOrEmpty(path))
                {
                    ScadaWindowManager.ShowMessage("日志路径为空！", null);
                }
                else if (!Directory.Exists(path))
                {
                    ScadaWindowManager.ShowMessage("日志路径不存在！路径：" + path, null);
                }
                else
                {
                    // Starting a directory path opens it in the Windows shell's file browser.
                    Process.Start(path);
                }
            }

            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Body of the start task, run off the UI thread. The project is loaded only on the first
        /// start in run mode; later starts reuse the same ServerHost. The finally block always
        /// clears the guard and removes the overlay, even when loading or starting throws.
        /// </summary>
        private void StartDirect()
        {
            try
            {                                                        
                if (IsRunModel)
                {
                    if (_serverHost == null)
                    {
                        InitProject();
                    }
                }
                else
                {
                    _serverHost = ServerHost.GetInstance(false);
                }
                Dispatcher.Invoke((Action)(()=> {
                    // The view model gets the project before Start, on the UI thread, so its
                    // bindings are updated there.
                    _projectViewModel.SetProject(_serverHost?.Project);
                }),new object[]{});            
                // The ServerHost or Project can be null here (when IsRunModel is false), in which
                // case nothing is started.
                _serverHost?.Project?.Start();
                _projectViewModel.IsRunning = true;
                _projectViewModel.CanStart = false;

                Dispatcher.Invoke((Action)(()=> {
                    
                    // Tabs are added after Start has returned, so the tag, redundancy and toolkit
                    // views are built against a running project.
                    AddTagItem();
                    AddRddcItem();
                    if (_serverHost?.Project.PlugIns.Keys.Contains("ElectronToolKit") == true)
                    {
                        AddElectronItem();
                    }
                }),new object[]{});                
                
            }
            finally
            {
                _isClick = false;
                Dispatcher.Invoke((Action)(StopAnimation),new object[]{});
            }
        }

        /// <summary>
        /// Body of the stop task. It stops the project, detaches it from the view model and hides
        /// the device counter panel. The finally block then clears the guard, removes the overlay
        /// (ending the process when _exited is set) and stops the redundancy view.
        /// </summary>
        private void StopDirect()
        {
            try
            {
                _serverHost?.Project?.Stop();
                Dispatcher.Invoke((Action)(()=> {
                    _projectViewModel.SetProject(null);
                    Counter.Visibility = Visibility.Collapsed;
                }),new object[]{});
                
                // CanStart becomes true only after a stop finishes; start and restart leave it
                // false.
                _projectViewModel.IsRunning = false;
                _projectViewModel.CanStart = true;
            }
            finally
            {
                _isClick = false;
                Dispatcher.Invoke((Action)(()=> {
                    StopAnimation();
                    if (_rddcView != null)
                    {
                        _rddcView.Stop();
                    }
                }),new object[]{});
            }
        }
    }
}
