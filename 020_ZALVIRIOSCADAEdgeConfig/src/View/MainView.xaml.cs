/*
 * Shows an editing page for the gateway's "Edge" project object. Init finds that object in the
 * server host's project, wraps its Config in an EdgeConfigViewModel, and fills three panels with
 * AutoView controls that each show a subset of its properties. The save button copies the edits
 * into the config and raises NotifySave, while Save hands off to the Edge object itself. Init must
 * run first, since Save and the button rely on the fields it sets.
 */
using ZALVIRIO.SCADA.Common;
using Log = ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EdgeConfig.ViewModel;
using ZALVIRIO.SCADA.EdgeGateway;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using System;
using System.Windows;
using System.Windows.Controls;


namespace ZALVIRIO.SCADA.EdgeConfig.View
{
    public partial class MainView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Set by Init from the project's "Edge" entry and used by Save.
        /// </summary>
        Edge _edge;
        public string Id { get; set; } = " ZALVIRIO.SCADA.EdgeConfig.View.View.MainView, ZALVIRIO.SCADA.EdgeConfig.View.dll";
        public string DisplayName { get; set; } = "API网关节点";
        public event EventHandler NotifySave;

        public EdgeConfigViewModel _EdgeConfigViewModel;
        public MainView()
        {
            InitializeComponent();
        }
        public void Save()
        {
            _edge.Save();
        }

        public void Close()
        {

        }
        /// <summary>
        /// Only copies the edited values into the shared config object; NotifySave then tells
        /// subscribers a change is ready.
        /// </summary>
        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            _EdgeConfigViewModel.SaveModel();
            NotifySave(this, EventArgs.Empty);
        }
        /// <summary>
        /// The parameters are not read. An exception during lookup or layout is logged as a warning
        /// and leaves the view partly built.
        /// </summary>
        public void Init(params object[] paramers)
        {
            try
            {
                _edge = ServerHostManager.GetServerHost().Project.Objects["Edge"] as Edge;
                if (_edge == null)
                    return;
                _EdgeConfigViewModel = new EdgeConfigViewModel(_edge.Config);
                // The panels all bind to one view model, so they edit shared state; the strings
                // must match its property names.
                enabledgried.Children.Add(new AutoView(_EdgeConfigViewModel, 1, Orientation.Horizontal,  "Enabled"));
                register.Children.Add(new AutoView(_EdgeConfigViewModel, 1, Orientation.Horizontal, "ServerIp", "Port", "UserName", "Psw", "RetryInterval"));
                health.Children.Add(new AutoView(_EdgeConfigViewModel, 1, Orientation.Horizontal, "IsReconnect", "Interval", "HeartbeatTimeoutCount"));
                ViewModel = _EdgeConfigViewModel;
                DataContext = ViewModel;
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Init Error:" + ex.Message);
            }
        }
    }
}
