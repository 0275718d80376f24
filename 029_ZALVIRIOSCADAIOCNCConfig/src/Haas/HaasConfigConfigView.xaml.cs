/*
 * Builds the settings form for a device. The device constructor wraps the device in a
 * HaasConfigViewModel, which AutoView lays out in two horizontal columns given the name
 * CommunicationModel, and the form goes into grid_main. SaveModel passes saving on to that view
 * model.
 */
using ZALVIRIO.SCADA.IO.CNC.Haas;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZALVIRIO.SCADA.IO.CNCConfig.Haas
{
    /// <summary>
    /// HaasConfigConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class HaasConfigConfigView : BaseView
    {
        HaasConfigViewModel _viewModel;
        public HaasConfigConfigView()
        {
            InitializeComponent();
        }

        public HaasConfigConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new HaasConfigViewModel(device);
            var view = new AutoView(_viewModel, 2, Orientation.Horizontal,
                  new string[] {"CommunicationModel"});
            grid_main.Children.Add(view);
            this.ViewModel = _viewModel;
        }

        /// <summary>
        /// Any exception from the view model's save becomes a false result with its detail lost. A
        /// view built without a device has a null _viewModel, so this returns false.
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
