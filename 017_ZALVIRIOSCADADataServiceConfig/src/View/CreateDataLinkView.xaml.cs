/*
 * Dialog for creating a data link of the type selected in the view model. On confirm, the new link
 * is exposed through DataLink for the caller to pick up. A second OPC UA server is refused.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.DataServiceConfig.View {
    /// <summary>
    ///     CreateDataLinkView.xaml 的交互逻辑
    /// </summary>
    public partial class CreateDataLinkView : UserControl {
        private readonly CreateDataLinkViewModel _viewModel;
        public DataLink DataLink { get; set; }

        public CreateDataLinkView(CreateDataLinkViewModel viewModel) {
            _viewModel = viewModel;
            DataContext = _viewModel;
            InitializeComponent();
        }

        /// <summary>
        ///     新建数据连接
        /// </summary>
        private void btn_Confirm(object sender, RoutedEventArgs e) {
            // Each existing child link is checked. Creation is blocked only when OPCUAServer is
            // selected and some existing link already has an OPCUAServerLinkConfig.
            foreach (var dataLink in _viewModel.DataLinkTreeViewModel.ChildViewModels) {
                var dataLinkModel = dataLink.Model as DataLink;
                // Children whose model is not a DataLink give null here and never block creation.
                if (dataLinkModel?.LinkConfig is OPCUAServerLinkConfig &&
                    _viewModel.DLSelectVaue == DataLinkType.OPCUAServer) {
                    ScadaWorkbenchManager.ShowMessage("已经存在OPCUAServer，不再创建！");
                    return;
                }
            }
            // When creation is refused, this line is skipped and DataLink keeps its previous
            // value.
            DataLink = _viewModel.CreateDataLink();
        }

        #region 视图接口

        public MellariaWindowSetting CreateWindowSetting(string title) {
            return new MellariaWindowSetting {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Title = title,
                Height = 300,
                Width = 560,
                Content = this
            };
        }

        #endregion
    }
}
