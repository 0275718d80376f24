/*
 * Code-behind for a WPF page that edits one MQTT data link. The parameterized constructor builds
 * an MQTT settings view model from the link's config and a topic-group view model that wraps it,
 * and sets the topic-group model as DataContext. Init then fills the named grids with generated
 * forms and a tree data grid. The button handlers pass work to the settings view model.
 */
using Microsoft.Win32;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary> 
    /// MQTT配置的页面
    /// </summary>
    public partial class MqttConfigView
    {
        public static string Description { get; } = "Mqtt传输 - 是一种基于发布/订阅（publish/subscribe）模式的“轻量级”通讯模式，该协议构建于TCP/IP协议上。它的优点在于可以极少的代码和有限的带宽，为连接远程设备提供实时可靠的消息服务。";

        private DataLink _dataLink;
        private DataLinkViewModel _dataLinkViewModel;
        private TopicGroupLinkViewModel _viewModel;
        MqttConfigViewModel _mqttConfigViewModel { get; set; }
        CustomTreeDataGridView _customTreeDataGridView { get; set; }
       
        /// <summary>
        /// 为了设计器
        /// </summary>
        public MqttConfigView()
        {
            InitializeComponent();
        }
        public MqttConfigView(DataLink dataLink, DataLinkViewModel dataLinkViewModel)
        {
            _dataLink = dataLink;
            _dataLinkViewModel = dataLinkViewModel;
            // The `as` casts give null when the config or link is not of the MQTT or group type,
            // and that null is passed on to the view models unchanged.
            _mqttConfigViewModel = new MqttConfigViewModel(_dataLink.LinkConfig as MqttLinkConfig, _dataLinkViewModel);
            _viewModel = new TopicGroupLinkViewModel(dataLink as GroupLink, _dataLinkViewModel, _mqttConfigViewModel);
            // DataContext is set before InitializeComponent, so the XAML bindings have a source as
            // soon as they are created.
            DataContext = _viewModel;
            ViewModel = _viewModel;

            InitializeComponent();
            // Init must run after InitializeComponent, because it uses the named elements that
            // InitializeComponent creates.
            Init();

        }

        private void Init()
        {
            // The fixed protocol text goes in the type label. The editable description below binds
            // to the settings view model through an explicit Source, not through the DataContext.
            DescriptionView.TypeDescription.Text = Description;
            DescriptionView.DescriptionText.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = _mqttConfigViewModel,
                Path = new PropertyPath(nameof(_mqttConfigViewModel.Description))
            });

            // All three forms show the same settings view model. Each include list limits its form
            // to the named properties, so the enable switch, the connection fields and the
            // certificate path sit in separate areas.
            EnableGrid.Children.Add(new AutoView(_mqttConfigViewModel, columnCount: 1, direction: Orientation.Vertical, include: nameof(_mqttConfigViewModel.IsEnable)));
            ConfigGrid.Children.Add(new AutoView(_mqttConfigViewModel, columnCount: 1, direction: Orientation.Vertical, include: new[] { nameof(_mqttConfigViewModel.Ip), nameof(_mqttConfigViewModel.Port), nameof(_mqttConfigViewModel.BrokerCount),nameof(_mqttConfigViewModel.PassWord), nameof(_mqttConfigViewModel.ClientId), nameof(_mqttConfigViewModel.ReconnectInterval), nameof(_mqttConfigViewModel.IsLinkMQTTStatus)}));
            CertFileGrid.Children.Add(new AutoView(_mqttConfigViewModel, columnCount: 1, direction: Orientation.Vertical, include: new[] { nameof(_mqttConfigViewModel.CertFilePath) }));

            _customTreeDataGridView = new CustomTreeDataGridView(_viewModel.CustomTreeViewModel);
            _customTreeDataGridView.Init<MqttItemsViewModel, MqttItemViewModel>(null, false, true);
            TagConfig.Children.Add(_customTreeDataGridView);

            ViewModel = _viewModel;
        }

        private void Btn_Cache_Click(object sender, RoutedEventArgs e)
        {
            _mqttConfigViewModel.OpenCacheConfig();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "选择证书",
            };

            try
            {
                // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves the
                // certificate path unchanged.
                if (openFileDialog.ShowDialog() == true)
                {
                    var file = openFileDialog.FileName;
                    _mqttConfigViewModel.CertFilePath = file;
                }
            }
            catch (Exception)
            {
                
                // Any exception from the dialog or from setting the path is caught here and shown
                // as a message instead of being rethrown.
                ScadaWorkbenchManager.ShowMessage("无法访问此文件，请确认是否有其他应用程序在使用该文件，或者文件格式是否正确！");
            }
        }
    }
}
