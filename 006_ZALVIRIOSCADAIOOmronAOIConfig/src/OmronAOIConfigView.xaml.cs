using ZALVIRIO.SCADA.IO.SMTConfig;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.OmronAOIConfig
{
    public partial class OmronAOIConfigView : BaseView
    {
        OmronAOIViewModel _viewModel;
        RemoteIOConfigViewModel remoteIOConfigViewModel;

        /// <summary>
        /// Leaves both view-model fields null, so SaveModel throws inside its try and returns
        /// false.
        /// </summary>
        public OmronAOIConfigView()
        {
            InitializeComponent();
        }

        public OmronAOIConfigView(IOCore.Device.BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new OmronAOIViewModel(device);
            gp_okImagePath.Content = new LogLocaltionSelecter() { DataContext = _viewModel.OKImagePath, LocationModel = LogLocationModel.DataConfig };
            gp_ngImagePath.Content = new LogLocaltionSelecter() { DataContext = _viewModel.NGImagePath, LocationModel = LogLocationModel.DataConfig };
            gp_datalog.Content = new LogLocaltionSelecter() { DataContext = _viewModel.DataFileConfig, LocationModel = LogLocationModel.DataConfig };
            gp_historyLocation.Content = new LogLocaltionSelecter() { DataContext = _viewModel.HistoryFileConfig, LocationModel = LogLocationModel.DataConfig };

            AutoView aoiautoview = new AutoView(_viewModel, 2, Orientation.Horizontal, new string[] { "ReadCycle", "LogExpireDay", "IsEnableRevise" });
            grid_main.Children.Add(aoiautoview);
            var remoteioconfigview = new RemoteIOConfigView(_viewModel.RemoteIOConfig);
            // Kept so that SaveModel can check and save the remote IO settings.
            remoteIOConfigViewModel = remoteioconfigview.ViewModel;
            tab_RemoteControl.Content = remoteioconfigview;
            this.ViewModel = _viewModel;
        }

        public override bool SaveModel()
        {
            bool rc = true;
            try
            {
                //remoteIOConfigViewModel是点检表远程IO配置信息
                string error = remoteIOConfigViewModel.Error;
                // Any non-empty error is shown and stops the save before either model is written.
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error);
                    return false;
                }                
                // If this throws, the device model is not saved and the method returns false.
                remoteIOConfigViewModel.SaveModel();
                //顶层符合MODEL 
                _viewModel.SaveModel();             
            }
            catch (Exception)
            {
                // An exception from the device model's save still leaves the remote IO settings
                // saved.
                rc = false;
            }
            return rc;
        }
    }
}
