using System;
using System.Windows;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// MES资源的地址或文件设置；确定时写回资源行
    /// </summary>
    public partial class MesSourceConfigView : Window
    {
        private readonly MesConfigViewModel _viewModel;

        public MesSourceConfigView(MesConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            cbPathType.ItemsSource = Enum.GetValues(typeof(PathType));
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            DialogResult = true;
        }
    }
}
