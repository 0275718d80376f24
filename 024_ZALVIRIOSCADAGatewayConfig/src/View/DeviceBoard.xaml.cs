/*
 * Shows a grid of device status rows and lets the user start, stop or restart the device of a row.
 * The context menu commands act on the view model's SelectedRow. The view model's StartDeviceEvent
 * passes a row as sender and a flag that picks start or stop. Each path shows the animation with a
 * message, runs the view model call on a new thread, and hides the animation when the call returns
 * or fails, logging a warning on failure. Dispose releases the view model and drops both
 * references, once.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// DeviceBoard.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceBoard : ZALVIRIO.SCADA.UICommon.Controls.BaseMELLARIAUserControl
    {
        #region 属性
        private CustomDataGridView _customDataGridView { get; set; }
        private DeviceBoardViewModel _deviceBoardViewModel;
        private bool disposedValue;
        public UICommand RestartCommand { get; set; }
        #endregion

        public DeviceBoard(DeviceBoardViewModel deviceBoardViewModel)
        {
            InitializeComponent();
            _deviceBoardViewModel = deviceBoardViewModel;
            _deviceBoardViewModel.StartDeviceEvent += _deviceBoardViewModel_StartDeviceEvent;
            // Uses the same restart action and enable check as the context menu item below.
            RestartCommand = new UICommand((x) => Restart(x), () => CanRestart(), null, "设备启动");
            //列绑定
            _customDataGridView = new CustomDataGridView(deviceBoardViewModel);
            // Columns come from DeviceStatusItemViewModel, the type that the handlers cast
            // SelectedRow and event senders to.
            _customDataGridView.CreateCol<DeviceStatusItemViewModel>();
            // Both menu entries are enabled through CanRestart, that is, whenever a row is
            // selected.
            _customDataGridView.AddContextMenu(new List<UICommand>() {new UICommand(x => Restart(x), () => CanRestart(), null, "设备启动") { IconType = IconType.Start },
            new UICommand(x => Stop(x), () => CanRestart(), null, "设备停止") { IconType = IconType.Stop }}
            );
            this.Grid_DeviceInfos.Children.Add(_customDataGridView);
            // Must run after the grid is created, because SetDataContext also points the grid at
            // the view model.
            SetDataContext(deviceBoardViewModel);
        }

        private object Stop(object[] paremeters)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "停止设备中......";
            new Thread(() =>
            {
                // Declared outside the try so the catch can name the device. If the selected row
                // is not a DeviceStatusItemViewModel, the cast gives null, the call throws, and
                // the warning shows an empty name.
                DeviceStatusItemViewModel deviceStatusItemViewModel = null;
                try
                {
                    deviceStatusItemViewModel = _deviceBoardViewModel.SelectedRow as DeviceStatusItemViewModel;
                    _deviceBoardViewModel.Stop(deviceStatusItemViewModel.GatewayViewModel, deviceStatusItemViewModel.DeviceName);
                }
                catch
                {
                    Logger.Warn("停止设备（" + deviceStatusItemViewModel?.DeviceName + "）失败");
                }
                // Reached after success or failure, because the catch swallows every exception.
                AnimationConfig.Hide();
            }).Start();
            // Returns at once while the stop runs on the background thread.
            return null;
        }

        private void _deviceBoardViewModel_StartDeviceEvent(object sender, StartEventArgs e)
        {
            // The sender is the row that raised the request; the event arguments say whether to
            // start or stop it.
            DeviceStatusItemViewModel deviceStatusItemViewModel = sender as DeviceStatusItemViewModel;
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "启动设备中......";
            new Thread(() =>
            {
                try
                {
                    // A false Start flag stops the device; a true one starts it.
                    if (!e.Start)
                        _deviceBoardViewModel.Stop(deviceStatusItemViewModel.GatewayViewModel, deviceStatusItemViewModel.DeviceName);
                    else
                        _deviceBoardViewModel.Start(deviceStatusItemViewModel.GatewayViewModel, deviceStatusItemViewModel.DeviceName);
                }
                catch
                {
                    Logger.Warn("启动设备（" + deviceStatusItemViewModel?.DeviceName + "）失败");
                }
                AnimationConfig.Hide();
            }).Start();
        }

        private bool CanRestart()
        {
            // Also false once Dispose has cleared the view model.
            return _deviceBoardViewModel?.SelectedRow != null;
        }
        private object Restart(object[] paremeters)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "启动设备中......";
            new Thread(() =>
            {
                DeviceStatusItemViewModel deviceStatusItemViewModel = null;
                try
                {
                    deviceStatusItemViewModel = _deviceBoardViewModel.SelectedRow as DeviceStatusItemViewModel;
                    // The selected row supplies both the gateway view model and the device name
                    // that identify the device to restart.
                    _deviceBoardViewModel.Restart(deviceStatusItemViewModel.GatewayViewModel, deviceStatusItemViewModel.DeviceName);
                }
                catch
                {
                    Logger.Warn("重启设备（" + deviceStatusItemViewModel?.DeviceName + "）失败");
                }
                AnimationConfig.Hide();
            }).Start();
            return null;
        }

        public void SetDataContext(DeviceBoardViewModel deviceBoardViewModel)
        {
            _deviceBoardViewModel = deviceBoardViewModel;
            // Rebinds both this control and the grid, so swapping the view model later keeps them
            // in step.
            DataContext = _deviceBoardViewModel;
            _customDataGridView.SetDataContext(_deviceBoardViewModel);
        }

        private void Btn_Filter_Click(object sender, RoutedEventArgs e)
        {
            _deviceBoardViewModel?.ExcuteFilter();
        }

        private void Grid_Filter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the filter area applies the filter, the same as the filter button.
            if (e.Key == Key.Return)
            {
                _deviceBoardViewModel?.ExcuteFilter();
            }
        }

        private void Btn_ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            _deviceBoardViewModel?.ExcuteClearFilter();
        }

        #region IDispose
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes later Dispose calls do nothing, so the view model is disposed only
            // once.
            if (!disposedValue)
            {
                // This control disposes the view model it was given, so callers must not use it
                // afterward.
                _deviceBoardViewModel.Dispose();
                _deviceBoardViewModel = null;
                _customDataGridView = null;
                disposedValue = true;
            }
        }
        #endregion
    }
}
