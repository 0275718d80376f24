/*
 * Shows a dialog that collects a local network card, an IP address and a port. The window builds
 * an AutoView form over its view model. The confirm button sets DialogResult to true, and the
 * caller then reads the values through GetSelectedNet, GetIP and GetPort. The view model fills its
 * defaults in its constructor: the local IPv4 address, port 7668, and every network card address
 * as both key and value of NetCards. It refuses invalid IP text with a message instead of storing
 * it.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using ZALVIRIO.SCADA.GatewayConfig.Helper;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// AddAppointGatewayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddAppointGatewayWindow : Window
    {
        private AddAppointGatewayViewModel _viewModel;
        public AddAppointGatewayWindow()
        {
            InitializeComponent();
            _viewModel = new AddAppointGatewayViewModel();
            // The form is built from these three property names of the view model.
            AutoView autoView = new AutoView(_viewModel, 1, Orientation.Vertical, new string[] { nameof(AddAppointGatewayViewModel.SelectedNet), nameof(AddAppointGatewayViewModel.IP), nameof(AddAppointGatewayViewModel.Port) });
            // The card choice binds to NetCards by its Key and Value members. Each address is
            // stored as both, so the shown text and the stored SelectedNet are the same string.
            autoView.SetDataContext(nameof(AddAppointGatewayViewModel.SelectedNet), _viewModel.NetCards,"Key","Value");
            grid.Children.Add(autoView);
        }

        private void Button_Click_Comfirm(object sender, RoutedEventArgs e)
        {
            // A true DialogResult tells the caller that the dialog ended by confirmation, which is
            // its signal to read the getters.
            DialogResult = true;
            Close();
        }

        internal string GetSelectedNet()
        {
            return _viewModel.SelectedNet;
        }
        internal string GetIP()
        {
            return _viewModel.IP;
        }

        internal int GetPort()
        {
            return _viewModel.Port;
        }
    }

    public class AddAppointGatewayViewModel : UIModel
    {
        /// <summary>
        /// Created in the constructor before IP is first assigned, because the IP setter calls it
        /// on every new value.
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;
        private string _ip;
        private int _port;
        [DisplayName("IP地址")]
        [IsIPAddress]
        [Required]
        public string IP
        {
            get { return _ip; }
            set
            {
                if (value != _ip)
                {
                    // An invalid value shows a message and is dropped. The previous IP stays in
                    // place and no change notification is raised.
                    if (!_isIPAddressAttribute.IsValid(value))
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }
                    _ip = value;
                    OnPropertyChanged(nameof(IP));
                }
            }
        }
        [DisplayName("端口")]
        [ReadOnly(true)]
        public int Port
        {
            get { return _port; }
            set
            {
                // A negative value is ignored, but the notification still fires, so bound views
                // read back the old port.
                if (value >= 0)
                {
                    _port = value;
                }
                OnPropertyChanged(nameof(Port));
            }
        }

        public AddAppointGatewayViewModel()
        {
            _isIPAddressAttribute = new IsIPAddressAttribute();
            // Goes through the IP setter, so the local address is also checked by the validator.
            IP = AddressIPUtil.GetLocalIPV4();
            Port = 7668;
            foreach (var net in GatewayHelper.GetAllNetworkCardIP())
            {
                // The address is both key and value. Dictionary.Add throws if the same address is
                // returned twice.
                NetCards.Add(net, net);
            }
            // With no network cards, SelectedNet stays null.
            if (NetCards.Count > 0)
            {
                SelectedNet = NetCards.First().Key;
            }
        }
        private Dictionary<string, string> _netCrads ;
        public Dictionary<string, string> NetCards
        {
            get
            {
                // Created on first read, so the constructor can add cards without assigning the
                // dictionary first.
                return _netCrads ??( _netCrads = new Dictionary<string, string>());
            }
            set
            {
                _netCrads = value;
                OnPropertyChanged(nameof(NetCards));
            }

        }

        private string _selectedNet;
        [DisplayName("本地网卡")]
        [Limitative(CanEdit = false)]
        public string SelectedNet
        {
            get { return _selectedNet; }
            set
            {
                _selectedNet = value;
                OnPropertyChanged(nameof(SelectedNet));
            }
        }
    }
}
