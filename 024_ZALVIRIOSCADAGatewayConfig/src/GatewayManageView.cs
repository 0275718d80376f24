/*
 * Lists the service nodes found on the local network in a grid and runs operations on the selected
 * rows: start, project write and read, software update, log retrieval, time sync, IP setup,
 * authorization and remote terminal. Discovery sends the ASCII probe "Who is SMCD gateway\r\n"
 * over UDP, either as one broadcast per local card or as one unicast per address in a range. Each
 * reply that the view model's FindeGateway parses is added to the list on the UI thread. Every
 * button gets a UICommand whose can-execute predicate reads the grid selection, and most
 * operations call named remote methods on the node's Channel. Long work runs on background threads
 * or tasks behind the AnimationConfig overlay and sends UI changes back through Dispatcher.Invoke.
 * Batch updates and log reads share one progress record that counts finished nodes and reports all
 * their messages once the last node is done.
 */
using LiveCharts.Wpf;
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.View;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.SuperSocket.Client;
using ZALVIRIO.SCADA.SuperSocket.Client.DownLoad;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppDomain = System.AppDomain;
using FileAccess = System.IO.FileAccess;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ZALVIRIO.SCADA.GatewayConfig
{
    /// <summary> 服务节点配置 </summary>
    public partial class GatewayManageView : BaseMELLARIAUserControl, IView
    {
        /// <summary>
        /// Id starts equal to DefaultId, and ViewKey is the same constant, so all three hold one
        /// type-and-assembly string until something assigns Id.
        /// </summary>
        public string Id { get; set; } = DefaultId;
        public const string DefaultId = "ZALVIRIO.SCADA.GatewayConfig.GatewayUserControl,ZALVIRIO.SCADA.GatewayConfig.dll";
        public const string ViewKey = DefaultId;

        /// <summary>
        /// The command properties are created in InitCommand, which also binds them to the toolbar
        /// buttons; they are null until the constructor has run InitCommand.
        /// </summary>
        public UICommand StartCommand { get; set; }
        public UICommand DeleteCommand { get; set; }

        public UICommand DownloadCommand { get; set; }
        public UICommand UploadCommand { get; set; }

        public UICommand UpdateSoftwareCommand { get; set; }
        public UICommand LogoutCommand { get; set; }
        public UICommand AuthorizationCommand { get; set; }
        public UICommand SetNTPCommand { get; set; }
        public UICommand UploadLogCommand { get; set; }

        public UICommand SetIpCommand { get; set; }
        public UICommand ImportCommand { get; set; }
        public UICommand ExportCommand { get; set; }

        public UICommand LogSourceCommand { get; private set; }

        public static string ImagePath => Path.Combine("Images", "Intelligent.svg");

        /// <summary>
        /// Cancellation flag for address scanning. Search clears it and CancelAnimation sets it
        /// when the overlay is cancelled. Each Parallel.For iteration in SearchNetScanning checks
        /// it before probing, and the scan's completion message is shown only while it is still
        /// false.
        /// </summary>
        private bool _stopScan;

        /// <summary>
        /// Starting folder for GetPath's folder dialog. GetPath overwrites it with each confirmed
        /// choice, so the next folder dialog opens where the last one ended.
        /// </summary>
        private string _lastSelectedPath = GatewayService.Str_OutputBaseDir;

        /// <summary>
        /// Kept as a field because the NetRefresh command and ReflashLocalNetwork rebind its
        /// SelectedNet list after the network cards change.
        /// </summary>
        AutoView view1;

        /// <summary>
        /// Supplied by the constructor and used as DataContext. It holds the node list (Children),
        /// the current node (SelectedNetViewModel), the search settings and the network card list
        /// that this control reads and changes.
        /// </summary>
        readonly GatewayManageViewModel _viewModel;

        /// <summary>
        /// Progress record shared by UpdateSoftware and UploadLog. Each batch sets Count to the
        /// number of selected rows, and every node's outcome calls AddCurrentIndex once, adding a
        /// message where there is one. The HideAnimationAndShowMsg methods report and clear the
        /// record when CanHideAnimation says the batch is complete. Outcomes arrive from worker
        /// threads and transfer callbacks.
        /// </summary>
        private GatewayUpdateInfo _gatewayUpdateInfo { get; set; } = new GatewayUpdateInfo();

        /// <summary>
        /// 全部支持操作系统
        /// </summary>
        private List<OsVersions> allSupportOsVersions { get; set; } = new List<OsVersions>() {
            OsVersions.Windows,
            OsVersions.Ubuntu,
            OsVersions.Debian,
            OsVersions.RedHat,
            OsVersions.CentOS
        };

        /// <summary>
        /// Appended to each successful log-read message in StartUploadLog and searched for in
        /// HideAnimationAndShowMsg_UploadLog to decide whether to offer opening the folder, so both
        /// uses depend on this one value.
        /// </summary>
        string _logUploadSuccessStr = "读取成功";

        public event EventHandler NotifySave;

        /// <summary>
        /// Replaced by a new instance on every selection change that holds at least one node. The
        /// constructor's first instance is built with a null node list.
        /// </summary>
        private DeviceBoardViewModel _deviceBoardViewModel { get; set; }

        /// <summary>
        /// The board control shown in Grid_DeviceBoard. NetGrid_SelectionChanged disposes it and
        /// puts in a new one built on the new view model.
        /// </summary>
        DeviceBoard _deviceBoard { get; set; }

        /// <summary>
        /// InitializeComponent must run first, because Init adds views into the named grids and
        /// InitCommand assigns commands to the named buttons. The cancel handler hooked at the end
        /// is removed again in Close.
        /// </summary>
        public GatewayManageView(GatewayManageViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            Name = LanguageKeys.GetContent("ServiceNodeManagement");//服务节点管理

            Init();
            InitCommand();
            _viewModel.SetDispatcher(Dispatcher);
            _deviceBoardViewModel = new DeviceBoardViewModel(null);
            _deviceBoard = new DeviceBoard(_deviceBoardViewModel);
            Grid_DeviceBoard.Children.Add(_deviceBoard);
            this.AnimationCancelled += CancelAnimation;
        }

        /// <summary>
        /// Each UICommand pairs an execute delegate with a can-execute predicate and a display
        /// name. AuthorizationCommand reuses CanDownload, so authorization is offered exactly when
        /// one row is selected; two selected rows, for example, disable it.
        /// </summary>
        private void InitCommand()
        {
            StartCommand = new UICommand(new DelegateCommand(Start), CanStart, null, "启动服务节点");
            DeleteCommand = new UICommand(new DelegateCommand(Delete), CanDelete, null, "删除服务节点");
            DownloadCommand = new UICommand(new DelegateCommand(Download), CanDownload, null, "写入工程");
            UploadCommand = new UICommand(new DelegateCommand(Upload), CanUpLoad, null, "读取工程");
            UpdateSoftwareCommand = new UICommand(new DelegateCommand(UpdateSoftware), CanUpdateSoftware, null, "更新软件");
            LogoutCommand = new UICommand(new DelegateCommand(Logout), CanLogout, null, "注销会话");
            AuthorizationCommand = new UICommand(new DelegateCommand(Authorize), CanDownload, null, "服务节点授权");
            SetNTPCommand = new UICommand(new DelegateCommand(SetNTP), CanSetNTP, null, "时间同步设置");
            SetIpCommand = new UICommand(new DelegateCommand(OpendSetIpWindow), CanSetIp, null, "IP设置");
            UploadLogCommand = new UICommand(new DelegateCommand(UploadLog), CanUploadLog, null, "读取日志");
            ImportCommand = new UICommand(new DelegateCommand(Import), CanExcuteImport, null, "导入");
            ExportCommand = new UICommand(new DelegateCommand(ExcuteExportToExcel), CanExcuteExportToExcel, null, "导出");

            LogSourceCommand = new UICommand(new DelegateCommand(SetLog), CanSetLog, null, "日志数据源");

            StartGatewayBtn.UICommand = StartCommand;
            LogoutBtn.UICommand = LogoutCommand;
            DeleteGatewayBtn.UICommand = DeleteCommand;
            LoadBtn.UICommand = DownloadCommand;
            UploadBtn.UICommand = UploadCommand;
            UpdateSoftwareBtn.UICommand = UpdateSoftwareCommand;
            AuthorizationBtn.UICommand = AuthorizationCommand;
            NTPSettingBtn.UICommand = SetNTPCommand;
            IpSettingBtn.UICommand = SetIpCommand;
            UploadLogBtn.UICommand = UploadLogCommand;
            ImportBtn.UICommand = ImportCommand;
            ExportBtn.UICommand = ExportCommand;
            btn_LogSource.UICommand = LogSourceCommand;
        }

        /// <summary>
        /// Log source settings are always available, even when the list is empty.
        /// </summary>
        private bool CanSetLog()
        {
            return true;
        }

        /// <summary>
        /// The settings view gets a copy of every listed node, not only the selected rows. The copy
        /// is taken with ToList at the moment the command runs.
        /// </summary>
        private object SetLog(object[] paremeters)
        {
            LogSourceConfigView logSourceConfigView = new LogSourceConfigView(_viewModel.Children.ToList());

            ScadaWindowManager.ShowWindow(logSourceConfigView.CreatSetting());

            return null;
        }

        /// <summary>
        /// Requires exactly one selected row, because the IP window edits the adapters of a single
        /// node.
        /// </summary>
        private bool CanSetIp()
        {
            return NetGrid.SelectedItems != null && NetGrid.SelectedItems.Count == 1;
        }
        /// <summary>
        /// Makes two synchronous remote calls on the UI thread. NotSupportIPManager comes first and
        /// stops the command with a message when it returns true. GetNetworkInfo comes next; a null
        /// result is reported together with CheckVersionSupport's hint for a node that lacks the
        /// method. Only with adapter data in hand is the 400 by 500 window opened, and edits come
        /// back through IpSetEvent.
        /// </summary>
        private object OpendSetIpWindow(object[] paremeters)
        {
            if (NetGrid.SelectedItems.Count == 1)
            {
                GatewayViewModel gatewayViewModel = NetGrid.SelectedItem as GatewayViewModel;

                var notSupportNetConfig = gatewayViewModel.Channel.ExecRemoteMethod<bool>("NotSupportIPManager");
                if (notSupportNetConfig)
                {
                    ScadaWorkbenchManager.ShowMessage("不支持网卡设置", null);
                    return null;
                }
                var netInfo = gatewayViewModel.Channel.ExecRemoteMethod<List<NetworkInfo>>("GetNetworkInfo");
                if (netInfo == null)
                {
                    ScadaWorkbenchManager.ShowMessage($"未能获取网卡信息！{CheckVersionSupport(gatewayViewModel, "GetNetworkInfo")}", null);
                    return null;
                }

                NetworkConfigView networkConfigView = new NetworkConfigView(new NetworkConfigViewModel(netInfo));
                networkConfigView.IpSetEvent += ConfigView_IpSetEvent;

                ScadaWorkbenchManager.ShowWindow(new MellariaWindowSetting
                {
                    Width = 400,
                    Height = 500,
                    ResizeMode = ResizeMode.NoResize,
                    Title = "IP设置",
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                    Content = networkConfigView
                });
            }
            return null;
        }
        /// <summary>
        /// Handles one applied adapter edit. The sender must be the edited NetworkInfoItem,
        /// InitInfo turns its values into a NetworkInfo, and the target is the grid row selected at
        /// that moment. The remote calls then run on a new thread behind the overlay, so the UI
        /// stays responsive while the node changes its address.
        /// </summary>
        private void ConfigView_IpSetEvent(object sender, EventArgs e)
        {
            if (!(sender is NetworkInfoItem editItem))
            {
                return;
            }
            NetworkInfo param = InitInfo(editItem);
            if (param == null)
            {
                return;
            }
            if (!(NetGrid.SelectedItem is GatewayViewModel gatewayViewModel))
            {
                return;
            }
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在设置中......";
            new Thread(() =>
            {
                try
                {
                    // There are three cases: the addressing mode changed to DHCP, the mode changed
                    // to static, or the mode is unchanged but values were edited. If neither
                    // change flag is set, nothing is sent.
                    if (editItem.AutoChange)
                    {
                        if (editItem.Auto)
                        {
                            // After the switch to DHCP the node's new address is not known here.
                            // So instead of probing one address, the list is cleared and a
                            // broadcast search is repeated, the same way Search does it for the
                            // selected card or for every card.
                            gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("EnableDHCP", new object[] { param.Name, param.Ipv4, editItem.DnsAuto, param.Dns });
                            // The 1.5 s pause comes before the list is cleared. The rediscovery
                            // thread is started afterwards and is not awaited, so the overlay is
                            // hidden at the end of this handler while that search may still be
                            // running.
                            Thread.Sleep(1500);
                            Dispatcher.Invoke(new Action(() =>
                            {
                                this._viewModel.ClearGateway();
                            }));
                            new Thread(() =>
                            {
                                try
                                {
                                    var ips = GatewayHelper.GetAllNetworkCardIP();
                                    string selectedNet = _viewModel.SelectedNet;
                                    // With "All" and at least one local card, one broadcast goes
                                    // out per card. Otherwise the selected value is used as the
                                    // local address; a value that is not an address makes
                                    // SearchNetBroadcast log a warning and find nothing.
                                    if (selectedNet == "All" && ips != null && ips.Count > 0)
                                    {
                                        foreach (string ipString in ips)
                                        {
                                            SearchNetBroadcast(ipString);
                                        }
                                        return;
                                    }
                                    SearchNetBroadcast(selectedNet);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(ex);
                                }
                            }).Start();
                        }
                        else
                        {
                            // For a static address the new settings are sent, and ReflashInfo then
                            // looks for the node at the edited address.
                            gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("SetIp", new object[] { param, editItem.DnsAuto, editItem.Auto });
                            ReflashInfo(param);
                        }
                    }
                    else
                    {
                        if (editItem.ValueChange)
                        {
                            gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("SetIp", new object[] { param, editItem.DnsAuto, editItem.Auto });
                            // The node is searched for again only when an address or a mask is
                            // present. InitInfo fills both from the initial values when the fields
                            // are blank, so this check fails only when both the edited and the
                            // initial address and mask are missing.
                            if (param.EditIpv4 != null || param.SubnetMask != null)
                            {
                                ReflashInfo(param);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    ScadaWorkbenchManager.ShowMessage("设置ip后查找服务节点失败", "提示");
                }
                // Reached after success and after a caught exception alike, because the catch does
                // not rethrow.
                AnimationConfig.Hide();
            }).Start();
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        /// <param name="editItem"></param>
        /// <returns></returns>
        private NetworkInfo InitInfo(NetworkInfoItem editItem)
        {
            if (editItem == null)
            {
                return null;
            }
            var info = new NetworkInfo();
            info.Ipv4 = editItem.InitalIp;
            info.Name = editItem.Name;
            info.EditIpv4 = string.IsNullOrEmpty(editItem.Ip) ? editItem.InitalIp : editItem.Ip;
            info.SubnetMask = string.IsNullOrEmpty(editItem.SubnetMask) ? editItem.InitalSubmask : editItem.SubnetMask;
            info.GatewayAddresses = editItem.GatewayAddress;
            // DNS entries are added main first, then spare, and blank entries are skipped; a spare
            // server given alone therefore ends up first in the list.
            if (!string.IsNullOrEmpty(editItem.MainDnsAddress))
            {
                info.Dns.Add(editItem.MainDnsAddress);
            }
            if (!string.IsNullOrEmpty(editItem.SpareDnsAddress))
            {
                info.Dns.Add(editItem.SpareDnsAddress);
            }

            return info;
        }

        /// <summary>
        /// Runs on a worker thread. After a 1.5 s pause, the UI thread removes the edited node's
        /// row, reloads the network cards and creates an AddAppointGatewayWindow. That window is
        /// never shown; only its selected card and port are read for the probe. Dispatcher.Invoke
        /// is synchronous, so window is assigned before AddGataway reads it. AddGataway then probes
        /// the edited address and adds the node, or a placeholder row if nothing answers.
        /// </summary>
        private void ReflashInfo(NetworkInfo info)
        {
            Thread.Sleep(1500);
            AddAppointGatewayWindow window = null;
            this.Dispatcher.Invoke(new Action(() =>
             {
                 window = new AddAppointGatewayWindow();
                 this._viewModel.RemoveGateway(NetGrid.SelectedItem as GatewayViewModel);
                 this._viewModel.GetNetCards();
             }));
            AddGataway(window.GetSelectedNet(), info.EditIpv4, window.GetPort(), "Who is SMCD gateway\r\n");
        }


        /// <summary>
        /// Wraps Authorization in the object-array signature that every command delegate here uses,
        /// returning null as the other handlers do.
        /// </summary>
        private object Authorize(object[] paremeters)
        {
            Authorization();
            return null;
        }

        /// <summary>
        /// Enabled only for a single selection whose node is authorized and for which CanStart is
        /// false, which for a node row means it is running. For example, an authorized but stopped
        /// node cannot log out, because it can still be started.
        /// </summary>
        private bool CanLogout()
        {
            if (NetGrid.SelectedItems.Count > 1)
            {
                return false;
            }
            bool can = false;
            if (this._viewModel.SelectedNetViewModel != null && this._viewModel.SelectedNetViewModel.IsAuthorize)
            {
                if (this._viewModel.SelectedNetViewModel?.IsAuthorize == true)
                {
                    if (!this.CanStart())
                    {
                        can = true;
                    }
                }
            }
            return can;
        }
        /// <summary>
        /// Logout acts on the view model's SelectedNetViewModel, which the can-execute rule ties to
        /// one selected row.
        /// </summary>
        private object Logout(object[] paremeters)
        {
            this._viewModel.SelectedNetViewModel?.Logout(true);
            return null;
        }
        /// <summary>
        /// Despite its name, this command copies the node's project into a local folder; see
        /// UploadProject.
        /// </summary>
        private object Upload(object[] paremeters)
        {
            UploadProject();
            return null;
        }
        /// <summary>
        /// Reading a project needs exactly one row whose node reports WorkStatus.Running.
        /// </summary>
        private bool CanUpLoad()
        {
            if (NetGrid.SelectedItems.Count > 1)
            {
                return false;
            }

            GatewayViewModel selectedItem = NetGrid.SelectedItem as GatewayViewModel;
            return selectedItem != null && selectedItem.WorkStatus == WorkStatus.Running;
        }
        /// <summary>
        /// Needs exactly one selected row, in any state, so a stopped node can also receive a
        /// project.
        /// </summary>
        private bool CanDownload()
        {
            if (NetGrid.SelectedItems.Count > 1)
            {
                return false;
            }

            return NetGrid.SelectedItem != null;
        }
        /// <summary>
        /// Writes a local project folder to the selected node; see DownloadProject.
        /// </summary>
        private object Download(object[] paremeters)
        {
            DownloadProject();
            return null;
        }

        #region 软件更新

        /// <summary>
        /// Any number of rows can be updated at once; UpdateSoftware then checks that they share
        /// one operating system.
        /// </summary>
        private bool CanUpdateSoftware()
        {
            return NetGrid.SelectedItems != null && NetGrid.SelectedItems.Count > 0;
        }

        private object UpdateSoftware(object[] paremeters)
        {
            UpdateSoftware();
            return null;
        }

        #endregion

        /// <summary>
        /// Needs exactly one selected row and a list that is not empty.
        /// </summary>
        private bool CanDelete()
        {
            if (NetGrid.SelectedItems.Count > 1)
            {
                return false;
            }
            if (_viewModel.Children.Count == 0)
            {
                return false;
            }

            return NetGrid.SelectedItem != null;
        }
        private object Delete(object[] paremeters)
        {
            DeleteGateway();
            return null;
        }
        /// <summary>
        /// Used by StartCommand and also by CanLogout, where a false result stands for a node that
        /// is already running.
        /// </summary>
        private bool CanStart()
        {
            if (NetGrid.SelectedItems.Count > 1)
            {
                return false;
            }

            return NetGrid.SelectedItem is GatewayViewModel selectedItem && selectedItem.WorkStatus != WorkStatus.Running;
        }

        /// <summary>
        /// The command delegate needs this object signature; the work is done in the parameterless
        /// Start overload.
        /// </summary>
        private object Start(object[] paremeters)
        {
            Start();
            return null;
        }

        #region 时间同步设置

        /// <summary>
        /// 是否能设置时间同步
        /// </summary>
        /// <returns></returns>
        private bool CanSetNTP()
        {
            // With several rows selected, SetNTP asks for one setting and sends it to each node.
            return NetGrid.SelectedItems != null && NetGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// 设置工程所属时间同步
        /// </summary>
        /// <returns></returns>
        private object SetNTP(object[] paremeters)
        {
            // With a single row, the dialog is prefilled from the node's GetNTPInfo; with several
            // rows it starts empty. Once the dialog is confirmed, the settings go to every
            // selected node on a background task. One message then lists each node's outcome,
            // successes included.
            try
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在获取配置信息...";

                NTPSettingViewModel nTPSettingViewModel = null;
                if (NetGrid.SelectedItems.Count == 1)
                {
                    var gatewayViewModel = NetGrid.SelectedItem as GatewayViewModel;
                    var ntpInfo = gatewayViewModel.Channel.ExecRemoteMethod<NTPInfo>("GetNTPInfo");
                    if (ntpInfo == null)
                    {
                        ScadaWorkbenchManager.ShowMessage($"未能获取时间同步设置信息！{CheckVersionSupport(gatewayViewModel, "GetNTPInfo")}");
                        // Returning here still runs the finally block, so the overlay is hidden.
                        return null;
                    }
                    nTPSettingViewModel = new NTPSettingViewModel(ntpInfo);
                }
                else
                {
                    nTPSettingViewModel = new NTPSettingViewModel(null);
                }

                MellariaWindowSetting ntpConfigSettting = new MellariaWindowSetting
                {
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                    Title = "时间同步设置",
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                    Content = new NTPSetting(nTPSettingViewModel)
                };

                string errMsg = string.Empty;
                // ShowWindow returns a nullable bool. Only an explicit true sends the settings;
                // cancelling or closing the window returns without any remote call.
                if (ScadaWorkbenchManager.ShowWindow(ntpConfigSettting) == true)
                {
                    // The selection is copied on the UI thread because the background task cannot
                    // read the WPF grid, and later selection changes then cannot alter the batch.
                    List<GatewayViewModel> gatewayViewModels = new List<GatewayViewModel>();
                    foreach (var item in NetGrid.SelectedItems)
                    {
                        gatewayViewModels.Add(item as GatewayViewModel);
                    }

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            foreach (var gatewayViewModel in gatewayViewModels)
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    // The finally block below hides the overlay as soon as the
                                    // task is queued, so each iteration shows it again before
                                    // writing the progress text.
                                    if (!AnimationConfig.IsShown)
                                    {
                                        AnimationConfig.Show();
                                    }
                                    AnimationConfig.MsgContent = $"正在远程配置{gatewayViewModel.IP}...";
                                });

                                // A null reply is reported as a possible network problem for that
                                // node, and the loop moves on to the next node without stopping
                                // the batch.
                                InvokeMessage invokeMessage = gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("SetNTP", new object[] { nTPSettingViewModel.NTPInfo }, null, 15 * 1000);
                                if (invokeMessage == null)
                                {
                                    string subErrorMsg = $"{gatewayViewModel.IP}：可能为网络超时，请确认网络是否连通或者网络是否稳定";
                                    errMsg += subErrorMsg + "\r\n";
                                    Logger.Warn(subErrorMsg);//记录日志
                                    continue;
                                }

                                if (!invokeMessage.IsSuccess)
                                {
                                    string subErrorMsg = $"{gatewayViewModel.IP}：{invokeMessage.ErrorMsg}";
                                    errMsg += subErrorMsg + "\r\n";
                                    Logger.Warn(subErrorMsg);//记录日志
                                    continue;
                                }
                                errMsg += $"{gatewayViewModel.IP}：设置成功！\r\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                            ScadaWorkbenchManager.ShowMessage($"出现异常：{ex.Message}");
                        }

                        // Runs after the loop even when an exception stopped it. errMsg holds the
                        // lines gathered so far, success lines included.
                        Dispatcher.Invoke(() =>
                        {
                            AnimationConfig.Hide();
                            if (!string.IsNullOrEmpty(errMsg))
                            {
                                ScadaWorkbenchManager.ShowMessage(errMsg);
                            }
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowMessage($"出现异常：{ex.Message}");
            }
            finally
            {
                // Runs as soon as the background task has been queued, not when it finishes.
                AnimationConfig.Hide();
            }

            return null;
        }
        #endregion

        //授权
        public void Authorization()
        {
            // Uses SelectedNetViewModel's channel. The command is enabled only for exactly one
            // selected row, through CanDownload.
            GatewayAuthorizationView authorizationView = new GatewayAuthorizationView(_viewModel.SelectedNetViewModel.Channel);
            var authorizationSetting = authorizationView.CreateWindowSetting("服务节点授权");
            ScadaWorkbenchManager.ShowWindow(authorizationSetting);
        }

        private void Init()
        {
            view1 = new AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical, new[] { "FinderType", "SelectedNet" });
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            view1.SetDataContext("FinderType", _viewModel.FindTypeDic, "Key", "Value");
            view1.SetDataContext("SelectedNet", _viewModel.NetCards, "Key", "Value");
            AutoView view2 = new AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical, new[] { "Port" });

            view2.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("IsScan") { Source = _viewModel });

            _viewModel.NetRefresh = new UICommand(
                new DelegateCommand(o =>
                {
                    view1.SetDataContext("SelectedNet", _viewModel.GetNetCards(), "Key", "Value");
                    return null;
                }),
            () => true, null, "刷新") { DisplayMode = DisplayMode.IconWithToolTip, IconType = IconType.Refresh };

            AutoView view3 = new AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Vertical, new[] { nameof(_viewModel.StartIP), nameof(_viewModel.EndIP) });

            FindTypeGrid.Children.Add(view1);
            FinderGrid.Children.Add(view2);
            IpConfigGrid.Children.Add(view3);
        }

        /// <summary>
        /// Every property change re-evaluates this rule. The address range panel is disabled while
        /// "All" is selected, because Search then derives a range for each card from the card's own
        /// address.
        /// </summary>
        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel.SelectedNet == "All")
            {
                IpConfigGrid.IsEnabled = false;
            }
            else
            {
                IpConfigGrid.IsEnabled = true;
            }
        }

        private void Btn_search_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Starts discovery on a background thread. Broadcast mode sends one broadcast per card,
        /// and any other mode scans an address range. The overlay stays up and the search button
        /// stays disabled until the thread finishes. Nothing happens while no network card is
        /// selected.
        /// </summary>
        private void Search()
        {
            if (_viewModel.SelectedNet == null)
            {
                return;
            }
            // Cleared here so that a cancel from an earlier scan does not stop this one.
            _stopScan = false;

            // Local card addresses are read on the UI thread before the worker starts; they are
            // used only when "All" is selected.
            var ips = GatewayHelper.GetAllNetworkCardIP();

            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在搜索......";
            btn_search.IsEnabled = false;

            // Old rows are removed first, so the list shows only nodes that answer this search.
            _viewModel.ClearGateway();

            if (_viewModel.FinderType == "Broadcast")
            {
                try
                {
                    new Thread(() =>
                    {
                        try
                        {
                            string selectedNet = _viewModel.SelectedNet;

                            // ips?.Count > 0 is false for a null list, so "All" without any card
                            // falls through to the else branch.
                            if (selectedNet == "All" && ips?.Count > 0)
                            {
                                foreach (string ipString in ips)
                                {
                                    SearchNetBroadcast(ipString);
                                }
                            }
                            else
                            {
                                SearchNetBroadcast(selectedNet);
                            }

                            Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                AnimationConfig.Hide();
                                btn_search.IsEnabled = true;
                            }));
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    }).Start();
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowMessage(ex.Message);
                }
            }
            else
            {
                try
                {
                    new Thread(() =>
                    {
                        try
                        {
                            if (_viewModel.SelectedNet == "All" && ips?.Count > 0)
                            {
                                foreach (string ipString in ips)
                                {
                                    var ipStr = ipString.Split('.');
                                    ipStr[3] = "0";
                                    string startIp = string.Join(".", ipStr);
                                    ipStr[3] = "255";
                                    string endIp = string.Join(".", ipStr);
                                    SearchNetScanning(ipString, startIp, endIp);
                                }
                            }
                            else
                            {
                                SearchNetScanning(_viewModel.SelectedNet, _viewModel.StartIP, _viewModel.EndIP);
                            }

                            // The completion message is skipped after a cancel, because _stopScan
                            // is then true.
                            Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                if (!_stopScan)
                                {
                                    ScadaWorkbenchManager.ShowMessage("搜索完成");
                                }
                                AnimationConfig.Hide();
                                btn_search.IsEnabled = true;
                            }));
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    }).Start();
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowMessage(ex.Message);
                }
            }
        }

        private void SearchNetBroadcast(string selectedNet)
        {
            try
            {
                Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socketSend.Bind(new IPEndPoint(IPAddress.Parse(selectedNet), 0));
                IPEndPoint p = new IPEndPoint(IPAddress.Broadcast, 7668);
                // Broadcast must be enabled on the socket before SendTo; without this option the
                // socket refuses to send to the broadcast address.
                socketSend.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                socketSend.SendTo(Encoding.ASCII.GetBytes("Who is SMCD gateway\r\n"), p);
                socketSend.ReceiveTimeout = 3000;
                try
                {
                    // Each reply becomes one node. A null result, or any exception from
                    // FindeGateway such as a receive timeout, ends the loop, and the socket is
                    // then closed.
                    while (true)
                    {
                        var sm = _viewModel.FindeGateway(socketSend, 500);
                        if (sm == null)
                        {
                            break;
                        }
                        if (sm != null)
                        {
                            // The Children lock is held while the UI thread adds the node, so
                            // threads searching different cards add their results one at a time.
                            lock (_viewModel.Children)
                            {
                                Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    _viewModel.AddGateway(sm);
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }
                // Reached after the receive loop ends. A failure before the loop, such as "All"
                // being rejected by IPAddress.Parse, goes to the outer catch and is logged as a
                // warning.
                socketSend.Close();
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
            }
        }
        /// <summary>
        /// Checks the three addresses first; each invalid one shows a message, re-enables the
        /// search button and returns. After that, one parallel iteration per address in the
        /// inclusive range sends a probe to that address on the view model's Port and waits for one
        /// reply.
        /// </summary>
        private void SearchNetScanning(string selectedNet, string StartIP, string EndIP)
        {
            if (!IPAddress.TryParse(selectedNet, out IPAddress localIP))
            {
                ScadaWorkbenchManager.ShowMessage("请选择网卡");
                Dispatcher.Invoke(new ThreadStart(() => { btn_search.IsEnabled = true; }));
                return;
            }
            if (!IPAddress.TryParse(StartIP, out IPAddress startIP))
            {
                ScadaWorkbenchManager.ShowMessage("请输入正确的开始IP");
                Dispatcher.Invoke(new ThreadStart(() => { btn_search.IsEnabled = true; }));
                return;
            }
            if (!IPAddress.TryParse(EndIP, out IPAddress endIP))
            {
                ScadaWorkbenchManager.ShowMessage("请输入正确的结束IP");
                Dispatcher.Invoke(new ThreadStart(() => { btn_search.IsEnabled = true; }));
                return;
            }
            try
            {
                byte[] sendMsg = Encoding.ASCII.GetBytes("Who is SMCD gateway\r\n");

                Parallel.For(IpToInt(startIP), IpToInt(endIP) + 1, i =>
                {
                    // Cancelling stops iterations that have not started yet; probes already
                    // waiting for a reply still finish.
                    if (_stopScan)
                    {
                        return;
                    }
                    Socket socketSend = null;
                    try
                    {
                        // Each address gets its own socket bound to the chosen card. The finally
                        // block closes it whether or not a node answered.
                        socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        socketSend.Bind(new IPEndPoint(localIP, 0));
                        IPEndPoint p = new IPEndPoint(UintToIp((uint)i), _viewModel.Port);
                        socketSend.SendTo(sendMsg, p);
                        socketSend.ReceiveTimeout = 50;
                        var sm = _viewModel.FindeGateway(socketSend, 500);
                        if (sm != null)
                        {
                            lock (_viewModel.Children)
                            {
                                Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    _viewModel.AddGateway(sm);
                                }));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                    finally
                    {
                        if (socketSend != null)
                        {
                            socketSend.Close();
                        }
                    }

                    return;
                });
                // Parallel.For returns only after every iteration has ended, so the button is
                // re-enabled once the whole range is done.
                Dispatcher.Invoke(new ThreadStart(() => { btn_search.IsEnabled = true; }));
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
            }
        }

        private uint IpToInt(IPAddress ip)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(ip.Address).Take(4).Reverse().ToArray(), 0);
        }
        /// <summary>
        /// The inverse of IpToInt. 0xC0A8010A becomes the bytes 0A 01 A8 C0, which are reversed to
        /// C0 A8 01 0A, padded with four zero bytes and read as the long 0x0A01A8C0; IPAddress
        /// takes that as 192.168.1.10.
        /// </summary>
        private IPAddress UintToIp(uint val)
        {
            List<byte> bytes = BitConverter.GetBytes(val).Reverse().ToList();
            bytes.AddRange(new byte[4]);
            return new IPAddress(BitConverter.ToInt64(bytes.ToArray(), 0));
        }

        /// <summary>
        /// Copies the selected node's project into a chosen local folder. The folder must exist and
        /// the user must confirm. A fresh DownLoadEngine then replaces any earlier one on the
        /// node's view model, and the transfer runs on a new thread through
        /// DownloadProFileTransferHelper.StartUploadPro. Errors from the helper are logged and
        /// shown.
        /// </summary>
        public void UploadProject()
        {
            string path;
            try
            {
                path = GetPath("请选择要放置读取工程的文件夹");
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                if (!Directory.Exists(path))
                {
                    ScadaWorkbenchManager.ShowMessage("所选路径为空或不存在！");
                    return;
                }
                if (!ScadaWorkbenchManager.AskQuestion($"请确认是否读取工程文件到{path}", "提示"))
                {
                    return;
                }

                AnimationConfig.Show();
                if (_viewModel?.SelectedNetViewModel.DownLoadEngine != null)
                {
                    _viewModel.SelectedNetViewModel.DownLoadEngine.Dispose();
                }
                _viewModel.SelectedNetViewModel.DownLoadEngine = new DownLoadEngine();
                new Thread(() =>
                {
                    // The host part is taken from IP, which has the form host:port, and the remote
                    // project path is sent with forward slashes.
                    DownloadProFileTransferHelper.StartUploadPro(this, _viewModel.SelectedNetViewModel.DownLoadEngine, _viewModel.SelectedNetViewModel.Channel, _viewModel.SelectedNetViewModel.IP.Split(':')[0], _viewModel.SelectedNetViewModel.ProjectFullPath.Replace("\\", "/"), path
                        , out string err);
                    if (!string.IsNullOrEmpty(err))
                    {
                        Logger.Warn(err);
                        ScadaWorkbenchManager.ShowMessage(err);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex);
            }
        }
        /// <summary>
        /// Writes a local project folder to the selected node. The folder comes from
        /// DownLoadConfigView and must hold a .sproj file. Files in its Modules folder that the
        /// .sproj does not list are collected and passed to the helper as illegal. The user is
        /// warned when the project name differs from the running one or when the node is running,
        /// and the transfer runs on a new thread with a fresh transfer engine.
        /// </summary>
        public void DownloadProject()
        {
            string path;
            DownLoadConfigView downLoadConfigView = new DownLoadConfigView();


            ScadaWindowManager.ShowWindow(downLoadConfigView.CreateWindowSetting());
            path = downLoadConfigView.FilePath;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                if (!ScadaWorkbenchManager.AskQuestion($"请确认是否写入文件夹（{path}）中的工程", "提示"))
                {
                    return;
                }
                // Only the first .sproj file is used; a folder without one returns silently, with
                // no message.
                var sproj = Directory.GetFiles(path, "*.sproj").FirstOrDefault();
                if (string.IsNullOrEmpty(sproj))
                {
                    return;
                }
                var text = File.ReadAllText(sproj);
                // This is a text check, not a parse: all six markers must appear somewhere in the
                // file, or the folder is rejected with a message.
                if (!(text.Contains("Modules") && text.Contains(".scfg") && text.Contains("DevType") && text.Contains("RunType") && text.Contains(".dll") && text.Contains("Config.dll")))
                {
                    ScadaWorkbenchManager.ShowMessage(path + "中不包含有效的smdc工程", "提示");
                    return;
                }
                // Module entries are compared as exact, case-sensitive relative paths. For folder
                // C:\P, the file C:\P\Modules\a.scfg becomes Modules\a.scfg, which must equal a
                // FileName in the .sproj. A missing Modules folder throws, and the outer catch
                // only logs it.
                var files = JsonHelper.JsonDeserialize<SprojModel>(text).Modules.Select(t => t.FileName);
                var modulesFiles = Directory.GetFiles(path + "\\Modules", "*");
                List<string> illegal = new List<string>();
                foreach (var file in modulesFiles)
                {
                    if (!files.Any(t => t == file.Replace(path + "\\", "")))
                    {
                        illegal.Add(file);
                    }
                }
                // Only file names are compared, so the same project name in a different folder
                // passes without a warning.
                if (Path.GetFileName(_viewModel.SelectedNetViewModel.ProjectFullPath) != Path.GetFileName(sproj))
                {
                    if (System.Windows.MessageBox.Show(Application.Current.MainWindow, "当前运行的工程与要下载的工程名称不一致,是否继续", "警告", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                // A stopped node is written without asking; a running node needs an extra
                // confirmation.
                if (_viewModel?.SelectedNetViewModel.WorkStatus != WorkStatus.Running || (_viewModel?.SelectedNetViewModel.WorkStatus == WorkStatus.Running && ScadaWorkbenchManager.AskQuestion("工程正在运行,是否要继续写入?")))
                {
                    AnimationConfig.Show();
                    if (_viewModel.SelectedNetViewModel.Engine != null)
                        _viewModel.SelectedNetViewModel.Engine.Dispose();
                    _viewModel.SelectedNetViewModel.Engine = TransferEngineFactory.CreateTransferEngine();

                    new Thread(() =>
                    {
                        DownloadProFileTransferHelper.StartDownloadPro(this, _viewModel.SelectedNetViewModel.Engine, _viewModel.SelectedNetViewModel.Channel, _viewModel.SelectedNetViewModel.IP.Split(':')[0], path, out string err, illegal);
                        if (!string.IsNullOrEmpty(err))
                        {
                            Logger.Warn(err);
                            ScadaWorkbenchManager.ShowMessage(err);
                        }

                        // After the transfer, the node's info view is closed; its key is the view
                        // type string followed by the node's IP.
                        Dispatcher.Invoke(() =>
                        {
                            ScadaWorkbenchManager.Close("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + _viewModel?.SelectedNetViewModel.IP, false);
                        });
                    }).Start();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 更新软件
        /// </summary>
        public void UpdateSoftware()
        {
            // The selected nodes must share one operating system, which picks the file filter. The
            // chosen file's version is then compared with the running versions, the user confirms,
            // open info views are closed, and running nodes need a second confirmation. The upload
            // itself runs node by node on a worker thread, and the batch result is reported once
            // every node has finished.
            try
            {
                var selectedRows = NetGrid.SelectedItems;

                if (selectedRows == null || selectedRows.Count <= 0)
                {
                    return;
                }

                List<GatewayViewModel> gatewayViewModels = new List<GatewayViewModel>();
                foreach (var item in selectedRows)
                {
                    gatewayViewModels.Add(item as GatewayViewModel);
                }

                //检查选中的服务节点操作系统是否一致
                if (!CheckSelectedGatewaysOsIsSame(gatewayViewModels, out OsVersions currentOsVersions, out string msg))
                {
                    ScadaWorkbenchManager.ShowMessage(msg);
                    return;
                }

                //选择文件
                string path = GetUpdateFilePath(currentOsVersions, out string errorMsg);
                // An empty path means the dialog was cancelled, and the update stops there.
                if (string.IsNullOrEmpty(path))
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        ScadaWorkbenchManager.ShowMessage(errorMsg);
                    }
                    return;
                }

                //检查待更新软件版本号
                if (!CheckInstallerVersion(gatewayViewModels, path, currentOsVersions))
                {
                    return;
                }


                if (!ScadaWorkbenchManager.AskQuestion($"请确认是否远程更新软件或者文件（{path}）", "提示"))
                {
                    return;
                }

                // This loop closes each node's open info view and collects one line per running
                // node for the extra question.
                bool isRunning = false;
                string tipMsg = string.Empty;
                foreach (var item in selectedRows)
                {
                    GatewayViewModel gatewayViewModel = item as GatewayViewModel;

                    gatewayViewModel?.CloseIfViewOpen();

                    if (gatewayViewModel != null && gatewayViewModel.WorkStatus == WorkStatus.Running)
                    {
                        string subMsg = $"{gatewayViewModel.IP}：工程正在运行！";
                        if (string.IsNullOrEmpty(tipMsg))
                        {
                            tipMsg = subMsg;
                        }
                        else
                        {
                            tipMsg += "\r\n" + subMsg;
                        }
                        isRunning = true;
                    }
                }

                // Nodes that are not running pass straight on. With at least one running node, the
                // gathered lines are shown and the user must agree before anything is sent.
                if (!isRunning || (isRunning && ScadaWorkbenchManager.AskQuestion(tipMsg + "\r\n存在有工程正在运行,是否要继续?")))
                {
                    AnimationConfig.Show();
                    // A Windows installer is not sent alone. It is copied, together with this
                    // program's UpdateSoftware.exe, into a fresh temp folder, and that folder is
                    // zipped. The zip then replaces the path that is sent and backed up.
                    if (UpdateSoftwareHelper.CheckIsWinsInstaller(path))
                    {
                        // The "MELLARIA_Update_" prefix must match the cleanup in StartUpdate's
                        // completion handler, which deletes temp entries by that name.
                        string tmpFileTemp = Path.Combine(ZALVIRIO.SCADA.Helper.ScadaEnvironment.OSCommand.GetSystemTmpDir(), $"MELLARIA_Update_{Guid.NewGuid().ToString()}");
                        // UpdateSoftware.exe must sit beside this process's main module; without
                        // it the update stops before any file is copied.
                        string localUpdateExe = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "UpdateSoftware.exe");
                        if (!File.Exists(localUpdateExe))
                        {
                            ScadaWorkbenchManager.ShowMessage("当前程序所在目录不存在相应文件，不向下执行。路径：" + localUpdateExe);
                            AnimationConfig.Hide();
                            return;
                        }
                        if (!Directory.Exists(tmpFileTemp))
                        {
                            Directory.CreateDirectory(tmpFileTemp);
                        }
                        File.Copy(path, Path.Combine(tmpFileTemp, Path.GetFileName(path)));
                        File.Copy(localUpdateExe, Path.Combine(tmpFileTemp, Path.GetFileName(localUpdateExe)));

                        // The zip sits beside the folder, named after the folder with .zip added,
                        // and it is this zip, not the folder, that gets sent to the nodes.
                        string path_Zip = tmpFileTemp + ".zip";
                        ZipHelper.Compress(tmpFileTemp, path_Zip, false, false, null);
                        path = path_Zip;

                    }

                    // Set before the thread starts, so CanHideAnimation can tell when every
                    // selected node, skipped or updated, has been counted.
                    _gatewayUpdateInfo.Count = selectedRows.Count;
                    new Thread(() =>
                    {
                        // A .dll is read as UTF-8 text and searched for the target framework
                        // markers, which appear as plain ASCII in a .NET assembly's metadata. This
                        // is how a .NET Standard or .NET Core library is told apart from a .NET
                        // Framework one.
                        bool isNetCore = false, isDeb = false;//在Ubuntu上检查要替换的文件是否是Net core类库

                        if (Path.GetExtension(path).ToUpper() == ".DEB")
                            isDeb = true;

                        if (Path.GetExtension(path).ToUpper() == ".DLL")
                        {
                            string filettext = File.ReadAllText(path, Encoding.UTF8);
                            if (filettext.Contains(".NETStandard") || filettext.Contains(".NETCoreApp"))
                                isNetCore = true;
                        }

                        bool isUpdateing = false;
                        foreach (var item in selectedRows)
                        {
                            GatewayViewModel gateway = item as GatewayViewModel;
                            // Three combinations are skipped with a message and counted as
                            // finished: Ubuntu with any file that is neither a .deb nor a .NET
                            // Core library (a .zip included), Windows with a .NET Core library,
                            // and Windows with a .deb. A .NET Framework .dll, for example, is
                            // skipped for an Ubuntu node but sent to a Windows node.
                            if (gateway.OSVersion.Contains("Ubuntu") && !isNetCore && !isDeb)
                            {
                                Dispatcher.Invoke(new Action(() => { System.Windows.MessageBox.Show(Application.Current.MainWindow, gateway.IP + "的操作系统是Ubuntu,dll的.net 不是 .NetStandard"); }));
                                _gatewayUpdateInfo.AddCurrentIndex();
                                HideAnimationAndShowMsg();
                                continue;
                            }
                            else if (gateway.OSVersion.ToUpper().Contains("WINDOWS") && isNetCore && !isDeb)
                            {
                                Dispatcher.Invoke(new Action(() => { System.Windows.MessageBox.Show(Application.Current.MainWindow, gateway.IP + "的操作系统是windows,dll的.net 不是 .NetFramwork"); }));
                                _gatewayUpdateInfo.AddCurrentIndex();
                                HideAnimationAndShowMsg();
                                continue;
                            }
                            else if (gateway.OSVersion.ToUpper().Contains("WINDOWS") && isDeb)
                            {
                                Dispatcher.Invoke(new Action(() => { System.Windows.MessageBox.Show(Application.Current.MainWindow, gateway.IP + "的操作系统是windows,不能使用deb软件包升级"); }));
                                _gatewayUpdateInfo.AddCurrentIndex();
                                HideAnimationAndShowMsg();
                                continue;
                            }


                            // Set once any node reaches StartUpdate. If none does, the overlay is
                            // hidden at the end of the loop instead of by the last transfer
                            // callback.
                            isUpdateing = true;
                            //复制文件到备份文件夹
                            string backFileName = DateTime.Now.ToString("yyyy-MM-dd HHmmss");
                            // A copy of the update file is kept under UpdateBack in the
                            // application folder, in a subfolder named by the time to the second.
                            // Nodes processed within the same second share that folder, and
                            // overwrite is on, so the repeated copy does not throw.
                            string backPath = AppDomain.CurrentDomain.BaseDirectory + "\\UpdateBack\\" + backFileName;
                            if (!Directory.Exists(backPath))
                            {
                                Directory.CreateDirectory(backPath);
                            }
                            File.Copy(path, backPath + "\\" + Path.GetFileName(path), true);

                            StartUpdate(path, gateway);
                        }
                        // Closes the info view of the view model's selected node once every node
                        // has been handed to StartUpdate or skipped.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScadaWorkbenchManager.Close("ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll" + _viewModel?.SelectedNetViewModel.IP, false);
                            if (!isUpdateing)
                            {
                                AnimationConfig.Hide();
                            }
                        }));
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex);
                AnimationConfig.Hide();
            }
        }

        /// <summary>
        /// Called after each node's outcome, from worker threads and transfer callbacks. Only when
        /// CanHideAnimation reports the batch as complete does it hide the overlay, show the
        /// gathered messages and clear the record for the next batch.
        /// </summary>
        private void HideAnimationAndShowMsg()
        {
            if (_gatewayUpdateInfo.CanHideAnimation())
            {
                Dispatcher.Invoke(() => { AnimationConfig.Hide(); });
                if (!string.IsNullOrEmpty(_gatewayUpdateInfo.Msg))
                {
                    ScadaWorkbenchManager.ShowMessage(_gatewayUpdateInfo.Msg);
                }

                _gatewayUpdateInfo.ClearInfo();
            }
        }

        /// <summary>
        /// Asks the node for a temp folder, starts uploading the file there on port 7673 with a
        /// fresh transfer engine, and on completion calls the node's UpdateSoftware method with the
        /// remote path. Each outcome path counts the node once and adds a message where needed: no
        /// temp folder, an upload error, another client uploading, or a finished install call.
        /// </summary>
        private void StartUpdate(string sourceFilePath, GatewayViewModel gatewayViewModel)
        {
            string errStr = string.Empty;
            // A null channel or reply yields an empty path, which counts the node as finished with
            // an error.
            string gatewayFileTempPath = gatewayViewModel?.Channel?.ExecRemoteMethod<string>("GetUpdateSoftwareTmpDir");
            if (string.IsNullOrEmpty(gatewayFileTempPath))
            {
                errStr = gatewayViewModel.IP + "：无法获取远程存储更新文件的临时路径";
                Logger.Warn(errStr);
                _gatewayUpdateInfo.AddMsg(errStr);
                _gatewayUpdateInfo.AddCurrentIndex();
                HideAnimationAndShowMsg();
                return;
            }

            // For remote folder /tmp/u and local file C:\a\pkg.deb this yields /tmp/u/pkg.deb. The
            // replace turns any backslash that Path.Combine adds on Windows into a forward slash.
            string saveFileName = Path.Combine(gatewayFileTempPath, Path.GetFileName(sourceFilePath)).Replace("\\", "/");

            DateTime dtTime = DateTime.Now;
            // The previous engine, if any, is disposed before a new one with fresh handlers takes
            // its place.
            if (gatewayViewModel.Engine != null)
                gatewayViewModel.Engine.Dispose();
            gatewayViewModel.Engine = TransferEngineFactory.CreateTransferEngine();

            gatewayViewModel.Engine.FileUploadingEvents.TransferStart += (TransferStartEventArgs args) => { };
            // Every existing-file query is answered with true.
            gatewayViewModel.Engine.FileUploadingEvents.FileExist += (System.EventArgs args) => { return true; };

            gatewayViewModel.Engine.FileUploadingEvents.TransferComplete += (System.EventArgs args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // The install call runs on a separate task. A null reply is reported as an
                    // update timeout, and a failed reply with the node's error text.
                    InvokeMessage result = gatewayViewModel?.Channel?.ExecRemoteMethod<InvokeMessage>("UpdateSoftware", new object[] { saveFileName });
                    if (result == null || !result.IsSuccess)
                    {
                        string subErrStr = result == null ? "调用更新超时" : result.ErrorMsg;
                        errStr = gatewayViewModel.IP + "：" + subErrStr;
                        Logger.Warn(errStr);

                        _gatewayUpdateInfo.AddMsg(errStr);
                    }

                    _gatewayUpdateInfo.AddCurrentIndex();
                    HideAnimationAndShowMsg();

                    try
                    {
                        // Temp cleanup runs after the node is counted, for every node, whether or
                        // not its install call succeeded. A missing temp folder ends the cleanup
                        // quietly.
                        if (!Directory.Exists(ZALVIRIO.SCADA.Helper.ScadaEnvironment.OSCommand.GetSystemTmpDir()))
                        {
                            return;
                        }
                        // The first MELLARIA_Update_ folder found is deleted and the loop stops there.
                        // Matching files found before that folder are all deleted.
                        foreach (var directory in Directory.GetFileSystemEntries(ZALVIRIO.SCADA.Helper.ScadaEnvironment.OSCommand.GetSystemTmpDir()))
                        {
                            if (Directory.Exists(directory) && directory.Contains("MELLARIA_Update_"))
                            {
                                Directory.Delete(directory, true);
                                break;
                            }
                            else if (File.Exists(directory) && directory.Contains("MELLARIA_Update_"))
                            {
                                File.Delete(directory);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("更新软件完成后删除临时文件失败：" + ex?.Message);
                    }
                });
            };
            // Transfer errors are reported on their own task with the exception text, and the node
            // is counted as finished.
            gatewayViewModel.Engine.FileUploadingEvents.TransferError += (TransferErrorEventArgs args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    errStr = gatewayViewModel.IP + "：传输错误：" + args.Exception.Message + "\r\n";

                    _gatewayUpdateInfo.AddMsg(errStr);
                    _gatewayUpdateInfo.AddCurrentIndex();
                    HideAnimationAndShowMsg();

                    Logger.Warn(errStr);
                });
            };
            // Raised when another client is already uploading to the node; the node is counted as
            // finished with a message naming that client's address.
            gatewayViewModel.Engine.FileUploadingEvents.TransferFileExistUploding += (TransferFileExistUplodingEventArgs args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    errStr = gatewayViewModel.IP + "：存在有其他客户端（" + args.ServerUploadStateInfo.RemoteIP + "）正在上传文件到服务器，请稍后再尝试";

                    _gatewayUpdateInfo.AddMsg(errStr);
                    _gatewayUpdateInfo.AddCurrentIndex();
                    HideAnimationAndShowMsg();

                    Logger.Warn(errStr);
                });
            };
            // Progress is the share sent so far; 5 MB of 20 MB, for example, gives 25. It is shown
            // with the node's host on the UI thread.
            gatewayViewModel.Engine.FileUploadingEvents.TransferStep += (TransferStepEventArgs args) =>
            {

                string speed = $"{args.TransferLen / 1024 / 1024 * 1000 / (DateTime.Now - dtTime).TotalMilliseconds}Mb/s";
                var percent = args.TransferLen * 100 / args.TotalLen;

                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    AnimationConfig.MsgContent = $"正在传输到{gatewayViewModel.IP.Split(':')[0]} 传输完成 {percent}%";
                }));
            };

            string err = string.Empty;
            // Only the host part of the IP is used; the transfer goes to port 7673, not to the
            // port stored in IP.
            gatewayViewModel.Engine.StartUpLoad(gatewayViewModel.IP.Split(':')[0], 7673, sourceFilePath, saveFileName, ref err);
        }
        /// <summary>
        /// Maps each node's OSVersion, with spaces removed, to the first supported system it
        /// matches. Windows may appear anywhere in the string, while the others must start it,
        /// because &amp;&amp; binds tighter than ||. "Microsoft Windows 10" becomes Windows and
        /// "Ubuntu 20.04" becomes Ubuntu. The check is case-sensitive, and a string matching none
        /// keeps the value from the previous node, or Windows for the first node.
        /// </summary>
        private bool CheckSelectedGatewaysOsIsSame(IList<GatewayViewModel> gatewayViewModels, out OsVersions outVersion, out string msg)
        {
            msg = string.Empty;
            outVersion = OsVersions.Windows;
            if (gatewayViewModels == null || gatewayViewModels.Count <= 0)
            {
                msg = "表中无选中行";
                return false;
            }
            string currentAllGatewaysVersion = string.Empty;
            foreach (var gatewayViewModel in gatewayViewModels)
            {
                if (string.IsNullOrEmpty(gatewayViewModel.OSVersion))
                {
                    msg = "选中行" + gatewayViewModel.IP + "系统版本为空，无法确定服务节点系统类型";
                    return false;
                }

                string osVersionTrim = gatewayViewModel.OSVersion.Trim().Replace(" ", "");
                foreach (var item in allSupportOsVersions)
                {
                    if (item == OsVersions.Windows && osVersionTrim.Contains(item.ToString()) || osVersionTrim.StartsWith(item.ToString()))
                    {
                        outVersion = item;
                        break;
                    }
                }

                // The first node sets the reference system; any later node with a different system
                // fails the whole selection.
                if (string.IsNullOrEmpty(currentAllGatewaysVersion))
                {
                    currentAllGatewaysVersion = outVersion.ToString();
                }
                else
                {
                    if (currentAllGatewaysVersion != outVersion.ToString())
                    {
                        msg = "选中行中存在多种系统";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The filter depends on the system: .exe for Windows, .deb for Ubuntu and Debian, .rpm for
        /// RedHat and CentOS, each also offering .zip, .dll and all files. A cancelled dialog
        /// returns null with an empty errorMsg.
        /// </summary>
        private string GetUpdateFilePath(OsVersions version, out string errorMsg)
        {
            errorMsg = string.Empty;
            string filterIns = "安装或者可执行文件(*.exe)|*.exe|压缩文件(*.zip)|*.zip|dll文件(*.dll)|*.dll|所有文件(*.*)|*.*";
            if (version == OsVersions.Ubuntu || version == OsVersions.Debian)
            {
                filterIns = "安装文件(*.deb)|*.deb|压缩文件(*.zip)|*.zip|dll文件(*.dll)|*.dll|所有文件(*.*)|*.*";
            }
            if (version == OsVersions.RedHat || version == OsVersions.CentOS)
            {
                filterIns = "安装文件(*.rpm)|*.rpm|压缩文件(*.zip)|*.zip|dll文件(*.dll)|*.dll|所有文件(*.*)|*.*";
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filterIns;
            if (dlg.ShowDialog() != true)
            {
                return null;
            }
            return dlg.FileName;
        }

        /// <summary>
        /// Returns true to continue the update. Which files are compared at all is decided per
        /// system below, and a file without a FileVersion passes. A chosen version equal to every
        /// node's version blocks the update with a message. A running version above the chosen one
        /// needs a confirmation.
        /// </summary>
        private bool CheckInstallerVersion(List<GatewayViewModel> gatewayViewModels, string path, OsVersions osVersion)
        {
            if (gatewayViewModels == null || gatewayViewModels.Count <= 0)
            {
                return false;
            }

            string installVersionNumber = string.Empty;
            if (osVersion != OsVersions.Windows)
            {
                if (path?.ToLower().EndsWith("deb") == false && path?.ToLower().EndsWith("rpm") == false)
                {
                    return true;
                }

                installVersionNumber = GetInstallerVersion_Linux(path);
            }
            else
            {
                var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                // On Windows, only files whose ProductName contains "MELLARIA" are version-checked.
                // Any other file passes without a check.
                if (!(info != null && !string.IsNullOrEmpty(info.ProductName) && info.ProductName.Contains("MELLARIA")))
                {
                    return true;
                }

                installVersionNumber = GetInstallerVersion_Windows(path);
            }
            if (string.IsNullOrEmpty(installVersionNumber))
            {
                return true;
            }


            string msg = string.Empty;
            // allIsSame is shared across nodes: once one node differs, it stays false, so later
            // nodes add no "same" line. Nodes at 2.3.5 and 2.3.6 with installer 2.3.6, for
            // example, produce no message, and the update proceeds.
            bool allIsSame = true;
            foreach (var gatewayViewModel in gatewayViewModels)
            {
                if (!string.IsNullOrEmpty(gatewayViewModel.FileVersion))
                {
                    List<string> runningVersions = gatewayViewModel.FileVersion.Split('.').ToList();
                    if (runningVersions.Count >= 4)
                    {
                        runningVersions.RemoveAt(2);
                    }

                    var array = installVersionNumber.Split('.');

                    for (int i = 0; i < array.Length; ++i)
                    {
                        // Parts are compared numerically from the left, and the first unequal pair
                        // decides. A non-numeric part throws, as does a running version with fewer
                        // parts than the installer's; the exception ends up in UpdateSoftware's
                        // catch.
                        int runList = Convert.ToInt32(runningVersions[i]);
                        int inList = Convert.ToInt32(array[i]);

                        if (runList != inList)
                        {
                            if (runList > inList)
                            {
                                msg += gatewayViewModel.IP + "：当前运行版本（" + gatewayViewModel.FileVersion + "）大于选择版本（" + installVersionNumber + "）\r\n";
                            }
                            allIsSame = false;
                            break;
                        }
                    }

                    if (allIsSame)//两者版本号相同
                    {
                        msg += gatewayViewModel.IP + "：当前运行版本（" + gatewayViewModel.FileVersion + "）与选择版本（" + installVersionNumber + "）相同\r\n";
                    }
                }
            }

            if (!string.IsNullOrEmpty(msg) && allIsSame)
            {
                ScadaWorkbenchManager.ShowMessage(msg);
                return false;
            }
            if (!string.IsNullOrEmpty(msg) && !allIsSame && !ScadaWorkbenchManager.AskQuestion("存在以下问题，是否继续更新\r\n" + msg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the file's version resource. An empty or missing path yields null, which
        /// CheckInstallerVersion treats as nothing to compare.
        /// </summary>
        private string GetInstallerVersion_Windows(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (!File.Exists(filePath))
            {
                return null;
            }
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
            return info?.FileVersion;
        }

        /// <summary>
        /// The same lookup as the Windows variant. For a .deb or .rpm file it reads whatever
        /// version resource the file has; no FileVersion means the check is skipped.
        /// </summary>
        private string GetInstallerVersion_Linux(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (!File.Exists(filePath))
            {
                return null;
            }

            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
            return info?.FileVersion;
        }

        #region 日志上传

        /// <summary>
        /// Logs can be read from any number of selected rows.
        /// </summary>
        private bool CanUploadLog()
        {
            return NetGrid.SelectedItems != null && NetGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The dialog supplies the LogInfo request and the local target folder. After confirmation,
        /// the selected nodes are handled one after another on one new thread, each by
        /// StartUploadLog. StartUploadLog asks the node, through UpLoadLog, for the path of a file
        /// to fetch, and then downloads it as a zip. The previous dialog view model is disposed and
        /// replaced on each run.
        /// </summary>
        private object UploadLog(object[] paremeters)
        {
            try
            {
                var selectedRows = NetGrid.SelectedItems;

                if (selectedRows == null || selectedRows.Count <= 0)
                {
                    return null;
                }

                uploadLogViewModel?.Dispose();
                uploadLogViewModel = new UploadLogViewModel(null);

                MellariaWindowSetting uploadLogSetting = new MellariaWindowSetting
                {
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                    Title = "读取日志",
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                    Content = new UploadLogView(uploadLogViewModel)
                };

                if (ScadaWorkbenchManager.ShowWindow(uploadLogSetting) == true)
                {
                    AnimationConfig.Show();
                    AnimationConfig.MsgContent = "准备读取日志...";

                    // Set before the thread starts, so the batch is complete once every selected
                    // node has reported.
                    _gatewayUpdateInfo.Count = selectedRows.Count;
                    new Thread(() =>
                    {
                        foreach (var item in selectedRows)
                        {
                            StartUploadLog(uploadLogViewModel.LogInfo, item as GatewayViewModel, uploadLogViewModel.LocalLogPath);
                        }
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowMessage($"出现异常：{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// A node whose UpLoadLog call fails or returns no path is counted at once. Otherwise the
        /// file at the returned path is downloaded on port 7673 into a randomly named .zip in the
        /// local folder. The completion handler then unpacks it into a folder named after the
        /// node's SN.
        /// </summary>
        private void StartUploadLog(LogInfo logInfo, GatewayViewModel gatewayViewModel, string localLogPath)
        {
            string gatewayIP = gatewayViewModel.IP.Split(':')[0];
            InvokeMessage result = gatewayViewModel?.Channel?.ExecRemoteMethod<InvokeMessage>("UpLoadLog", new object[] { logInfo });
            // A reply counts as usable only when it succeeded and carries a remote path in
            // ReturnBody. A null reply is reported as a call timeout, together with
            // CheckVersionSupport's hint.
            if (result == null || !result.IsSuccess || 
                string.IsNullOrEmpty(result.ReturnBody))
            {
                string subErrStr = result == null ? "调用超时" : result.ErrorMsg;
                string errStr = gatewayIP + "：无法获取远程待上传日志的临时路径：" + subErrStr + "；" + CheckVersionSupport(gatewayViewModel, "UpLoadLog");
                Logger.Warn(errStr);
                _gatewayUpdateInfo.AddMsg(errStr);

                _gatewayUpdateInfo.AddCurrentIndex();
                HideAnimationAndShowMsg_UploadLog();
                return;
            }

            // The remote path is sent with forward slashes, whatever separators the node used.
            string fileNameToServerDir = result.ReturnBody.Replace("\\", "/");

            // The random name keeps archives from several nodes apart within the same local
            // folder.
            string localSaveFileTmpName = Path.Combine(localLogPath, "MELLARIA_" + Guid.NewGuid().ToString()+".zip");

            // Each node gets a new download engine, whose handlers below capture this node's host,
            // archive name and target folder.
            gatewayViewModel.DownLoadEngine = new DownLoadEngine();
            DateTime dtTime = DateTime.Now;

            //completed
            gatewayViewModel.DownLoadEngine.TransferComplete += (System.EventArgs args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string errStr = string.Empty;
                        bool downLoadFile = true;
                        if (!File.Exists(localSaveFileTmpName))
                        {
                            downLoadFile = false;
                            errStr = gatewayIP + "：文件传输完成后，未能找到临时上传的日志压缩文件";
                            Logger.Warn(errStr);
                            _gatewayUpdateInfo.AddMsg(errStr);
                            _gatewayUpdateInfo.AddCurrentIndex();
                            HideAnimationAndShowMsg_UploadLog();
                            return;
                        }

                        //解压
                        string folderName = localLogPath + "\\" + gatewayViewModel.SN;
                        // SN comes from the node, so the target folder is checked to make sure it
                        // resolves inside the local log folder. An SN such as ..\x resolves
                        // outside; the archive is then deleted and the node is reported instead.
                        if (!IsPathInFolder(localLogPath + "\\", folderName))
                        {
                            if (File.Exists(localSaveFileTmpName))
                            {
                                File.Delete(localSaveFileTmpName);
                            }
                            errStr = gatewayIP + "：服务节点序列号无效，无法创建日志目录：" + gatewayViewModel.SN;
                            Logger.Warn(errStr);
                            _gatewayUpdateInfo.AddMsg(errStr);
                            _gatewayUpdateInfo.AddCurrentIndex();
                            HideAnimationAndShowMsg_UploadLog();
                            return;
                        }
                        if (downLoadFile)
                        {
                            ZipHelper.UnZip(localSaveFileTmpName, folderName);
                        }

                        // The archive is removed after unpacking; the unpacked folder remains.
                        if(File.Exists(localSaveFileTmpName))
                        {
                            File.Delete(localSaveFileTmpName);
                        }

                        // The success text contains _logUploadSuccessStr and the folder path,
                        // which HideAnimationAndShowMsg_UploadLog needs in order to offer opening
                        // it.
                        errStr = gatewayIP + "：" + _logUploadSuccessStr + "！路径：" + folderName;
                        _gatewayUpdateInfo.AddMsg(errStr);
                        _gatewayUpdateInfo.AddCurrentIndex();
                        HideAnimationAndShowMsg_UploadLog(folderName);

                        // The node is asked to delete its temporary log file only after the local
                        // side is done. A failure there is logged and does not change the reported
                        // result.
                        try
                        {
                            gatewayViewModel?.Channel?.ExecRemoteMethod<InvokeMessage>("DeleteLogTmpFile");
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // Any failure after the transfer counts the node with a generic message;
                        // the details go only to the log.
                        string errStr = gatewayIP + "：文件传输完成后，执行出现异常，详情查看日志信息";
                        Logger.Error(errStr + "\r\n详情：" + ex.Message + "\r\n堆栈信息" + ex.StackTrace);
                        _gatewayUpdateInfo.AddMsg(errStr);
                        _gatewayUpdateInfo.AddCurrentIndex();
                        HideAnimationAndShowMsg_UploadLog();
                    }
                });
            };
            //error
            gatewayViewModel.DownLoadEngine.TransferError += (TransferErrorEventArgs args) =>
            {
                // Download errors count the node as finished. The message points to the log, which
                // gets the exception text and stack trace.
                Task.Factory.StartNew(() =>
                {
                    string errStr = gatewayIP + "：传输错误，详情请查看日志";
                    Logger.Error(errStr + "\r\n详情：" + args?.Exception?.Message + "\r\n堆栈信息" + args?.Exception?.StackTrace);

                    _gatewayUpdateInfo.AddMsg(errStr);
                    _gatewayUpdateInfo.AddCurrentIndex();
                    HideAnimationAndShowMsg_UploadLog();
                });
            };
            //不存在文件
            gatewayViewModel.DownLoadEngine.TransferFileNotExist += (TransferFileNotExistEventArgs args) =>
            {
                // Raised when the node no longer has a file at the returned path; it is counted
                // like an error.
                Task.Factory.StartNew(() =>
                {
                    string errStr = gatewayIP + "：服务器文件不存在：" + args?.FileName;
                    Logger.Warn(errStr ?? "");
                    _gatewayUpdateInfo.AddMsg(errStr);
                    _gatewayUpdateInfo.AddCurrentIndex();
                    HideAnimationAndShowMsg_UploadLog();
                });
            };
            //进度
            gatewayViewModel.DownLoadEngine.TransferStep += (TransferStepEventArgs args) =>
            {
                // Shows the percentage received; 3 MB of 12 MB, for example, gives 25. The overlay
                // is shown again on each step.
                string speed = $"{args.TransferLen / 1024 / 1024 * 1000 / (DateTime.Now - dtTime).TotalMilliseconds}Mb/s";
                var percent = args.TransferLen * 100 / args.TotalLen;

                Dispatcher.Invoke(new ThreadStart(() =>
                {
                    AnimationConfig.Show();
                    AnimationConfig.MsgContent = $"正在从{gatewayIP}传输 传输进度 {percent}%";
                }));
            };
            //init
            gatewayViewModel.DownLoadEngine.Init(gatewayIP, 7673, fileNameToServerDir, localSaveFileTmpName);
            //begin Download
            gatewayViewModel.DownLoadEngine.BeginDownLoad();
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath and given a trailing separator before a
        /// case-insensitive prefix test. With base C:\Logs\, the path C:\Logs\SN1 passes, while
        /// C:\Logs\..\Other becomes C:\Other\ and fails. The trailing separator keeps C:\LogsOld
        /// from matching C:\Logs.
        /// </summary>
        private static bool IsPathInFolder(string baseFolder, string path)
        {
            string baseFull = Path.GetFullPath(baseFolder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                full += Path.DirectorySeparatorChar;
            }
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs after every node outcome but acts only when the batch is complete. If the messages
        /// contain the success text, the user is asked whether to open a folder: the node's own
        /// folder when the batch had one node and a path was given, otherwise the local log folder.
        /// Batches with only failures just show the messages.
        /// </summary>
        private void HideAnimationAndShowMsg_UploadLog(string path = null)
        {
            if (_gatewayUpdateInfo.CanHideAnimation())
            {
                Dispatcher.Invoke(() => { AnimationConfig.Hide(); });
                if (!string.IsNullOrEmpty(_gatewayUpdateInfo.Msg))
                {
                    if (_gatewayUpdateInfo.Msg.Contains(_logUploadSuccessStr))
                    {
                        string filePath = string.Empty;
                        if (_gatewayUpdateInfo.Count == 1 && !string.IsNullOrEmpty(path))
                        {
                            filePath = path;
                        }
                        else
                        {
                            filePath = uploadLogViewModel.LocalLogPath;
                        }
                        
                        if (ScadaWorkbenchManager.AskQuestion(_gatewayUpdateInfo.Msg + "\r\n" + " \r\n \r\n是否打开文件夹？"))
                        {
                            System.Diagnostics.Process.Start(filePath);
                        }
                    }
                    else
                    {
                        ScadaWorkbenchManager.ShowMessage(_gatewayUpdateInfo.Msg);
                    }
                }

                _gatewayUpdateInfo.ClearInfo();
            }
        }
        #endregion

        private UploadLogViewModel uploadLogViewModel;

        private void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show a 1-based position, so the first row gets "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void DataGrid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the info view of the view model's selected node; a failure is only logged.
            try
            {
                _viewModel.OpenGatewayInfo();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private void btn_reflash_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the card list on a worker thread behind the overlay.
            AnimationConfig.MsgContent = "正在搜索... ...";
            AnimationConfig.Show();
            new Thread(() =>
            {
                ReflashLocalNetwork();
            }).Start();

        }
        private void ReflashLocalNetwork()
        {
            // Each local card address maps to itself, and "All" is added only when at least one
            // card exists. The previous selection is restored if that card is still present, and
            // view1 is rebound on the UI thread.
            string lastSelectedNet = _viewModel.SelectedNet;
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            var ips = GatewayHelper.GetAllNetworkCardIP();
            if (ips != null && ips.Count > 0)
            {
                foreach (var ipString in ips)
                {
                    keyValuePairs.Add(ipString, ipString);
                }
                keyValuePairs.Add("All", "All");
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                _viewModel.NetCards = keyValuePairs;
                if (keyValuePairs.Count > 0 && lastSelectedNet != null && keyValuePairs.ContainsKey(lastSelectedNet))
                {
                    _viewModel.SelectedNet = lastSelectedNet;
                }
                view1.SetDataContext("SelectedNet", _viewModel.GetNetCards(), "Key", "Value");
                this.AnimationConfig.Hide();
            }));
        }

        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NetGrid.Focus();
        }

        #region 私有方法
        private string GetPath(string describTion)
        {
            // Returns the chosen folder, or an empty string when the dialog is cancelled; callers
            // treat an empty string as a cancel.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = _lastSelectedPath;
            fbd.Description = describTion;
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The assignment both returns the chosen path and stores it as the start folder
                // for the next dialog.
                return _lastSelectedPath = fbd.SelectedPath;
            }
            return string.Empty;
        }

        private void AddGataway_Click(object sender, RoutedEventArgs e)
        {
            // Adds one node by address: the dialog provides the local card, the remote IP and the
            // port, and nothing happens when no card is selected.
            AddAppointGatewayWindow window = new AddAppointGatewayWindow();
            var r = window.ShowDialog();
            if (r == true)
            {
                if (window.GetSelectedNet() == null)
                {
                    return;
                }
                AddGataway(window.GetSelectedNet(), window.GetIP(), window.GetPort(), "Who is SMCD gateway\r\n");
            }
        }

        private bool AddGataway(string localIp, string romoteIp, int port, string msg)
        {
            // Sends one probe from the given local card to the given address and port and waits
            // for one reply. A reply adds the found node. With no reply, a row holding only
            // "ip:port" is still added, so the address stays in the list. Both outcomes show a
            // message, and the return value is true only when a node answered.
            byte[] sendMsg = Encoding.ASCII.GetBytes(msg);
            try
            {
                IPAddress loaclIP = IPAddress.Parse(localIp);
                Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socketSend.Bind(new IPEndPoint(loaclIP, 0));
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(romoteIp), port);
                socketSend.SendTo(sendMsg, endPoint);
                socketSend.ReceiveTimeout = 50;
                var sm = _viewModel.FindeGateway(socketSend, 500);
                if (sm != null)
                {
                    lock (_viewModel.Children)
                    {
                        Dispatcher.Invoke(new ThreadStart(() => { _viewModel.AddGateway(sm); }));
                    }
                }
                else
                {
                    Dispatcher.Invoke(new ThreadStart(() => { _viewModel.AddGateway(new GatewayViewModel() { IP = string.Format("{0}:{1}", romoteIp, port) }); }));
                }
                ScadaWorkbenchManager.ShowMessage(sm == null ? "查找服务节点失败" : "查找服务节点成功", "提示");
                return sm == null ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "查找服务节点失败");
                return false;
            }
        }
        #endregion

        #region 公共方法
        public void DeleteGateway()
        {
            // Removes the selected node from the view model's list; no remote call is made here.
            _viewModel?.RemoveGateway(_viewModel.SelectedNetViewModel);
        }
        #endregion

        public void CancelAnimation(object sender, EventArgs e)
        {
            // Hooked to AnimationCancelled, so cancelling the overlay stops an address scan before
            // its remaining probes.
            _stopScan = true;
        }

        #region 导入导出

        private bool CanExcuteImport()
        {
            // Import is always available.
            return true;
        }
        public object Import(object[] paremeters)
        {
            // Imports rows from an .xls or .xlsx file through the view model, which returns a
            // success flag plus a text that is shown either way. The grid then commits pending
            // edits and refreshes. A cancelled dialog returns before the overlay is shown.
            BaseMELLARIAUserControl baseMellariaUserControl = null;
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "Excel 97-2003工作簿(*.xls)|*.xls|Excel 工作簿(*.xlsx)|*.xlsx";
            try
            {
                if (openFileDlg.ShowDialog() != true)
                {
                    return null;
                }

                string result = string.Empty;

                // The busy overlay is shown on the first BaseMELLARIAUserControl in the parent window,
                // which may be a host control. This control is used only when none is found.
                baseMellariaUserControl = this.FindParentObject<Window>().FindFirstVisualChild<BaseMELLARIAUserControl>();
                if (baseMellariaUserControl == null)
                {
                    baseMellariaUserControl = this;
                }
                baseMellariaUserControl.AnimationConfig.Show();
                baseMellariaUserControl.AnimationConfig.MsgContent = "正在导入变量...";
                try
                {
                    if (_viewModel.Import(openFileDlg.FileName, out result))
                    {
                        ScadaWindowManager.ShowMessage("导入成功！\r\n" + result, "提示");
                    }
                    else
                    {
                        ScadaWindowManager.ShowMessage("导入失败！详情如下：\r\n" + result, "提示");
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                    ScadaWindowManager.ShowException(ex, "导入出现异常！");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWindowManager.ShowException(ex, "导入出现异常！");
            }
            // The overlay is hidden whether the import succeeded, failed or threw. The null checks
            // cover an exception thrown before the overlay control was found.
            baseMellariaUserControl?.AnimationConfig?.Hide();
            NetGrid.CommitEdit();
            NetGrid.Items.Refresh();
            NetGrid.Focus();
            return null;
        }

        private bool CanExcuteExportToExcel()
        {
            // Export is blocked only when a view model exists and has no rows.
            if (this._viewModel != null && _viewModel.Children.Count <= 0)
            {
                return false;
            }
            return true;
        }

        private object ExcuteExportToExcel(object[] paremeters)
        {
            // Writes the list to an Excel file chosen in a save dialog that starts on the desktop
            // with a default name. On success, the user may open the file with its associated
            // program. An empty list shows a message and stops.
            BaseMELLARIAUserControl baseMellariaUserControl = null;
            if (_viewModel.Children.Count == 0)
            {
                ScadaWindowManager.ShowMessage("表中无数据", "提示");
                return null;
            }

            string fileName = "服务节点列表信息";

            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Filter = "Excel 97-2003工作簿(*.xls)|*.xls|Excel 工作簿(*.xlsx)|*.xlsx",
                FileName = fileName
            };

            if (saveFileDlg.ShowDialog() == true)
            {
                try
                {
                    baseMellariaUserControl = this.FindParentObject<Window>().FindFirstVisualChild<BaseMELLARIAUserControl>();
                    if (baseMellariaUserControl == null)
                    {
                        baseMellariaUserControl = this;
                    }
                    baseMellariaUserControl.AnimationConfig.Show();
                    baseMellariaUserControl.AnimationConfig.MsgContent = "正在导出变量...";
                    string str;
                    if (_viewModel.Export(saveFileDlg.FileName, out str))
                    {
                        if (ScadaWindowManager.AskQuestion("导出成功！\r\n路径：" + saveFileDlg.FileName + "\r\n是否打开表格?"))
                        {
                            System.Diagnostics.Process.Start(saveFileDlg.FileName);
                        }
                    }
                    else
                    {
                        ScadaWindowManager.ShowMessage("导出失败！详情如下：\r\n" + str);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    ScadaWindowManager.ShowException(ex, "导出出现异常！");
                }
            }
            baseMellariaUserControl?.AnimationConfig?.Hide();
            NetGrid.Focus();
            return null;
        }
        #endregion

        #region 关闭
        public void Close()
        {
            // Clears the list, disposes the device board view model and unhooks the cancel handler
            // that the constructor attached.
            _viewModel?.ClearGateway();
            _deviceBoardViewModel?.Dispose();
            _deviceBoardViewModel = null;
            _deviceBoard = null;
            this.AnimationCancelled -= CancelAnimation;
        }
        #endregion

        #region 远程终端
        private void btn_RemoteTerminal_Click(object sender, RoutedEventArgs e)
        {
            // For a single selected row, the node's remote terminal service is checked first.
            // Windows nodes are refused, state 1 is reported as no service found, and state 2
            // offers a restart and then stops; any other state continues. The terminal then opens
            // on the host part of SelectedNetViewModel's IP, or on an empty host when none is set.
            if (NetGrid.SelectedItems.Count == 1)
            {
                GatewayViewModel selectedGateway = NetGrid.SelectedItem as GatewayViewModel;

                if (selectedGateway.OSVersion.ToUpperInvariant().Contains("WINDOWS"))
                {
                    ScadaWorkbenchManager.ShowMessage("当前系统不支持远程终端");
                    return;
                }

                int result = selectedGateway.Channel.ExecRemoteMethod<int>("GetSSHServerState");
                if (result == 1)
                {
                    ScadaWorkbenchManager.ShowMessage("未检测到远程终端服务");
                    return;
                }
                if (result == 2)
                {
                    if (ScadaWorkbenchManager.AskQuestion("远程终端服务未启动，是否启动"))
                    {
                        selectedGateway.Channel.ExecRemoteMethod<object>("RestartSSHServer");
                        ScadaWorkbenchManager.ShowMessage("已尝试启动远程终端服务，请稍后重新打开远程终端功能");
                    }
                    return;
                }
            }

            string ip = _viewModel?.SelectedNetViewModel?.IP;

            string gatewayName = _viewModel?.SelectedNetViewModel?.Name;

            if (string.IsNullOrEmpty(ip))
            {
                ip = string.Empty;
            }
            string gatewayIP = ip.Split(':')[0];

            RemoteLink.RemoteLinkManager remoteLinkManager = new RemoteLink.RemoteLinkManager();
            remoteLinkManager.ShowWindow(gatewayIP, "", "", this, gatewayName);
        }


        #endregion

        /// <summary>
        /// 控制服务节点
        /// </summary>
        public void Start()
        {
            // Starts the runner on the selected node when the selected row is a node; otherwise
            // nothing happens.
            if (NetGrid.SelectedItem is GatewayViewModel gatewayViewModel)
            {
                gatewayViewModel.StartRunner();
            }
        }

        private void NetGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The old board view model is disposed on every change. A new board is built only when
            // at least one selected row is a node, and it then replaces the old control in
            // Grid_DeviceBoard.
            _deviceBoardViewModel?.Dispose();
            if (NetGrid.SelectedItems?.Count > 0)
            {
                List<GatewayViewModel> gatewayViewModels = new List<GatewayViewModel>();
                foreach (var item in NetGrid.SelectedItems)
                {
                    if (item is GatewayViewModel gatewayViewModel)
                    {
                        gatewayViewModels.Add(gatewayViewModel);
                    }
                }
                if (gatewayViewModels.Count > 0)
                {
                    _deviceBoardViewModel = new DeviceBoardViewModel(gatewayViewModels);
                    _deviceBoard.Dispose();
                    _deviceBoard = new DeviceBoard(_deviceBoardViewModel);
                    Grid_DeviceBoard.Children.Clear();
                    Grid_DeviceBoard.Children.Add(_deviceBoard);
                }
            }
        }
        private string CheckVersionSupport(GatewayViewModel gatewayViewModel, string methodName)
        {
            // Returns a hint when the node's last request for methodName failed with a
            // method-not-found error, and an empty string otherwise, so callers can append the
            // result to their messages unconditionally.
            string result = string.Empty;
            if (string.IsNullOrEmpty(methodName))
            {
                return result;
            }
            var lastQuest = gatewayViewModel.Channel.GetLastRequestResult(methodName);
            if (lastQuest != null && lastQuest.Error != null && lastQuest.Error.SearchError("Method is not found"))
            {
                result = "服务节点版本不支持该功能，请注意升级到与当前对应的版本";
            }

            return result;
        }
    }
}
