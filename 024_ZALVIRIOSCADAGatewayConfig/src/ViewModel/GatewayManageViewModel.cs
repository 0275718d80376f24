/*
 * Finds and tracks service nodes for the manager view. The constructor fills NetCards from local
 * IPv4 addresses and seeds a scan range. FindeGateway turns one reply read with ReceiveFrom into a
 * GatewayViewModel, and AddGateway starts it and lists it once per address. Children is the shared
 * list that RemoveGateway, ClearGateway, Import and Export work on. SetDispatcher should run
 * before AddGateway so that new entries receive the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// 服务节点管理：搜索方式、本地网卡、扫描范围，以及找到的服务节点列表
    /// </summary>
    public class GatewayManageViewModel : UIModel
    {
        private Dispatcher _dispatcher;
        /// <summary>
        /// Holds one of the FindTypeDic keys; search starts in broadcast mode.
        /// </summary>
        private string _finderType = "Broadcast";
        private string _selectedNet;
        /// <summary>
        /// Port appended to addresses found by search or imported without one.
        /// </summary>
        private int _port = 7668;
        private string _startIP;
        private string _endIP;
        private string _customIP;
        private int _customPort = 7668;
        private bool _isScan = true;
        private GatewayViewModel _selectedNetViewModel;
        /// <summary>
        /// Backing map for NetCards, created lazily by its getter.
        /// </summary>
        private Dictionary<string, string> _netCards;

        public GatewayManageViewModel()
        {
            // Fills NetCards, SelectedNet and, from a real address, the scan range at
            // construction.
            GetNetCards();
        }

        public ObservableCollection<GatewayViewModel> Children { get; } = new ObservableCollection<GatewayViewModel>();

        public GatewayViewModel SelectedNetViewModel
        {
            get { return _selectedNetViewModel; }
            set
            {
                _selectedNetViewModel = value;
                OnPropertyChanged(nameof(SelectedNetViewModel));
            }
        }

        /// <summary>
        /// 搜索方式：广播或按IP范围扫描
        /// </summary>
        public Dictionary<string, string> FindTypeDic { get; } = new Dictionary<string, string> { { "Broadcast", "广播" }, { "Scanning", "扫描" } };

        [DisplayName("搜索方式")]
        [Limitative(CanEdit = false)]
        public string FinderType
        {
            get { return _finderType; }
            set
            {
                _finderType = value;
                OnPropertyChanged(nameof(FinderType));
            }
        }

        public Dictionary<string, string> NetCards
        {
            // Never returns null: an unset map is replaced by an empty one on first read.
            get { return _netCards ?? (_netCards = new Dictionary<string, string>()); }
            set
            {
                _netCards = value;
                OnPropertyChanged(nameof(NetCards));
            }
        }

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

        [DisplayName("端口")]
        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        [DisplayName("开始IP")]
        [IsIPAddress]
        public string StartIP
        {
            get { return _startIP; }
            set
            {
                _startIP = value;
                OnPropertyChanged(nameof(StartIP));
            }
        }

        [DisplayName("结束IP")]
        [IsIPAddress]
        public string EndIP
        {
            get { return _endIP; }
            set
            {
                _endIP = value;
                OnPropertyChanged(nameof(EndIP));
            }
        }

        [DisplayName("IP地址")]
        [IsIPAddress]
        public string CustomIP
        {
            get { return _customIP; }
            set
            {
                _customIP = value;
                OnPropertyChanged(nameof(CustomIP));
            }
        }

        [DisplayName("端口")]
        public int CustomPort
        {
            get { return _customPort; }
            set
            {
                _customPort = value;
                OnPropertyChanged(nameof(CustomPort));
            }
        }

        public bool IsScan
        {
            get { return _isScan; }
            set
            {
                _isScan = value;
                OnPropertyChanged(nameof(IsScan));
            }
        }

        public UICommand NetRefresh { get; set; }

        /// <summary>
        /// Stored for gateways added later and pushed to those already listed.
        /// </summary>
        public void SetDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            foreach (var gateway in Children)
            {
                gateway.SetDispatcher(dispatcher);
            }
        }

        /// <summary>
        /// 本机网卡的IPv4地址，多于零个时加上 All；保留仍存在的选择
        /// </summary>
        public Dictionary<string, string> GetNetCards()
        {
            // Key and value are both the address text, so the map can bind straight to a picker.
            var cards = new Dictionary<string, string>();
            foreach (var ip in GatewayHelper.GetAllNetworkCardIP())
            {
                cards[ip] = ip;
            }
            // All is offered only when at least one address exists, so a machine with no addresses
            // gives an empty map and a null SelectedNet.
            if (cards.Count > 0)
            {
                cards["All"] = "All";
            }
            NetCards = cards;
            // Keeps the earlier choice if it survived the refresh, otherwise falls back to the
            // first key.
            if (SelectedNet == null || !cards.ContainsKey(SelectedNet))
            {
                SelectedNet = cards.Keys.FirstOrDefault();
            }
            if (SelectedNet != null && SelectedNet != "All" && StartIP == null)
            {
                var parts = SelectedNet.Split('.');
                StartIP = string.Join(".", parts.Take(3)) + ".1";
                EndIP = string.Join(".", parts.Take(3)) + ".255";
            }
            return cards;
        }

        /// <summary>
        /// 读取一个服务节点对搜索的应答；超时或出错时为 null
        /// </summary>
        public GatewayViewModel FindeGateway(Socket socket, int bufferSize)
        {
            // Blocks in ReceiveFrom until a reply arrives or the socket's receive timeout passes;
            // any SocketException, a timeout included, yields null.
            try
            {
                byte[] buffer = new byte[bufferSize];
                // ReceiveFrom overwrites this with the sender's address.
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int count = socket.ReceiveFrom(buffer, ref remote);
                if (count <= 0)
                {
                    return null;
                }
                // 应答是服务节点的机器名
                return new GatewayViewModel { IP = $"{((IPEndPoint)remote).Address}:{Port}", Name = Encoding.UTF8.GetString(buffer, 0, count) };
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// 加入列表并开始连接；同一地址只保留一个
        /// </summary>
        public void AddGateway(GatewayViewModel gateway)
        {
            if (gateway == null || Children.Any(t => t.IP == gateway.IP))
            {
                return;
            }
            // The gateway gets the dispatcher before Start and is listed only after starting; the
            // dispatcher is null if SetDispatcher has not run yet.
            gateway.SetDispatcher(_dispatcher);
            gateway.Start();
            Children.Add(gateway);
        }

        public void RemoveGateway(GatewayViewModel gateway)
        {
            if (gateway == null)
            {
                return;
            }
            // After removing and disposing, the selection is cleared if it pointed here, so it
            // never refers to a disposed entry.
            Children.Remove(gateway);
            gateway.Dispose();
            if (SelectedNetViewModel == gateway)
            {
                SelectedNetViewModel = null;
            }
        }

        public void ClearGateway()
        {
            // Iterates a copy because RemoveGateway changes Children, and changing a collection
            // while enumerating it throws.
            foreach (var gateway in Children.ToList())
            {
                RemoveGateway(gateway);
            }
        }

        public void OpenGatewayInfo()
        {
            SelectedNetViewModel?.OpenGatewayInfo();
        }

        /// <summary>
        /// Built anew on each read; import and export share this mapping of properties to column
        /// headers.
        /// </summary>
        private static List<ColumnInfo> ColumnInfos => new List<ColumnInfo>
        {
            ImportOrExportHelp.GetColumnInfo(nameof(GatewayViewModel.IP), "IP"),
            ImportOrExportHelp.GetColumnInfo(nameof(GatewayViewModel.Name), "名称"),
            ImportOrExportHelp.GetColumnInfo(nameof(GatewayViewModel.SN), "序列号"),
            ImportOrExportHelp.GetColumnInfo(nameof(GatewayViewModel.OSVersion), "操作系统"),
            ImportOrExportHelp.GetColumnInfo(nameof(GatewayViewModel.FileVersion), "版本"),
        };

        /// <summary>
        /// 从表格导入服务节点地址（ip:port）
        /// </summary>
        public bool Import(string fileName, out string result)
        {
            // A null list ends the import with false and whatever message the helper put in
            // result.
            var items = ImportAndExportHelper.Import<GatewayViewModel>(fileName, ColumnInfos, out result);
            if (items == null)
            {
                return false;
            }
            int count = 0;
            // Rows with a blank IP are skipped; of the other columns, only IP is used.
            foreach (var item in items.Where(t => !string.IsNullOrWhiteSpace(t.IP)))
            {
                if (!item.IP.Contains(':'))
                {
                    item.IP += ":" + Port;
                }
                // Only addresses not yet listed are added and counted, so repeats within the file
                // or against Children add nothing.
                if (Children.All(t => t.IP != item.IP))
                {
                    AddGateway(new GatewayViewModel { IP = item.IP });
                    count++;
                }
            }
            // The count line comes first, followed by any helper message on a new line.
            result = $"导入{count}个服务节点" + (string.IsNullOrEmpty(result) ? "" : "\r\n" + result);
            return true;
        }

        public bool Export(string fileName, out string result)
        {
            // Exports a snapshot of the current list with the same columns used for import.
            return ImportAndExportHelper.Export(fileName, Children.ToList(), ColumnInfos, out result);
        }

        public override void Dispose()
        {
            // Disposing the manager removes and disposes every listed gateway.
            ClearGateway();
        }
    }
}
