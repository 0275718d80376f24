/*
 * Hosts the HMI page editor as a Chromium browser inside a workbench module. Set creates the main
 * view model and the JavaScript bridge, then points the browser at the local dev server. Selecting
 * a tree node builds a load action that pushes the page's SVG into the editor. That action runs at
 * once if the browser has finished loading; otherwise FrameLoadEnd runs it later. Save and
 * TreeViewChangeSelectedItem keep HMITreeNodeViewModel.IsModify in step with what the editor has
 * sent back.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.HMI.Common;
using ZALVIRIO.SCADA.HMIConfig.Common;
using ZALVIRIO.SCADA.HMIConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Helper;

namespace ZALVIRIO.SCADA.HMIConfig.View
{
    /// <summary>
    /// HMIConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class HMIConfigView : BaseMELLARIAUserControl, IUIModule, IDisposable, IView
    {
        internal const string ModuleName = "HMIServer";
        private HMIServer _hmiServer;
        private HMIMainViewModel _hmiMainViewModel;

        public HMIMainViewModel HMIMainViewModel => _hmiMainViewModel;

        public HMITreeNodeViewModel HMITreeNodeViewModel { get; set; }
        public event EventHandler NotifySave;

        /// <summary>
        /// Id, DisplayName and ModuleName together form the key passed to
        /// ScadaWorkbenchExtension.GetModuleDataObject in every constructor and in Init.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.HMIConfig.View.HMIConfigView,ZALVIRIO.SCADA.HMIConfig.dll";

        public string DisplayName { get; set; } = "画面";

        /// <summary>
        /// Outside the SMOM environment the view is only initialized; no server is loaded and the
        /// browser gets no address.
        /// </summary>
        public HMIConfigView()
        {
            Name = DisplayName;
            InitializeComponent();
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // In this environment the module data comes back as a pair: Item1 is handed to Set
                // and Item2 is the project record the view is registered under.
                var hmiItem = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName) as Tuple<object, ProjectRecord>;
                if (hmiItem != null)
                {
                    Set(hmiItem.Item1);
                    ScadaWorkbenchManager.AddExistedView(DisplayName, Id, this, null, hmiItem.Item2);
                }
            }
        }
        /// <summary>
        /// 运行角色，启动面板，不需要在远程加载，直接从运行态获取
        /// </summary>
        /// <param name="projectPath"></param>
        public HMIConfigView(string projectPath)
        {
            Name = DisplayName;
            InitializeComponent();
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // Unlike the parameterless constructor, the returned object goes straight to Set,
                // and the view is not registered with AddExistedView.
                var hmiItem = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, projectPath);
                if (hmiItem != null)
                {
                    Set(hmiItem);
                }
            }
        }

        /// <summary>
        /// Loads the module with the given parameters and does not check the SMOM environment
        /// first.
        /// </summary>
        public void Init(object[] paramers)
        {
            var hmiItem = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (hmiItem != null)
                Set(hmiItem);
        }
        /// <summary>
        /// Turns on the developer keys in chromiumWebBrowser_KeyDown; it becomes true only when the
        /// ShowDevTools app setting is exactly "true".
        /// </summary>
        private bool _enableDebugInBrower = false;
        /// <summary>
        /// The loading animation is shown on entry and hidden in the finally block, so it is hidden
        /// on every path, including the early return when obj is not an HMIServer.
        /// </summary>
        private void Set(object obj)
        {
            this.AnimationConfig.Show();
            this.AnimationConfig.MsgContent = "正在加载中...";
            //有配置时才打开
            if (System.Configuration.ConfigurationManager.AppSettings.Get("ShowDevTools") == "true")
            {
                _enableDebugInBrower = true;
                Logger.Debug("启动[HMI开发时]调试功能");
            }
            Logger.Info($"hmi dev server: localhost:{HMIDevService.Port}");
            try
            {
                _hmiServer = obj as HMIServer;
                if (_hmiServer == null)
                    return;
                _hmiMainViewModel = new HMIMainViewModel(_hmiServer);

                // Everything that touches WPF controls or the browser runs through
                // Dispatcher.Invoke, because Set can be called from a thread other than the UI
                // thread.
                this.Dispatcher.Invoke(() =>
                {
                    //relayCommand绑定命令需要用到DataContext
                    this.DataContext = _hmiMainViewModel;
                    string projectName = ((IBaseObject)ServerHostManager.GetServerHost().Project).Name;
                    _htmlBridge = new HtmlBridge(this, this.chromiumWebBrowser);
                    this.chromiumWebBrowser.MenuHandler = new NullMenuHandler();
                    //JS调用c#
                    this.chromiumWebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
                    this.chromiumWebBrowser.JavascriptObjectRepository.Register("htmlBridge", _htmlBridge, false);

                    var url = HMIDevService.Port.ToString();
                    var debugPort = System.Configuration.ConfigurationManager.AppSettings.Get("HMI-DebugPort");
                    if (!string.IsNullOrWhiteSpace(debugPort))
                        url = debugPort;
                    var httpUrl = $"http://localhost:{url}/dev/?p={projectName}&login=false";
                    this.chromiumWebBrowser.Address = new Uri(httpUrl).AbsoluteUri;
                });
            }
            catch (Exception ex)
            {
                ScadaWorkbenchManager.ShowException(ex);
                Logger.Error(ex.ToString());
            }
            finally
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.AnimationConfig.Hide();
                });
            }
        }

        /// <summary>
        /// Returns whatever ProjectHelper.AddProject reports for the given project name.
        /// </summary>
        public bool CheckProjectName(string projectName)
        {
            //1.保存当前项目名
            return HMI.Common.ProjectHelper.AddProject(projectName);
        }

        /// <summary>
        /// Runs asynchronously on the UI thread. Before switching, the outgoing page's edited SVG
        /// is read back from the editor, so unsaved changes stay in memory on that node.
        /// </summary>
        public void TreeViewChangeSelectedItem(object obj)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (HMITreeNodeViewModel != null && HMITreeNodeViewModel.IsModify)
                {
                    this.HMITreeNodeViewModel.SvgContent = this._htmlBridge.MELLARIACallJs.GetContent();
                }
                if (obj is HMITreeNodeViewModel newNode)
                {
                    //修改了树
                    this.HMITreeNodeViewModel = newNode;
                    this.chromiumWebBrowser.Visibility = Visibility.Visible;
                    // The set gathers every page opened in this session;
                    // HMIMainViewModel.SaveModel writes those that hold in-memory SvgContent.
                    this._hmiMainViewModel.HMITreeNodeViewModels.Add(this.HMITreeNodeViewModel);
                    var path = (HMITreeNodeViewModel.Model as HMIFile).FullPath;
                    // The content source is chosen in this order: unsaved SvgContent held on the
                    // node, then the file on disk, then null for a page with no file yet.
                    _loadAction = () =>
                        {
                            string content = null;
                            //修改保存
                            if (newNode.SvgContent != null)
                                content = newNode.SvgContent;
                            else if (File.Exists(path))
                                content = File.ReadAllText(path);
                            // The editor calls are marshalled back to the UI thread, because the
                            // action can also run from FrameLoadEnd, which CefSharp raises outside
                            // the WPF UI thread.
                            Dispatcher.BeginInvoke((Action)(() =>
                             {
                                 _htmlBridge?.MELLARIACallJs.SetDocInfo(JsonConvert.SerializeObject(new DocInfoObj()
                                 {
                                     FileFullName = path,
                                     Container = "MELLARIADevelop"
                                 }));
                                 _htmlBridge?.MELLARIACallJs.SetContent(content, newNode.Name, newNode.FullName);
                             }));
                        };
                    // Before the first frame load the action is only stored, and
                    // chromiumWebBrowser_FrameLoadEnd runs it later.
                    if (_WebBrowserLoadCompleted)
                    {
                        _loadAction.Invoke();
                        _loadAction = null;
                    }
                }
                else if (obj is HMITreeNodeGroupViewModel groupNode)
                {
                    // Selecting a folder or any other node clears the current page, so Save and
                    // the next selection do not read content back from the editor.
                    HMITreeNodeViewModel = null;
                    var isRootGroup = groupNode.GetViewsPath() == "Views";
                }
                else
                {
                    HMITreeNodeViewModel = null;
                }

            }));
        }
        /// <summary>
        /// Closes the developer tools and then force-closes the underlying browser.
        /// </summary>
        public void Close()
        {
            this.chromiumWebBrowser.CloseDevTools();
            this.chromiumWebBrowser.GetBrowser().CloseBrowser(true);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Asks the editor to save all its content, and only when the current page is marked
        /// modified; the flag is then cleared on the UI thread.
        /// </summary>
        public void Save()
        {
            if (this.HMITreeNodeViewModel?.IsModify == true)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    this._htmlBridge.MELLARIACallJs.NotifySaveAll();
                    this.HMITreeNodeViewModel.IsModify = false;
                }));
            }
        }

        private void BaseMELLARIAUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private HtmlBridge _htmlBridge;
        /// <summary>
        /// Holds at most one pending load; a newer selection made before the browser finishes
        /// loading replaces the older one.
        /// </summary>
        private System.Action _loadAction;
        /// <summary>
        /// browser完成加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chromiumWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // The flag is never reset, so after the first frame load every later selection loads
            // at once.
            _WebBrowserLoadCompleted = true;
            this._loadAction?.Invoke();
            _loadAction = null;
        }
        private bool _WebBrowserLoadCompleted = false;
        /// <summary>
        /// Does nothing unless the ShowDevTools setting was "true" when Set ran.
        /// </summary>
        private void chromiumWebBrowser_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_enableDebugInBrower)
                return;
            if (e.KeyStates == Keyboard.GetKeyStates(Key.F12))
            {
                this.chromiumWebBrowser.ShowDevTools();
                e.Handled = true;
            }
            else if (e.KeyStates == Keyboard.GetKeyStates(Key.F8))
            {
                // F8 is marked handled, so it does not reach the browser.
                e.Handled = true;
            }
            else if (e.KeyStates == Keyboard.GetKeyStates(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.chromiumWebBrowser.ViewSource();
                e.Handled = true;
            }
        }
    }
    /// <summary>
    /// Suppresses the browser's right-click menu.
    /// </summary>
    public class NullMenuHandler : IContextMenuHandler
    {
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing the model leaves an empty menu, and RunContextMenu returns false, so
            // default handling shows nothing.
            model.Clear();
        }

        public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }
    }
}
