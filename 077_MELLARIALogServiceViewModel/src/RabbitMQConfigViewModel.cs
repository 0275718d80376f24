/*
 * Exposes a RabbitMQ connection configuration as bindable properties for an editing view. The
 * constructor takes the RabbitMQConfig object from the host's config, and LoadModel copies each
 * value into a property. Save copies the properties back into that same object, turning the
 * numeric-text fields into numbers with UInt16.Parse or UInt32.Parse. Each setter raises
 * OnPropertyChanged only when the value really changes, and most also set IsModify. Some setters
 * drop input that fails a range or parse check, so rejected input leaves the earlier value in
 * place without any notice.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Log;
using ZALVIRIO.SCADA.Log.RabbitMQ;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MELLARIALogService.ViewModel
{
    public class RabbitMQConfigViewModel : UIModel
    {
        #region 属性
        private bool _IsEnable;
        [DisplayName("启用RabbitMQ")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                // Unlike most setters in this class, this one does not set IsModify, so toggling
                // the enable flag alone leaves IsModify as it was.
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        /// <summary>
        /// The "/" default only lasts until LoadModel runs, because this setter accepts any string,
        /// null included, and the constructor always copies the configured virtual host in.
        /// </summary>
        private string _VirtualHost = "/";
        [DisplayName("虚拟主机")]
        [Required]
        public string VirtualHost
        {
            get { return _VirtualHost; }
            set
            {
                if (value != _VirtualHost)
                {
                    _VirtualHost = value;
                    OnPropertyChanged("VirtualHost");
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// The starting value comes from AddressIPUtil.GetLocalIPV4, but LoadModel then overwrites
        /// it with the configured host name, since this setter has no check that could reject it.
        /// </summary>
        private String _HostName = AddressIPUtil.GetLocalIPV4();
        [DisplayName("主机名")]
        [Required]
        public String HostName
        {
            get { return _HostName; }
            set
            {
                if (value != _HostName)
                {
                    _HostName = value;
                    OnPropertyChanged("HostName");
                    IsModify = true;
                }
            }
        }
        private int _port = RabbitMQConfig.RabbitMQDefaultPort;
        [DisplayName("端口")]
        [Required]
        public int Port
        {
            get { return _port; }
            set
            {
                // Only ports from 7777 to 7888 inclusive are stored; anything else is silently
                // ignored and raises no change notice. For example, setting 8000 keeps the old
                // port. The same applies in LoadModel, so a configured port outside that range
                // leaves the default from RabbitMQConfig.RabbitMQDefaultPort here, and Save then
                // writes that default back.
                if (value != _port && Convert.ToInt32(value) >= 7777 && Convert.ToInt32(value) <= 7888)
                {
                    _port = value;
                    OnPropertyChanged("Port");
                    IsModify = true;
                }
            }
        }
        private String _UserName = "guest";
        [DisplayName("用户名")]
        [Required]
        public String UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }
        private String _Password = "guest";
        [DisplayName("密码")]
        [Required]
        public String Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                    IsModify = true;
                }
            }
        }
        private String _ReceiveTopic = "DefaultTopic";
        [DisplayName("接收消息主题")]
        [Required]
        public String ReceiveTopic
        {
            get { return _ReceiveTopic; }
            set
            {
                if (value != _ReceiveTopic)
                {
                    _ReceiveTopic = value;
                    OnPropertyChanged("ReceiveTopic");
                    IsModify = true;
                }
            }
        }
        private bool _TopologyRecoveryEnabled = true;
        [DisplayName("启用拓扑恢复")]
        public bool TopologyRecoveryEnabled
        {
            get { return _TopologyRecoveryEnabled; }
            set
            {
                if (value != _TopologyRecoveryEnabled)
                {
                    _TopologyRecoveryEnabled = value;
                    OnPropertyChanged("TopologyRecoveryEnabled");
                    IsModify = true;
                }
            }
        }
        private int _RequestedConnectionTimeout = 30000;
        [DisplayName("连接超时(ms)")]
        public int RequestedConnectionTimeout
        {
            get { return _RequestedConnectionTimeout; }
            set
            {
                // Zero and negative timeouts are dropped, so the field always holds a positive
                // number of milliseconds. It starts at 30000.
                if (value != _RequestedConnectionTimeout && value > 0)
                {
                    _RequestedConnectionTimeout = value;
                    OnPropertyChanged("RequestedConnectionTimeout");
                    IsModify = true;
                }
            }
        }
        private int _NetworkRecoveryInterval = 5;
        [DisplayName("网络恢复间隔")]
        public int NetworkRecoveryInterval
        {
            get { return _NetworkRecoveryInterval; }
            set
            {
                // No range check is made here, so zero or negative intervals are accepted and
                // saved as given.
                if (value != _NetworkRecoveryInterval)
                {
                    _NetworkRecoveryInterval = value;
                    OnPropertyChanged("NetworkRecoveryInterval");
                    IsModify = true;
                }
            }
        }
        private bool _AutomaticRecoveryEnabled = true;
        [DisplayName("启用自动恢复")]
        public bool AutomaticRecoveryEnabled
        {
            get { return _AutomaticRecoveryEnabled; }
            set
            {
                if (value != _AutomaticRecoveryEnabled)
                {
                    _AutomaticRecoveryEnabled = value;
                    OnPropertyChanged("AutomaticRecoveryEnabled");
                    IsModify = true;
                }
            }
        }
        private string _RequestedHeartbeat = "60";
        [DisplayName("心跳请求(s)")]
        public string RequestedHeartbeat
        {
            get { return _RequestedHeartbeat; }
            set
            {
                UInt16 val;
                // The value is kept as text so the view can bind it to a text box. UInt16.TryParse
                // limits accepted input to whole numbers from 0 to 65535. Input such as "abc",
                // "-1" or "70000" is ignored and the previous text stays. That guarantee is what
                // lets Save use UInt16.Parse on it.
                if (value != _RequestedHeartbeat && UInt16.TryParse(value, out val) && (val >= 0 && val <= UInt16.MaxValue))
                {
                    _RequestedHeartbeat = value;
                    OnPropertyChanged("RequestedHeartbeat");
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// The field starts as null, with no default. It gets numeric text only when LoadModel
        /// assigns the configured value.
        /// </summary>
        private String _RequestedChannelMax;
        [DisplayName("最大请求通道数")]
        public String RequestedChannelMax
        {
            get { return _RequestedChannelMax; }
            set
            {
                UInt16 val;
                // The same UInt16 parse gate as the heartbeat applies. Non-numeric input or values
                // above 65535 are ignored.
                if (value != _RequestedChannelMax && UInt16.TryParse(value, out val) && (val >= 0 && val <= UInt16.MaxValue))
                {
                    _RequestedChannelMax = value;
                    OnPropertyChanged("RequestedChannelMax");
                    IsModify = true;

                }
            }
        }

        private String _RequestedFrameMax;
        [DisplayName("请求帧最大值")]
        public String RequestedFrameMax
        {
            get { return _RequestedFrameMax; }
            set
            {
                UInt32 val;
                // The range here is wider, 0 to 4294967295, because the value must parse as a
                // UInt32. Save converts it back with UInt32.Parse.
                if (value != _RequestedFrameMax && UInt32.TryParse(value, out val) && (val >= 0 && val <= UInt32.MaxValue))
                {
                    _RequestedFrameMax = value;
                    OnPropertyChanged("RequestedFrameMax");
                    IsModify = true;
                }
            }
        }
        private bool _UseBackgroundThreadsForIO;
        [DisplayName("IO使用后台线程")]
        public bool UseBackgroundThreadsForIO
        {
            get { return _UseBackgroundThreadsForIO; }
            set
            {
                if (value != _UseBackgroundThreadsForIO)
                {
                    _UseBackgroundThreadsForIO = value;
                    OnPropertyChanged("UseBackgroundThreadsForIO");
                    IsModify = true;
                }
            }
        }

        private string _QueueName;
        [DisplayName("队列名称")]
        public string QueueName
        {
            get { return _QueueName; }
            set
            {
                // The queue, exchange and routing-key setters do not set IsModify, so editing only
                // these three leaves IsModify as it was.
                if (value != _QueueName)
                {
                    _QueueName = value;
                    OnPropertyChanged("QueueName");
                }
            }
        }

        private string _ExchangeName;
        [DisplayName("交换器")]
        public string ExchangeName
        {
            get { return _ExchangeName; }
            set
            {
                if (value != _ExchangeName)
                {
                    _ExchangeName = value;
                    OnPropertyChanged("ExchangeName");
                }
            }
        }
        private string _RouteKey;
        [DisplayName("路由Key")]
        public string RouteKey
        {
            get { return _RouteKey; }
            set
            {
                // This property is copied to and from the config's RoutingKey member, not a member
                // named RouteKey.
                if (value != _RouteKey)
                {
                    _RouteKey = value;
                    OnPropertyChanged("RouteKey");
                }
            }
        }
        private bool _SslEnable = false;
        [DisplayName("是否启用SSL")]
        public bool SslEnable
        {
            get { return _SslEnable; }
            set
            {
                if (value != _SslEnable)
                {
                    _SslEnable = value;
                    OnPropertyChanged("SslEnable");
                    IsModify = true;
                }
            }
        }
        private string _SslServerName;
        [DisplayName("SSL服务器名")]
        public string SslServerName
        {
            get { return _SslServerName; }
            set
            {
                if (value != _SslServerName)
                {
                    _SslServerName = value;
                    OnPropertyChanged("SslServerName");
                    IsModify = true;
                }
            }
        }
        private string _SslCertificatePath;
        [DisplayName("SSL证书路径")]
        public string SslCertificatePath
        {
            get { return _SslCertificatePath; }
            set
            {
                if (value != _SslCertificatePath)
                {
                    _SslCertificatePath = value;
                    OnPropertyChanged("SslCertificatePath");
                    IsModify = true;
                }
            }
        }
        #endregion
        /// <summary>
        /// This holds a reference to the config object owned by the host. LoadModel reads from it
        /// and Save writes into it, so both work on the same instance.
        /// </summary>
        private RabbitMQConfig _config;
        public RabbitMQConfigViewModel(ILogServerHost host)
        {
            // The RabbitMQ section is read once here. If the host's config is later replaced, this
            // view model keeps editing the object it took at this point.
            _config = host.GetConfig().RabbitMQConfig;
            LoadModel();
        }
        /// <summary>
        /// Every value goes through its property setter, so the same validation applies. Loaded
        /// values that differ from the field defaults raise change notices, and most also set
        /// IsModify. Loaded values that a setter rejects, such as an out-of-range port, leave the
        /// default in place.
        /// </summary>
        public void LoadModel()
        {
            IsEnable = _config.IsEnable;
            VirtualHost = _config.VirtualHost;
            HostName = _config.HostName;
            Port = _config.Port;
            UserName = _config.UserName;
            Password = _config.Password;
            ReceiveTopic = _config.ReceiveTopic;
            TopologyRecoveryEnabled = _config.TopologyRecoveryEnabled;
            RequestedConnectionTimeout = _config.RequestedConnectionTimeout;
            NetworkRecoveryInterval = _config.NetworkRecoveryInterval;
            AutomaticRecoveryEnabled = _config.AutomaticRecoveryEnabled;
            // The numeric heartbeat, channel-max and frame-max values are turned into strings here
            // so they can pass through the text-based properties.
            RequestedHeartbeat = _config.RequestedHeartbeat.ToString();
            RequestedChannelMax = _config.RequestedChannelMax.ToString();
            RequestedFrameMax = _config.RequestedFrameMax.ToString();
            UseBackgroundThreadsForIO = _config.UseBackgroundThreadsForIO;
            SslEnable = _config.SslEnable;
            SslServerName = _config.SslServerName;
            SslCertificatePath = _config.SslCertificatePath;
            RouteKey = _config.RoutingKey;
            ExchangeName = _config.ExchangeName;
            QueueName = _config.QueueName;
        }
        /// <summary>
        /// This copies every property back into the shared config object. It assigns members only;
        /// nothing here writes the config to storage.
        /// </summary>
        public void Save()
        {
            _config.IsEnable = IsEnable;
            _config.VirtualHost = VirtualHost;
            _config.HostName = HostName;
            _config.Port = Port;
            _config.UserName = UserName;
            _config.Password = Password;
            _config.ReceiveTopic = ReceiveTopic;
            _config.TopologyRecoveryEnabled = TopologyRecoveryEnabled;
            _config.RequestedConnectionTimeout = RequestedConnectionTimeout;
            _config.NetworkRecoveryInterval = NetworkRecoveryInterval;
            _config.AutomaticRecoveryEnabled = AutomaticRecoveryEnabled;
            // UInt16.Parse and UInt32.Parse throw if the text is null or not numeric. If that
            // happens, the members assigned above this line are already updated and the ones below
            // are not.
            _config.RequestedHeartbeat = UInt16.Parse(RequestedHeartbeat);
            _config.RequestedChannelMax = UInt16.Parse(RequestedChannelMax);
            _config.RequestedFrameMax = UInt32.Parse(RequestedFrameMax);
            _config.UseBackgroundThreadsForIO = UseBackgroundThreadsForIO;
            _config.SslEnable = SslEnable;
            _config.SslServerName = SslServerName;
            _config.SslCertificatePath = SslCertificatePath;
            _config.RoutingKey = RouteKey;
            _config.ExchangeName = ExchangeName;
            _config.QueueName = QueueName;
        }
    }
}
