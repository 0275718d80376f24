/*
 * Root view model for the page, owning the MES config and device-link view models as children and
 * the server as its model. Replacing either child through its property detaches the old child and
 * attaches the new one; the data-sync page uses this to rebuild the device view model.
 * LastMesServerUrl records the URL at load, so the page can tell when the device list must be
 * rebuilt. SaveModel writes both children into the settings before the server saves.
 */
using System;
using System.Linq;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKitView.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Controls;
using MesConfigViewModel = ZALVIRIO.SCADA.ElectronToolKitView.ViewModel.MesConfigViewModel;
using ElectronToolKitServer = ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    /// <summary>
    ///     主界面ViewModel
    /// </summary>
    public class MainViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private ElectronToolKitServer electronToolKitServer;



        private MesConfigViewModel _mesConfigViewModel;
        private DeviceInfoViewModel _deviceInfoViewModel;

        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// Static, so the runtime flag applies to every page at once; it must be set before
        /// MainView.Init reads it.
        /// </summary>
        public static bool IsRunningEnv { get; set; }

        #region 属性

        public MesConfigViewModel MesConfigViewModel
        {
            set
            {
                if (value != _mesConfigViewModel)
                {
                    // The old child is removed only while it is still registered among the
                    // children, before the new one is attached.
                    if (_mesConfigViewModel != null && ChildViewModels.Contains(_mesConfigViewModel))
                    {
                        RemoveChild(_mesConfigViewModel);
                    }

                    _mesConfigViewModel = value;
                    AddChild(value);
                }
            }
            get { return _mesConfigViewModel; }
        }

        public DeviceInfoViewModel DeviceInfoViewModel
        {
                set
                {
                    if (value != _deviceInfoViewModel)
                    {
                    if (_deviceInfoViewModel != null && ChildViewModels.Contains(_deviceInfoViewModel))
                    {
                        RemoveChild(_deviceInfoViewModel);
                    }

                    _deviceInfoViewModel = value;
                        AddChild(value);
                    }
                }
                get { return _deviceInfoViewModel; }
            }

        public string LastMesServerUrl { get; set; }

        #endregion

        #region 构造方法

        public MainViewModel(ElectronToolKitServer electronToolKitServer)
        {
            this.electronToolKitServer = electronToolKitServer;

            Model = electronToolKitServer;

            MesConfigViewModel = new MesConfigViewModel(electronToolKitServer.Setting);
            DeviceInfoViewModel = new DeviceInfoViewModel(electronToolKitServer);
            // Runs after both children exist; it records the current URL as the baseline for the
            // rebuild check and clears the modified flag.
            LoadModel();
        }

        #endregion

        #region 方法

        public override void LoadModel()
        {
            LastMesServerUrl = electronToolKitServer?.Setting?.MesServerUrl;

            IsModify = false;
        }

        public override void SaveModel()
        {
            // Both children copy their values into the settings before the server persists them,
            // so this order has to stay.
            MesConfigViewModel.SaveModel();
            DeviceInfoViewModel.SaveModel();
            electronToolKitServer.Save();
            IsModify = false;
        }

        #endregion
    }
}
