using System.Windows.Controls;
using ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.View
{
    /// <summary>
    /// 用户登入界面
    /// </summary>
    public partial class UserLogin : UserControl
    {
        private readonly OpcUaConfigViewModel _viewModel;
        public UserLogin()
        {
            InitializeComponent();
        }

        public UserLogin(OpcUaConfigViewModel viewModel)
        {
            InitializeComponent();
             this._viewModel = viewModel;
             // No DataContext is set here; the view model is handed straight to AutoView, which
             // builds the fields.
             grid_main.Children.Add(new AutoView(this._viewModel, 2, Orientation.Horizontal, "UserName", "Password"));
        }
    }
}
