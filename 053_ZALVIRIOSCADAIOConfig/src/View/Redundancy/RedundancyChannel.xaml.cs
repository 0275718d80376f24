/*
 * Hosts one redundancy page, for either channel switching or device switching. The constructor
 * first works out the current device's full name in save format: from the BaseDevice's group and
 * name when no DeviceViewModel is given, otherwise from the tree path of the view model's
 * grandparent plus its name. It then builds and loads the matching configuration view model and
 * fills the border with a Transfer or DeviceTransfer control bound to that model's lists.
 * Select_Click fills the switch or work tag from the variable browser. btn_ok_Click saves only
 * when something was modified.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;

namespace ZALVIRIO.SCADA.IOConfig.View.Redundancy
{
    /// <summary>
    /// RedundancyChannel.xaml 的交互逻辑
    /// </summary>
    public partial class RedundancyChannel
    {
        private readonly DeviceViewModel _deviceViewModel;           
        /// <summary>
        /// Shared by Select_Click, btn_ok_Click, Set and BeforeOpen. It is assigned only for the
        /// Channel and Device switch types.
        /// </summary>
        private readonly RddcConfigViewModel _rddcConfigViewModel;
        private readonly RDDCSwitchType _currentSwitchType;
        private readonly TreeNodeBaseViewModel _rootNode;
        public string CurrentDeviceFullName { get; private set; }

        public RedundancyChannel(DeviceViewModel deviceViewModel, RDDCSwitchType switchType, TreeNodeBaseViewModel rootNode, BaseDevice device)
        {
            this._deviceViewModel = deviceViewModel;
            _currentSwitchType = switchType;
            _rootNode = rootNode;
            //给冗余模块的成员变量赋值
            if (deviceViewModel == null)
                CurrentDeviceFullName = RddcConvertHelper.ConvertToSaveFormat(device.DeviceGroupName + "." + device.Name);
            else
            {
                //当前选中设备的完整名称
                CurrentDeviceFullName = RddcConvertHelper.ConvertToSaveFormat((deviceViewModel.Parent.Parent as TreeNodeBaseViewModel).GetFullPathNameToRoot() + "." + deviceViewModel.Name);
            }

            // Labels and the transfer border are XAML elements, so they can only be set after
            // InitializeComponent.
            InitializeComponent();
            if (switchType == RDDCSwitchType.Channel)
            {
                this.SwitchLabel.Content = "切换通道变量:";
                this.WorkLabel.Content = "工作通道变量:";

                //创建viewmodel
                var vmsRedundancyChannels = deviceViewModel != null ? new RddcChannelsConfigViewModel(deviceViewModel) : new RddcChannelsConfigViewModel(device);
                // Either constructor is chosen depending on whether a DeviceViewModel was
                // supplied; the lists bound below are read from this model after LoadModel.
                vmsRedundancyChannels.LoadModel();
                //创建通道配置用户控件
                var uc = new Transfer();                
                this.TransferCtrlBorder.Child = uc;
                //绑定选项
                uc.AllChannelLB.ItemsSource = vmsRedundancyChannels.AllChannels;
                uc.SelectChannelLB.ItemsSource = vmsRedundancyChannels.RddcItems;
                //绑定数据
                this.DataContext = vmsRedundancyChannels;
                // Setting the DataContext also lets the XAML bindings for the tag boxes reach this
                // model.
                _rddcConfigViewModel = vmsRedundancyChannels;
            }
            else if (switchType == RDDCSwitchType.Device)
            {
                //设备配置页面
                this.SwitchLabel.Content = "切换设备变量:";
                this.WorkLabel.Content = "工作设备变量:";

                //创建viewmodel
                var vmsRedundancyChannels = deviceViewModel != null ? new RddcDevicesConfigViewModel(deviceViewModel, _rootNode, CurrentDeviceFullName)
                                            : new RddcDevicesConfigViewModel(device, _rootNode, CurrentDeviceFullName);
                vmsRedundancyChannels.LoadModel();

                //创建通道配置用户控件
                var uc = new DeviceTransfer(_rootNode.Parent as DeviceTreeNodeViewModel, _deviceViewModel, CurrentDeviceFullName);
                // The device tree is built from the root node's parent, and DeviceTransfer reads
                // its ViewModel from the DataContext it inherits from this control.
                this.TransferCtrlBorder.Child = uc;

                // Unlike the channel page there is no list of all items here; the tree is the
                // source.
                uc.SelectChannelLB.ItemsSource = vmsRedundancyChannels.RddcItems;
                //绑定数据
                this.DataContext = vmsRedundancyChannels;
                _rddcConfigViewModel = vmsRedundancyChannels;
            }
        }

        /// <summary>
        /// A fixed-size window, centred on screen and sized to its content, that shows this
        /// control.
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            return new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = this
            };
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {

            // Relies on the layout: the button's parent StackPanel must hold the target TextBox as
            // its second child.
            var tbox = (((sender as Button).Parent as StackPanel).Children[1] as TextBox);

            // Opens the variable browser limited to the IOConfig module, passing the box's current
            // text and the current project path.
            var targetTag = UICmdContainer.GetInstance().OpenBrowser(
                new List<ModuleType>
                {
                    ModuleType.IOConfig
                }, tbox.Text, 
                 
                 DeviceListView.CurrentProjectPath,
                 ValueEnum.ByteString,
                 false
                );
            
            // An empty or null result leaves both tags and IsModify unchanged.
            if (string.IsNullOrEmpty(targetTag)) return;

            //判断设置的变量组态名是否相同
            var workOrSwitchTbox = tbox.Name == "SwitchTBox" ? this.WorkTBox.Text : this.SwitchTBox.Text;
            // The chosen tag is checked against the other box, e.g. a pick for SwitchTBox is
            // compared with WorkTBox's text, so switch and work tags never match.
            if (targetTag == workOrSwitchTbox)
            {
                ScadaWorkbenchManager.ShowMessage(_currentSwitchType == RDDCSwitchType.Channel ?"切换通道和工作通道关联的变量不能相同":"切换设备和工作设备关联的变量不能相同");
                return;
            }

            // The target box's name decides which tag on the model receives the value.
            _rddcConfigViewModel.IsModify = true;
            if (tbox.Name == "SwitchTBox")
            {
                _rddcConfigViewModel.SwitchTag = targetTag;
            }
            else
            {
                _rddcConfigViewModel.WorkTag = targetTag;           
            }
            

        }

        /// <summary>
        /// Saves only when the page was modified, and then marks the device view model as modified
        /// too when one exists.
        /// </summary>
        internal void btn_ok_Click()
        {
            if (_rddcConfigViewModel.IsModify)
            {
                _rddcConfigViewModel.SaveModel();
                if (_deviceViewModel != null)
                _deviceViewModel.IsModify = true;
            }
        }

        internal void Set(ChannelListViewModel channelListViewModel)
        {
            // Forwards the channel list to the view model.
            _rddcConfigViewModel.Set(channelListViewModel);
        }
        public void BeforeOpen()
        {
            // Lets the view model prepare itself before the window opens.
            _rddcConfigViewModel.BeforeOpen();
        }
    }

}
