/*
 * Edits the broker connection settings of an MQTT link. LoadModel copies each MqttLinkConfig field
 * into a bindable property, and SaveModel copies the same set back. Most setters flag the owning
 * DataLinkViewModel as modified, so loading itself marks the link modified whenever a loaded value
 * differs from the current field. The certificate switch drives the Show visibility, and
 * GetDataCollection supplies the item editor for each group under this link. The constructor
 * stores the data-link view model before calling LoadModel because the setters use it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class MqttConfigViewModel : TopicConfigViewModel
    {
        /// <summary>
        /// _config and Model refer to the same MqttLinkConfig, and loads and saves go through
        /// _config.
        /// </summary>
        public MqttLinkConfig _config { get; set; }

        private readonly DataLinkViewModel _dataLinkViewModel;

        private IsIPAddressAttribute _isIpAddressAttribute;
        [DisplayName("IP地址")]
        [Required]
        public string Ip
        {
            get { return _ip; }
            set
            {
                if (value != _ip)
                {
                    _ip = value;
                    // This flags the parent link as modified, not this view model; IsCertify and
                    // IsLinkMQTTStatus do the opposite.
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("Ip");
                }
            }
        }
        
        [DisplayName("端口号")]
        [Required]
        public int Port
        {
            get { return _port; }
            set
            {
                // A zero or negative port is ignored with no change notice, so the field keeps its
                // previous value. A config port of 0 reads as 0 only because _port starts at 0.
                if (value != _port && value>0)
                {
                    _port = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("Port");
                }
            }
        }
         [DisplayName("服务器账号")]
        public string BrokerCount
        {
            get { return _brokerCount; }
            set
            {
                // There is no equality check here, as also in PassWord and ClientId. Every
                // assignment, including the one made while loading, flags the link modified and
                // raises a notice.
                _brokerCount = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("BrokerCount");
            }
        }
         [DisplayName("登陆密码")]
        public string PassWord
        {
            get { return _passWord; }
            set
            {
                _passWord = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("PassWord");
            }
        }

        [DisplayName("")]
        public string CertFilePath
        {
            get { return _certFilePath; }
            set
            {
                if (_certFilePath != value)
                {
                    _certFilePath = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("CertFilePath");

                }
            }
        }

        [DisplayName("客户端Id")]
        public string ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("ClientId");
            }
        }
        [DisplayName("重连间隔(ms)")]
        [Range(0,int.MaxValue)]
        public int ReconnectInterval
        {
            get
            {
                return _reconnectInterval;
            }
            set
            {
                if (value != _reconnectInterval)
                {
                    // A negative value is dropped, but the change notice is still raised so a
                    // bound editor rereads and shows the kept value.
                    if (value < 0)
                    {
                        OnPropertyChanged("ReconnectInterval");
                        return;
                    }
                    _reconnectInterval = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReconnectInterval");
                }
            }
        }
        protected override bool IsModelMap { get; set; } = true;
        public override string NewGroupName { get; set; } = "MQTTGroup";

        public Visibility Show
        {
            get
            {
                return _show;
            }

            set
            {
                if (_show != value)
                {
                    _show = value;
                    OnPropertyChanged("Show");
                }
            }
            
        }
        public bool IsCertify
        {
            get
            {
                return _isCertify;
            }
            set
            {
                if (_isCertify != value)
                {
                    _isCertify = value;
                    // Show follows the switch: Visible when certification is on and Hidden when it
                    // is off. Hidden rather than Collapsed, so the layout keeps its space.
                    Show = IsCertify ? Visibility.Visible : Visibility.Hidden;
                    // This sets this view model's own IsModify, not the data link's.
                    IsModify = true;
                    OnPropertyChanged("IsCertify");
                }
            }
        }

        [DisplayName("关联通讯状态")]
        public string IsLinkMQTTStatus
        {
            get
            {
                return _isLinkMQTTStatus;
            }
            set
            {
                if (_isLinkMQTTStatus != value)
                {
                    _isLinkMQTTStatus = value;
                    IsModify = true;
                    OnPropertyChanged("IsLinkMQTTStatus");
                }
            }
        }



        /// <summary>
        /// Show starts Hidden to match _isCertify starting false. The IsCertify setter acts only on
        /// a change, so loading a config with IsCertify false never touches Show.
        /// </summary>
        private Visibility _show = Visibility.Hidden;

        private string _ip;
        private int _port;
        private string _brokerCount;
        private string _passWord;
        private string _certFilePath;
        private string _clientId;
        private int _reconnectInterval;
        private bool _isCertify = false;
        private string _isLinkMQTTStatus;

        public MqttConfigViewModel(MqttLinkConfig config, DataLinkViewModel dataLinkViewModel)
        {
            Name = "MqttLinkConfig";
            _config = config;
            Model = config;
            _dataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }

        /// <summary>
        /// Each value goes through its setter's rules, so a config port of 0 or below, or a
        /// negative reconnect interval, is not taken and the field keeps its prior value.
        /// </summary>
        public override void LoadModel()
        {
            _isIpAddressAttribute = new IsIPAddressAttribute();

            IsEnable = _config.Enable;
            Ip =_config.Ip;
            BrokerCount = _config.BrokerCount;
            PassWord = _config.BrokerPassword;
            Description = _config.Description;
            Port = _config.Port;
            CacheConfig = _config.CacheConfig;
            ReconnectInterval = _config.ReconnectInterval;
            ClientId = _config.ClientId;
            CertFilePath = _config.CertFilePath;
            IsCertify =_config.IsCertify;
            IsLinkMQTTStatus = _config.IsLinkMQTTStatus;
        }

        /// <summary>
        /// Every field is written back, including those whose config values the setters refused;
        /// those carry the view model's previous values into the config.
        /// </summary>
        public override void SaveModel()
        {
            _config.Enable = IsEnable;
            _config.Ip = Ip;
            _config.BrokerCount = BrokerCount;
            _config.BrokerPassword = PassWord;
            _config.Description = Description;
            _config.Port = Port;
            _config.CacheConfig = CacheConfig;
            _config.ReconnectInterval = ReconnectInterval;
            _config.ClientId = ClientId;
            _config.CertFilePath = CertFilePath;
            _config.IsCertify = IsCertify;
            _config.IsLinkMQTTStatus = IsLinkMQTTStatus;
        }

        /// <summary>
        /// Each group under this link is edited by an MqttItemsViewModel built for that tree node
        /// and group.
        /// </summary>
        public override BaseViewModel GetDataCollection(TopicTreeNodeViewModel parent, BaseDataServiceGroup dataServiceGroup)
        {
            return new MqttItemsViewModel(parent, dataServiceGroup);
        }
    }
}
