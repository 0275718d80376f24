using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IO.FuJiNXT;
using ZALVIRIO.SCADA.IO.SMTConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IO.SMT;

namespace ZALVIRIO.SCADA.IO.FuJiNXTConfig
{
    /// <summary>
    /// FuJiNXTConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class FuJiNXTConfigView : BaseView
    {
        FuJiNXTViewModel _viewModel;
        RemoteIOConfigViewModel remoteIOConfigViewModel;
        public FuJiNXTConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets the two view-model fields that SaveModel uses.
        /// </summary>
        public FuJiNXTConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new FuJiNXTViewModel(device);
            this.gp_datalog.Content = new LogLocaltionSelecter()
            {
                DataContext = this._viewModel.DataFileConfig,
                LocationModel = LogLocationModel.Daily
            };
            this.gp_historyLocation.Content = new LogLocaltionSelecter()
            {
                DataContext = this._viewModel.HistoryFileConfig,
                LocationModel = LogLocationModel.Daily
            };
            // Shows only the ReadCycle and LogExpireDay properties of the device view model.
            AutoView view = new AutoView(this._viewModel, 2, Orientation.Horizontal, "ReadCycle",  "LogExpireDay");

            this.grid_main.Children.Add(view);

            var remoteIOConfigView = new RemoteIOConfigView(_viewModel.RemoteIOConfig);
            // Keeps the sub-view's view model so SaveModel can read its Error and save it.
            remoteIOConfigViewModel = remoteIOConfigView.ViewModel;
            tab_RemoteControl.Content = remoteIOConfigView;

            base.ViewModel = _viewModel;
        }
        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                var remoteCheckResult = remoteIOConfigViewModel.Error;
                // A non-empty Error cancels the save and neither view model is saved.
                if (!string.IsNullOrEmpty(remoteCheckResult))
                {
                    System.Windows.MessageBox.Show(remoteCheckResult);
                    return false;
                }
                // Remote IO is saved before the device model, so an exception in the second save
                // returns false after the first has already run.
                remoteIOConfigViewModel.SaveModel();
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }
    }
}
