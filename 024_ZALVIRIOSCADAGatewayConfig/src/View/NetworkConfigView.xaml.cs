/*
 * Lets the user pick a network card and edit its address fields through generated forms. The card
 * form is built once, and the address form is rebuilt from NetworkItemViewodel each time the view
 * model raises InfoChangeEvent. Confirm passes the edited item to IpSetEvent as the sender and
 * then closes the host window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// NetworkConfigView.xaml 的交互逻辑：选择网卡，编辑其地址；确定时以所编辑的 NetworkInfoItem 触发 IpSetEvent
    /// </summary>
    public partial class NetworkConfigView : UserControl
    {
        private readonly NetworkConfigViewModel _viewModel;

        public event EventHandler IpSetEvent;

        public NetworkConfigView(NetworkConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            var cardView = new AutoView(_viewModel, 1, Orientation.Vertical, nameof(NetworkConfigViewModel.NetworkName),
                nameof(NetworkConfigViewModel.Description), nameof(NetworkConfigViewModel.PhysicalAddress), nameof(NetworkConfigViewModel.Status));
            // The card picker lists the Infos keys, each mapped to itself; a null Infos gives a
            // null item source.
            cardView.SetDataContext(nameof(NetworkConfigViewModel.NetworkName), _viewModel.Infos?.Keys.ToDictionary(k => k, k => k), "Key", "Value");
            grid_Card.Children.Add(cardView);
            _viewModel.InfoChangeEvent += (s, e) => ShowItem();
            ShowItem();
        }

        private void ShowItem()
        {
            grid_Address.Children.Clear();
            // Clearing and then resetting DataContext makes every binding re-read the view model
            // after the selected item changes.
            DataContext = null;
            DataContext = _viewModel;
            // Without a current item the address area stays empty.
            if (_viewModel.NetworkItemViewodel != null)
            {
                grid_Address.Children.Add(new AutoView(_viewModel.NetworkItemViewodel, 1, Orientation.Vertical, nameof(NetworkInfoItem.Ip),
                    nameof(NetworkInfoItem.SubnetMask), nameof(NetworkInfoItem.GatewayAddress), nameof(NetworkInfoItem.MainDnsAddress), nameof(NetworkInfoItem.SpareDnsAddress)));
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The edited item travels as the sender, so handlers must cast sender rather than read
            // EventArgs; it can be null.
            IpSetEvent?.Invoke(_viewModel.NetworkItemViewodel, EventArgs.Empty);
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
