/*
 * Modal dialog over a ServiceConfigViewModel. The constructor sets the data context and adds a
 * service tree with every item selected. The confirm button saves the view model and closes with
 * DialogResult true only when the name is valid. Callers treat ShowDialog returning true as the
 * signal to go on.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.NetServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.NetServiceConfig.View
{
    /// <summary>
    /// ServiceConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceConfigView : Window
    {
        private ServiceConfigViewModel _viewModel = null;

        public ServiceConfigView(ServiceConfigViewModel viewModel)
        {
            InitializeComponent();
            this._viewModel = viewModel;
            this.DataContext = viewModel;

            this.Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            if (this._viewModel == null)
            {
                return;
            }
            // Name editing stays enabled only for owner services.
            if (!this._viewModel.IsOwnerService)
            {
                this.ServiceNameTB.IsReadOnly = true;
            }

            CustomTreeView customTreeView = new CustomTreeView(this._viewModel.TreeViewModel, true);
            customTreeView.IntiSelectAll();
            this.maingrid.Children.Add(customTreeView);
        }

        /// <summary>
        /// 单击了确认按钮
        /// </summary>
        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            // A name must pass IsValidName and must not be a keyword; otherwise the dialog stays
            // open with a message and nothing is saved.
            if (NameValidationHelper.IsValidName(this._viewModel.Name)
                && !NameValidationHelper.IsKeyword(this._viewModel.Name))
            {
                this._viewModel.Save();
                // Setting DialogResult to true is what makes ShowDialog return true in
                // NetServiceView and NetServiceItemViewModel.
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                ScadaWorkbenchManager.ShowMessage("文件名称不合法", "提示");
            }

        }

    }

}
