using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;

using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Common.Log;
using System.Windows.Media.Animation;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.SuperSocket.Client;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.SuperSocket;
using System.Threading;

namespace ZALVIRIO.SCADA.GatewayConfig
{
    /// <summary>
    /// GatewaySartPageView.xaml 的交互逻辑
    /// </summary>
    public partial class GatewaySartPageView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// Shared with the auto views and the background threads; search results, network cards and
        /// the selected node are all read from and written to it.
        /// </summary>
        readonly GatewayManageViewModel _viewModel = null;
        /// <summary>
        /// Kept as a field so the refresh handler can rebind its "SelectedNet" list after the
        /// network cards are reloaded.
        /// </summary>
        UICommon.AutoUI.AutoView view1 = null;
        /// <summary>
        /// Project location passed unchanged to the download helper on each deploy.
        /// </summary>
        string _path = null;
        /// <summary>
        /// Holds the engine from the most recent deploy; it is disposed before being replaced and
        /// again in Close.
        /// </summary>
        private ITransferEngine _engine = null;
        /// <summary>
        /// The view model becomes the DataContext before Init runs, so the auto views and XAML
        /// bindings see the same instance.
        /// </summary>
        public GatewaySartPageView(GatewayManageViewModel gateWayViewModel, string path)
        {
            InitializeComponent();
            _viewModel = gateWayViewModel;
            this._path = path;
            this.DataContext = _viewModel;
            Init();
        }

        /// <summary>
        /// Builds four AutoView panels over the view model's properties and places each in its own
        /// XAML grid.
        /// </summary>
        private void Init()
        {
            view1 = new UICommon.AutoUI.AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical,
                    "FinderType", "SelectedNet");
            // Fills the finder-type and network-card selectors from dictionaries, using Key as the
            // stored value and Value as the displayed text.
            view1.SetDataContext("FinderType", _viewModel.FindTypeDic, "Key", "Value");
            view1.SetDataContext("SelectedNet", _viewModel.NetCards, "Key", "Value");

            UICommon.AutoUI.AutoView view2 = new UICommon.AutoUI.AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical,
                   "Port", "StartIP", "EndIP");

            // The range inputs are enabled only while the view model's IsScan is true, so they are
            // only editable in scanning mode.
            view2.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsScan") { Source = _viewModel });
            grid_Search.Children.Add(view1);
            grid_IP.Children.Add(view2);

            UICommon.AutoUI.AutoView autoCustomIP = new UICommon.AutoUI.AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical,"CustomIP");
            grid_CustomIp.Children.Add(autoCustomIP);

            UICommon.AutoUI.AutoView autoCustomPort = new UICommon.AutoUI.AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical, "CustomPort");
            grid_CustomPort.Children.Add(autoCustomPort);
        }

        private void UploadProject_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DownloadProject_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Shows the busy animation and hides it again on every exit path, including the early
        /// returns.
        /// </summary>
        private void Btn_Deploy_Click(object sender, RoutedEventArgs e)
        {
            AnimationConfig.Show();
            IGatewayChannel channel = null;
            GatewayRunStateInfo info = null;
            string targetIP = string.Empty;
            // Tab index 1 is the custom-address tab; any other index deploys to the node selected
            // from the search results.
            if (Tab.SelectedIndex == 1)
            {
                targetIP = _viewModel.CustomIP;
                string targetIP_Port = string.Format("{0}:{1}", _viewModel.CustomIP, _viewModel.CustomPort);
                // Checks reachability with a short-lived connection first, so an unreachable
                // address ends here with a message instead of going on to the channel.
                bool blState = CheckGatewayAvailable(_viewModel.CustomIP, _viewModel.CustomPort);
                if (!blState)
                {
                    AnimationConfig.Hide();
                    return;
                }
                channel = new GatewaySocketChannel(_viewModel.CustomIP, _viewModel.CustomPort);
            }
            else
            {
                if (_viewModel.SelectedNetViewModel == null)
                {
                    ScadaWorkbenchManager.ShowMessage("请选择对应的服务节点！", null);
                    AnimationConfig.Hide();
                    return;
                }
                targetIP = _viewModel.SelectedNetViewModel.IP.Split(':')[0];
                // Reuses the channel owned by the selected node's view model, so this method does
                // not dispose it.
                channel = _viewModel.SelectedNetViewModel.Channel;
            }

            // If the remote reports it is running, the user must confirm; declining cancels the
            // deploy. A null state counts as not running.
            info = channel.GetGateWayStateInfo();
            if (info != null && info.IsRunning == true &&
                    !ScadaWorkbenchManager.AskQuestion("远端正在运行中，是否部署", "提示"))
            {
                AnimationConfig.Hide();
                return;
            }
            // Only one transfer engine exists at a time; the previous deploy's engine is released
            // before a new one is created.
            if (_engine != null)
            {
                _engine.Dispose();
            }
            _engine = TransferEngineFactory.CreateTransferEngine();

            string msg = null;
            // Any failure text comes back through msg; it is logged as a warning and shown once
            // the animation is hidden.
            DownloadProFileTransferHelper.StartDownloadPro(this, _engine, channel, targetIP, _path, out msg, null);

            // The custom-address channel was created in this method, so it is disposed here after
            // the transfer.
            if (Tab.SelectedIndex == 1)
            {
                channel.Dispose();
            }
            AnimationConfig.Hide();
            if (!string.IsNullOrEmpty(msg))
            {
                Logger.Warn(msg);
                ScadaWorkbenchManager.ShowMessage(msg, null);
            }
        }

        /// <summary>
        /// 自定義IP检查
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool CheckGatewayAvailable(string ip,int port)
        {
            // Returns true only if Connect succeeds; a refused connection and a thrown exception
            // both show a message and return false.
            bool state = false;
            SocketClient sClient = null;
            try
            {
                SocketClientConfig config = new SocketClientConfig() { Ip = ip, Port = port };
                sClient = new SocketClient(config);
                if (sClient.Connect())
                {
                    state = true;
                }
                else
                {
                    ScadaWorkbenchManager.ShowMessage("连接服务节点失败", "提示");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowMessage("连接服务节点发生异常", "提示");
            }
            // The client is disconnected whatever the outcome, so the check never leaves a
            // connection open.
            if (sClient != null)
            {
                sClient.DisConnect();
            }

            return state;
        }

        private void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // 给DataGrid控件加行号
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// Reloads the local IPv4 addresses on a background thread and rebinds the network-card
        /// selector on the UI thread.
        /// </summary>
        private void btn_reflash_Click(object sender, RoutedEventArgs e)
        {
            AnimationConfig.MsgContent = "正在搜索... ...";
            AnimationConfig.Show();

            Thread thread = new Thread(new ThreadStart(() =>
            {
                string selectedNet = _viewModel.SelectedNet;
                // Each address is both key and display text; an "All" entry is added only when at
                // least one address was found.
                Dictionary<string, string> source = new Dictionary<string, string>();
                var items = GatewayHelper.GetAllNetworkCardIP();
                foreach (var t in items)
                {
                    source.Add(t, t);
                }
                if (items != null && items != null && items.Count > 0)
                {
                    source.Add("All", "All");
                }
                _viewModel.NetCards = source;
                // Restores the previous selection only if that address is still present after the
                // reload.
                if (source.Count > 0 && selectedNet != null && source.ContainsKey(selectedNet))
                {
                    _viewModel.SelectedNet = selectedNet;
                }
                Dispatcher.Invoke(() =>
                {
                    view1.SetDataContext("SelectedNet", _viewModel.NetCards, "Key", "Value");
                    AnimationConfig.Hide();
                });
            }));
            thread.Start();
        }


        /// <summary>
        /// Nothing happens without a selected network. The local address list is read here on the
        /// UI thread, before the worker thread starts.
        /// </summary>
        private void Btn_search_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedNet == null) return;
            var networks = GatewayHelper.GetAllNetworkCardIP();
            AnimationConfig.MsgContent = "正在搜索... ...";
            AnimationConfig.Show();
            btn_search.IsEnabled = false;
            new UICommon.Controls.ProgressBars.ProgressBarCore().ShowValue("正在搜索……");
            // Clears previous results so the list only shows replies from this search.
            _viewModel.ClearGateway();
            if (_viewModel.FinderType == "Broadcast")
            {
                try
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        string selectedNet = _viewModel.SelectedNet;
                        // "All" sends one broadcast from each local address in turn; otherwise the
                        // selected address is used as the source.
                        if (selectedNet == "All" && networks != null && networks.Count > 0)
                        {
                            foreach (string network in networks)
                            {
                                SearchNetBroadcast(network);
                            }
                        }
                        else
                        {
                            SearchNetBroadcast(selectedNet);
                        }
                        Dispatcher.Invoke(() =>
                        {
                            AnimationConfig.Hide();
                            btn_search.IsEnabled = true;
                        });
                    }));
                    thread.Start();
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowMessage(ex.Message, null);
                }
            }
            else
            {
                try
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        if (_viewModel.SelectedNet == "All" && networks != null && networks.Count > 0)
                        {
                            foreach (string network in networks)
                            {
                                string[] ipa = network.Split('.');
                                ipa[3] = "0"; string ipb = string.Join(".", ipa);
                                ipa[3] = "255"; string ipc = string.Join(".", ipa);
                                SearchNetScanning(network, ipb, ipc);
                            }
                        }
                        else
                        {
                            // A single network uses the user's StartIP and EndIP range, which
                            // SearchNetScanning validates.
                            SearchNetScanning(_viewModel.SelectedNet, _viewModel.StartIP, _viewModel.EndIP);
                        }
                        Dispatcher.Invoke(() =>
                        {
                            ScadaWorkbenchManager.ShowMessage("搜索完成", null);
                            AnimationConfig.Hide();
                            btn_search.IsEnabled = true;
                        });
                    }));
                    thread.Start();
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowMessage(ex.Message, null);
                }
            }
        }

        /// <summary>
        /// Binding to the chosen local address makes the broadcast leave through that interface.
        /// The broadcast goes to port 7668, while scanning uses the view model's Port.
        /// </summary>
        private void SearchNetBroadcast(string selectedNet)
        {
            try
            {
                Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udpSocket.Bind(new IPEndPoint(IPAddress.Parse(selectedNet), 0));
                IPEndPoint point = new IPEndPoint(IPAddress.Broadcast, 7668);
                udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                udpSocket.SendTo(System.Text.Encoding.ASCII.GetBytes("Who is SMCD gateway\r\n"), point);
                udpSocket.ReceiveTimeout = 3000;
                try
                {
                    // Collects replies until FindeGateway returns null. An exception also ends the
                    // loop and is swallowed, so a search with no replies ends quietly.
                    while (true)
                    {
                        var item = _viewModel.FindeGateway(udpSocket, 500);
                        if (item == null)
                        {
                            break;
                        }
                        else
                        {
                            lock (_viewModel.Children)
                            {
                                // AddGateway runs on the UI thread because the gateway list is
                                // bound to the view.
                                Dispatcher.Invoke(() =>
                                {
                                    _viewModel.AddGateway(item);
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                udpSocket.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on a worker thread. Each invalid input shows a message and re-enables the search
        /// button through the Dispatcher, then returns without sending anything.
        /// </summary>
        private void SearchNetScanning(string selectedNet, string StartIP, string EndIP)
        {
            IPAddress localIP;
            if (!IPAddress.TryParse(selectedNet, out localIP))
            {
                Dispatcher.Invoke(new Action(() => { ScadaWorkbenchManager.ShowMessage("请选择网卡", null); }));
                Dispatcher.Invoke(new Action(() => { btn_search.IsEnabled = true; }));
                return;
            }
            IPAddress startIP;
            if (!IPAddress.TryParse(StartIP, out startIP))
            {
                Dispatcher.Invoke(new Action(() => { ScadaWorkbenchManager.ShowMessage("请输入正确的开始IP", null); }));
                Dispatcher.Invoke(new Action(() => { btn_search.IsEnabled = true; }));
                return;
            }
            IPAddress endIP;
            if (!IPAddress.TryParse(EndIP, out endIP))
            {
                Dispatcher.Invoke(new Action(() => { ScadaWorkbenchManager.ShowMessage("请输入正确的结束IP", null); }));
                Dispatcher.Invoke(new Action(() => { btn_search.IsEnabled = true; }));
                return;
            }

            try
            {
                var sendMsg = System.Text.Encoding.ASCII.GetBytes("Who is SMCD gateway\r\n");
                // Parallel.For's upper bound is exclusive, hence the +1 so EndIP is probed too. If
                // the start is above the end, no probes are sent.
                Parallel.For((long)IpToInt(startIP), (long)IpToInt(endIP) + 1, i =>
                 {
                     Socket socket = null;
                     try
                     {
                         // Each address gets its own socket bound to the chosen local address, so
                         // replies from one probe are read only by that probe's iteration.
                         socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                      ProtocolType.Udp);
                         socket.Bind(new IPEndPoint(localIP, 0));
                         IPEndPoint point = new IPEndPoint(UintToIp((uint)i), _viewModel.Port);
                         socket.SendTo(sendMsg, point);
                         // The short 50 ms receive timeout limits how long each parallel probe
                         // waits for a reply.
                         socket.ReceiveTimeout = 50;
                         var item = _viewModel.FindeGateway(socket, 500);
                         if (item != null)
                         {
                             lock (_viewModel.Children)
                             {
                                 Dispatcher.Invoke(() =>
                                 {
                                     _viewModel.AddGateway(item);
                                 });
                             }
                         }
                     }
                     catch (Exception ex)
                     {
                         // A failed probe is only logged, so one unreachable address does not stop
                         // the sweep.
                         Logger.Exception(ex);
                     }
                     finally
                     {
                         if (socket != null)
                         {
                             socket.Close();
                         }
                     }
                 });
                // Waits a further three seconds after the parallel loop before re-enabling the
                // search button.
                Thread.Sleep(3000);
                Dispatcher.Invoke(new Action(() => { btn_search.IsEnabled = true; }));
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
            }
        }

        /// <summary>
        /// IP地址转整形。
        /// </summary>
        /// <param name="ip">IP地址。</param>
        /// <returns>整形数据。</returns>
        private uint IpToInt(IPAddress ip)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(ip.Address).Take(4).Reverse().ToArray(), 0);
        }

        /// <summary>
        /// 整形转IP地址。
        /// </summary>
        /// <param name="val">整形数据。</param>
        /// <returns>IP地址的整形。</returns>
        private IPAddress UintToIp(uint val)
        {
            // This is the inverse of IpToInt: for 0xC0A8010A the reversed bytes are C0 A8 01 0A,
            // padded to eight bytes for the long constructor, giving 192.168.1.10.
            var _list = BitConverter.GetBytes(val).Reverse().ToList();
            _list.AddRange(new byte[4]);
            return new IPAddress(BitConverter.ToInt64(_list.ToArray(), 0));
        }

        /// <summary>
        /// Hosts this control as the content of a centred, fixed-size 650 by 550 dialog that does
        /// not appear in the taskbar.
        /// </summary>
        public UICommon.WindowManage.Interface.MellariaWindowSetting CreateWindowSetting(string title)
        {
            var obj = new UICommon.WindowManage.Interface.MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 550,
                Width = 650,
                ShowInTaskbar = false,
                Title = title,
                Content = this,
            };
            return obj;
        }

        /// <summary>
        /// Releases the transfer engine from the last deploy, if one was created.
        /// </summary>
        public void Close()
        {
            if (_engine != null)
            {
                _engine.Dispose();
            }
        }
    }
}
