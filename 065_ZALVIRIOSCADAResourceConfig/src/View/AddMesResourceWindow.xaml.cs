using System.Windows;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// 新增MES资源：名称、类型和描述；确定时 IsSave 为 true
    /// </summary>
    public partial class AddMesResourceWindow : Window
    {
        private readonly AddMesResourceViewModel _viewModel;

        public AddMesResourceWindow(AddMesResourceViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            _viewModel.IsSave = true;
            Close();
        }
    }
}
