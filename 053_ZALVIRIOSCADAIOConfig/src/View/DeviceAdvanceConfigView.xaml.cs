/*
 * Code-behind for a device's advanced settings dialog. It wraps the given device in a
 * DeviceAdvanceConfigViewModel and fills two group boxes with editors that AutoView generates from
 * named properties of that model.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// DeviceAdvanceConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceAdvanceConfigView : BaseView
    {
        public BaseDevice Device { get; set; }
        public DeviceAdvanceConfigView(BaseDevice device)
        {
            InitializeComponent();
            var model = new DeviceAdvanceConfigViewModel(device);
            this.ViewModel = model;
            Device = device;
            this.Title = "高级设置";
            // AutoView gets the model, 2, a vertical orientation and the property names to show.
            // This first group holds the timing and read/write mode settings, and the second holds
            // the error counting and retry settings.
            base_group.Content = new AutoView(model, 2, System.Windows.Controls.Orientation.Vertical, "Timeout",
             "CommandInterval",
             "DelayTime",
             "ReadWriteMode");
            error_group.Content = new AutoView(model, 2, System.Windows.Controls.Orientation.Vertical, "ErrorCounts",
             "RetryInterval",
             "Duration",
             "HandleType",
             "CommandRetryCount");
            // One model instance serves as both the base ViewModel and the WPF DataContext, so the
            // XAML bindings and the generated editors edit the same object.
            this.DataContext = model;
        }

      
    }
}
