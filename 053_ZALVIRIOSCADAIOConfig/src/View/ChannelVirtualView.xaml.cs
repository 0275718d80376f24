/*
 * Code-behind for the virtual channel simulator settings view. The constructor settles on a view
 * model, stores it as the base view's ViewModel, and then builds the XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.IOCore.Channel;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// ChannelVirtualView.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelVirtualView : BaseView
    {
        private ChannelVirtualViewModel _virtualChannelViewModel;


        /// <summary>
        /// 通道虚拟模拟器配置界面
        /// </summary>
        /// <param name="channelVirtualViewModel"></param>
        public ChannelVirtualView(ChannelVirtualViewModel channelVirtualViewModel)
        {
            // A null argument is replaced by a view model around a new VirtualChannel. This means
            // the view has a model before InitializeComponent runs and bindings resolve.
            if (channelVirtualViewModel == null)
                channelVirtualViewModel = new ChannelVirtualViewModel(new VirtualChannel());

            _virtualChannelViewModel = channelVirtualViewModel;
            this.ViewModel = _virtualChannelViewModel;

            InitializeComponent();
        }
    }
}
