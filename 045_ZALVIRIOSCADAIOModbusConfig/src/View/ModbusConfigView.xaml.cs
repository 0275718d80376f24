/*
 * Device configuration page for the protocol fields, with a button that opens an advanced settings
 * dialog for the same device. The page's view model and the dialog's view model each save their
 * own edits, and Device is kept so the dialog can be built from it.
 */
using ZALVIRIO.SCADA.IO.ModbusConfig.ViewModel;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.ModbusConfig.View
{
    /// <summary>
    /// ModbusConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ModbusConfigView : BaseView
    {
        ModbusConfigViewModel viewModel;
        public BaseDevice Device
        {
            get; set;
        }

        public ModbusConfigView(BaseDevice device)
        {
            InitializeComponent();
            viewModel = new ModbusConfigViewModel(device);
            this.ViewModel = viewModel;
            this.Device = device;
            // Only the four listed properties appear in the generated form.
            this.main_grid.Children.Add(new AutoView(viewModel, 1, Orientation.Horizontal, new string[] { "ProtocolFormat", "DeviceNo", "MaxPackageLength", "StringFormat" }));
            DataContext = viewModel;
        }

        /// <summary>
        /// 打开高级参数设置，确定后写回设备的协议配置
        /// </summary>
        private void AdvanceSetting_Click(object sender, RoutedEventArgs e)
        {
            var advanceView = new ModbusAdvanceSettingView(Device);
            var frm = new AutoPopFrm { ContentSource = advanceView };
            // ShowWindow returns a nullable result, and only an explicit true saves. The dialog's
            // view model then writes to the device config at once, apart from this page's
            // SaveModel, and the cast throws if it is not an IOConfigBaseViewModel.
            if (ScadaWorkbenchManager.ShowWindow(frm.CreateWindowSetting(advanceView.Title)) == true)
            {
                ((IOConfigBaseViewModel)advanceView.ViewModel).SaveModel();
            }
        }

        public override bool SaveModel()
        {
            // Exceptions become false rather than reaching the caller.
            try
            {
                viewModel.SaveModel();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
