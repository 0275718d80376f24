using ZALVIRIO.SCADA.Common.CommonException;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKitView.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Controls;
using MesConfigViewModel = ZALVIRIO.SCADA.ElectronToolKitView.ViewModel.MesConfigViewModel;
using ElectronToolKitServer = ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        private ElectronToolKitServer _electronToolKitServer;

        /// <summary>
        /// The device model is created after the config model. Its constructor reads the server
        /// setting and may call the server.
        /// </summary>
        public MainViewModel(ElectronToolKitServer electronToolKitServer)
        {   
            _electronToolKitServer = electronToolKitServer;
            MesConfigViewModel = new MesConfigViewModel(_electronToolKitServer);
            DeviceInfoViewModel = new DeviceInfoViewModel(_electronToolKitServer);
            AddChild(MesConfigViewModel);
            AddChild(DeviceInfoViewModel);
        }

        public MesConfigViewModel MesConfigViewModel { get; private set; }

        /// <summary>
        /// The setter is public because MainView replaces the device model after the server address
        /// changes.
        /// </summary>
        public DeviceInfoViewModel DeviceInfoViewModel { get; set; }

        /// <summary>
        /// A static flag, so it is shared by every instance and decides runtime layout and save
        /// behaviour.
        /// </summary>
        public static bool IsRunningEnv { get; set; }

        public string LastMesServerUrl { get; set; }

    }
}
