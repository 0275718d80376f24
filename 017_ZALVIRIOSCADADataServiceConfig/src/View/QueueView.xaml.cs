/*
 * Builds the configuration page for a queue link. The constructor binds a QueueViewModel as the
 * data context, and Init then fills the page's named panels. It adds a description box bound to
 * the config's Description, a generated Enable editor, a generated form of the config's
 * connection, topic, mode and timing properties, and a tree data grid for the queue's items. Init
 * must run after InitializeComponent, because every panel it fills is created by the XAML. The
 * cache button forwards to the config's OpenCacheConfig.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// QueueView.xaml 的交互逻辑
    /// </summary>
    public partial class QueueView : BaseView
    {
        const string _description = "消息队列 - 消息队列是在消息的传输过程中保存消息的容器。消息队列管理器在将消息从它的源中继到它的目标时充当中间人。队列的主要目的是提供路由并保证消息的传递；如果发送消息时接收者不可用，消息队列会保留消息，直到可以成功地传递它。";
        /// <summary>
        /// Set once by the constructor, so Init, the bindings and the click handler all use the
        /// same view model.
        /// </summary>
        private QueueViewModel _viewModel;

        private CustomTreeDataGridView _customTreeDataGridView { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="viewModel"></param>
        public QueueView(QueueViewModel viewModel)
        {
            _viewModel = viewModel;
            // DataContext is set before InitializeComponent so XAML bindings resolve against the
            // view model as soon as the elements exist.
            DataContext = _viewModel;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// The data link tree opens a link's view by its config's DevType with the link and the
        /// data link view model.
        /// </summary>
        public QueueView(DataLink dataLink, DataLinkViewModel dataLinkViewModel) : this(new QueueViewModel(dataLink as GroupLink, dataLinkViewModel))
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            DescriptionView.TypeDescription.Text = _description;
            // The binding uses the Config object itself as Source, so it follows the Config
            // instance present when Init runs. A TextBox Text binding is two-way by default, so
            // edits flow back into Config.Description.
            DescriptionView.DescriptionText.SetBinding(TextBox.TextProperty, new Binding() { Source = _viewModel.Config, Path = new PropertyPath(nameof(_viewModel.Config.Description)) });
            // Enable is generated from the view model itself, while the larger form below is
            // generated from Config, so the two editors write to different objects.
            checkGrid.Children.Add(new UICommon.AutoUI.AutoView(_viewModel,1,Orientation.Horizontal, nameof(_viewModel.Enable)));
            ConfigGrid.Children.Add(new UICommon.AutoUI.AutoView(_viewModel.Config, 2, Orientation.Horizontal,nameof(_viewModel.Config.Ip), 
                                                                                                              nameof(_viewModel.Config.Port),
                                                                                                              nameof(_viewModel.Config.ClusterName),
                                                                                                              nameof(_viewModel.Config.ReceiveGroup),
                                                                                                              nameof(_viewModel.Config.SendName),
                                                                                                              nameof(_viewModel.Config.ReceiveName),
                                                                                                              nameof(_viewModel.Config.SendTopic),
                                                                                                              nameof(_viewModel.Config.ReceiveTopic),
                                                                                                              nameof(_viewModel.Config.SendMode),
                                                                                                              nameof(_viewModel.Config.ReceiveInterval),
                                                                                                              nameof(_viewModel.Config.SendTryCountWhenSendFail),
                                                                                                              nameof(_viewModel.Config.ReceiveTimeOut),
                                                                                                              nameof(_viewModel.Config.ReceiveMessageCount),
                                                                                                              nameof(_viewModel.Config.ReceiveMode),
                                                                                                              nameof(_viewModel.Config.ReconnectInterval)));
            // The grid's rows come from the CustomTreeViewModel nested in
            // QueueTreeDataGridViewModel rather than from Config. The grid is initialized with the
            // grid and item view model types before it is placed in TagConfig.
            _customTreeDataGridView = new CustomTreeDataGridView(_viewModel.QueueTreeDataGridViewModel.CustomTreeViewModel);
            _customTreeDataGridView.Init<QueueDataGridViewModel, QueueItemViewModel>();
            TagConfig.Children.Add(_customTreeDataGridView);
            
            // The view model is handed to the BaseView property only after every panel has been
            // built.
            ViewModel = _viewModel;
        }

        /// <summary>
        /// 点击打开配置文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Cache_Click(object sender, RoutedEventArgs e)
        {
            // The click only forwards to Config.OpenCacheConfig and adds no logic of its own.
            _viewModel.Config.OpenCacheConfig();
        }
    }
}
