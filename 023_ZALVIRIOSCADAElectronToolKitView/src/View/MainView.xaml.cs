/*
 * Top-level page of the electronic kit editor, pairing a tree of sections with a right-hand panel.
 * Init takes the server as its first argument, builds the main view model and both child views,
 * then either adds runtime toolbar buttons and opens data sync or shows the section selected in
 * the tree. Switching to data sync writes the MES config into the server settings and rebuilds the
 * device view model when something was modified or the MES URL changed. In the runtime environment
 * the panel is never swapped, MES config opens in a pop-up window instead, and saving sits between
 * two server id calls.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.ElectronToolKitView.View
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : BaseView, IView
    {
        public string Id { get; set; } = "ZALVIRIO.SCADA.ElectronToolKitConfig.View.MainView,ZALVIRIO.SCADA.ElectronToolKitConfig.dll";
        public string DisplayName { get; set; } = "电子套件";

        public event EventHandler NotifySave;

        private MainViewModel _mainViewModel;
        private Dictionary<string, ElectornDevice> electornDevices = new Dictionary<string, ElectornDevice>();
        private ElectronToolKitServer electronToolKitServer;
        public DeviceInfoSync DeviceInfoSync;

        public MainView()
        {
            this.InitializeComponent();
        }
        #region BeginUse

        public void Init(params object[] paramers)
        {
            // The server must be the first argument; every later step uses the view models and
            // views built from it here.
            if (paramers != null && paramers.Length != 0)
            {
                var electronToolKitServer = paramers[0] as ElectronToolKitServer;
                if (electronToolKitServer != null)
                {
                    this.electronToolKitServer = electronToolKitServer;
                    this.electornDevices = this.electronToolKitServer.Setting.ElectornDevices;
                    _mainViewModel = new MainViewModel(electronToolKitServer);
                    this.DataContext = _mainViewModel;
                    ViewModel = _mainViewModel;
                    _mesConfigView = new MesConfigView(_mainViewModel.MesConfigViewModel);
                    this.DeviceInfoSync = new DeviceInfoSync(_mainViewModel.DeviceInfoViewModel);
                }
            }


            // Runtime mode skips the tree and goes straight to data sync, after attaching the
            // extra toolbar buttons to the sync page.
            if (MainViewModel.IsRunningEnv)
            {
                InitRunTimeFuction();
                ChangeDisplayRightView("数据同步");
                return;
            }
            // Outside runtime, the tree node selected at start decides the first page; its Header
            // text must match one of the cases in ChangeDisplayRightView.
            ChangeDisplayRightView(Convert.ToString(((TreeViewItem)this.TreeViewItems.SelectedItem).Header));

        }

        private void Btn_Save_OnClick(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void TreeViewItems_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection changes are ignored until the right-hand border exists.
            if (MyBorder == null)
            {
                return;
            }

            TreeViewItem tree = e.NewValue as TreeViewItem;
            ChangeDisplayRightView(Convert.ToString(tree.Header));
        }
        private void ChangeDisplayRightView(string header)
        {
            // A header matching neither case leaves the panel unchanged.
            switch (header)
            {
                case "MES服务配置":
                    if (_mesConfigView == null)
                    {
                        _mesConfigView = new MesConfigView(_mainViewModel.MesConfigViewModel);
                    }
                    if (!MainViewModel.IsRunningEnv)
                    {
                        MyBorder.Child = _mesConfigView;
                    }
                    break;
                case "数据同步":
                    // The main view model's modified flag is captured before the config is written
                    // into the settings.
                    bool isSave = false;
                    if (_mainViewModel.IsModify)
                    {
                        isSave = true;
                    }
                    _mainViewModel.MesConfigViewModel.SaveModel();
                    // Keeps the server pointing at the settings object that the config view model
                    // writes into, which a rebuilt device view model then reads.
                    electronToolKitServer.Setting = _mainViewModel.MesConfigViewModel.Setting;
                    // Example: loaded with URL X and edited to Y. Y differs from LastMesServerUrl,
                    // so a fresh DeviceInfoViewModel queries organisations from Y and the sync
                    // grid is rebound. Returning later with Y unchanged and nothing modified keeps
                    // the current device view model and its selections.
                    if (isSave || _mainViewModel?.MesConfigViewModel?.Setting?.MesServerUrl != _mainViewModel.LastMesServerUrl)
                    {
                        _mainViewModel.DeviceInfoViewModel = new DeviceInfoViewModel(electronToolKitServer);
                        _mainViewModel.LastMesServerUrl = electronToolKitServer.Setting.MesServerUrl;
                        this.DeviceInfoSync.SetDataContext(_mainViewModel.DeviceInfoViewModel);
                    }
                    if (!MainViewModel.IsRunningEnv)
                    {
                        MyBorder.Child = this.DeviceInfoSync;
                    }
                    break;
            }
        }
        public void Save()
        {
            // In runtime the server's MES ids are cleared before the model is written and updated
            // after it, so the save sits between those two server calls.
            if (MainViewModel.IsRunningEnv)
            {
                electronToolKitServer.ClearMesId();
            }
            _mainViewModel.SaveModel();
            if (MainViewModel.IsRunningEnv)
            {
                electronToolKitServer.UpdateMesId();
            }
        }
        #endregion

        public void Close()
        {
        }


        #region 命令绑定

        public UICommand OpenMesConfigCommand { get; set; }

        public UICommand SaveCommand { get; set; }
        private void InitRunTimeFuction()
        {
            // Built only in runtime mode, where both commands are appended to the sync page
            // toolbar; save is enabled only while the page's view model reports modifications.
            OpenMesConfigCommand = new UICommand(new DelegateCommand(OpenMesConfig), () =>
            {
                return true;
            }, null, "MES服务配置") { IconType = IconType.配置 };

            SaveCommand = new UICommand(new DelegateCommand(ExecuteSave), CanExecuteSave, null, "保存") { IconType = IconType.保存 };

            DeviceInfoSync.AddButton(OpenMesConfigCommand);
            DeviceInfoSync.AddButton(SaveCommand);
        }


        /// <summary>
        /// 是否能执行修改
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSave()
        {
            // ViewModel is the BaseView property that Init sets to the main view model.
            if (this.ViewModel.IsModify)
                return true;
            return false;
        }

        /// <summary>
        /// Created lazily by the tree or by the runtime pop-up and reused afterwards, so both show
        /// the same config view model.
        /// </summary>
        private MesConfigView _mesConfigView;

        /// <summary>
        /// 执行修改
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object ExecuteSave(object[] paremeters)
        {
            this.Save();
            return null;
        }

        /// <summary>
        /// 打开Mes配置页面
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object OpenMesConfig(object[] paremeters)
        {
            if (_mesConfigView == null)
            {
                _mesConfigView = new MesConfigView(_mainViewModel.MesConfigViewModel);
            }
            // The config view is hosted in a pop-up window. Only a true dialog result re-runs the
            // data-sync switch, which writes the config back and may rebuild the device list. Any
            // other result skips that, though the edits stay in the config view model.
            var mesConfigView = new AutoPopFrm { ContentSource = _mesConfigView };
            var window = mesConfigView.CreateWindowSetting("MES服务配置");
            bool? showWindow = ScadaWindowManager.ShowWindow(window);
            if (showWindow == true)
            {
                ChangeDisplayRightView("数据同步");
            }
            return null;
        }


        #endregion
    }
}
