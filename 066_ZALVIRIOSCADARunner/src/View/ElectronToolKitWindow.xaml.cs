/*
 * Opens a maximised window, shown in the taskbar, that hosts the ElectronToolKit plug-in's device
 * sync view, built from the current server host's project.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Runner.Controls;
using ZALVIRIO.SCADA.ElectronToolKitView.View;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using System.Windows;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// ElectronToolKitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ElectronToolKitWindow : ZALVIRIO.SCADA.Runner.Controls.Window
    {
        private MainView _mainView;

        #region Contructors

        public ElectronToolKitWindow()
        {
            WindowState = WindowState.Maximized;
            InitializeComponent();
            _mainView = new MainView();
            // Set before Init runs; the flag is static, so it applies to every MainViewModel, not
            // just this one.
            MainViewModel.IsRunningEnv = true;
            _mainView.Init(ServerHostManager.GetServerHost().Project.PlugIns["ElectronToolKit"]);
            // Only the view's DeviceInfoSync element is placed in the grid, not the MainView
            // itself.
            GridMain.Children.Add(_mainView.DeviceInfoSync);
            ShowInTaskbar = true;
            Title = "电子套件";
        }
        #endregion
    }
}
