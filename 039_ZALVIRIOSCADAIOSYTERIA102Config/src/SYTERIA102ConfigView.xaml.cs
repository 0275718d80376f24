/*
 * Device configuration page that shows the view model's IpAddress and Port in a generated form and
 * saves them through that view model. Built with the parameterless constructor it has no view
 * model, so SaveModel then returns false.
 */
using System;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IO.SYTERIA102Config
{
    public partial class SYTERIA102ConfigView : BaseView
    {
        private SYTERIA102ConfigViewModel _viewModel;

        public SYTERIA102ConfigView()
        {
            InitializeComponent();
        }

        public SYTERIA102ConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new SYTERIA102ConfigViewModel(device);
            grid_main.Children.Add(new AutoView(_viewModel, 2, System.Windows.Controls.Orientation.Horizontal, "IpAddress", "Port"));
            ViewModel = _viewModel;
        }

        public override bool SaveModel()
        {
            // Any exception from saving is swallowed and turned into false, so the caller learns
            // only that saving failed.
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
