/*
 * Edits a RabbitMQ link configuration. The constructor keeps the RabbitMQLinkConfig and calls
 * LoadModel to copy its values into bindable properties; SaveModel later copies them back into the
 * same object. Each setter ignores an unchanged value, otherwise raises a property change and sets
 * IsModify. Several setters also drop input that fails a range or number check, which leaves the
 * old value in place. Heartbeat, channel max and frame max are held as strings for editing and
 * parsed to ushort or uint only on save. GetDataCollection supplies the item list view model for a
 * group under this link.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.RabbitMQ;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// RabbitMQ配置VM
    /// </summary>
    public class RabbitMQConfigViewModel : TopicConfigViewModel
    {
        #region 构造函数
        /// <summary>
        /// _config must be assigned before LoadModel runs, because LoadModel reads every value from
        /// it. Calling LoadModel here means the properties reflect the config as soon as the view
        /// model exists.
        /// </summary>
        public RabbitMQConfigViewModel(RabbitMQLinkConfig config, DataLinkViewModel dataLinkViewModel)
        {
            _config = config;
            Model = config;
            _dataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }
        #endregion
        private readonly DataLinkViewModel _dataLinkViewModel;

        #region 链路配置
        /// <summary>
        /// The same object is also assigned to Model. LoadModel reads from it, and SaveModel writes
        /// into it in place.
        /// </summary>
        public RabbitMQLinkConfig _config { get; set; }
        #endregion


        #region 是否支持映射
        protected override bool IsModelMap { get; set; } = true;
        #endregion

        #region 新组名称
        /// <summary>
        /// 新组名称
        /// </summary>
        public override string NewGroupName { get; set; } = "RabbitMQGroup";
        #endregion

        #region 虚拟主机
        private string _VirtualHost = "/";

        /// <summary>
        /// DisplayName supplies the label, and Required marks the value as mandatory for
        /// DataAnnotations validation. The setter itself still accepts null or empty text.
        /// </summary>
        [DisplayName("虚拟主机")]
        [Required]
        public string VirtualHost
        {
            get => _VirtualHost;
            set
            {
                // Every setter in this class follows this pattern: an unchanged value returns
                // early, so no change event fires and IsModify stays as it is.
                if (value == _VirtualHost)
                {
                    return;
                }
                _VirtualHost = value;
                OnPropertyChanged(nameof(VirtualHost));
                IsModify = true;
            }
        }
        #endregion

        #region 主机名
        /// <summary>
        /// The initial value comes from AddressIPUtil.GetLocalIPV4. LoadModel replaces it whenever
        /// the config holds a different host name.
        /// </summary>
        private string _HostName = AddressIPUtil.GetLocalIPV4();
        [DisplayName("主机名")]

        [Required]
        public string HostName
        {
            get => _HostName;
            set
            {
                if (value == _HostName)
                {
                    return;
                }
                _HostName = value;
                OnPropertyChanged(nameof(HostName));
                IsModify = true;
            }
        }
        #endregion

        #region 端口
        private int _port = 5672;

        /// <summary>
        /// The label names only the 7777–7888 range, yet the setter also accepts 5672, the initial
        /// value.
        /// </summary>
        [DisplayName("端口(7777-7888)")]
        [Required]

        public int Port
        {
            get => _port;
            set
            {
                if (value == _port)
                    return;

                // Values outside 7777–7888, other than 5672, are dropped without a change
                // notification, so the bound field keeps its old value. For example, 8000 is
                // ignored while 7800 is stored. The same holds during LoadModel: a config port of
                // 8000 leaves Port at 5672, and SaveModel then writes 5672 back.
                if ((Convert.ToInt32(value) >= 7777 && Convert.ToInt32(value) <= 7888) || value == 5672)
                {
                    _port = value;
                    OnPropertyChanged(nameof(Port));
                    IsModify = true;
                }
            }
        }

        #endregion

        #region 用户名
        private string _UserName = "guest";

        [DisplayName("用户名")]

        [Required]
        public string UserName
        {
            get => _UserName;
            set
            {
                if (value == _UserName)
                {
                    return;
                }
                _UserName = value;
                OnPropertyChanged(nameof(UserName));
                IsModify = true;
            }
        }
        #endregion

        #region 密码
        private string _Password = "guest";

        [DisplayName("密码")]
        [Required]
        public string Password
        {
            get => _Password;
            set
            {
                if (value == _Password)
                {
                    return;
                }
                _Password = value;
                OnPropertyChanged(nameof(Password));
                IsModify = true;
            }
        }
        #endregion

        #region 发送消息的主题前缀
        /// <summary>
        /// This default outgoing prefix stays only until LoadModel copies the configured prefix
        /// over it.
        /// </summary>
        private string _SendTopic = "MELLARIA";

        [DisplayName("发送消息主题前缀")]

        [Required]
        public string SendTopic
        {
            get => _SendTopic;
            set
            {
                if (value == _SendTopic)
                {
                    return;
                }
                _SendTopic = value;
                OnPropertyChanged(nameof(SendTopic));
                IsModify = true;
            }
        }
        #endregion

        #region 接收消息的主题前缀
        private string _ReceiveTopic = "DefaultTopic";

        [DisplayName("接收消息主题前缀")]

        [Required]
        public string ReceiveTopic
        {
            get => _ReceiveTopic;
            set
            {
                if (value == _ReceiveTopic)
                {
                    return;
                }
                _ReceiveTopic = value;
                OnPropertyChanged(nameof(ReceiveTopic));
                IsModify = true;
            }
        }
        #endregion

        #region 启用拓扑恢复
        /// <summary>
        /// Both recovery flags default to true. They are copied to and from the config without any
        /// check.
        /// </summary>
        private bool _TopologyRecoveryEnabled = true;

        [DisplayName("启用拓扑恢复")]

        public bool TopologyRecoveryEnabled
        {
            get => _TopologyRecoveryEnabled;
            set
            {
                if (value == _TopologyRecoveryEnabled)
                {
                    return;
                }
                _TopologyRecoveryEnabled = value;
                OnPropertyChanged(nameof(TopologyRecoveryEnabled));
                IsModify = true;
            }
        }
        #endregion

        #region 连接请求超时
        private int _RequestedConnectionTimeout = 30000;

        [DisplayName("连接请求超时(ms)")]
        public int RequestedConnectionTimeout
        {
            get => _RequestedConnectionTimeout;
            set
            {
                // Zero or negative timeouts are ignored, so a config value of 0 leaves the 30000
                // ms default in place after LoadModel.
                if (value == _RequestedConnectionTimeout || value <= 0)
                {
                    return;
                }
                _RequestedConnectionTimeout = value;
                OnPropertyChanged(nameof(RequestedConnectionTimeout));
                IsModify = true;
            }
        }
        #endregion

        #region 网络恢复间隔
        /// <summary>
        /// The interval defaults to five seconds, and TimeSpan equality compares the interval
        /// length.
        /// </summary>
        private TimeSpan _NetworkRecoveryInterval = TimeSpan.FromSeconds(5);

        [DisplayName("网络恢复间隔")]
        public TimeSpan NetworkRecoveryInterval
        {
            get => _NetworkRecoveryInterval;
            set
            {
                if (value == _NetworkRecoveryInterval)
                {
                    return;
                }
                _NetworkRecoveryInterval = value;
                OnPropertyChanged(nameof(NetworkRecoveryInterval));
                IsModify = true;
            }
        }
        #endregion

        #region 启用自动恢复
        private bool _AutomaticRecoveryEnabled = true;

        [DisplayName("启用自动恢复")]
        public bool AutomaticRecoveryEnabled
        {
            get => _AutomaticRecoveryEnabled;
            set
            {
                if (value == _AutomaticRecoveryEnabled)
                {
                    return;
                }
                _AutomaticRecoveryEnabled = value;
                OnPropertyChanged(nameof(AutomaticRecoveryEnabled));
                IsModify = true;
            }
        }
        #endregion

        #region 心跳请求
        /// <summary>
        /// The heartbeat is kept as text so the edit box can hold what the user typed. The config
        /// stores a number, and SaveModel converts it back with ushort.Parse.
        /// </summary>
        private string _RequestedHeartbeat = "60";

        [DisplayName("心跳请求(s)")]

        public string RequestedHeartbeat
        {
            get => _RequestedHeartbeat;
            set
            {
                if (value == _RequestedHeartbeat)
                    return;

                // Only text that parses as a ushort is stored, so accepted values run from 0 to
                // 65535. Input such as "70000", "-1" or "abc" leaves the old text unchanged, which
                // keeps the later ushort.Parse in SaveModel from failing.
                if (ushort.TryParse(value, out var ret) && ret >= 0 && ret <= ushort.MaxValue)
                {
                    _RequestedHeartbeat = value;
                    OnPropertyChanged(nameof(RequestedHeartbeat));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 最大请求通道数
        /// <summary>
        /// This starts as null until LoadModel fills it from the config. ushort.Parse in SaveModel
        /// throws on null, so SaveModel depends on the constructor's LoadModel having run.
        /// </summary>
        private string _RequestedChannelMax;

        [DisplayName("最大请求通道数")]
        public string RequestedChannelMax
        {
            get => _RequestedChannelMax;
            set
            {
                if (value == _RequestedChannelMax)
                    return;

                // The same rule as for the heartbeat applies: text must parse as a ushort
                // (0–65535) or it is ignored.
                if (ushort.TryParse(value, out var ret) && ret >= 0 && ret <= ushort.MaxValue)
                {
                    _RequestedChannelMax = value;
                    OnPropertyChanged(nameof(RequestedChannelMax));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 请求帧最大值
        /// <summary>
        /// Like the channel limit, this stays null until LoadModel sets it, and SaveModel's
        /// uint.Parse needs it to be set.
        /// </summary>
        private string _RequestedFrameMax;

        [DisplayName("请求帧最大值")]

        public string RequestedFrameMax
        {
            get => _RequestedFrameMax;
            set
            {
                if (value == _RequestedFrameMax)
                    return;

                // The frame limit allows the wider uint range, 0 to 4294967295. For example,
                // "131072" is stored while "-5" is dropped.
                if (uint.TryParse(value, out var ret) && ret >= 0 && ret <= uint.MaxValue)
                {
                    _RequestedFrameMax = value;
                    OnPropertyChanged(nameof(RequestedFrameMax));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region IO使用后台线程
        private bool _UseBackgroundThreadsForIO;

        /// <summary>
        /// IO使用后台线程
        /// </summary>
        [DisplayName("IO使用后台线程")]

        public bool UseBackgroundThreadsForIO
        {
            get => _UseBackgroundThreadsForIO;
            set
            {
                if (value != _UseBackgroundThreadsForIO)
                {
                    _UseBackgroundThreadsForIO = value;
                    OnPropertyChanged(nameof(UseBackgroundThreadsForIO));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 是否推送报警

        /// <summary>
        /// This is copied to and from IsPushAlarm on the config; no other logic in this class reads
        /// it.
        /// </summary>
        private bool _IsPushAlarm;

        /// <summary>
        /// 是否推送报警
        /// </summary>
        [DisplayName("是否推送报警")]
        public bool IsPushAlarm
        {
            get => _IsPushAlarm;
            set
            {
                if (value != _IsPushAlarm)
                {
                    _IsPushAlarm = value;
                    OnPropertyChanged(nameof(IsPushAlarm));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 通讯状态标识

        /// <summary>
        /// This is copied to and from the config unchanged, and the setter applies no format check.
        /// </summary>
        private string _IsLinkRMQStatus;

        /// <summary>
        /// 通讯状态标识相关变量
        /// </summary>
        [DisplayName("关联通讯状态")]
        public string IsLinkRMQStatus
        {
            get => _IsLinkRMQStatus;
            set
            {
                if (value != _IsLinkRMQStatus)
                {
                    _IsLinkRMQStatus = value;
                    OnPropertyChanged(nameof(IsLinkRMQStatus));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region SslEnable SSL是否启用

        /// <summary>
        /// The SSL flag, server name and certificate path are each stored as entered. All three go
        /// to the config unchanged on save.
        /// </summary>
        private bool _SslEnable;

        /// <summary>
        /// SSL是否启用
        /// </summary>
        [DisplayName("是否启用SSL")]

        public bool SslEnable
        {
            get => _SslEnable;
            set
            {
                if (value != _SslEnable)
                {
                    _SslEnable = value;
                    OnPropertyChanged(nameof(SslEnable));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region SslServerName SSL服务器名

        private string _SslServerName;

        /// <summary>
        /// SSL服务器名
        /// </summary>
        [DisplayName("SSL服务器名")]

        public string SslServerName
        {
            get => _SslServerName;
            set
            {
                if (value != _SslServerName)
                {
                    _SslServerName = value;
                    OnPropertyChanged(nameof(SslServerName));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region SslCertificatePath SSL证书路径

        private string _SslCertificatePath;

        /// <summary>
        /// SSL证书路径
        /// </summary>
        [DisplayName("SSL证书路径")]

        public string SslCertificatePath
        {
            get => _SslCertificatePath;
            set
            {
                if (value != _SslCertificatePath)
                {
                    _SslCertificatePath = value;
                    OnPropertyChanged(nameof(SslCertificatePath));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 加载视图模型
        /// <summary>
        /// Assignments go through the property setters, so their checks apply to config values too,
        /// and a value equal to the current one raises no notification.
        /// </summary>
        public override void LoadModel()
        {
            // IsEnable, CacheConfig, Description and ReconnectInterval are not declared in this
            // class. They come from the base view model and are copied alongside the
            // RabbitMQ-specific fields.
            IsEnable = _config.Enable;
            CacheConfig = _config.CacheConfig;
            Description = _config.Description;

            IsPushAlarm = _config.IsPushAlarm;

            VirtualHost = _config.VirtualHost;
            HostName = _config.HostName;
            Port = _config.Port;
            UserName = _config.UserName;
            Password = _config.Password;
            SendTopic = _config.SendTopic;
            ReceiveTopic = _config.ReceiveTopic;
            TopologyRecoveryEnabled = _config.TopologyRecoveryEnabled;
            RequestedConnectionTimeout = _config.RequestedConnectionTimeout;
            NetworkRecoveryInterval = _config.NetworkRecoveryInterval;
            AutomaticRecoveryEnabled = _config.AutomaticRecoveryEnabled;
            // ToString gives plain digits that the setter's ushort check accepts; for example 60
            // becomes "60".
            RequestedHeartbeat = _config.RequestedHeartbeat.ToString();
            RequestedChannelMax = _config.RequestedChannelMax.ToString();
            RequestedFrameMax = _config.RequestedFrameMax.ToString();
            UseBackgroundThreadsForIO = _config.UseBackgroundThreadsForIO;
            SslEnable = _config.SslEnable;
            SslServerName = _config.SslServerName;
            SslCertificatePath = _config.SslCertificatePath;
            ReconnectInterval = _config.ReconnectInterval;
            IsLinkRMQStatus = _config.IsLinkRMQStatus;
        }
        #endregion

        #region 保存视图模型
        /// <summary>
        /// This writes into the config object passed to the constructor, so any holder of that
        /// object sees the new values directly.
        /// </summary>
        public override void SaveModel()
        {
            _config.Enable = IsEnable;
            _config.CacheConfig = CacheConfig;
            _config.Description = Description;

            _config.IsPushAlarm = IsPushAlarm;

            _config.VirtualHost = VirtualHost;
            _config.HostName = HostName;
            _config.Port = Port;
            _config.UserName = UserName;
            _config.Password = Password;
            _config.SendTopic = SendTopic;
            _config.ReceiveTopic = ReceiveTopic;
            _config.TopologyRecoveryEnabled = TopologyRecoveryEnabled;
            _config.RequestedConnectionTimeout = RequestedConnectionTimeout;
            _config.NetworkRecoveryInterval = NetworkRecoveryInterval;
            _config.AutomaticRecoveryEnabled = AutomaticRecoveryEnabled;
            // These Parse calls throw on null or non-numeric text. The setters only admit parsable
            // text, so the parsing succeeds once LoadModel has filled these fields.
            _config.RequestedHeartbeat = ushort.Parse(RequestedHeartbeat);
            _config.RequestedChannelMax = ushort.Parse(RequestedChannelMax);
            _config.RequestedFrameMax = uint.Parse(RequestedFrameMax);
            _config.UseBackgroundThreadsForIO = UseBackgroundThreadsForIO;
            _config.SslEnable = SslEnable;
            _config.SslServerName = SslServerName;
            _config.SslCertificatePath = SslCertificatePath;
            _config.ReconnectInterval = ReconnectInterval;
            _config.IsLinkRMQStatus = IsLinkRMQStatus;
        }
        #endregion

        #region 获取数据集合
        /// <summary>
        /// Each call builds a new RabbitMQItemsViewModel for the given tree node and data service
        /// group.
        /// </summary>
        public override BaseViewModel GetDataCollection(TopicTreeNodeViewModel parent, BaseDataServiceGroup dataServiceGroup)
        {
            return new RabbitMQItemsViewModel(parent, dataServiceGroup);
        }
        #endregion
    }
}
