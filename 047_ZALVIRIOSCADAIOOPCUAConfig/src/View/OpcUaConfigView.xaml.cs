using ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.View
{
    /// <summary>
    /// OpcUaConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class OpcUaConfigView : BaseView
    {
        private readonly OpcUaConfigViewModel _viewModel;
        private CerLogin _cer;
        private UserLogin _user;

        public OpcUaConfigView()
        {
            InitializeComponent();
        }

        public OpcUaConfigView(BaseDevice device) : base()
        {
            InitializeComponent();
            this._viewModel = new OpcUaConfigViewModel(device);
            this._viewModel.LoadModel();
            // The numeric argument and orientation set the form's layout; the trailing strings
            // name the view-model properties the form shows.
            grid_1.Children.Add(new AutoView(this._viewModel, 2, Orientation.Vertical, "ServerHost", "UAServerName", "Port","UpdateType"));
            this.ViewModel = this._viewModel;
            this.DataContext = _viewModel;
        }
        private void SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            grid_3.Children.Clear();
            // New panels are built on every change, but both wrap the shared _viewModel, so values
            // entered earlier survive switching.
            _cer = new CerLogin(_viewModel);
            _user = new UserLogin(_viewModel);
            // Index 0 shows Label_1 and falls through to the final clear, 1 adds the user panel,
            // and 2 adds the certificate panel. Any other index leaves Label_1 as it was.
            if (_viewModel.SelectedIndexLoginMode == 0)
            {
                //无登入模式
                Label_1.Visibility = System.Windows.Visibility.Visible;
            }

            if (_viewModel.SelectedIndexLoginMode == 2)
            {
                //证书登入模式
                Label_1.Visibility = System.Windows.Visibility.Hidden;
                grid_3.Children.Add(_cer);
                return;
            }
            if (_viewModel.SelectedIndexLoginMode == 1)
            {
                //用户登陆模式
                Label_1.Visibility = System.Windows.Visibility.Hidden;
                grid_3.Children.Add(_user);
                return;
            }
            grid_3.Children.Clear();
        }
    }
}
