using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ElectronToolKitView.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore;

namespace ZALVIRIO.SCADA.ElectronToolKitConfig.View
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : BaseView, UICommon.WindowManage.Interface.IView, IUIModule
    {

        /// <summary>
        /// Id has the form "type name,assembly file"; the namespace part is built with nameof, so
        /// it only follows a rename of the ZALVIRIO or SCADA namespaces.
        /// </summary>
        public string Id { get; set; } = $"{nameof(ZALVIRIO)}.{nameof(SCADA)}.ElectronToolKitConfig.View.MainView,ZALVIRIO.SCADA.ElectronToolKitConfig.dll";
        public string DisplayName { get; set; } = "电子套件";
        private ElectronToolKitView.View.MainView _mainView { get; set; }

        public MainView()
        {
            InitializeComponent();
            _mainView = new ElectronToolKitView.View.MainView();
            // Only child of GridMain; the inner view fills the whole page.
            GridMain.Children.Add((UIElement)_mainView);
        }

        public void Init(params object[] paramers)
        {
            _mainView.Init(paramers);
            // Must run after Init, so this page takes the DataContext the inner view holds once it
            // is initialised.
            DataContext = ((FrameworkElement)_mainView).DataContext;
        }

        public event EventHandler NotifySave;

        public void Save()
        {
            _mainView.Save();
        }

        public void Close()
        {

        }

    }
}
