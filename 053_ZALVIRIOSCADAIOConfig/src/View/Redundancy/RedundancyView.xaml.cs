/*
 * Shows channel redundancy and device redundancy as two tabs. Each tab is a RedundancyChannel
 * built from the same arguments, one with the Channel switch type and one with Device. Saving goes
 * to both pages, while Set and BeforeOpen reach only the channel page.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.IOConfig.View.Redundancy
{
    /// <summary>
    /// ChannelRedundancyView.xaml 的交互逻辑
    /// </summary>
    public partial class RedundancyView
    {
        /// <summary>
        /// The two pages, created once in the constructor and kept for saving and forwarding.
        /// </summary>
        private readonly RedundancyChannel _redundancyChannelView;        
        private readonly RedundancyChannel _redundancyDeviceView;    



        public RedundancyView(DeviceViewModel deviceViewModel, TreeNodeBaseViewModel rootNode, BaseDevice device)
        {
            InitializeComponent();
            _redundancyChannelView = new RedundancyChannel(deviceViewModel, RDDCSwitchType.Channel, rootNode, device);            
            _redundancyDeviceView = new RedundancyChannel(deviceViewModel, RDDCSwitchType.Device, rootNode, device);
            this.RddcChannelTabItem.Content = _redundancyChannelView;
            this.RddcDeviceTabItem.Content = _redundancyDeviceView;

          
        }

        /// <summary>
        /// Each page saves independently and only if its own view model was modified.
        /// </summary>
        internal void btn_ok_Click()
        {
           _redundancyChannelView.btn_ok_Click();
           _redundancyDeviceView.btn_ok_Click();
        }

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
        /// <summary>
        /// Only the channel page receives the channel list; the device page is left unchanged.
        /// </summary>
        public void Set(ChannelListViewModel channelListViewModel)
        {
            _redundancyChannelView.Set(channelListViewModel);            
        }
        public void BeforeOpen()
        {
            // Only the channel page's view model is prepared before opening.
            _redundancyChannelView.BeforeOpen();
        }
    }
}
