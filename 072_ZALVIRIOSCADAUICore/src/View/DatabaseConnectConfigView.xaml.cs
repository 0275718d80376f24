/*
 * Shows database connection settings by passing the view model and a list of its property names to
 * an AutoView placed in the grid, then binding the view model as the data context.
 */
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICore.View.ViewModel;

namespace ZALVIRIO.SCADA.UICore.View
{
    public partial class DatabaseConnectConfigView : UserControl
    {
        public DatabaseConnectConfigViewModel ViewModel { get; }
        public DatabaseConnectConfigView(DatabaseConnectConfigViewModel configViewModel)
        {
            ViewModel = configViewModel;
            InitializeComponent();
            AutoView autoView = new AutoView() { };
            // A null view model leaves the grid empty and DataContext unset, while ViewModel still
            // holds null.
            if (configViewModel == null)
            {
                return;
            }
            // These names pick which view model properties are passed to the AutoView, and in what
            // order.
            autoView.Init<DatabaseConnectConfigViewModel>(configViewModel, 1, Orientation.Vertical, "DbType", "ServerName", "DatabaseName", "UserName", "DisplayPassword", "TimeOut");
            MainGrid.Children.Add(autoView);
            DataContext = configViewModel;
        }
    }
}
