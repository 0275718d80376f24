/*
 * Runs the main shell window of a SCADA configuration tool. The constructor registers reference,
 * rename and workbench services with ScadaWorkbenchManager, shows the start page, and opens a
 * .sproj file passed on the command line. Project events from the start page (open, new, close,
 * delete, run, rename) act on the shared ServerHost singleton, which holds the single current
 * project, and on the workbench views that show it. Running a project starts a separate runtime
 * executable, after killing one existing instance. The remaining code drives the custom title bar:
 * maximize and restore keep the restore bounds in _thickness, and it also handles drag-to-restore,
 * double-click toggling, menus, help, the log folder and keyboard shortcuts.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.GatewayConfig;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Reference.View;
using ZALVIRIO.SCADA.Reference.ReferenceModel;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SysConfigure.View;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Project.View;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HMI.Common;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using RalmeBex.View;
using RalmeBex.ViewModel;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
namespace RalmeBex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 开启收集指纹工具
        /// <summary>
        /// Win32 import used to bring the already running fingerprint tool's main window to the
        /// front instead of starting a second copy.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Set by Menu_PreviewMouseDown when the top-right menu is pressed. While true,
        /// UIElement_OnMouseMove skips its drag-to-restore resizing and only drags.
        /// </summary>
        public bool isSelected = false;     //右键打开菜单是否被点击
        /// <summary>
        /// Opens the full-path object map as a modal dialog. It returns null to fit the
        /// object-returning delegate signature that DelegateCommand handlers here use.
        /// </summary>
        private static object ObjectPathTest_Click(params object[] parameters)
        {
            FullPathObjectMapWindow.ShowDialogWindow();
            return null;
        }

        #region  菜单
        /// <summary>
        /// The handlers are static because a field initializer cannot reference instance members.
        /// CreateRightTopMenuItem turns each entry into a menu item, in list order.
        /// </summary>
        private readonly List<MenuItemModel> _menuList = new List<MenuItemModel>
        {
            new MenuItemModel("服务节点", "pack://application:,,,/Images/Intelligent.svg", new DelegateCommand(Open_Gateway_Click)),

             new MenuItemModel("提取指纹", "/Images/信息采集.ico", new DelegateCommand(CollectFingerprint_Click)),

            new MenuItemModel("关于", "pack://application:,,,/Images/About.svg", new DelegateCommand(About_Click)),
            new MenuItemModel("帮助", "/Images/help.png", new DelegateCommand(Help_Click)),
        };

        #endregion

        #endregion
        /// <summary>
        /// Process-wide server host taken from ServerHost.GetInstance. Its Project property is the
        /// one open project that every project operation below checks and replaces.
        /// </summary>
        private readonly ServerHost _serverHost;
        private readonly StartPage _startPage;
        private ProjectView _projectView;
        /// <summary>
        /// Restore bounds packed into a Thickness: Left and Top hold the position, Right holds
        /// Height and Bottom holds Width. Normal and the drag handler read them back in that order.
        /// </summary>
        private Thickness _thickness;
        /// <summary>
        /// True while the window is at its restore size, false while it fills the working area
        /// through Maximize. Max_Click and Border_MouseUp use it to choose which way to toggle.
        /// </summary>
        private bool _isNormal;
        /// <summary>
        /// Time of the last mouse-up on the title border that was more than 500 ms after the one
        /// before it. Border_MouseUp uses it to detect a double click.
        /// </summary>
        private DateTime _mouseUpTime;

        public MainWindow()
        {
            // Device service loading and the cleanup of leftover files on the system drive both
            // run before any UI is built.
            HMIDevService.Load();
            DeleteOldDir();
            //进程挂接
            ReferenceAccess referenceService = new ReferenceAccess();
            // Saves are requested through ReferenceAccess_NeedSave, so the handler must be
            // attached before the service is registered and used.
            referenceService.NeedSave += this.ReferenceAccess_NeedSave;
            ScadaWorkbenchManager.Register(referenceService, typeof(IReferenceAccess));
            // Starts with no current project. The string is replaced when a project view is shown
            // or a project is run, and cleared again on close.
            ServerHostManager.SetCurrentProject(string.Empty);
            InitializeComponent();
            Title = TitleTextBlock.Text = $"赛意制造数字化互联平台";

            _serverHost = ServerHost.GetInstance();
            // The editor runs the host in monitor mode. Projects themselves are executed by the
            // separate runtime process started in RunProject.
            _serverHost.SetRunMode(RunMode.Monitor);
            _startPage = new StartPage { Name = "开始页" };
            // Adds a deploy entry to the start page. ExecuteDeploy acts on whichever project
            // record is selected there.
            _startPage.RegisterMenuItem( "部署", new DelegateCommand(this.ExecuteDeploy), @"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/import.svg");
            // 交叉引用
            ReferenceDisplayView referenceDisplay = new ReferenceDisplayView
            {
                Visibility = Visibility.Collapsed
            };
            // The cross-reference view starts collapsed. CrossRefBtn_Click later sets every child
            // of CrossRefBox to the visibility of RightBox.
            this.CrossRefBox.Children.Add(referenceDisplay);
            ScadaWorkbenchManager.Register(referenceDisplay, typeof(IReferenceView));
            RenameInfluenceView renameInfluence = new RenameInfluenceView();
            ScadaWorkbenchManager.Register(renameInfluence, typeof(IReferenceRenameView));
            // 主内容部分
            ScadaWorkbench mellariaWorkbench = new ScadaWorkbench();
            // The workbench is wrapped in an outer container that spans both grid columns of row
            // 0, so it takes the full width of the content area.
            OuterContainer container = new OuterContainer(mellariaWorkbench);
            this.ContentGrid.Children.Add(container);
            Grid.SetColumn(container, 0);
            Grid.SetRow(container, 0);
            Grid.SetColumnSpan(container, 2);
            ScadaWorkbenchManager.Register(mellariaWorkbench, typeof(IScadaWorkbench));
            // The start page is the first view. CloseOtherViews later keeps it open by passing its
            // type name to CloseAllButThis.
            ScadaWorkbenchManager.ShowView(_startPage.Name, typeof(StartPage).FullName, _startPage, "Images\\Home.svg");
            _startPage.ProjectRecordList.OperateProjectEvent += ProjectRecordListOnOperateProjectEvent;
            _serverHost.Error += ServerHostOnError;
            _serverHost.NotifyMessage += ServerHostOnNotifyMessage;
            RegisterButton();
            this.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
            CreateRightTopMenuItem();
            // Handles mouse-down on the whole window, so a click anywhere moves focus via
            // LostModifyClicked.
            this.AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(LostModifyClicked));

            string[] args = Environment.GetCommandLineArgs();
            // Takes the first command-line argument that ends in .sproj, ignoring case. With no
            // such argument filePath is null, File.Exists returns false and the constructor stops
            // here.
            string filePath = args?.FirstOrDefault(str => str != null && str.EndsWith(".sproj", StringComparison.OrdinalIgnoreCase));
            if (!File.Exists(filePath))
            {
                return;
            }

            // 设置继续路径
            Environment.CurrentDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            try
            {
                // The wait cursor is shown only while the start page adds and opens the project.
                // The finally block restores the arrow even when opening throws, and the error is
                // only logged.
                Cursor = Cursors.Wait;
                _startPage.Add_OpenProject(filePath);

            }
            catch (Exception ex)
            {
                Logger.Info(ex.ToString());
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Called when reference changes need modules saved. Nothing is saved when no project is
        /// open or no module names are given.
        /// </summary>
        private void ReferenceAccess_NeedSave(object sender, ZALVIRIO.SCADA.UICommon.Interfaces.NotifySaveEventArgs e)
        {
            IProject project = ServerHostManager.GetServerHost().Project;
            if (project == null || e.ModuleNames == null)
            {
                return;
            }

            var models = ServerHostManager.GetModuleSysInfos();
            foreach (string module in e.ModuleNames)
            {
                // Names that have no entry in the module system-info map are skipped.
                if (!models.TryGetValue(module, out var info))
                {
                    continue;
                }

                // A module whose view is open in the workbench, looked up by the module's DevType,
                // is skipped. Only modules without an open view are saved here, through their
                // IPersistence plug-in.
                if (ScadaWorkbenchManager.GetView(info.DevType) != null)
                {
                    continue;
                }

                ((IPersistence)project.PlugIns[module])?.Save();
            }
        }
        /// <summary>
        /// Deploys the project selected on the start page, and does nothing if none is selected.
        /// The deploy view gets the project folder, not the .sproj path.
        /// </summary>
        private object ExecuteDeploy(params object[] paremeters)
        {
            ProjectRecord record = _startPage.SelectedRecord;
            if (record == null)
            {
                return null;
            }

            GatewayManageViewModel viewModel = new GatewayManageViewModel();
            string projectDir = Path.GetDirectoryName(record.ProjectPath);
            GatewaySartPageView view = new GatewaySartPageView(viewModel, projectDir);
            ScadaWorkbenchManager.ShowWindow(view.CreateWindowSetting("部署"));
            view.Close();
            return null;
        }

        #region  服务节点

        private void RegisterButton()
        {
            // The service-node command is always enabled, and its caption comes from the language
            // resources under the ServiceNodeManagement key.
            UICommand openGatewayCommand = new UICommand(new DelegateCommand(this.OpenGatewayCommand), () => true, null, LanguageKeys.GetContent("ServiceNodeManagement"))
            {
                Icon = @"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Intelligent.svg"
            };
            _startPage?.RegisterButton(openGatewayCommand);
        }
        private object OpenGatewayCommand(object[] paremeters)
        {
            OpenGateway();
            return null;
        }
        /// <summary>
        /// Keeps a single service-node view. If one with GatewayManageView.ViewKey exists it is
        /// brought forward, otherwise a new view with a fresh view model is created and shown.
        /// </summary>
        private static void OpenGateway()
        {
            if (ScadaWorkbenchManager.HasView(GatewayManageView.ViewKey))
            {
                ScadaWorkbenchManager.ShowView(GatewayManageView.ViewKey);
                return;
            }

            GatewayManageView view = new GatewayManageView(new GatewayManageViewModel());
            if (view != null)
            {
                ScadaWorkbenchManager.ShowView(view?.Name, GatewayManageView.ViewKey, view, GatewayManageView.ImagePath);
            }
        }

        private static object Open_Gateway_Click(params object[] parameters)
        {
            OpenGateway();
            return null;
        }

        #endregion
        #region  热点清除按钮
        /// <summary>
        /// Moves keyboard focus to the first child of ContentGrid (the workbench container added in
        /// the constructor) on every window mouse-down, so the control that held focus loses it. It
        /// returns early if the grid has no children.
        /// </summary>
        private void LostModifyClicked(object sender, RoutedEventArgs e)
        {
            if (ContentGrid?.Children.Count == 0)
            {
                return;
            }

            ContentGrid.Children[0].Focus();
        }

        #endregion

        #region 服务器信息消息处理
        private void ServerHostOnNotifyMessage(object sender, MsgEventArgs e)
        {
        }
        #endregion

        #region 服务器信息异常处理
        /// <summary>
        /// Server host errors are shown to the user through the workbench's exception display.
        /// </summary>
        private void ServerHostOnError(object sender, ExceptionArgs e)
        {
            ScadaWorkbenchManager.ShowException(e.Exception);
        }
        #endregion

        #region 工程打开
        /// <summary>
        /// Dispatches the start page's project operations. The Open case marshals every UI step
        /// through Dispatcher.Invoke, which runs synchronously on the UI thread, while loading
        /// itself runs on the calling thread.
        /// </summary>
        private void ProjectRecordListOnOperateProjectEvent(object sender, OperateProjectEventArgs e)
        {
            bool result;
            switch (e.Operate)
            {
                case Operate.Open:
                    {
                        // result becomes true when CheckAndCloseCurrentProject refuses, either
                        // because the same project is already open and was just shown, or because
                        // the other views could not be closed. In either case nothing is loaded.
                        result = false;
                        Dispatcher.Invoke(() =>
                        {
                            if (!CheckAndCloseCurrentProject(e.ProjectPath))
                            {
                                result = true;
                            }
                        });
                        if (result)
                        {
                            return;
                        }

                        BaseMELLARIAUserControl baseMellariaUserControl = null;
                        try
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // 设置最上层窗口模型不可用
                                wind.IsEnabled = false;
                                // The base user control that owns the loading animation is
                                // searched first among ancestors and then among descendants of
                                // this window. If neither exists, no animation is shown.
                                baseMellariaUserControl = WindowHelperExtension.FindParentObject<BaseMELLARIAUserControl>(this);
                                if (baseMellariaUserControl == null)
                                {
                                    baseMellariaUserControl = WindowHelperExtension.FindFirstVisualChild<BaseMELLARIAUserControl>(this);
                                }

                                baseMellariaUserControl?.AnimationConfig.Show();
                                if (baseMellariaUserControl?.AnimationConfig != null)
                                {
                                    baseMellariaUserControl.AnimationConfig.MsgContent = "正在加载......";
                                }
                            });
                            // Loading and Init run outside the dispatcher. The window stays
                            // disabled and the animation stays up until the next Invoke re-enables
                            // it.
                            _serverHost.LoadProject(e.ProjectPath);
                            ((IController)_serverHost.Project).Init();
                            Dispatcher.Invoke(() =>
                            {
                                baseMellariaUserControl?.AnimationConfig.Hide();
                                // 取消最上层窗口模型不可用
                                wind.IsEnabled = true;
                                Focus();
                            });

                            // Switching the device service to the new project's folder runs on a
                            // background task and is not awaited, so the window is usable before
                            // it finishes.
                            Task.Factory.StartNew(() =>
                            {
                                HMIDevService.SwitchProject(Path.GetDirectoryName(e.ProjectPath));
                            });
                        }
                        catch (Exception ex)
                        {
                            // On failure the error is logged and the window is re-enabled.
                            // Execution then continues to ShowProjectView, which shows nothing if
                            // no project was loaded.
                            Logger.Exception(ex);
                            Dispatcher.Invoke(() =>
                            {
                                baseMellariaUserControl?.AnimationConfig.Hide();
                                wind.IsEnabled = true;
                            });
                        }
                        Dispatcher.Invoke(() =>
                        {
                            // Runs after both success and failure. The reference manager is reset
                            // so cross-references are rebuilt for the project now loaded.
                            ShowProjectView();
                            ScadaWorkbenchManager.ReferenceAccess.ResetManagerInstance();
                        });
                    }

                    break;
                case Operate.New:
                    {
                        // Unlike Open, New runs directly on the calling thread. It also stops when
                        // the same path is already open or other views refuse to close.
                        if (!CheckAndCloseCurrentProject(e.ProjectPath))
                        {
                            return;
                        }

                        _serverHost.CreateProject(e.NewName, e.ProjectDescription, e.ProjectPath, null);
                        ((IController)_serverHost.Project).Init();
                        ShowProjectView();
                        ScadaWorkbenchManager.ReferenceAccess.ResetManagerInstance();
                    }

                    break;
                case Operate.Close:
                {
                    IProject project = ServerHostManager.GetServerHost().Project;
                    // Only acts when the closed record is the open project. If any other view
                    // refuses to close, the project stays open.
                    if (project != null && project.ProjectFullPath == e.ProjectPath)
                    {

                        if (!CloseOtherViews())
                        {
                            return;
                        }

                        // Order matters: references are cleared, then the host closes the project,
                        // then the current project path is emptied, and a forced garbage
                        // collection follows.
                        ScadaWorkbenchManager.ReferenceAccess.ClearManagerInstance();
                        _serverHost.CloseProject();
                        ServerHostManager.SetCurrentProject(string.Empty);
                        //更新内存
                        GC.Collect();

                    }
                }

                    break;

                case Operate.Delete:
                    // Deleting the open project closes it unconditionally and then force-closes
                    // the other views with directClose true. Deleting any other record changes
                    // nothing here.
                    IProject pro = ServerHostManager.GetServerHost().Project;
                    if (pro != null)
                    {
                        if (pro?.ProjectFullPath == e.ProjectPath)
                        {

                            ScadaWorkbenchManager.ReferenceAccess.ClearManagerInstance();
                            _serverHost.CloseProject();
                            ServerHostManager.SetCurrentProject(string.Empty);
                            //更新内存
                            GC.Collect();
                            CloseOtherViews(true);
                        }
                    }
                    break;
                case Operate.Run:
                    // Before running, the references of the open project are checked with false,
                    // so the bottom box is collapsed when no errors are found and filled in
                    // otherwise.
                    if (_serverHost.Project != null)
                    {
                        CheckErrorObjectReference(false);
                    }

                    string projectFile = e.ProjectPath;
                    RunProject(projectFile);
                    break;
                case Operate.Rename:
                    // Renaming only changes the header of the project view tab to the new name.
                    ScadaWorkbenchManager.ChangeHeader(typeof(ProjectView).FullName,e.NewName);
                    break;
            }
        }

        /// <summary>
        /// Lists references to objects that do not exist in BottonDisplayBox. With false and no
        /// errors, the box is cleared and collapsed. With true, the box is shown even when the list
        /// is empty, which is how F8 opens it.
        /// </summary>
        private void CheckErrorObjectReference(bool displayBoxVisibleIfContentEmpty)
        {
            var referenceValueList = ScadaWorkbenchManager.ReferenceAccess.SearchError();
            if (displayBoxVisibleIfContentEmpty == false)
            {
                if (referenceValueList == null || referenceValueList.Count == 0)
                {
                    BottonDisplayBox.Text = null;
                    this.BottomBox.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            BottonDisplayBox.Text = null;
            if (referenceValueList != null)
            {
                // Each error adds three inlines: the owning object and property, the missing
                // object's value in bold red, then the not-found text and a line break.
                foreach (var item in referenceValueList)
                {
                    BottonDisplayBox.Inlines.Add($"对象{item.RefProperty.FullName}的属性{item.RefProperty.PropertyName}中使用的对象");
                    BottonDisplayBox.Inlines.Add(new Run(item.Value) { Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red), FontWeight = System.Windows.FontWeights.Bold });
                    BottonDisplayBox.Inlines.Add("不存在" + Environment.NewLine);
                }
            }
            this.BottomBox.Visibility = Visibility.Visible;
        }

        private void RunProject(string projectFile)
        {
            // Null, empty or whitespace-only paths return silently. A missing file or a user
            // without administrator rights gets a message instead.
            if (!(!string.IsNullOrEmpty(projectFile) && projectFile.Trim().Length > 0))
            {
                return;
            }

            if (!File.Exists(projectFile))
            {
                ScadaWorkbenchManager.ShowMessage($"工程文件不存在，路径：{projectFile}");
                return;
            }

            if (!ScadaWorkbenchExtension.IsAdministrator())
            {
                ScadaWorkbenchManager.ShowMessage($"当前操作要求有管理员权限，请以管理员身份运行当前程序");
                return;
            }

            // The current project is set before the runtime starts, even if the executable turns
            // out to be missing afterwards.
            ServerHostManager.SetCurrentProject(projectFile);

            // Only the first running MELLARIARun process is killed. It gets up to 500 ms to exit
            // before a new one is started.
            var pros = Process.GetProcessesByName("MELLARIARun");
            if (pros != null && pros.Length > 0)
            {
                pros[0].Kill();
                pros[0].WaitForExit(500);
            }
            // BaseDirectory ends with a separator, so simple concatenation gives the executable
            // path in the application folder.
            var path = AppDomain.CurrentDomain.BaseDirectory + "MELLARIARun.exe";
            if (!File.Exists(path))
            {
                ScadaWorkbenchManager.ShowMessage("MELLARIARun.exe文件不存在");
                return;
            }

            Process process = new Process
            {
                StartInfo =
                {
                    FileName = path,
                    Arguments = "",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = false,
                    WorkingDirectory = Path.GetDirectoryName(path)
                }
            };
            // Exited is raised only when EnableRaisingEvents is true. The handler then disposes
            // the Process object when the runtime exits.
            process.EnableRaisingEvents = true;
            process.Exited += (s, a) => process.Dispose();

            try
            {
                process.Start();
                // Asynchronous reads are started on the redirected output and error streams. If
                // Start throws, the error is logged and the process object is disposed.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                process.Dispose();

            }
        }

        /// <summary>
        /// Returns true when the caller may go on to open or create a project. The current project
        /// is closed first if it is a different one. It returns false when the same path is already
        /// open (its view is shown instead) or when other views refuse to close.
        /// </summary>
        private bool CheckAndCloseCurrentProject(string projectPath)
        {
            if (_serverHost.Project != null)
            {
                if (_serverHost.Project.ProjectFullPath == projectPath)
                {
                    ShowProjectView();
                    return false;
                }

                if (!CloseOtherViews())
                {
                    return false;
                }

                _serverHost.CloseProject();
            }

            return true;
        }

        private void ShowProjectView()
        {
            // Always marshalled to the UI thread. The static tag and database view-model state is
            // reset before any project view is shown.
            Dispatcher.Invoke(() =>
            {
                TagDbConfigViewModel.IOTagViewOpened = false;
                TagDbConfigViewModel.TagViewOpened = false;
                TagDbConfigViewModel.DatabaseConfigViewModel = null;
                TagDbConfigViewModel.DatabaseConfig = null;
                TagDbConfigViewModel.Disposed();
                if (_serverHost.Project != null)
                {
                    // An existing project view is only brought forward. Otherwise the current
                    // project path is set, a new ProjectView is created for the loaded project and
                    // a description panel is placed in it.
                    if (ScadaWorkbenchManager.HasView(typeof(ProjectView).FullName))
                    {
                        ScadaWorkbenchManager.ShowView(null, typeof(ProjectView).FullName, null, null, false);
                    }
                    else
                    {
                        ServerHostManager.SetCurrentProject(_serverHost.Project.ProjectFullPath);
                        _projectView = new ProjectView(_serverHost.Project);
                        ScadaWorkbenchManager.ShowView(_projectView.Name, typeof(ProjectView).FullName, _projectView,
                            "Images\\Project.svg");
                        SCADADescription scadaView = new SCADADescription();
                        _projectView.DisplayInfoContent(scadaView);
                    }
                }
            });
        }

        /// <summary>
        /// Closes every workbench view except the start page. The result is false when a view
        /// refuses to close, unless directClose is passed as true.
        /// </summary>
        private bool CloseOtherViews(bool directClose = false)
        {
            return ScadaWorkbenchManager.CloseAllButThis(typeof(StartPage).FullName, directClose);
        }
        #endregion
        #region 窗口关闭逻辑

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // If any view refuses to close, the window close is cancelled and nothing is torn
            // down.
            if (!ScadaWorkbenchManager.CloseAll())
            {
                e.Cancel = true;
                return;
            }
            _startPage.ProjectRecordList.OperateProjectEvent -= ProjectRecordListOnOperateProjectEvent;
            _serverHost.Error -= ServerHostOnError;
            _serverHost.NotifyMessage -= ServerHostOnNotifyMessage;
            // Shutdown errors are logged so the window still closes. The current project path is
            // cleared afterwards in either case.
            try
            {
                _serverHost?.CloseProject();
                ServerHost.Exit();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
            }

            ServerHostManager.SetCurrentProject(string.Empty);
        }
        #endregion

        #region 标题栏按钮逻辑
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The device service is stopped before Close, which then raises the Closing handler.
            HMIDevService.Stop();
            Close();
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            if (_isNormal)
            {
                // When restored, the current position and size are saved as the restore bounds
                // before maximizing. When maximized, the saved bounds are reapplied.
                _thickness = new Thickness(Left, Top, Height, Width);
                Maximize();
            }
            else
            {
                Normal();
            }
        }

        #endregion

        #region  关于
        /// <summary>
        /// 关于
        /// </summary>
        /// <returns></returns>
        private static object About_Click(params object[] parameters)
        {
            About about = new About();
            ScadaWorkbenchManager.ShowWindow(about.CreateWindowSetting("关于赛意制造数字化互联平台"));
            return null;

        }
        #endregion

        #region  窗口样式逻辑
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // At start-up the window is set to Normal and its XAML size is saved as the restore
            // size. It is then maximized, so the app opens maximized and the first restore returns
            // to that size.
            WindowState = WindowState.Normal;
            _thickness = new Thickness(Left, Top, Height, Width);
            Maximize();
        }

        private void Normal()
        {
            // Restores the size from _thickness (Right is the height, Bottom the width) and places
            // the window relative to the working area of the screen under its top-left corner. It
            // then switches the button icon and tooltip to maximize.
            Screen screen = GetScreen();
            //放大还原的高应该填充按钮矩形的宽，宽填充矩阵的高
            Height = _thickness.Right;
            Width = _thickness.Bottom;
            //左右上顶
            Top = screen.WorkingArea.Top + _thickness.Top;
            Left = screen.WorkingArea.Left + _thickness.Left;
            _isNormal = true;
            maxbtn.Source = new Uri("/Images/Maximized.svg", UriKind.RelativeOrAbsolute);
            MaxNormolBtn.ToolTip = "最大化";
        }

        private void Maximize()
        {
            // Fills the working area without using WindowState.Maximized. The size in pixels is
            // divided by the DPI scale to get WPF units. At 1.5 scale, a 2560×1400 working area
            // becomes about 1707×933.
            Screen screen = GetScreen();
            float scaling = GetScreenScale();
            Height = screen.WorkingArea.Height / scaling;
            Width = screen.WorkingArea.Width / scaling;
            Top = screen.WorkingArea.Top;
            Left = screen.WorkingArea.Left;
            _isNormal = false;
            maxbtn.Source = new Uri("/Images/huanyuan.svg", UriKind.RelativeOrAbsolute);
            MaxNormolBtn.ToolTip = "向下还原";
        }

        /// <summary>
        /// Returns the working area of the screen that contains the window's top-left point,
        /// rounded to whole pixels.
        /// </summary>
        private Rectangle GetScreenWorkSize()
        {
            Rectangle rect = System.Windows.Forms.Screen.GetWorkingArea(
                new Point(Convert.ToInt32(Left), Convert.ToInt32(Top))
            );
            return rect;
        }

        private Rectangle GetScreenSize()
        {
            Rectangle rect = System.Windows.Forms.Screen.GetBounds(
                new Point(Convert.ToInt32(Left), Convert.ToInt32(Top))
            );
            return rect;
        }

        /// <summary>
        /// The screen is chosen by the window's top-left point, truncated to integers. A window
        /// straddling two monitors is treated as being on the monitor that holds that corner.
        /// </summary>
        private Screen GetScreen()
        {
            return System.Windows.Forms.Screen.FromPoint(new Point((int)Left, (int)Top));
        }

        /// <summary>
        /// Reads the desktop DPI and returns the horizontal value divided by 96. For example, 144
        /// dpi gives 1.5. The vertical value is read but not used.
        /// </summary>
        private float GetScreenScale()
        {
            using (System.Drawing.Graphics gs = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpiX = gs.DpiX;
                float dpiY = gs.DpiY;
                return dpiX / 96;
            }
        }

        /// <summary>
        /// If the system maximizes the window (for example by double-clicking a caption),
        /// WindowState is set back to Normal and Maximize sizes it to the working area instead.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                Maximize();

            }
        }

        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!_isNormal)
                {
                    if (!isSelected)  //右键菜单按钮没选中
                    {//当前位置到左边的距离占窗体的倍数
                        // Dragging from maximized restores the window so the cursor keeps its
                        // relative horizontal place. For example, X = 960 on a 1920-wide working
                        // area gives 0.5. With a restored width of 1000, Left = 960 − 500 + the
                        // working area's Left.
                        var position = e.GetPosition(this);
                        var scanX = position.X;
                        Rectangle rect = this.GetScreenWorkSize();
                        var screen = this.GetScreen();
                        var proportion = scanX / rect.Width;
                        Height = _thickness.Right;
                        Width = _thickness.Bottom;
                        Top = screen.WorkingArea.Top;
                        Left = scanX - proportion * Width + screen.WorkingArea.Left;
                        _isNormal = true;
                        WindowState = WindowState.Normal;
                        maxbtn.Source = new Uri("/Images/Maximized.svg", UriKind.RelativeOrAbsolute);
                        MaxNormolBtn.ToolTip = "最大化";
                    }
                }
                // DragMove runs on every left-button move, whether or not the window was resized
                // just before.
                DragMove();
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Acts as a double-click detector. A mouse-up more than 500 ms after the stored time
            // only records the new time. One within 500 ms toggles between maximized and restored.
            if ((DateTime.Now - _mouseUpTime).TotalMilliseconds > 500)
            {
                _mouseUpTime = DateTime.Now;
                return;
            }

            if (!_isNormal)
            {
                Normal();
            }
            else
            {
                Maximize();
            }
        }
        #endregion

        #region  帮助
        /// <summary>
        /// 帮助
        /// </summary>
        private static object Help_Click(params object[] parameters)
        {
            Help();
            return null;
        }

        #endregion

        #region 收集指纹
        private static object CollectFingerprint_Click(params object[] parameters)
        {
            // Looks for the fingerprint tool by process name. A running copy is brought to the
            // front. Otherwise the executable in the application folder is started with that
            // folder as its working directory, and if it is missing a message is shown.
            string exeDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string processName = "MachineFingerprintCollector";
            string exePath = System.IO.Path.Combine(exeDirectory, processName + ".exe");

            var processes = Process.GetProcessesByName(processName);
            if (processes != null && processes.Length > 0)
            {
                // 进程一定只有一个，请勿修改
                SetForegroundWindow(processes[0].MainWindowHandle);
            }
            else if (System.IO.File.Exists(exePath))
            {
                // 创建一个Process对象
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = exePath,//进程路径需要添加exe文件名 如cmd.exe。
                    WorkingDirectory = exeDirectory//如果调用cmd其默认路径为C:\Windows\System32如需更改cmd文件的路径则需要使用本路径
                };
                // 启动进程
                Process.Start(processStartInfo);
            }
            else
            {
                ScadaWorkbenchManager.ShowMessage("无法找到提取指纹工具");
            }


            return null;
        }
        #endregion

        #region  配置
        private void Set_Click(object sender, RoutedEventArgs e)
        {
            SmomSystemConfigView view = new SmomSystemConfigView();
            view.ViewModel.SettingTitle = "运行时配置";
            view.ViewModel.SettingContent = new SettingView { DataContext = view.ViewModel };
            ScadaWorkbenchManager.ShowWindow(view.CreateWindowSetting());
        }


        #endregion
        /// <summary>
        /// F1 opens help. F5 runs through the start page's run command. F8 hides the error box when
        /// it is visible, and otherwise fills and shows it when a project is open.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    Help();
                    break;
                case Key.F5:
                    this._startPage.ExecuteRunProject("F5", null);
                    break;
                case Key.F8:
                    if (this.BottomBox.Visibility ==Visibility.Visible)
                    {
                        this.BottomBox.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (_serverHost.Project != null)
                        {
                            this.CheckErrorObjectReference(true);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Tries the CHM manual first, then the MHT file. Both paths are relative to the current
        /// working directory, and a message box is shown if neither exists.
        /// </summary>
        private static void Help()
        {
            //开发文档
            string CHMPath = "Document\\UserManual.chm";           
            if (!File.Exists(CHMPath))
            {
                //用户手册
                CHMPath = "Document\\Manual.mht";
                if (!File.Exists(CHMPath))
                {
                    MessageBox.Show("帮助文档不存在");
                    return;
                }
            }
            Process.Start(CHMPath);
        }

        // 菜单
        private void CreateRightTopMenuItem()
        {
            // 设置右上角菜单
            foreach (var item in _menuList)
            {
                // Each entry becomes a CustomMenuItem bound to the entry's command, with black
                // text.
                BrushConverter bc = new BrushConverter();
                var itemValue = new CustomMenuItem
                {
                    UICommand = (IUICommand)item.Command,
                    Foreground = (Brush)bc.ConvertFromString("#000000"),
                };
                TopRightMenu.Items.Add(itemValue);
            }
        }

        private void Menu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //右键菜单点击按钮
            isSelected = true;
        }

        /// <summary>
        /// 交叉引用显示隐藏按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CrossRefBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the right panel and applies the same visibility to every child of
            // CrossRefBox, including the reference view that was added collapsed.
            this.RightBox.Visibility = (this.RightBox.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            foreach (var item in this.CrossRefBox.Children)
            {
                FrameworkElement element = item as FrameworkElement;
                element.Visibility = this.RightBox.Visibility;
            }
        }

        /// <summary>
        /// 底部设置显示按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BottomBoxButton_Click(object sender, RoutedEventArgs e)
        {
            this.BottomBox.Visibility = (this.BottomBox.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;

        }
        /// <summary>
        /// 在窗体加载的时候执行
        /// </summary>
        private void DeleteOldDir()
        {
            try
            {
                //   str1为当前系统盘路径
                string str1 = System.Environment.GetEnvironmentVariable("systemdrive") + @"\";

                // 更新备份目录
                string BackUpdate = Path.Combine(str1, "UpdateSoftwareTmp");
                // The update temp folder on the system drive is deleted recursively if it exists.
                if (Directory.Exists(BackUpdate))
                {
                    Directory.Delete(BackUpdate, true);
                }

                if (Directory.Exists(str1))
                {
                    FileInfo[] files = new DirectoryInfo(str1)?.GetFiles();
                    if (files?.Length > 0)
                    {
                        foreach (var item in files)
                        {

                            // Only files directly in the root of the system drive are checked. For
                            // example, "MELLARIA_x.dat", "TagInfo1" and "a.scfg" match. The first
                            // exception stops the loop and is only logged.
                            if (item.Name.StartsWith("MELLARIA_") || item.Name.EndsWith("scfg") || item.Name.StartsWith("TagInfo") || item.Name.StartsWith("IOLink"))
                            {
                                item.Delete();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        /// <summary>
        /// Static routed command for opening the log folder. It can always execute, and executing
        /// it calls OpenLogDir.
        /// </summary>
        public static RoutedUICommand OpenLogDirCommand = new RoutedUICommand();
        private void CommandBinding_CanExecuteOpenLogDir(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_ExecutedOpenLogDir(object sender, ExecutedRoutedEventArgs e)
        {
            OpenLogDir();
        }
        void OpenLogDir()
        {
            try
            {
                // The path comes from the local log setting in the system configuration. Messages
                // are shown for an empty or missing path. Exceptions from reading the setting or
                // starting the folder are logged.
                string LogPath = SystemConfigService.GetInstance().SystemConfig.LogConfig.LocalLogPath;
                if (string.IsNullOrEmpty(LogPath))
                {
                    ScadaWindowManager.ShowMessage($"日志路径为空！");
                }
                else if(!System.IO.Directory.Exists(LogPath))
                {
                    ScadaWindowManager.ShowMessage($"日志路径不存在！路径："+ LogPath);
                }
                Process.Start(LogPath.ToString());
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

        }

    }
}
