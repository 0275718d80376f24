/*
 * Device configuration page that builds a view model from the device and lays out its IpAddress
 * and Port in a generated form. Created without a device it has no view model, and SaveModel
 * reports false.
 */
using System;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IO.SYTERIA104Config
{
    public partial class SYTERIA104ConfigView : BaseView
    {
        private SYTERIA104ConfigViewModel _viewModel;

        public SYTERIA104ConfigView()
        {
            InitializeComponent();
        }

        public SYTERIA104ConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new SYTERIA104ConfigViewModel(device);
            grid_main.Children.Add(new AutoView(_viewModel, 2, System.Windows.Controls.Orientation.Horizontal, "IpAddress", "Port"));
            ViewModel = _viewModel;
        }

        public override bool SaveModel()
        {
            // Every exception from the view model's save becomes false; true means SaveModel
            // completed.
            try
            {
                _viewModel.SaveModel();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
