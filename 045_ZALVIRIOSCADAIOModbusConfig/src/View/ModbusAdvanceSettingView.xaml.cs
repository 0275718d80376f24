/*
 * Opens the advanced Modbus settings window for one device: the constructor builds a
 * ModbusAdvanceSettingViewModel from the device, sets it as both ViewModel and DataContext, and
 * fills main_grid with a generated AutoView.
 */
using ZALVIRIO.SCADA.IO.ModbusConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.ModbusConfig.View
{
    /// <summary>
    /// ModbusAdvanceSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class ModbusAdvanceSettingView : UICommon.View.BaseView
    {

        ModbusAdvanceSettingViewModel viewModel;
        public BaseDevice Device
        {
            get; set;
        }

        public ModbusAdvanceSettingView(BaseDevice device)
        {
            InitializeComponent();
            viewModel = new ModbusConfig.ViewModel.ModbusAdvanceSettingViewModel(device);
            this.ViewModel = viewModel;
            this.Device = device;
            this.Title = "Modbus高级参数设置";
            // These strings equal the view model's property names, so keep them in step when a
            // property is renamed.
            this.main_grid.Children.Add(new UICommon.AutoUI.AutoView(viewModel, 2, Orientation.Vertical, new string[]{ "CRCFormat","Int16Swap","Real32Swap","Real64Swap","StringSwap","Int32Swap","Int64Swap"}));
            DataContext = viewModel;
        }
    }
}
