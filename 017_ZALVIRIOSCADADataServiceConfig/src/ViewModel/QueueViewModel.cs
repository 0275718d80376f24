/*
 * Groups a queue link's settings view model and its tree grid of groups under one collection built
 * from a GroupLink. LoadModel runs from the constructor. It reads the link's LinkConfig as a
 * QueueLinkConfig and takes the link's Groups, creates both child view models with the same
 * DataLinkViewModel, and adds them as children. SaveModel asks each child to write back to the
 * model it was built from.
 */
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// 通讯气泡队列视图模型
    /// </summary>
    public class QueueViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private readonly GroupLink _queueLink;
        private readonly DataLinkViewModel _dataLinkViewModel;

        /// <summary>
        /// 信息
        /// </summary>
        public QueueConfigViewModel Config { get; set; }

        /// <summary>
        /// 队列树表格视图模型
        /// </summary>
        public QueueTreeDataGridViewModel QueueTreeDataGridViewModel { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [DisplayName("是否启用")]
        public bool Enable
        {
            get
            {
                // Reads through to Config.IsEnable; it reports false while Config is null.
                return Config?.IsEnable ?? false;
            }
            set
            {
                // The value is ignored while Config is null. Otherwise the Config setter also
                // flags the data link, and this property raises its own Enable notification.
                if (Config != null)
                {
                    if (value != Config.IsEnable)
                    {
                        Config.IsEnable = value;
                        _dataLinkViewModel.IsModify = true;
                        OnPropertyChanged("Enable");
                    }
                }
            }
        }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 构造
        /// </summary>
        public QueueViewModel(GroupLink queueLink, DataLinkViewModel dataLinkViewModel)
        {
            _queueLink = queueLink;
            Model = queueLink;
            _dataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }

        /// <summary>
        /// 加载绑定Model
        /// </summary>
        public override void LoadModel()
        {
            // If LinkConfig is not a QueueLinkConfig, the cast gives null, and that null is what
            // the config view model receives.
            var cfg = _queueLink.LinkConfig as QueueLinkConfig;
            Config = new QueueConfigViewModel(cfg, _dataLinkViewModel);
            QueueTreeDataGridViewModel = new QueueTreeDataGridViewModel(_queueLink.Groups, _dataLinkViewModel);
            // Config is added first and the tree grid second, so the children hold them in that
            // order.
            AddChild(Config);
            AddChild(QueueTreeDataGridViewModel);
        }

        /// <summary>
        /// 保存绑定Model
        /// </summary>
        public override void SaveModel()
        {
            // Saving is left to the two children, settings first, then the groups.
            Config.SaveModel();
            QueueTreeDataGridViewModel.SaveModel();
        }
    }
}
