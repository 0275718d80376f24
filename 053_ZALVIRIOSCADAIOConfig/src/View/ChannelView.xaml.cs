/*
 * Builds a channel editing view by placing the supplied child view in GridUserControl and adding
 * an AutoView of the channel view model's Name and Description to main_grid. The same view model
 * becomes both the base ViewModel and the DataContext.
 */
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// ChannelView.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelView : BaseView
    {
        private ChannelViewModel _channelViewModel;

        public ChannelView()
        {
        }

        public ChannelView(ChannelViewModel channelViewModel,BaseView channelView)
        {
            InitializeComponent();
           
            GridUserControl.Children.Add(channelView);
            base.ViewModel = channelViewModel;
            _channelViewModel = channelViewModel;
            main_grid.Children.Add(new AutoView(channelViewModel, 1, Orientation.Horizontal,
                "Name", "Description"));
            base.DataContext = channelViewModel;
        }
    }
}
