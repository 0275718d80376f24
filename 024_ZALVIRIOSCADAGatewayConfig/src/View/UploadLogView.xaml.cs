/*
 * Code-behind for a log-upload settings control: it binds a view model, lets the user pick a local
 * log folder through a WinForms dialog, and saves on confirm.
 */
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// UploadLogView.xaml 的交互逻辑
    /// </summary>
    public partial class UploadLogView : UserControl
    {
        private UploadLogViewModel _viewModel;

        public UploadLogView(UploadLogViewModel viewModel)
        {
            // A null view model is replaced by one built with a null argument, so the handlers
            // below have an instance to use.
            if(viewModel == null)
                viewModel = new UploadLogViewModel(null);
            _viewModel = viewModel;

            this.InitializeComponent();
            this.DataContext = _viewModel;
        }

        private void Btn_ChoosePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the current path; cancelling leaves LocalLogPath unchanged.
            dlg.SelectedPath = _viewModel.LocalLogPath;
            dlg.Description = "请选择要放置的文件夹";
            if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                _viewModel.LocalLogPath = dlg.SelectedPath;
        }

        private void Button_Click_Comfirm(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveModel();
        }
    }
}
