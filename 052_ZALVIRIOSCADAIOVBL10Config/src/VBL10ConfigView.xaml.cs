/*
 * Builds the device configuration screen. The device-taking constructor wraps the device in a view
 * model and generates a form for four of its properties. It also fills the port drop-down from the
 * system's serial port names plus six fixed device paths. A refresh command rebuilds that list,
 * and saving delegates to the view model.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOCore.Device;
using System.Linq;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using System.IO.Ports;

namespace ZALVIRIO.SCADA.IO.VBL10Config
{
    public partial class VBL10ConfigView : BaseView
    {
        private VBL10ConfigViewModel _viewModel;
        /// <summary>
        /// Leaves the view model null, so a later SaveModel call fails inside its try block and
        /// returns false.
        /// </summary>
        public VBL10ConfigView()
        {
            InitializeComponent();
        }
        public VBL10ConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new VBL10ConfigViewModel(device);
            List<string> list = SerialPort.GetPortNames().ToList();
            // With no ports reported, the current port stays selectable alongside the fixed paths.
            if (list.Count == 0)
                list.Add(_viewModel.ComPort);
            list.Add("/dev/ttyS0");
            list.Add("/dev/ttyS1");
            list.Add("/dev/ttyS2");
            list.Add("/dev/ttyS3");
            list.Add("/dev/ttyUSB0");
            list.Add("/dev/ttyUSB1");
            AutoView AView = new AutoView(_viewModel, 2, Orientation.Horizontal, "ComPort", "DeviceNo", "WaveScanRate", "StatusScanRate");
            // Each port name serves as both key and displayed value.
            AView.SetDataContext("ComPort", list.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Key", "Value");
            // Repeats the constructor's list building on demand; the command is always enabled.
            _viewModel.ComRefresh = new UICommand(new DelegateCommand(o =>
            {
                List<string> l = SerialPort.GetPortNames().ToList();
                if (l.Count == 0)
                    l.Add(_viewModel.ComPort);
                l.Add("/dev/ttyS0");
                l.Add("/dev/ttyS1");
                l.Add("/dev/ttyS2");
                l.Add("/dev/ttyS3");
                l.Add("/dev/ttyUSB0");
                l.Add("/dev/ttyUSB1");
                AView.SetDataContext("ComPort", l.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Key", "Value");
                return null;
            }), () => { return true; }, null, "刷新");
            grid_main.Children.Add(AView);
            ViewModel = _viewModel;
        }
        public override bool SaveModel()
        {
            bool ret = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (System.Exception)
            {
                ret = false;
            }
            return ret;
        }
    }
}
