/*
 * Dialog for retry settings bound to a RetryViewModel, with the log script edited in a separate
 * text editor. The confirm button saves the view model, copies the editor text into LogScript, and
 * closes with DialogResult true.
 */
using ZALVIRIO.SCADA.ProgramConfig.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.ProgramConfig.View
{
    /// <summary>
    /// RetryConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class RetryConfigView : Window
    {
        private RetryViewModel _viewModel = null;
        public RetryConfigView(RetryViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.DataContext = _viewModel;
            this.LogEditor.Text = _viewModel.LogScript;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            _viewModel.LogScript = this.LogEditor.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}
