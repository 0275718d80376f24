/*
 * Hosts the EAP settings page: Init looks up the project object named "EapServer", wraps its
 * config in an EapConfigViewModel and shows it through a generated AutoView in mainGrid. The save
 * button copies edits into that config and then raises NotifySave, while Save hands off to the
 * server object's own Save. Both save paths use fields that only Init sets.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EAP;
using ZALVIRIO.SCADA.EdgeConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using UserControl = System.Windows.Controls.UserControl;

namespace ZALVIRIO.SCADA.EapConfig.View
{
    public partial class MainView : UICommon.Controls.BaseMELLARIAUserControl, IView, IUIModule
    {
        private EapServer _eapServer;
        public string Id { get; set; } = "ZALVIRIO.SCADA.EapConfig.View.MainView,ZALVIRIO.SCADA.EapConfig.dll";

        public string DisplayName { get; set; } = "EAP配置";

        public EdgeConfig.ViewModel.EapConfigViewModel _EapConfigViewModel;
        public event EventHandler NotifySave;

        public MainView()
        {
            InitializeComponent();
        }

        public void Save()
        {
            _eapServer.Save();
        }

        public void Close()
        {
        }


        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            _EapConfigViewModel.SaveModel();
            // Raised only after SaveModel has written into the config, so listeners see the
            // updated values.
            NotifySave.Invoke(this, EventArgs.Empty);
        }

        public void Init(params object[] paramers)
        {
            try
            {
                _eapServer = ServerHostManager.GetServerHost().Project.Objects["EapServer"] as EapServer;
                // If the project has no such object, or it is not an EapServer, the view stays
                // empty and no view model is created.
                if (_eapServer == null)
                {
                    return;
                }
                _EapConfigViewModel = new EdgeConfig.ViewModel.EapConfigViewModel(_eapServer.Config);
                var autoView = new AutoView(_EapConfigViewModel, 1, Orientation.Horizontal, "Enabled", "Mesurl", "Agvurl", "DBUrl", "DBName");
                // Mesurl and Agvurl pick from the view model's Source dictionary, using each
                // entry's Key and Value members; the other three fields get no list.
                autoView.SetDataContext("Mesurl", _EapConfigViewModel.Source, "Key", "Value");
                autoView.SetDataContext("Agvurl", _EapConfigViewModel.Source, "Key", "Value");
                this.mainGrid.Children.Add(autoView);
                ViewModel = _EapConfigViewModel;

            }
            catch (Exception exception)
            {
                // A setup failure is only logged, and any controls already added stay in place.
                Logger.Warn("Init Error:" + exception.Message);
            }
        }
    }
}
