/*
 * Builds a device configuration view: the device constructor wraps the device in an OIBViewModel,
 * hosts an AutoView of it in grid_main and exposes it as ViewModel, while SaveModel forwards to
 * that view model and reports success as a bool.
 */
using ZALVIRIO.SCADA.IO.ASM.OIB;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.ASM.OIBConfig
{
    /// <summary>
    /// OIBConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class OIBConfigView : BaseView
    {
        #region
        private OIBViewModel _viewModel;
        #endregion

        #region constructor
        /// <summary>
        /// This constructor leaves _viewModel null, so a later SaveModel call throws inside its try
        /// and returns false.
        /// </summary>
        public OIBConfigView()
        {
            InitializeComponent();
        }

        public OIBConfigView(BaseDevice device)
        {
            InitializeComponent();

            _viewModel = new OIBViewModel(device);
            grid_main.Children.Add(new AutoView(_viewModel,2, Orientation.Horizontal, new string[] { "Server", "LocalPort" }));
            this.ViewModel = _viewModel;
        }
        #endregion

        #region public method
        public override bool SaveModel()
        {
            bool res = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Every exception from saving is swallowed here, so callers get only false and no
                // error details.
                res = false;
            }
            return res;
        }
        #endregion
    }
}
