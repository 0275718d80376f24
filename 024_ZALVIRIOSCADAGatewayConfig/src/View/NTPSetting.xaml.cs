/*
 * Code-behind for an NTP settings control: the injected view model becomes the DataContext, and
 * the confirm handler checks its values before asking it to save.
 */
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// NTP设置详细信息视图
    /// </summary>
    public partial class NTPSetting : System.Windows.Controls.UserControl
    {
        private NTPSettingViewModel _viewModel;

        public NTPSetting(NTPSettingViewModel viewModel)
        {
            _viewModel = viewModel;

            this.InitializeComponent();
            this.DataContext = _viewModel;
        }

        private void Button_Click_Comfirm(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty server IP is rejected only while the NTP client is enabled; marking the
            // event handled and returning skips SaveModel.
            if (_viewModel.EnableNTPClient && string.IsNullOrEmpty(_viewModel.NTPServerIP))
            {
                ScadaWorkbenchManager.ShowMessage("NTP服务器的IP不能为空");
                e.Handled = true;
                return;
            }

            _viewModel.SaveModel();
        }
    }
}
