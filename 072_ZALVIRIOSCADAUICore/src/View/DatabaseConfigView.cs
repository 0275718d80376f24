using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.View.ViewModel;

namespace ZALVIRIO.SCADA.UICore.View
{
    /// <summary>
    /// 数据库配置: the connection settings, and with onlyConnect false the storage strategy, of one
    /// DatabaseConfigViewModel; the caller writes them back after an accepted dialog.
    /// </summary>
    public class DatabaseConfigView : BaseView
    {
        public DatabaseConfigView(DatabaseConfigViewModel viewModel, bool onlyConnect)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            var panel = new StackPanel();
            DatabaseConnectConfigView = new DatabaseConnectConfigView(viewModel.DatabaseConnectConfigViewModel);
            panel.Children.Add(DatabaseConnectConfigView);
            if (!onlyConnect)
            {
                DatabaseStrategyView = new DatabaseStrategyView(viewModel.DatabaseStrategyViewModel);
                panel.Children.Add(DatabaseStrategyView);
            }
            Content = panel;
        }

        public new DatabaseConfigViewModel ViewModel
        {
            get { return (DatabaseConfigViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public DatabaseConnectConfigView DatabaseConnectConfigView { get; }

        /// <summary>
        /// Null with onlyConnect.
        /// </summary>
        public DatabaseStrategyView DatabaseStrategyView { get; }

        /// <summary>
        /// A dialog with OK and Cancel; ShowWindow gives true for OK.
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting()
        {
            return new AutoPopFrm { ContentSource = this }.CreateWindowSetting("数据库配置");
        }
    }
}
