/*
 * Lets the operator pick a certificate file and writes its path into the shared OPC UA view model.
 * That view model is also the control's data context, so bindings on this control see the new
 * path.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.View
{
    /// <summary>
    /// 证书登入界面
    /// </summary>
    public partial class CerLogin : UserControl
    {
        private ViewModel.OpcUaConfigViewModel _viewModel;
        public CerLogin()
        {
            InitializeComponent();
        }
        
        public CerLogin(ViewModel.OpcUaConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // Binding to the caller's view model means the chosen path lands on the same object
            // the parent page uses.
            this.DataContext = _viewModel;
        }
      
        /// <summary>
        /// 获取证书路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_cerPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "所有文件(*.*)|*.*",
                Title = "选择证书",
                Multiselect = false
            };
            
            // Cancelling the dialog returns here, leaving CertPath unchanged.
            if (dialog.ShowDialog() == false)
            {
                return;
            }
            // Only the view-model constructor sets _viewModel; the parameterless constructor
            // leaves it null.
            _viewModel.CertPath = dialog.FileName;
        }
    }
}
