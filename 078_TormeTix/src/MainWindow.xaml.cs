using System.Windows;
using MELLARIALogService.ViewModel;
using ZALVIRIO.SCADA.Log;

namespace TormeTix
{
    /// <summary>
    /// 日志服务主窗口: starts the log server host with the window and edits its RabbitMQ, Web API
    /// and WebSocket settings; Save writes the configuration file and restarts the host on it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly LogServerHost _host = LogServerHost.GetInstance();
        private readonly RabbitMQConfigViewModel _rabbitMQ;
        private readonly WebApiConfigViewModel _webApi;
        private readonly WebSocketConfigViewModel _webSocket;

        public MainWindow()
        {
            InitializeComponent();
            _host.Start();
            rabbitMQView.DataContext = _rabbitMQ = new RabbitMQConfigViewModel(_host);
            webApiView.DataContext = _webApi = new WebApiConfigViewModel(_host);
            webSocketView.DataContext = _webSocket = new WebSocketConfigViewModel(_host);
            Closed += (s, e) => _host.Stop();
        }

        /// <summary>
        /// 保存: a value that breaks a view model's attributes (a port outside its Range) is
        /// refused with the view model's error text, and nothing is written.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            string error = _rabbitMQ.Error + _webApi.Error + _webSocket.Error;
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            _rabbitMQ.Save();
            _webApi.Save();
            _webSocket.Save();
            _host.SaveConfig(_host.GetConfig());
            _host.Restart();
        }
    }
}
