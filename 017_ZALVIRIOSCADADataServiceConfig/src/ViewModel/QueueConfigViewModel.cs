/*
 * Edits a queue link's connection and messaging settings: it copies each field of a
 * QueueLinkConfig into a bindable property, lets the user change it, and writes it back. The
 * constructor stores the config and the shared DataLinkViewModel, then calls LoadModel, which
 * pushes every stored value through the property setters. SaveModel copies the properties back
 * onto that same QueueLinkConfig. Each setter that accepts a change sets IsModify on the shared
 * DataLinkViewModel and raises PropertyChanged, so the owning data link sees edits made here.
 * Several numeric setters silently keep their old value on out-of-range input, and the Ip setter
 * refuses text that fails the IP check and shows a message.
 */
using ZALVIRIO.SCADA.DataService.Cache;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// 队列通讯配置视图模型
    /// </summary>
    public class QueueConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// The config object that LoadModel reads and SaveModel writes; the constructor also hands
        /// it to the base class as Model.
        /// </summary>
        private QueueLinkConfig _config;

        /// <summary>
        /// 是否启用
        /// </summary>
        [DisplayName("是否启用")]
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                // The equality check means re-assigning the current value neither flags the data
                // link as modified nor raises PropertyChanged.
                if (value != _isEnable)
                {
                    _isEnable = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        /// <summary>
        /// 端口号
        /// </summary>
        [DisplayName("端口号")]
        public int Port
        {
            get { return _port; }
            set
            {
                // Zero or negative ports are dropped without a message, so assigning -1 or 0 keeps
                // the previous port and fires nothing.
                if (value != _port && value > 0)
                {
                    _port = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// IP地址
        /// </summary>
        [DisplayName("IP地址")]
        [IsIPAddress]
        [Required]
        public string Ip
        {
            get { return _ip; }
            set
            {
                if (value != _ip)
                {
                    // An address that fails IsIPAddressAttribute shows a warning and returns
                    // before storing, so _ip keeps its old value and neither IsModify nor
                    // PropertyChanged is touched.
                    if (!_isIPAddressAttribute.IsValid(value))
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }

                    _ip = value;
                    _dataLinkViewModel.IsModify = true;

                    OnPropertyChanged("Ip");
                }
            }
        }

        /// <summary>
        /// 生产者集群
        /// </summary>
        [DisplayName("生产者集群")]
        public string ClusterName
        {
            get { return _clusterName; }
            set
            {
                // This setter has no equality check, so assigning the same text still sets
                // IsModify and raises PropertyChanged; SendName, ReceiveName, SendTopic, SendMode,
                // ReceiveGroup and ReceiveTopic behave the same way.
                _clusterName = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("ClusterName");
            }
        }


        /// <summary>
        /// 生产者名称
        /// </summary>
        [DisplayName("生产者名称")]
        public string SendName
        {
            get { return _sendName; }
            set
            {
                _sendName = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("SendName");
            }
        }

        /// <summary>
        /// 消费者名称
        /// </summary>
        [DisplayName("消费者名称")]
        public string ReceiveName
        {
            get { return _ReceiveName; }
            set
            {
                _ReceiveName = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("ReceiveName");
            }
        }

        /// <summary>
        /// 生产主题
        /// </summary>
        [DisplayName("生产主题")]
        public string SendTopic
        {
            get { return _sendTopic; }
            set
            {
                _sendTopic = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("SendTopic");
            }
        }

        /// <summary>
        /// 生产模式
        /// </summary>
        [DisplayName("生产模式")]
        public SendMode SendMode
        {
            get { return _sendMode; }
            set
            {
                _sendMode = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("SendMode");
            }
        }

        /// <summary>
        /// 发送失败重试次数
        /// </summary>
        [DisplayName("发送失败重试次数")]
        public int SendTryCountWhenSendFail
        {
            get { return _sendTryCountWhenSendFail; }
            set
            {
                // The retry count must be at least 1; 0 or a negative count is ignored and the
                // previous count stays.
                if (_sendTryCountWhenSendFail != value && value > 0)
                {
                    _sendTryCountWhenSendFail = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("SendTryCountWhenSendFail");
                }
            }
        }

        /// <summary>
        /// 消费者集群
        /// </summary>
        [DisplayName("消费者集群")]
        public string ReceiveGroup
        {
            get { return _ReceiveGroup; }
            set
            {
                _ReceiveGroup = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("ReceiveGroup");
            }
        }

        /// <summary>
        /// 消费主题
        /// </summary>
        [DisplayName("消费主题")]
        public string ReceiveTopic
        {
            get { return _ReceiveTopic; }
            set
            {
                _ReceiveTopic = value;
                _dataLinkViewModel.IsModify = true;
                OnPropertyChanged("ReceiveTopic");
            }
        }

        /// <summary>
        /// 新队列消费进度
        /// </summary>
        [DisplayName("新队列消费进度")]
        public ReceiveMode ReceiveMode
        {
            get { return _receiveMode; }
            set
            {
                // Only a different enum value is stored and reported.
                if (_receiveMode != value)
                {
                    _receiveMode = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReceiveMode");
                }
            }
        }

        /// <summary>
        /// 消费周期
        /// </summary>
        [DisplayName("消费周期(毫秒)")]
        public int ReceiveInterval
        {
            get { return _ReceiveInterval; }
            set
            {
                // The interval has a floor of 100 ms: 99 keeps the previous interval, while 100 is
                // accepted.
                if (_ReceiveInterval != value && value >= 100)
                {
                    _ReceiveInterval = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReceiveInterval");
                }
            }
        }

        /// <summary>
        /// 消费超时
        /// </summary>
        [DisplayName("消费超时(毫秒)")]
        public int ReceiveTimeOut
        {
            get { return _ReceiveTimeOut; }
            set
            {
                // Uses the same 100 ms floor as ReceiveInterval; a smaller timeout is ignored.
                if (_ReceiveTimeOut != value && value >= 100)
                {
                    _ReceiveTimeOut = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReceiveTimeOut");
                }
            }
        }

        /// <summary>
        /// 单次消费数量
        /// </summary>
        [DisplayName("单次最大消费长度")]
        public int ReceiveMessageCount
        {
            get { return _ReceiveMessageCount; }
            set
            {
                // A count of 0 or less is ignored, so at least one message per receive remains
                // configured.
                if (_ReceiveMessageCount != value && value > 0)
                {
                    _ReceiveMessageCount = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReceiveMessageCount");
                }
            }
        }

        /// <summary>
        /// 重连间隔
        /// </summary>
        [DisplayName("断线重连（秒）")]
        public int ReconnectInterval
        {
            get { return _reconnectInterval; }
            set
            {
                // The reconnect interval, shown in seconds, must be positive; 0 or less keeps the
                // previous value.
                if (_reconnectInterval != value && value > 0)
                {
                    _reconnectInterval = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("ReconnectInterval");
                }
            }
        }

        /// <summary>
        /// 描述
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
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// 读写区缓存配置
        /// </summary>
        public CacheConfig CacheConfig
        {
            get
            {
                return _cacheConfig;
            }
            set
            {
                // CacheConfig is compared with !=, so the change is detected as that operator
                // defines it for the type, not by the contents it holds.
                if (value != _cacheConfig)
                {
                    _cacheConfig = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged("CacheConfig");
                }
            }
        }

        /// <summary>
        /// 打开读写区缓存配置窗口
        /// </summary>
        public void OpenCacheConfig()
        {
            // The current CacheConfig is passed to the dialog's view model. Once ShowWindow
            // returns, the view's isSave alone decides whether the data link is flagged modified.
            // The CacheConfig property is not re-assigned here.
            var UI = new CacheConfigView(new CacheConfigViewModel(CacheConfig));
            ScadaWorkbenchManager.ShowWindow(UI.CreateWindowSetting("缓存配置"));
            if (UI.isSave)
            {
                _dataLinkViewModel.IsModify = true;
            }
        }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Starts as a new CacheConfig so the property is not null before LoadModel assigns the
        /// config's own value.
        /// </summary>
        private CacheConfig _cacheConfig = new CacheConfig();

        /// <summary>
        /// Shared with the owning data link view; every change accepted by a setter here sets its
        /// IsModify.
        /// </summary>
        private readonly DataLinkViewModel _dataLinkViewModel;
        /// <summary>
        /// Used by the Ip setter for validation; it stays unset until LoadModel runs.
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;
        private bool _isEnable;
        private int _port;
        private string _ip;
        private string _clusterName;
        private string _sendName;
        private string _ReceiveName;
        private string _sendTopic;
        private SendMode _sendMode;
        private int _sendTryCountWhenSendFail;
        private string _ReceiveGroup;
        private string _ReceiveTopic;
        private ReceiveMode _receiveMode;
        private int _ReceiveInterval;
        private int _ReceiveTimeOut;
        private int _ReceiveMessageCount;
        private int _reconnectInterval;
        private string _description;

        /// <summary>
        /// 构造带LinkConfig参数的工厂
        /// </summary>
        public QueueConfigViewModel(QueueLinkConfig queueLinkConfig, DataLinkViewModel dataLinkViewModel)
        {
            Name = "QueueLinkConfig";
            _config = queueLinkConfig;
            Model = queueLinkConfig;
            // The shared view model must be assigned before LoadModel, because each setter that
            // LoadModel calls writes IsModify on it.
            _dataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }

        /// <summary>
        /// 加载Model
        /// </summary>
        public override void LoadModel()
        {
            // The validator is created first, ahead of the Ip assignment below, because the Ip
            // setter calls IsValid on this instance.
            _isIPAddressAttribute = new IsIPAddressAttribute();
            // Values go through the public setters, so their rules apply on load. A stored
            // ReceiveInterval of 50 or a Port of 0 is not taken, and the field keeps its default.
            // Any stored value that differs from the field's default also sets IsModify on the
            // data link.
            IsEnable = _config.Enable;
            // An invalid stored IP shows the warning while loading and leaves _ip at its previous
            // value, which is null on first load.
            Ip = _config.IP;
            Port = _config.Port;
            ClusterName = _config.ClusterName;
            SendName = _config.SendName;
            SendTopic = _config.SendTopic;
            SendMode = _config.SendMode;
            SendTryCountWhenSendFail = _config.SendTryCountWhenSendFail;
            ReceiveGroup = _config.ReceiveGroup;
            ReceiveName = _config.ReceiveName;
            ReceiveTopic = _config.ReceiveTopic;
            ReceiveInterval = _config.ReceiveInterval;
            ReceiveTimeOut = _config.ReceiveTimeOut;
            ReceiveMessageCount = _config.ReceiveMessageCount;
            ReceiveMode = _config.ReceiveMode;
            ReconnectInterval = _config.ReconnectInterval;
            CacheConfig = _config.CacheConfig;
            Description = _config.Description;
        }

        /// <summary>
        /// 保存Model
        /// </summary>
        public override void SaveModel()
        {
            // Writes every property back onto the same QueueLinkConfig that was passed to the
            // constructor. Any stored value a setter refused during load is replaced by the value
            // held here.
            _config.Enable = IsEnable;
            _config.IP = Ip;
            _config.Port = Port;
            _config.ClusterName = ClusterName;
            _config.SendName = SendName;
            _config.SendTopic = SendTopic;
            _config.SendMode = SendMode;
            _config.SendTryCountWhenSendFail = SendTryCountWhenSendFail;
            _config.ReceiveGroup = ReceiveGroup;
            _config.ReceiveName = ReceiveName;
            _config.ReceiveTopic = ReceiveTopic;
            _config.ReceiveInterval = ReceiveInterval;
            _config.ReceiveTimeOut = ReceiveTimeOut;
            _config.ReceiveMessageCount = ReceiveMessageCount;
            _config.ReceiveMode = ReceiveMode;
            _config.ReconnectInterval = ReconnectInterval;
            _config.CacheConfig = CacheConfig;
            _config.Description = Description;
        }
    }
}
