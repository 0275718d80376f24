/*
 * Builds the log-file settings view for a device. The device constructor creates a view model,
 * shows two location selectors bound to its data-file and history-file settings, and adds an
 * auto-built grid for the read cycle, log expiry days and content type. SaveModel passes the save
 * on to the view model and reports any failure as false.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.EAP.LogFileConfig
{
    /// <summary>
    /// LogFileConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class LogFileConfigView : BaseView
    {
        private LogFileConfigViewModel _viewModel;

        /// <summary>
        /// Without a device no view model is created, so SaveModel on this instance returns false.
        /// </summary>
        public LogFileConfigView()
        {
            InitializeComponent();
        }

        public LogFileConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new LogFileConfigViewModel(device);
            this.gp_datalog.Content = new LogLocaltionSelecter() { DataContext = _viewModel.DataFileConfig, LocationModel = UICommon.Controls.LogLocationModel.IO };
            this.gp_historyLocation.Content = new LogLocaltionSelecter() { DataContext = _viewModel.HistoryFileConfig, LocationModel = UICommon.Controls.LogLocationModel.IO };

            ZALVIRIO.SCADA.UICommon.AutoUI.AutoView autoView = new UICommon.AutoUI.AutoView(_viewModel, 2, Orientation.Horizontal, "ReadCycle", "LogExpireDay", "ContentType");
            // Each key equals its value, so the shown text is also the stored value, such as
            // "Csv".
            autoView.SetDataContext("ContentType", new Dictionary<string, string> { { "Xml", "Xml" }, { "Json", "Json" }, { "Csv", "Csv" }, { "Ini", "Ini" } }, "Key", "Value");
            this.grid_main.Children.Add(autoView);

            this.ViewModel = _viewModel;
        }


        public override bool SaveModel()
        {
            bool isOK = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception from saving is swallowed, so the caller only sees false.
                isOK = false;
            }
            return isOK;
        }
    }
}
