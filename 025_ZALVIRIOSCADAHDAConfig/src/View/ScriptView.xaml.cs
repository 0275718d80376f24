/*
 * Dialog window whose DataContext is the ConditionViewModel supplied by the caller; its button
 * saves through that view model, then sets DialogResult to true so ShowDialog returns true before
 * the window closes.
 */
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.HDAConfig.ViewModel;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// ScriptView.xaml 的交互逻辑
    /// </summary>
    public partial class ScriptView : Window
    {
        private ConditionViewModel _viewModel;
        public ScriptView(ConditionViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.DataContext = _viewModel;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            this.DialogResult = true;
            this.Close();
        }
    }
}
