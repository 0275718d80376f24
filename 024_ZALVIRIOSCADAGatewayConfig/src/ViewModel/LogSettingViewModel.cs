using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Gateway;
using Microsoft.Win32;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// Grid of remote gateways whose logs can be selected. The tool panel is hidden because rows
    /// come only from Sources.
    /// </summary>
    public class LogItemsViewModel : CustomDataGridViewModel
    {
        public LogItemsViewModel(List<GatewayViewModel> source)
        {
            // Sources must be set before LoadModel, because LoadModel iterates it. A null list
            // throws there.
            this.Sources = source;
            this.LoadModel();
            HiddenToolPanel = true;
        }
        public List<GatewayViewModel> Sources { get; set; }
        public override void LoadModel()
        {
            //存储当前网关运行的网络ip
            List<string> ips = new List<string>();
            // Collects the IPv4 addresses of this machine's Ethernet adapters. Wireless and other
            // adapter types are not included.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    foreach (var item in adapterProperties.UnicastAddresses)
                    {
                        if (item.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ips.Add(item.Address?.ToString());
                        }
                    }
                }
            }
            // Rows follow the order of Sources. The name counter runs before the local-address
            // filter, so skipped gateways still consume a name number.
            foreach (var item in Sources)
            {
                {
                    LogItemViewModel newLogItem = new LogItemViewModel(item);
                    newLogItem.Name = this.GetNewName("item", GetMaxNum("item") + 1);
                    if (!ips.Contains(newLogItem.IP.Split(':')[0]))
                        this.AddChild(newLogItem);
                }

            }
        }
        public override void SaveModel()
        {
        }
    }
    public class LogItemViewModel : BaseCustomDataGridRow
    {
        private string _eboxName;
        [CustomDatagridCol(ColumnType.Text, "名称", "EboxName",MinWidth=230)]
        public string EboxName
        {
            get { return _eboxName; }
            set
            {
                if (_eboxName != value)
                {
                    _eboxName = value;
                    this.OnPropertyChanged(nameof(EboxName));
                }
            }
        }
        private string _ip;
        [CustomDatagridCol(ColumnType.Text, "IP", "IP", MinWidth=250)]
        public string IP
        {
            get { return _ip; }
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    this.OnPropertyChanged(nameof(IP));
                }
            }
        }
        private bool _check;
        /// <summary>
        /// Order 0 places the selection checkbox first, with Status next at Order 1.
        /// </summary>
        [CustomDatagridCol(ColumnType.CheckBox, "选择", "Check", Order = 0, MinWidth = 50)]
        public bool Check
        {
            get { return _check; }
            set
            {
                if (_check != value)
                {
                    _check = value;
                    this.OnPropertyChanged(nameof(this.Check));
                }
            }
        }
        private string _status;
        [CustomDatagridCol(ColumnType.Text, "状态", "Status", Order = 1, MinWidth = 50)]
        public string Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    this.OnPropertyChanged(nameof(this.Status));
                }
            }
        }
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }

        public LogItemViewModel(GatewayViewModel gatewayViewModel)
        {
            // With a null gateway the row is left with an empty IP and name.
            if (gatewayViewModel == null) return;
            this.IP = gatewayViewModel.IP;
            this.EboxName = gatewayViewModel.Name;
        }
    }
}
