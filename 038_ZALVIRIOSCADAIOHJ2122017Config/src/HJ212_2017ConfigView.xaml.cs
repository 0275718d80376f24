/*
 * Configuration view for an HJ212_2017 device, which wraps the device in a view model and adds a
 * generated form to grid_main.
 */
using ZALVIRIO.SCADA.IO.HJ212_2017;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.HJ212_2017Config
{
    /// <summary>
    /// HJ212_2017ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class HJ212_2017ConfigView : BaseView
    {
        /// <summary>
        /// Only loads the XAML, with no view model or form set up.
        /// </summary>
        public HJ212_2017ConfigView()
        {
            InitializeComponent();
        }
        public HJ212_2017ConfigView(BaseDevice device)
        {
            InitializeComponent();
            HJ212_2017ViewModel viewModel = new HJ212_2017ViewModel(device);
            ViewModel = viewModel;
            // Passes the same instance assigned to ViewModel, along with the names IP, Port and
            // MN.
            grid_main.Children.Add(new AutoView(viewModel, 2, Orientation.Horizontal, new string[] { "IP", "Port", "MN" }));
        }
    }
}
