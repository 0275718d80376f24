/*
 * Lets a user pick a network adapter and inspect its settings. NetworkConfigViewModel indexes the
 * supplied NetworkInfo list by Name. Setting NetworkName looks up that entry, copies its
 * description, MAC and status, builds a fresh NetworkInfoItem for the detail view, and raises
 * InfoChangeEvent so listeners can rebind. NetworkInfoItem copies the address, mask, gateway, DHCP
 * and DNS values into editable properties and keeps the originals in the Inital* properties for
 * later comparison. Its Auto, Handed and DnsAuto setters cascade into one another. Neither
 * SaveModel writes anything back to a NetworkInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using ZALVIRIO.SCADA.Gateway;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using ZALVIRIO.SCADA.Common.SystemConfiguration;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class NetworkConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// Infos is keyed by adapter Name. It stays null when the constructor receives a null list.
        /// </summary>
        public Dictionary<string, NetworkInfo> Infos { get; set; }
        public NetworkInfo Info { get; set; }
        /// <summary>
        /// InfoChangeEvent is raised after NetworkItemViewodel has been replaced, so handlers see
        /// the newly selected adapter's detail item.
        /// </summary>
        public event EventHandler InfoChangeEvent;

        protected override bool IsModelMap { get; set; }
        /// <summary>
        /// 当前所选网卡的详细配置
        /// </summary>
        public NetworkInfoItem NetworkItemViewodel { get; set; }

        private string _description;
        /// <summary>
        /// 网卡描述（不允许修改）
        /// </summary>
        [DisplayName("描述")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    this.OnPropertyChanged(nameof(Description));
                }

            }
        }

        private string _physicalAddress;
        /// <summary>
        /// 物理地址（不允许修改）
        /// </summary>
        [DisplayName("MAC地址")]
        public string PhysicalAddress
        {
            // The getter formats the raw stored value on every read, while the setter compares
            // against the raw field. Assigning the formatted "00:50:56:C0:00:08" back therefore
            // counts as a change. Its length of 17 is odd, so it would then be returned
            // unformatted.
            get { return PhysicalAddressToString(_physicalAddress, ":", 2); }
            set
            {
                if (value != _physicalAddress)
                {
                    _physicalAddress = value;
                    this.OnPropertyChanged(nameof(PhysicalAddress));
                }
            }
        }

        private string _status;
        /// <summary>
        /// 网卡状态（不允许修改）
        /// </summary>
        [DisplayName("状态")]
        public string Status
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    this.OnPropertyChanged(nameof(Status));
                }
            }
        }

        private string _networkName;
        [DisplayName("网卡名")]
        [LimitativeAttribute] //限制控件用户不能输入特殊字符
        [Required]
        public string NetworkName
        {
            get { return _networkName; }
            set
            {
                // There is no equality check here, so assigning the same name again rebuilds the
                // detail item and raises InfoChangeEvent again.
                _networkName = value;
                ShowInfo(value);
                this.OnPropertyChanged(nameof(NetworkName));
            }
        }

        /// <summary>
        /// 根据当前所选项显示此选项的详细信息
        /// </summary>
        /// <param name="str"></param>
        private void ShowInfo(string str)
        {
            // A name missing from Infos changes nothing, and the fields keep the previously
            // selected adapter's values.
            if (Infos.ContainsKey(str))
            {
                var entity = Infos[str];
                this.Description = entity.Description;
                // Name is the inherited property; it is set to the adapter's name.
                this.Name = entity.Name;
                this.PhysicalAddress = entity.PhysicalAddress;
                this.Status = entity.Status;
                // Each selection creates a new item from the stored NetworkInfo, so this view
                // model drops its reference to the previous item along with any edits made in it.
                this.NetworkItemViewodel = new NetworkInfoItem(entity);
                InfoChangeEvent?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// 将物理地址处理显示为常见的格式 eg: 005056C00008->00:50:56:C0:00:08
        /// </summary>
        /// <param name="str"></param>
        /// <param name="symbol"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        private string PhysicalAddressToString(string str, string symbol, int interval)
        {
            // A null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return str; ;
            }
            else if (str.Length % 2 == 0)
            {
                //一位一位显示转换后的物理地址  eg: 00:50:56:C0:00:08
                int groupNum = str.Length / interval;
                // Worked example: a 12-character address with interval 2 gives groupNum = 6. The
                // pieces are taken at offsets 0, 2, 4, 6, 8 and 10 and joined with ":".
                string[] substrings = new string[groupNum];
                for (int i = 0; i < groupNum; i++)
                {
                    substrings[i] = str.Substring(i * interval, interval);
                }

                return string.Join(symbol, substrings);
            }
            // Odd-length strings skip formatting and are returned as given.
            return str;
        }

        public NetworkConfigViewModel(List<NetworkInfo> infos)
        {
            if (infos == null)
            {
                return;
            }
            // Entries with a null Name are dropped because they cannot be dictionary keys. Two
            // entries with the same Name make ToDictionary throw an ArgumentException.
            Infos = infos.Where(item => item.Name != null).ToDictionary(key => key.Name, value => value);
            if (Infos.Count > 0)
            {
                // Assigning through the property, rather than the field, runs ShowInfo, so the
                // first key the dictionary enumerates is displayed immediately.
                NetworkName = Infos.Keys.ToArray()[0];
            }
        }
        /// <summary>
        /// Loading happens in the constructor and in ShowInfo instead.
        /// </summary>
        public override void LoadModel()
        {

        }

        public override void SaveModel()
        {
        }
    }

    /// <summary>
    /// NetworkInfoItem is an editable copy of one adapter's IP and DNS settings, built from a
    /// NetworkInfo.
    /// </summary>
    public class NetworkInfoItem : BaseViewModel
    {
        protected override bool IsModelMap { get; set; }
        /// <summary>
        ///NetworkInfo对象
        /// </summary>
        public NetworkInfo Info { get; set; }

        private bool _auto;
        public bool Auto
        {
            get { return _auto; }
            set
            {
                // There is no equality check, so every assignment cascades. Handed is set to the
                // opposite value, and choosing automatic also forces DnsEnable to true.
                _auto = value;
                // Trace for Auto = false: Handed becomes true, which sets DnsAuto to false (and
                // therefore DnsHanded to true) and DnsEnable to false.
                Handed = !value;
                //手动设置为自动时麻点dns强制设置为自动获取
                if (value)
                {
                    this.DnsEnable = value;
                }
                this.OnPropertyChanged(nameof(Auto));
            }
        }
        private bool _handed;
        public bool Handed
        {
            get { return _handed; }
            set
            {
                _handed = value;
                // Only the manual case touches DNS. Setting Handed to false leaves DnsAuto and
                // DnsEnable as they were.
                if (value)
                {
                    DnsAuto = !value;
                    DnsEnable = !value;
                    this.OnPropertyChanged(nameof(Handed));
                }
                this.OnPropertyChanged(nameof(Handed));
            }
        }
        private bool _dnsAuto;
        public bool DnsAuto
        {
            get { return _dnsAuto; }
            set
            {
                _dnsAuto = value;
                // DnsHanded is kept the opposite of DnsAuto on every assignment.
                DnsHanded = !value;
                this.OnPropertyChanged(nameof(DnsAuto));
            }
        }

        private bool _dnsHanded;
        public bool DnsHanded
        {
            get { return _dnsHanded; }
            set
            {
                if (value != _dnsHanded)
                {
                    _dnsHanded = value;
                    this.OnPropertyChanged(nameof(DnsHanded));
                }
            }
        }

        /// <summary>
        /// DnsEnable starts true, so DNS fields are enabled until a Handed assignment clears them.
        /// </summary>
        private bool _dnsEnable = true;
        public bool DnsEnable
        {
            get { return _dnsEnable; }
            set
            {
                if (_dnsEnable != value)
                {
                    _dnsEnable = value;
                    this.OnPropertyChanged(nameof(DnsEnable));
                }
            }
        }

        private string _ip;
        /// <summary>
        /// IPv4地址
        /// </summary>
        [DisplayName("Ipv4地址")]
        public string Ip
        {
            get { return _ip; }
            set
            {
                if (value != _ip)
                {
                    _ip = value;
                    this.OnPropertyChanged(nameof(Ip));
                }
            }
        }

        private string _subnetMask;
        /// <summary>
        /// 子网掩码
        /// </summary>
        [DisplayName("子网掩码")]
        public string SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                if (value != _subnetMask)
                {
                    _subnetMask = value;
                    this.OnPropertyChanged(nameof(SubnetMask));
                }
            }
        }

        private string _gatewayAddress;
        /// <summary>
        /// 网关地址
        /// </summary>
        [DisplayName("服务节点")]
        public string GatewayAddress
        {
            get { return _gatewayAddress; }
            set
            {
                if (value != _gatewayAddress)
                {
                    _gatewayAddress = value;
                    this.OnPropertyChanged(nameof(GatewayAddress));
                }
            }
        }

        private string _mainDnsAddress;
        /// <summary>
        /// 首选DNS服务器地址
        /// </summary>
        [DisplayName("首选Dns服务器")]
        public string MainDnsAddress
        {
            get { return _mainDnsAddress; }
            set
            {
                if (value != _mainDnsAddress)
                {
                    _mainDnsAddress = value;
                    this.OnPropertyChanged(nameof(MainDnsAddress));
                }
            }
        }

        private string _spareDnsAddress;
        /// <summary>
        /// 其他DNS服务器地址
        /// </summary>
        [DisplayName("备用Dns服务器")]
        public string SpareDnsAddress
        {
            get { return _spareDnsAddress; }
            set
            {
                if (value != _spareDnsAddress)
                {
                    _spareDnsAddress = value;
                    this.OnPropertyChanged(nameof(SpareDnsAddress));
                }
            }
        }
        /// <summary>
        /// 关于是否修改ip的值判断filed
        /// </summary>
        public string InitalSubmask { get; set; }
        public string InitalGateway { get; set; }
        public string InitalIp { get; set; }
        /// <summary>
        /// InitalAuto and the other Inital* values are snapshots taken in LoadModel, kept for
        /// comparison with the current values.
        /// </summary>
        public bool InitalAuto { get; set; }
        public bool ValueChange { get; set; }
        /// <summary>
        /// 关于dhcp或者是手动配置是否修改的判断
        /// </summary>
        public bool AutoChange { get; set; }
        public bool InitalDnsAuto { get; set; }
        /// <summary>
        /// 关于dns首选是否修改的值判断
        /// </summary>
        public string InitalMainDnsAddress { get; set; }
        /// <summary>
        /// 关于dns备用是否修改的值判断
        /// </summary>
        public string InitalSpareDnsAddress { get; set; }


        public NetworkInfoItem(NetworkInfo info)
        {
            Info = info;
            // The NetworkInfo is stored before LoadModel runs because LoadModel reads every value
            // from it.
            LoadModel();
        }
        public override void LoadModel()
        {
            // With no NetworkInfo, every property keeps its default, and DnsEnable stays true.
            if (Info == null) return;
            this.Name = Info.Name;
            //初始的值，用来判断信息是否改变
            InitalIp = Info.Ipv4;
            InitalGateway = Info.GatewayAddresses;
            InitalSubmask = Info.SubnetMask;
            InitalDnsAuto = Info.DnsAuto;
            InitalAuto = Info.IsDHCP;
            // The order matters: Auto's cascade can clear DnsAuto, and DnsAuto is then restored
            // from the model two lines later. Trace for IsDHCP false and DnsAuto true: the result
            // is Handed true, DnsAuto true, DnsHanded false and DnsEnable false.
            this.Auto = Info.IsDHCP;
            this.Handed = !Auto;
            this.DnsAuto = Info.DnsAuto;
            //当前的值
            this.GatewayAddress = Info.GatewayAddresses;
            this.Ip = Info.Ipv4;
            this.SubnetMask = Info.SubnetMask;
            //dns服务器地址,第一个为首选，第二个为其他
            if (Info.Dns != null && Info.Dns.Count != 0)
            {
                // Only the first two DNS entries are used, and any further entries are ignored.
                // With a single entry, SpareDnsAddress and InitalSpareDnsAddress stay null.
                for (int i = 0; i < Info.Dns.Count; i++)
                {
                    if (i == 0)
                    {
                        InitalMainDnsAddress = Info.Dns[0];
                        this.MainDnsAddress = Info.Dns[0];
                    }
                    else if (i == 1)
                    {
                        InitalSpareDnsAddress = Info.Dns[1];
                        this.SpareDnsAddress = Info.Dns[1];
                    }
                }
            }
        }

        /// <summary>
        /// Edits stay in this item's properties and are not copied into Info.
        /// </summary>
        public override void SaveModel()
        {
        }
    }
}
