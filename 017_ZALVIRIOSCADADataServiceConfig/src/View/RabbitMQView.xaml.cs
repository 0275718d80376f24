/*
 * Builds the configuration page for a RabbitMQ data link. The constructor wraps the link's config
 * in a RabbitMQConfigViewModel, nests it in a TopicGroupLinkViewModel that becomes the
 * DataContext, and then calls Init after InitializeComponent. Init fills named XAML containers
 * with generated editors for the enable flag, the connection and recovery settings, and the TLS
 * settings, and adds a tag tree grid. The button handlers act on the same config view model: one
 * opens the cache settings, and the other lets the user pick a certificate file and stores its
 * path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.RabbitMQ;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// RabbitMQView.xaml 的交互逻辑
    /// </summary>
    public partial class RabbitMQView : BaseView
    {
        public static string Description { get; } = "RabbitMQ传输 - 是一种基于生产者/消费者（producer/consumer）模式的“轻量级”通讯模式，该协议构建于TCP/IP协议上。它的优点在于可以极少的代码和有限的带宽，为连接远程设备提供实时可靠的消息服务。";

        private DataLink _dataLink;
        private DataLinkViewModel _dataLinkViewModel;
        private RabbitMQConfigViewModel _rabbitMQConfigViewModel { get; set; }
        private CustomTreeDataGridView _customTreeDataGridView { get; set; }
        private TopicGroupLinkViewModel _viewModel;
        public RabbitMQView()
        {
            InitializeComponent();
        }

        public RabbitMQView(DataLink dataLink, DataLinkViewModel dataLinkViewModel)
        {
            this._dataLink = dataLink;
            this._dataLinkViewModel = dataLinkViewModel;
            // If the link's config is not a RabbitMQLinkConfig, the as-cast produces null, and the
            // config view model receives that null.
            _rabbitMQConfigViewModel = new RabbitMQConfigViewModel(_dataLink.LinkConfig as RabbitMQLinkConfig, _dataLinkViewModel);
            _viewModel = new TopicGroupLinkViewModel(_dataLink as GroupLink, _dataLinkViewModel, _rabbitMQConfigViewModel);
            // DataContext is assigned before InitializeComponent, so XAML bindings find the
            // topic-group view model as soon as the elements are created.
            this.DataContext = _viewModel;
            ViewModel = _viewModel;
            InitializeComponent();
            Init();
        }

        void Init()
        {
            this.DescriptionView.TypeDescription.Text = Description;

            this.DescriptionView.DescriptionText.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = _rabbitMQConfigViewModel,
                Path = new PropertyPath("Description")
            });

            //配置参数
            EnableGrid.Children.Add(new AutoView(_rabbitMQConfigViewModel, 1, Orientation.Vertical, "IsEnable"));
            // The string arguments select which config view-model properties get editors, in this
            // display order. TLS fields are left out here because the next line places them in
            // their own grid.
            ConfigGrid.Children.Add(new AutoView(_rabbitMQConfigViewModel, 2, Orientation.Vertical,　"VirtualHost", "HostName",　"Port", "UserName","Password","SendTopic","ReceiveTopic","IsPushAlarm", "ReconnectInterval","RequestedHeartbeat","TopologyRecoveryEnabled","RequestedConnectionTimeout","NetworkRecoveryInterval","AutomaticRecoveryEnabled","UseBackgroundThreadsForIO","RequestedChannelMax","RequestedFrameMax","IsLinkRMQStatus"));
            CertFileGrid.Children.Add(new AutoView(_rabbitMQConfigViewModel, 2, Orientation.Horizontal, "SslServerName", "SslCertificatePath"));
            _customTreeDataGridView = new CustomTreeDataGridView(_viewModel.CustomTreeViewModel);
            _customTreeDataGridView.Init<RabbitMQItemsViewModel, RabbitMQItemViewModel>(null, false, true);
            TagConfig.Children.Add(_customTreeDataGridView);
            ViewModel = _viewModel;
        }
        private void Btn_Cache_Click(object sender, RoutedEventArgs e)
        {
            _rabbitMQConfigViewModel.OpenCacheConfig();
        }

        /// <summary>
        /// Lets the user pick a certificate file and stores its full path in SslCertificatePath,
        /// the property that the CertFileGrid editor created in Init shows.
        /// </summary>
        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "选择证书";
            try
            {
                // ShowDialog returns a nullable bool. Comparing it with true treats both cancel
                // (false) and null as no selection, so the path stays unchanged.
                if (openFileDialog.ShowDialog() == true)
                {
                    string file = openFileDialog.FileName;
                    _rabbitMQConfigViewModel.SslCertificatePath = file;
                }
            }
            catch (Exception)
            {
                 // Any exception from showing the dialog or assigning the path is reported in a
                 // workbench message instead of escaping the click handler.
                 ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchManager.ShowMessage("无法访问此文件，请确认是否有其他应用程序在使用该文件，或者文件格式是否正确！", null);
            }
        }
    }
}
