    /*
     * Builds the NPM device configuration editor. The device constructor creates the view model,
     * places two log-location selectors bound to its data and history file settings, adds a
     * generated form, and embeds a remote IO configuration view. SaveModel checks the remote IO
     * errors, then checks that the two log locations differ. Only then does it save the remote IO
     * model and the device model, in that order.
     */
    using ZALVIRIO.SCADA.IO.SMTConfig;
    using ZALVIRIO.SCADA.IOCore.Device;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.Controls;
    using ZALVIRIO.SCADA.UICommon.View;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    namespace ZALVIRIO.SCADA.IO.NPMConfig
    {
        /// <summary>
        /// NPMConfigView.xaml 的交互逻辑
        /// </summary>
        public partial class NPMConfigView : BaseView
        {
            public NPMConfigView()
            {
                InitializeComponent();
            }

            private NPMConfigViewModel _viewModel = null;
            private RemoteIOConfigViewModel remoteIOConfigViewModel = null;

            public NPMConfigView(BaseDevice device)
            {
                InitializeComponent();
                _viewModel = new NPMConfigViewModel(device);

                //本地日志设置
                gp_datalog.Content = new LogLocaltionSelecter() { DataContext = _viewModel.DataFileConfig, LocationModel = LogLocationModel.Local };
                gp_historyLocation.Content = new LogLocaltionSelecter() { DataContext = _viewModel.HistoryFileConfig, LocationModel = LogLocationModel.Local };
                // The generated form lists only the ReadCycle and LogExpireDay properties of the
                // view model.
                AutoView view = new AutoView(_viewModel, 2, Orientation.Horizontal,
                    "ReadCycle",
                    "LogExpireDay");
                grid_main.Children.Add(view);

                RemoteIOConfigView remoteIOConfigView = new RemoteIOConfigView(_viewModel.RemoteIOConfig);
                // Keeps the embedded view's model so SaveModel can read its Error and save it.
                remoteIOConfigViewModel = remoteIOConfigView.ViewModel;
                tab_RemoteControl.Content = remoteIOConfigView;

                ViewModel = _viewModel;
            }

            public override bool SaveModel()
            {
                bool res = true;
                try
                {
                    // A non-empty Error stops the save before anything is written.
                    string error = remoteIOConfigViewModel.Error;
                    if (!string.IsNullOrEmpty(error))
                    {
                        MessageBox.Show(error);
                        return false;
                    }

                    if (_viewModel.DataFileConfig.LogLocation == _viewModel.HistoryFileConfig.LogLocation)
                    {
                        MessageBox.Show("日志文件位置和历史文件位置不能相同");
                        return false;
                    }
                    // Remote IO is saved first, so if it throws, the device model is not saved and
                    // false is returned.
                    remoteIOConfigViewModel.SaveModel();
                    _viewModel.SaveModel();
                }
                catch (Exception)
                {
                    // The exception is swallowed and no message is shown.
                    res = false;
                }
                return res;
            }


        }
    }
