/*
 * Builds the settings form for a device. The device constructor wraps the device in a
 * FanucConfigViewModel, which AutoView lays out in two horizontal columns given the names
 * ServerHost and RemotePort, and the result goes into grid_main. SaveModel delegates saving to
 * that view model.
 */
using ZALVIRIO.SCADA.IO.CNC.Fanuc;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZALVIRIO.SCADA.IO.CNCConfig.Fanuc
{
    /// <summary>
    /// FanucConfigConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class FanucConfigConfigView : BaseView
    {
        FanucConfigViewModel _viewModel;
        public FanucConfigConfigView()
        {
            InitializeComponent();
        }

        public FanucConfigConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new FanucConfigViewModel(device);
            var view = new AutoView(_viewModel, 2, Orientation.Horizontal,
                  new string[] { "ServerHost", "RemotePort" });
            grid_main.Children.Add(view);
            this.ViewModel = _viewModel;
        }

        /// <summary>
        /// True only if the view model saved without throwing, and the exception is discarded.
        /// After the parameterless constructor _viewModel is null, so this returns false.
        /// </summary>
        public override bool SaveModel()
        {
            bool result = true;

            try
            {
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
