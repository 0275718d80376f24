using System.Linq;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// 网络通道参数界面
    /// </summary>
    public class ChannelNetView : BaseView
    {
        public ChannelNetView(ChannelNetViewModel channelNetViewModel)
        {
            ViewModel = channelNetViewModel;
            DataContext = channelNetViewModel;
            Content = new AutoView(channelNetViewModel, 2, Orientation.Horizontal,
                "RemoteIP", "RemotePort", "LocalIp", "LocalPort", "Role", "ProtocolType");
        }
    }

    /// <summary>
    /// 串口通道参数界面
    /// </summary>
    public class ChannelSerialView : BaseView
    {
        public ChannelSerialView(ChannelSerialViewModel channelSerialViewModel)
        {
            ViewModel = channelSerialViewModel;
            DataContext = channelSerialViewModel;
            Content = new AutoView(channelSerialViewModel, 2, Orientation.Horizontal,
                "ComPort", "BaudRate", "Parity", "DataBits", "StopBits", "Handshake", "DtrEnable", "RtsEnable");
        }
    }

    /// <summary>
    /// 设备的通道列表：每个通道一页
    /// </summary>
    public class ChannelListView : BaseView
    {
        private readonly ChannelListViewModel _viewModel;

        public ChannelListView(BaseDevice device)
        {
            _viewModel = new ChannelListViewModel(device);
            ViewModel = _viewModel;
            DataContext = _viewModel;
            var tabs = new TabControl();
            foreach (var item in _viewModel.ChannelViewModelAndViews)
            {
                tabs.Items.Add(new TabItem { Header = item.Key.Name, Content = item.Value });
            }
            Content = tabs;
        }

        public ChannelListViewModel GetViewModel()
        {
            return _viewModel;
        }

        /// <summary>
        /// 各通道界面保存后写回设备
        /// </summary>
        public override bool SaveModel()
        {
            bool result = _viewModel.ChannelViewModelAndViews.Values.All(v => v.SaveModel());
            _viewModel.SaveModel();
            return result;
        }
    }
}
