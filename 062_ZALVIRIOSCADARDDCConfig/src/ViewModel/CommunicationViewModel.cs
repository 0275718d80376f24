/*
 * Edits the redundancy communication settings. LoadModel copies the local and remote addresses,
 * ports, timeouts and flags from RDDCSettings into fields, and SaveModel writes them back. Setters
 * reject invalid IPs, ports and timeouts, and report each accepted change to the parent
 * ConfigViewModel through SetModify. LoadModel must run before SaveModel; otherwise SaveModel
 * writes empty or default values.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.RDDC.Model;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.RDDCConfig.ViewModel
{
    public class CommunicationViewModel : BaseViewModel
    {
        /// <summary>
        /// Parent used only to flag the whole configuration as modified. Setters tolerate a null
        /// parent.
        /// </summary>
        private readonly ConfigViewModel _configViewModel;
        private readonly RDDCSettings _setting;
        private string _localIP;
        private string _localIP2;
        private int _localPort;
        private string _remoteIP;
        private string _remoteIP2;
        private int _remotePort;
        private bool _enabled;
        private bool _networkRDDCEnabled;
        private int _startTimeout;
        private int _connectTimeout;
        private int _operationTimeout;
        /// <summary>
        /// Stays null until LoadModel finishes, so IP setters skip validation during the first
        /// load.
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;

        public CommunicationViewModel(ConfigViewModel configViewModel, RDDCSettings settings)
        {
            _configViewModel = configViewModel;
            _setting = settings;
            Model = _setting.Communication;
            Name = "Communication";
        }

        /// <summary>
        /// MainView reads this flag to decide whether the services panel is enabled.
        /// </summary>
        public bool ProjectRddcEnabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(ProjectRddcEnabled));
                }
            }
        }

        #region 属性映射

        public string LocalIP
        {
            get { return _localIP; }
            set
            {
                if (value != _localIP)
                {
                    // Comparing with false lets a null validator pass. A rejected address shows a
                    // message and leaves the stored value unchanged.
                    if (_isIPAddressAttribute?.IsValid(value) == false)
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }

                    _localIP = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(LocalIP));
                }
            }
        }

        public string LocalIP2
        {
            get { return _localIP2; }
            set
            {
                if (value != _localIP2)
                {
                    if (_isIPAddressAttribute?.IsValid(value) == false)
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }

                    _localIP2 = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(LocalIP2));
                }
            }
        }

        public int LocalPort
        {
            get { return _localPort; }
            set
            {
                // An invalid port is silently ignored: no message is shown and the old value
                // stays.
                if (value != _localPort && IsPortValid(value))
                {
                    _localPort = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(LocalPort));
                }
            }
        }

        public string RemoteIP
        {
            get { return _remoteIP; }
            set
            {
                if (value != _remoteIP)
                {
                    if (_isIPAddressAttribute?.IsValid(value) == false)
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }

                    _remoteIP = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(RemoteIP));
                }
            }
        }

        public string RemoteIP2
        {
            get { return _remoteIP2; }
            set
            {
                if (value != _remoteIP2)
                {
                    if (_isIPAddressAttribute?.IsValid(value) == false)
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }

                    _remoteIP2 = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(RemoteIP2));
                }
            }
        }

        public int RemotePort
        {
            get { return _remotePort; }
            set
            {
                if (value != _remotePort && IsPortValid(value))
                {
                    _remotePort = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(RemotePort));
                }
            }
        }

        public bool NetworkRDDCEnabled
        {
            get { return _networkRDDCEnabled; }
            set
            {
                if (value != _networkRDDCEnabled)
                {
                    _networkRDDCEnabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(NetworkRDDCEnabled));
                }
            }
        }


        public int ConnectTimeout
        {
            get { return _connectTimeout; }
            set
            {
                // Values below 5 seconds are ignored; for example, 4 keeps the previous timeout.
                if (_connectTimeout != value && value > 4)
                {
                    _connectTimeout = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(ConnectTimeout));
                }
            }
        }


        public int OperationTimeout
        {
            get { return _operationTimeout; }
            set
            {
                // Values below 15 seconds are ignored.
                if (_operationTimeout != value && value > 14)
                {
                    _operationTimeout = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged(nameof(OperationTimeout));
                }
            }
        }
        #endregion


        /// <summary>
        /// For example, 7672 and 7800 are valid, while 7700 and 7889 are not.
        /// </summary>
        private bool IsPortValid(int port)
        {
            if (port == 7672 || (port >= 7777 && port <= 7888))
            {
                return true;
            }

            return false;
        }

        public override void LoadModel()
        {
            // Only the first two stored addresses are used. Any extras are dropped on the next
            // save, because SaveModel rebuilds the lists.
            var local = _setting.Communication.Local;
            if (local?.IPs != null)
            {
                for (int i = 0; i < local?.IPs.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // Goes through the setter, which calls SetModify.
                            // ConfigViewModel.LoadModel clears IsModify afterwards.
                            LocalIP = local.IPs[i];
                            break;
                        case 1:
                            LocalIP2 = local.IPs[i];
                            break;
                    }
                }

                // The port is written to the field directly and skips IsPortValid, so a stored
                // port outside the allowed range is still loaded and shown.
                _localPort = local.Port;

                // With no stored local address, the machine's own IPv4 address is used as the
                // default.
                if (local.IPs.Count <= 0)
                {
                    LocalIP = AddressIPUtil.GetLocalIPV4();
                }
            }

            var remote = _setting.Communication.Remote;
            if (remote?.IPs != null)
            {
                for (int i = 0; i < remote?.IPs.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            RemoteIP = remote.IPs[i];
                            break;
                        case 1:
                            RemoteIP2 = remote.IPs[i];
                            break;
                    }
                }

                _remotePort = remote.Port;
            }

            if (_setting?.Communication != null)
            {
                NetworkRDDCEnabled = _setting.Communication.NetworkRDDCEnabled;
            }

            ProjectRddcEnabled = _setting.Enabled;

            // Stored values are in milliseconds and shown in seconds. Integer division drops the
            // remainder, so 5500 becomes 5 and saves back as 5000.
            _connectTimeout = _setting.Communication.ConnectTimeout / 1000;
            _operationTimeout = _setting.Communication.OperationTimeout / 1000;

            // Created last, so validation applies only to edits made after loading.
            _isIPAddressAttribute = new IsIPAddressAttribute();
        }

        public override void SaveModel()
        {
            if (_setting == null || _setting.Communication == null)
                return;
            // Assumes Local, Remote and their IP lists are not null. The lists are cleared and
            // rebuilt from the current fields.
            _setting.Communication.Local.IPs.Clear();
            _setting.Communication.Local.IPs.Add(LocalIP);
            if (NetworkRDDCEnabled)
            {
                // The second address is saved only while network redundancy is on. Otherwise it is
                // dropped from the settings, though it stays in the field.
                _setting.Communication.Local.IPs.Add(LocalIP2);
            }
            _setting.Communication.Local.Port = LocalPort;
            _setting.Communication.Remote.IPs.Clear();
            _setting.Communication.Remote.IPs.Add(RemoteIP);
            if (NetworkRDDCEnabled)
            {
                _setting.Communication.Remote.IPs.Add(RemoteIP2);

            }
            _setting.Communication.Remote.Port = RemotePort;
            _setting.Communication.NetworkRDDCEnabled = NetworkRDDCEnabled;
            // Seconds are converted back to milliseconds; for example, 5 becomes 5000.
            _setting.Communication.ConnectTimeout = ConnectTimeout * 1000;
            _setting.Communication.OperationTimeout = OperationTimeout * 1000;
            _setting.Enabled = ProjectRddcEnabled;
        }

        protected override bool IsModelMap { get; set; } = true;
    }
}
