/*
 * Shows the MES connection settings, bound both as data context and as BaseView view model to the
 * config view model it is given. The main page reuses one instance for its panel and for the
 * runtime pop-up.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.ElectronToolKitView.View
{
    /// <summary>
    /// MesConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MesConfigView : BaseView
    {
        private MesConfigViewModel _mesConfigViewModel { get; set; }

        public MesConfigView(MesConfigViewModel mesConfigViewModel)
        {
            _mesConfigViewModel = mesConfigViewModel;
            InitializeComponent();
            DataContext = mesConfigViewModel;
            ViewModel = mesConfigViewModel;
        }
    }
}
