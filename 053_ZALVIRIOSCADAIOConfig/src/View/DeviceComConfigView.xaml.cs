/*
 * Shows the common device settings bound to a DeviceComConfigViewModel. That view model is also
 * the ViewModel whose Error the enclosing dialog checks. The view opens an advanced-settings
 * window and a redundancy window. The redundancy view is created only in Set, so Set must run
 * before the redundancy button or RddcConfirm is used. RddcConfirm then applies the redundancy
 * settings once the dialog's OK is accepted.
 */
using System.Windows;
using ZALVIRIO.SCADA.IOConfig.View.Redundancy;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// DeviceComConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceComConfigView : BaseView
    {
        private RedundancyView _redundancyView;
        private DeviceDataGridViewModel _deviceDataGridViewModel;
        private DeviceTreeNodeViewModel _treeViewSelectedItem;
        public BaseDevice Device { get; set; }
        private DeviceComConfigViewModel _deviceViewModel;
        public DeviceComConfigView(DeviceDataGridViewModel deviceDataGridViewModel, BaseDevice device, bool isModify)
        {
            InitializeComponent();
            _deviceViewModel = new DeviceComConfigViewModel(deviceDataGridViewModel, device, isModify);
            _deviceDataGridViewModel = deviceDataGridViewModel;
            // ViewModel and DataContext refer to the same object, so bindings and the dialog's
            // validation see one state.
            ViewModel = _deviceViewModel;
            Device = device;
            DataContext = _deviceViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a fresh advanced-settings view for the current Device.
            AutoPopFrm msg = new AutoPopFrm
            {
                ContentSource = new DeviceAdvanceConfigView(Device)
            };
            ScadaWorkbenchManager.ShowWindow(msg.CreateWindowSetting("高级设置"));
        }

        private void Rddc_Btn_Click(object sender, RoutedEventArgs e)
        {
            // BeforeOpen is called on the same redundancy view instance each time before it is
            // shown.
            _redundancyView.BeforeOpen();
            ScadaWorkbenchManager.ShowWindow(_redundancyView.CreateWindowSetting("冗余配置"));
        }
        /// <summary>
        /// 弹出确认取消框后，确定按钮执行回调函数
        /// </summary>
        internal void RddcConfirm()
        {
            _redundancyView.btn_ok_Click();
        }

        internal void Set(ChannelListViewModel channelListViewModel)
        {
            DeviceViewModel deviceViewModel = null;
            // Matches by device name. If several child view models share the name, the last one
            // wins; with no match, null is passed to RedundancyView.
            foreach (var vmChildView in _deviceDataGridViewModel.ChildViewModels)
            {
                if (vmChildView.Name == Device.Name)
                {
                    deviceViewModel = vmChildView as DeviceViewModel;
                }
            }
            
            _redundancyView = new RedundancyView(deviceViewModel, _deviceDataGridViewModel.GetRootNode(),Device);
            // Hands the channel list view model to the redundancy view.
            _redundancyView.Set(channelListViewModel);
        }
    }
}
