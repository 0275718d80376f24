/*
 * Window that edits a ConditionViewModel's script in an AvalonEdit editor. It loads the text once
 * when built, and on the button click calls Save, copies the text back to Script and closes with
 * DialogResult true.
 */
using ICSharpCode.AvalonEdit;
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.ScriptConfig;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// CondtionScriptConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class CondtionScriptConfigView : Window
    {
        ConditionViewModel _viewModel;
        public CondtionScriptConfigView(ConditionViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            DataContext = _viewModel;
            // The text is copied into the editor, not bound, so later changes to Script do not
            // reach the editor.
            Editor.Text = _viewModel.Script;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            _viewModel.Script = Editor.Text;
            DialogResult = true;
            this.Close();
        }
    }
}
