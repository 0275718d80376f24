/*
 * A WPF control that lets a user browse an OPC UA server and pick a node as an IO tag's register.
 * Init shows a progress popup, connects with the device's OPC UA settings in one of three login
 * modes, and reports failure through ErrorMessage. CreateWindowSetting must run after Init,
 * because it closes the popup that Init creates and builds the browser view model on the connected
 * client. Selecting a tree node stores its path in _selectString, and a background thread polls
 * that field every 100 ms, starting a task that reads node attributes and rebuilds the attribute
 * grid through the dispatcher. Confirm writes the chosen node id and read/write mode back to the
 * tag view model; confirm, cancel and the view model's close request each disconnect the client
 * and raise NotifyClose.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IO.OPCUA;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IO.OPCUAConfig.View;
using ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls.ProgressBars;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig
{
    /// <summary>
    /// Interaction logic for OpcUaServerBrowser.xaml
    /// </summary>
    public partial class OpcUaServerBrowser : UserControl, IRegisterBrowser, INotifyClose
    {
        /// <summary>
        /// Loop flag for the SetView thread, where true means stop. It starts true, and SelectItem
        /// clears it just before starting the thread.
        /// </summary>
        public bool StopThread { get; set; } = true;
        /// <summary>
        /// The polling thread. A null value means none is running, so the next SelectItem creates
        /// one; every close path sets this back to null.
        /// </summary>
        private Thread _gridSourceThread;
        /// <summary>
        /// Holds the register passed to Init, is passed to NodesAttribute to preselect the matching
        /// row, and is replaced by the chosen node id on confirm.
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// Access level copied from the view model on confirm: "ReadOnly" maps to R, "WriteOnly" to
        /// W, and any other non-empty value to RW.
        /// </summary>
        public string AccessLeveL { get; set; }
        /// <summary>
        /// Set when Init returns false because the device config is missing or an exception was
        /// thrown.
        /// </summary>
        public string ErrorMessage { get; set; }
        public event EventHandler<DialogResultEventArgs> NotifyClose;
        /// <summary>
        /// The last path handed to a grid load; SetView compares it with _selectString so an
        /// unchanged selection is not read again.
        /// </summary>
        private string _cacheNodeid = string.Empty;
        /// <summary>
        /// Written on the UI thread by SelectItem, and read by SetView and the SetGridView tasks on
        /// other threads.
        /// </summary>
        private string _selectString = string.Empty; // 要选择的节点字符串
        private IOTagViewModel _ioTagViewModel;
        /// <summary>
        /// A single client shared by the connection in Init, the browser view model, and
        /// SetGridView, which reads its session namespace table.
        /// </summary>
        private OpcUaClient _client = new OpcUaClient();
        private OpcUaBrowserViewModel _opcUaBrowserViewModel;
        private OpcUAConfig _opcUaConfig; // Opc连接配置结构体
        private ProgressBarAnimation _progressBarAnimation; // 连接服务器弹窗

        public OpcUaServerBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true on success, and also when iOTagViewModel is null, because then no
        /// connection is attempted. The finally block closes the popup on every path, including the
        /// early returns.
        /// </summary>
        public bool Init(IOTagViewModel iOTagViewModel, string regiter)
        {
            // 创建进度条，显示提示信息
            try
            {
                _progressBarAnimation = new ProgressBarAnimation();
                _progressBarAnimation.ChangeShowMsg("正在浏览服务器");
                _progressBarAnimation.Show();
                // 如果已有选择的寄存器，将其添加到窗口中
                Result = regiter;
                if (iOTagViewModel != null)
                {
                    // 依照传入的IOTag设备云端连接Device
                    _ioTagViewModel = iOTagViewModel;
                    // A device that is not an OpcUaDevice gives null here and fails with the
                    // load-error message.
                    var opcDeviceViewmodel = _ioTagViewModel.IOTagListViewModel.Device as OpcUaDevice;
                    if (opcDeviceViewmodel?.ProtocolConfig == null)
                    {
                        ErrorMessage = "设备驱动信息未能成功加载!";
                        return false;
                    }
                    _opcUaConfig = opcDeviceViewmodel.ProtocolConfig as OpcUAConfig;
                    // 从设备配置信息建立连接
                    ConnectOpcUaServer();
                    // 创建属性显示画面
                    NodesAttribute nodesAttribute = new NodesAttribute();
                    // The empty placeholder is added before the connection check, so the attribute
                    // area holds a blank control even when connecting fails.
                    NodesGroup.Children.Add(nodesAttribute);
                    // ConnectOpcUaServer catches its own exceptions and shows them in a message
                    // box, so success can only be seen through Connected.
                    if (!_client.Connected)
                    {
                        return false;
                    }
                }
            }
            catch (Exception error)
            {
                ErrorMessage = error.Message;
                return false;
            }
            finally
            {
                _progressBarAnimation.Close();
            }

            return true;
        }

        /// <summary>
        /// 连接OpcUaServer
        /// </summary>
        private void ConnectOpcUaServer()
        {
            // 匿名连接
            if (_opcUaConfig.LoginMode == LoginMode.Unidentified)
            {
                // Each mode sets UserIdentity and then connects to UAUrl. On failure it
                // disconnects and shows the full exception text, which leaves Connected false for
                // Init. A LoginMode other than these three does nothing.
                try
                {
                    _client.UserIdentity = new Opc.Ua.UserIdentity(new Opc.Ua.AnonymousIdentityToken());
                    _client.ConnectServer(_opcUaConfig.UAUrl);
                }
                catch (Exception exception)
                {
                    _client?.Disconnect();
                    MessageBox.Show(Application.Current.MainWindow, exception.ToString());
                }
            }
            // 用户名连接
            else if (_opcUaConfig.LoginMode == LoginMode.Username)
            {
                try
                {
                    // User name and password are read as plain strings from the device config.
                    _client.UserIdentity = new Opc.Ua.UserIdentity(_opcUaConfig.UserName, _opcUaConfig.Password);
                    _client.ConnectServer(_opcUaConfig.UAUrl);
                }
                catch (Exception exception)
                {
                    _client?.Disconnect();
                    MessageBox.Show(Application.Current.MainWindow, exception.ToString());
                }
            }
            // 证书连接,证书和秘钥必须要吻合
            else if (_opcUaConfig.LoginMode == LoginMode.Certificate)
            {
                try
                {
                    // Loads the certificate file with its key password into the machine key store.
                    // Only this mode also applies UseSecurity; the other modes keep the client's
                    // current setting.
                    var certificate = new X509Certificate2(_opcUaConfig.CertPath, _opcUaConfig.CertKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                    _client.UserIdentity = new Opc.Ua.UserIdentity(certificate);
                    _client.UseSecurity = _opcUaConfig.UseSecurity;
                    _client.ConnectServer(_opcUaConfig.UAUrl);
                }
                catch (Exception exception)
                {
                    _client?.Disconnect();
                    MessageBox.Show(Application.Current.MainWindow, exception.ToString());
                }
            }
        }

        /// <summary>
        /// NodeId and AccessLeveL come from the shared view model, which NodesAttribute fills on
        /// row focus or double-click. When no node was chosen, Register is left unchanged, but the
        /// dialog still closes with a true result.
        /// </summary>
        private void Button_Comfirm(object sender, RoutedEventArgs e)
        {
            Result = _opcUaBrowserViewModel?.NodeId;
            AccessLeveL = _opcUaBrowserViewModel?.AccessLeveL;
            if (!(string.IsNullOrEmpty(Result)))
            {
                _ioTagViewModel.Register = Result;
                if (!(string.IsNullOrEmpty(AccessLeveL)))
                {
                    if (AccessLeveL == "ReadOnly")
                    {
                        _ioTagViewModel.ChangeSelectableRWMode("R");
                    }
                    else if (AccessLeveL == "WriteOnly")
                    {
                        _ioTagViewModel.ChangeSelectableRWMode("W");
                    }
                    else
                    {
                        _ioTagViewModel.ChangeSelectableRWMode("RW");
                    }
                }

            }


            // Clearing the thread reference together with the stop flag means the loop exits on
            // its next check, and a later SelectItem would start a fresh thread.
            _client?.Disconnect();
            StopThread = true;
            _gridSourceThread = null;
            NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
        }

        /// <summary>
        /// Same teardown as confirm, but with a false result, so the tag's Register is never
        /// touched.
        /// </summary>
        private void Button_Cancle(object sender, RoutedEventArgs e)
        {
            StopThread = true;
            _gridSourceThread = null;
            _client?.Disconnect();
            NotifyClose?.Invoke(this, new DialogResultEventArgs(false));
        }
        
        /// <summary>
        /// 窗口关闭方法
        /// </summary>
        private void CloseWidow()
        {
            // Bound to the view model's closeMainWindow. After tearing down, it simulates a click
            // on the confirm button so that Button_Comfirm saves the selection; that handler
            // repeats the disconnect and stop steps.
            _client?.Disconnect();
            StopThread = true;
            _gridSourceThread = null;
            comfirm.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }


        /// <summary>
        /// Tree selection-changed handler; a selection that is not a TreeNodeViewModel becomes null
        /// and is ignored.
        /// </summary>
        private void MouseClick(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = NodeIdGroups.SelectedItem as TreeNodeViewModel;
            SelectItem(item);
        }

        private void SelectItem(TreeNodeViewModel treeViewSelectedItem)
        {
            if (treeViewSelectedItem != null)
            {
                // 保存要选择的TreeNode节点，然后异步加载，以免影响绑定node卡顿
                _selectString = treeViewSelectedItem.GetFullPathNameToRoot();
                // An empty path keeps the previous selection in place.
                if (string.IsNullOrEmpty(_selectString))
                {
                    return;
                }
                // 如果当前没有SetView线程，创建SetView线程
                if (_gridSourceThread == null)
                {
                    // Only one polling thread exists. Later selections just overwrite
                    // _selectString, which the running thread picks up. IsBackground keeps the
                    // thread from holding the process open.
                    StopThread = false;
                    _gridSourceThread = new Thread(SetView) { IsBackground = true };
                    _gridSourceThread.Start();
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// 异步加载grid表格
        /// </summary>
        private void SetView()
        {
            // Example: the user clicks A, so the thread sees A differ from the empty cache, starts
            // a load and caches A. The user then clicks B, and the next tick loads B. If A's read
            // finishes after that, the staleness check in SetGridView drops it.
            while (!StopThread)
            {
                try
                {
                    // Snapshots the shared field once, so the comparison and the cache update use
                    // the same value.
                    string nowStr = _selectString;
                    if (_cacheNodeid == nowStr)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    // The read runs on its own task, so polling continues while a slow server read
                    // is in progress.
                    Task.Factory.StartNew(() => { SetGridView(_selectString); });
                    _cacheNodeid = nowStr;
                    Thread.Sleep(100);
                }
                catch (Exception exception)
                {
                    // Any exception ends polling and shows the failure in the attribute area; the
                    // next selection restarts the thread.
                    SetMessageTexblock("节点属性加载失败!请检查服务器配置!", this.NodesGroup);
                    StopThread = true;
                    _gridSourceThread = null;
                    Logger.Info(exception.Message);
                }
            }
        }

        /// <summary>
        /// 加载一批DataValue并显示
        /// </summary>
        /// <param name="nodeId"></param>
        private void SetGridView(string nodeId)
        { 
            DataValue[] GridSource;
            string nowStr = nodeId;
            // Paths missing from NodeAndAdress are skipped, leaving the grid as it is.
            if (_opcUaBrowserViewModel.NodeAndAdress.ContainsKey(nowStr))
            {
                SetMessageTexblock("加载属性中......", this.NodesGroup);
                GridSource = null;
                List<NodeId> nodeIds = new List<NodeId>();
                try
                {
                    ReferenceDescriptionCollection referenceDescriptionCollection = _opcUaBrowserViewModel.GetReferenceDescriptionCollection(_opcUaBrowserViewModel.NodeAndAdress[nowStr]);
                    // When the node has references, the attributes of each referenced node are
                    // read. When it has none, the node itself is read, so a leaf shows its own
                    // row.
                    if (referenceDescriptionCollection?.Count != 0)
                    {
                        foreach (var item_ in referenceDescriptionCollection)
                        {
                            // Expanded ids are resolved to plain NodeIds using the session's
                            // namespace table.
                            var item = ExpandedNodeId.ToNodeId(item_.NodeId, _client.Session.NamespaceUris);
                            nodeIds.Add(item);
                        }


                        GridSource = _opcUaBrowserViewModel.ReadOneNodeFiveAttributes(nodeIds);
                    }
                    else
                    {
                        nodeIds.Add(_opcUaBrowserViewModel.NodeAndAdress[nowStr]);
                        GridSource = _opcUaBrowserViewModel.ReadOneNodeFiveAttributes(nodeIds);
                    }


                    // Compares against the live selection, so that a slow read for an old node
                    // cannot overwrite the grid of a newer one.
                    if (nowStr != _selectString)
                    {
                        //如果选择的Node节点与当前的node节点不符则忽略
                        return;
                    }

                    // 由于非主线程无法修改窗口控件，因此需要调用dispatcher，交由主线程来完成这项工作
                    Application.Current.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                this.NodesGroup.Children.Clear();
                                // Result is passed as the address, so the row matching the current
                                // register is preselected.
                                NodesAttribute nodesAttribute = new NodesAttribute(GridSource, _opcUaBrowserViewModel, Result, nowStr);
                                this.NodesGroup.Children.Add(nodesAttribute);
                            }
                        )
                    );
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception.Message);
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous: the calling worker waits until the UI thread has
        /// replaced the grid content with the centered message.
        /// </summary>
        private void SetMessageTexblock(string message, Grid grid)
        {
            // 由于非主线程无法修改窗口控件，因此需要调用dispatcher，交由主线程来完成这项工作
            Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        grid.Children.Clear();
                        var textBlock = new TextBlock()
                        {
                            Text = message,
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center
                        };
                        grid.Children.Add(textBlock);
                    }
                )
            );
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            // Builds the browser view model from the already-connected client. DataContext and the
            // close hook are bound only when nodes were found; otherwise the window opens unbound,
            // and the popup was already closed by Init.
            _opcUaBrowserViewModel = new OpcUaBrowserViewModel(_client);
            // 连接成功之后关闭进度条
            if (_opcUaBrowserViewModel.NodeAndAdress.Count != 0)
            {
                
                // 绑定窗口关闭事件
                _opcUaBrowserViewModel.closeMainWindow += CloseWidow;
                DataContext = (object)_opcUaBrowserViewModel;
                _progressBarAnimation.Close();
            }
          
            return new MellariaWindowSetting()
            {
                // CenterScreen 指定窗体从屏幕中心开始
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Title = "OpcUa服务浏览器",
                Height = 600,
                MinWidth = 800,
                Content = this
            };
        }

        private void NodeIdGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
