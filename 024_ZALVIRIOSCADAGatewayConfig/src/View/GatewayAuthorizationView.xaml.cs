/*
 * Hosts the fingerprint collector and the authorization installer, both built on the gateway
 * channel passed to the constructor. CreateWindowSetting wraps the view in a window setting that
 * sizes itself to this content.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// GatewayAuthorizationView.xaml 的交互逻辑
    /// </summary>
    public partial class GatewayAuthorizationView : UserControl
    {
        string _title;

        AddAuthorization _addAuthorization;

        FingerprintCollector _fingerprintCollector;

        IGatewayChannel  _channel;

        public GatewayAuthorizationView(IGatewayChannel socketClient)
        {
           InitializeComponent();
            _channel = socketClient;
            // Both child controls share this channel, so fingerprint reads and authorization
            // installs go to the same gateway.
            _addAuthorization = new AddAuthorization(_channel);

            _fingerprintCollector = new FingerprintCollector(_channel);

            GetFingerprint.Content = _fingerprintCollector;
            InstallAuthorization.Content = _addAuthorization;
        }
        
        /// <summary>
        /// 创建视图状态
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            _title = title;

            // The window cannot be resized and takes its width and height from the content.
            var setting = new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return setting;
        }
    }
}
