/*
 * Two dialog views, one for serial port settings and one for SMS transfer settings. Each lays out
 * named view-model properties with AutoView, and each has CreatSetting to describe a fixed-size,
 * centred window that hosts the view. SerialConfigView fills the ComPort, BaudRate and DataBits
 * choice lists. Its port choices are the machine's ports plus six fixed Unix-style device paths,
 * and it gives the view model a refresh command that rebuilds that list. The confirm handlers save
 * through the view model's SaveModel.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// SerialConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SerialConfigView : UserControl
    {
        public SerialConfigViewModel SerialConfigViewModel { get; set; }
        /// <summary>
        /// 串口配置界面
        /// </summary>
        /// <param name="viewModel"></param>
        public SerialConfigView(SerialConfigViewModel viewModel)
        {
            // A null argument is replaced by a view model over a default SerialConfig, so the view
            // always has a model to bind.
            if (viewModel == null)
            {
                viewModel = new SerialConfigViewModel(new SerialConfig());
            }
            // InitializeComponent must run before MainGrid is used at the end of the constructor.
            InitializeComponent();
            SerialConfigViewModel = viewModel;
            DataContext = SerialConfigViewModel;

            // If the machine reports COM1 and COM3, the list is COM1, COM3 and then the six paths.
            // If it reports none, the current ComPort value is kept as the first entry so the
            // saved choice can still be shown.
            List<string> portNames = SerialPort.GetPortNames().ToList();
            if (portNames.Count == 0)
                portNames.Add(SerialConfigViewModel.ComPort);
            portNames.Add("/dev/ttyS0");
            portNames.Add("/dev/ttyS1");
            portNames.Add("/dev/ttyS2");
            portNames.Add("/dev/ttyS3");
            portNames.Add("/dev/ttyUSB0");
            portNames.Add("/dev/ttyUSB1");
            // The strings must match the view model's property names, because AutoView lays out
            // and binds fields by these names.
            AutoView autoView = new AutoView(SerialConfigViewModel, 1, Orientation.Vertical, "ComPort", "BaudRate", "DataBits",
                "Parity", "StopBits", "Handshake", "ReadIntervalTime");
            // Each choice is a key/value pair with the same text on both sides, and "Key" and
            // "Value" name the members used for the stored value and the displayed text.
            autoView.SetDataContext("ComPort", portNames.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Key", "Value");
            autoView.SetDataContext("BaudRate", SerialConfigViewModel.baudValus.Select(t => new KeyValuePair<int, int>(t, t)).ToList(), "Key", "Value");
            autoView.SetDataContext("DataBits", SerialConfigViewModel.dataByteValus.Select(t => new KeyValuePair<int, int>(t, t)).ToList(), "Key", "Value");

            // The refresh command repeats the constructor's port-list rules and rebinds ComPort;
            // it can always run.
            SerialConfigViewModel.ComRefresh = new UICommand(new DelegateCommand(o =>
            {
                List<string> refreshedPortNames = SerialPort.GetPortNames().ToList();
                if (refreshedPortNames.Count == 0)
                    refreshedPortNames.Add(SerialConfigViewModel.ComPort);
                refreshedPortNames.Add("/dev/ttyS0");
                refreshedPortNames.Add("/dev/ttyS1");
                refreshedPortNames.Add("/dev/ttyS2");
                refreshedPortNames.Add("/dev/ttyS3");
                refreshedPortNames.Add("/dev/ttyUSB0");
                refreshedPortNames.Add("/dev/ttyUSB1");
                autoView.SetDataContext("ComPort", refreshedPortNames.Select(t => new KeyValuePair<string, string>(t, t)).ToList(), "Key", "Value");
                return null;
            }), () => true, null, "刷新") { DisplayMode = DisplayMode.Mix, IconType = IconType.Refresh2 };

            // The AutoView is added only after all its choice lists are set.
            MainGrid.Children.Add(autoView);
        }

        /// <summary>
        /// 创建窗口样式
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreatSetting()
        {
            // The window is fixed at 350 by 330, cannot be resized, opens centred, and hosts this
            // instance through Content.
            return new MellariaWindowSetting()
            {
                Width = 350,
                Height = 330,
                ResizeMode = ResizeMode.NoResize,
                Title = "串口配置",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
        }
        /// <summary>
        /// 确认点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            // Does nothing if the property has since been set to null.
            SerialConfigViewModel?.SaveModel();
        }
    }


    /// <summary>
    /// TransferConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferConfigView : UserControl
    {
        public TransferConfigViewModel TransferConfigViewModel { get; set; }

        /// <summary>
        /// 传输配置界面
        /// </summary>
        /// <param name="viewModel"></param>
        public TransferConfigView(TransferConfigViewModel viewModel)
        {
            // Unlike SerialConfigView, a null view model is not replaced here, and DataContext is
            // set before InitializeComponent.
            TransferConfigViewModel = viewModel;
            DataContext = TransferConfigViewModel;
            InitializeComponent();
            AutoView autoView = new AutoView(TransferConfigViewModel, 1, Orientation.Horizontal,
                "EnableLongSMS", "EncodingWay", "ReapeatTimes", "WaitResponse"
                );
            // The grouping properties get their own AutoView, which is placed into groupGrid's
            // Content rather than MainGrid.
            AutoView groupView = new AutoView(TransferConfigViewModel, 1, Orientation.Horizontal,
                "EnableGroup", "GroupDataLength", "GroupWaitResponse"
                );
            MainGrid.Children.Add(autoView);
            groupGrid.Content = groupView;
        }

        /// <summary>
        /// 创建窗口样式
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreatSetting()
        {
            // The window is fixed at 400 by 350, cannot be resized and opens centred.
            return new MellariaWindowSetting()
            {
                Width = 400,
                Height = 350,
                ResizeMode = ResizeMode.NoResize,
                Title = "传输配置",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
        }

        /// <summary>
        /// 点击确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            // Writes the edited transfer settings back through the view model, unless the property
            // is null.
            TransferConfigViewModel?.SaveModel();
        }

    }

}
