/*
 * Shows and edits the settings of a WebAPI data link. The second constructor wraps the link in a
 * WebApiViewModel and sets it as both ViewModel and DataContext before InitializeComponent. Init
 * then fills the XAML parts: the type description, a bound description box, generated editors for
 * Enable and for Formatter, Ip and Port, and a port hint.
 */
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// WebApiView.xaml 的交互逻辑
    /// </summary>
    public partial class WebApiView : BaseView
    {
        /// <summary>
        /// 数据链路描述信息
        /// </summary>
        private const string _description = "WebAPI - WebAPI是网络应用程序接口。包含了广泛的功能，网络应用通过API接口，可以实现存储服务、消息服务、计算服务等能力，利用这些能力可以进行开发出强大功能的web应用。";

        private readonly WebApiViewModel _webapiViewModel;

        private DataLink _dataLink;

        private DataLinkViewModel _dataLinkViewModel;

        /// <summary>
        /// Builds only the XAML, with no view model and no Init call.
        /// </summary>
        public WebApiView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// dataLink should be a WebApiLink; any other type reaches WebApiViewModel as null through
        /// the as cast.
        /// </summary>
        public WebApiView(DataLink dataLink,DataLinkViewModel dataLinkViewModel)
        {
            _dataLink = dataLink;
            _dataLinkViewModel = dataLinkViewModel;
            _webapiViewModel = new WebApiViewModel(dataLink as WebApiLink, dataLinkViewModel);
            this.ViewModel = _webapiViewModel;
            this.DataContext = _webapiViewModel;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            DescriptionView.TypeDescription.Text = _description;
            // TextBox.Text binds two-way by default, so edits write back to the config view
            // model's Description.
            DescriptionView.DescriptionText.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding { Source = _webapiViewModel.WebApiConfigViewModel, Path = new System.Windows.PropertyPath("Description") });
            checkGrid.Children.Add(new AutoView(_webapiViewModel, 1, System.Windows.Controls.Orientation.Horizontal, new string[] { "Enable" }));
            grid_main.Children.Add(new AutoView(_webapiViewModel.WebApiConfigViewModel, 1, System.Windows.Controls.Orientation.Horizontal, new string[] { "Formatter", "Ip", "Port" }));
            this.ViewModel = _webapiViewModel;
            // Arguments fill by index, so {2} shows default 7666 and {0}~{1} shows range
            // 7777~7888.
            textBlock.Text = string.Format("提示：系统默认端口号：{2}，用户可以自定义的范围为{0}~{1}", 7777, 7888, 7666);
        }
    }
}
