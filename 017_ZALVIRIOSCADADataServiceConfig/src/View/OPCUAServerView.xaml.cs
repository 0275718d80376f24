/*
 * Builds the configuration page for an OPC UA server data link. The data-link constructor wraps
 * the link's config in an OPCUAServerConfigViewModel and nests that inside a
 * TopicGroupLinkViewModel, which becomes the DataContext. Init then fills the XAML containers with
 * generated property editors and a tag tree grid. Init must run after InitializeComponent, because
 * it writes into named XAML elements that do not exist before then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Media.Animation;
using ZALVIRIO.SCADA.VariableBrowser;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// OPCUAServerView.xaml 的交互逻辑
    /// </summary>
    public partial class OPCUAServerView : BaseView
    {

        /// <summary>
        /// Static label that Init writes into the description panel's type heading; every instance
        /// shares the same text.
        /// </summary>
        public static string Description { get; } = "OPCUAServer服务";

        private OPCUAServerConfigViewModel _oPCUAServerConfigViewModel { get; set; }

        private DataLink _dataLink;
        private DataLinkViewModel _dataLinkViewModel;
        private CustomTreeDataGridView _customTreeDataGridView { get; set; }
        private TopicGroupLinkViewModel _viewModel;

        /// <summary>
        /// Designer path: no view models are built and Init is not called, so the parameter and tag
        /// grids stay empty.
        /// </summary>
        public OPCUAServerView()
        {
            InitializeComponent();
        }

        public OPCUAServerView(DataLink dataLink, DataLinkViewModel dataLinkViewModel)
        {
            this._dataLink = dataLink;
            this._dataLinkViewModel = dataLinkViewModel;     
            // The as-cast yields null when the link's config is of another type, and that null is
            // passed on to the config view model as is.
            _oPCUAServerConfigViewModel = new OPCUAServerConfigViewModel(_dataLink.LinkConfig as OPCUAServerLinkConfig, _dataLinkViewModel);
            _viewModel = new TopicGroupLinkViewModel(_dataLink as GroupLink, _dataLinkViewModel, _oPCUAServerConfigViewModel);
            this.DataContext = _viewModel;
            ViewModel = _viewModel;
            InitializeComponent();
            Init();
        }

        void Init()
        {
            this.DescriptionView.TypeDescription.Text = Description;

            // The explicit Source overrides the DataContext, so the editable description is bound
            // to the config view model's Description rather than to the topic-group view model. A
            // TextBox Text binding is two-way by default, so edits are written back.
            this.DescriptionView.DescriptionText.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = _oPCUAServerConfigViewModel,
                Path = new PropertyPath("Description")
            });

            //配置参数
            EnableGrid.Children.Add(new AutoView(_oPCUAServerConfigViewModel, 1, Orientation.Vertical, "IsEnable"));
            ConfigGrid.Children.Add(new AutoView(_oPCUAServerConfigViewModel, 1, Orientation.Vertical,　"UserName","Password","Port", "ReconnectInterval"));
            _customTreeDataGridView = new CustomTreeDataGridView(_viewModel.CustomTreeViewModel);
            // The type arguments name the view-model types for the address item collection and for
            // a single address item in the tag tree grid.
            _customTreeDataGridView.Init<OPCUAServerAddrItemsViewModel, OPCUAServerAddrItemViewModel>(null, false, true);
            TagConfig.Children.Add(_customTreeDataGridView);
            ViewModel = _viewModel;
        }

        private void Btn_Cache_Click(object sender, RoutedEventArgs e)
        {
            _oPCUAServerConfigViewModel.OpenCacheConfig();
        }
    }
}
