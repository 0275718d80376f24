/*
 * Code-behind for a WPF settings control: its button handler opens a password-change dialog and
 * hands it the control's DataContext as the system configuration view model.
 */
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.SysConfigure.Data;
using ZALVIRIO.SCADA.Language;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// SettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingView : UserControl
    {

        public SettingView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ModifyPassWordView modify = new ModifyPassWordView();
            // The cast throws if DataContext is any other type; a null DataContext is passed on as
            // null.
            modify.SystemConfig = (SystemConfigViewModel)this.DataContext;
            modify.ShowDialog();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
