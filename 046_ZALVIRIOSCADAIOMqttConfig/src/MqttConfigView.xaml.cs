/*
 * Builds the MQTT device settings screen: the device constructor wraps the device in an
 * MqttViewModel, sets it as the view's ViewModel, then adds an AutoView editing four of its
 * properties to grid_main.
 */
using ZALVIRIO.SCADA.IO.MQTT;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.MqttConfig
{
    /// <summary>
    /// MqttConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MqttConfigView : BaseView
    {
        /// <summary>
        /// Only loads the XAML, so no view model or editor is attached.
        /// </summary>
        public MqttConfigView()
        {
            InitializeComponent();
        }

        public MqttConfigView(BaseDevice device)
        {
            InitializeComponent();
            MqttViewModel viewModel = new MqttViewModel(device);
            this.ViewModel = viewModel;
            // Each string names a view model property for AutoView to show.
            this.grid_main.Children.Add(new AutoView(viewModel, 1, Orientation.Horizontal, new string[]
            {
                "ServerHost",
                "Port",
                "UserName",
                "PassWrod",
            }));
        }
    }
}
