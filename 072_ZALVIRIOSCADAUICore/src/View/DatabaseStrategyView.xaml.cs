/*
 * Builds the strategy editor from generated AutoView panels over one DatabaseStrategyViewModel.
 * AutoEnabled, RpName and ExpirationTime go into MainGrid, and WarnPercent and CeilingPercent each
 * get their own panel in WarnGrid and CeilingGrid.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICore.View
{
    /// <summary>
    /// DatabaseStrategyView.xaml 的交互逻辑
    /// </summary>
    public partial class DatabaseStrategyView : UserControl
    {
        public DatabaseStrategyViewModel ViewModel { get; set; }
        public DatabaseStrategyView(DatabaseStrategyViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            var View = new AutoView(viewModel, 1, Orientation.Vertical, new string[] { "AutoEnabled", "RpName", "ExpirationTime" });
            // Supplies Rpname_Dic as the data for RpName, with "Key" and "Value" as the member
            // names. The view model's LoadModel has already filled it before this constructor
            // runs, so it holds "autogen" plus any module name.
            View.SetDataContext("RpName", ViewModel.Rpname_Dic, "Key", "Value");
            var WarnView = new AutoView(viewModel, 1, Orientation.Vertical, new string[] { "WarnPercent" });
            var CeilingView = new AutoView(viewModel, 1, Orientation.Vertical, new string[] { "CeilingPercent" });
            MainGrid.Children.Add(View);
            WarnGrid.Child = WarnView;
            CeilingGrid.Child = CeilingView;
            DataContext = viewModel;
        }
    }
}
