/*
 * Hosts an expression editor in a fixed-size dialog. The constructor loads the given expression
 * into both the editor and a new ExpressViewModel, which becomes the data context. On confirm, Yes
 * runs the editor's syntax check and asks whether to save despite an error. It then copies the
 * editor text into the view model, saves it and keeps the saved model in CacheRule.
 * CreateWindowSetting describes the hosting window with this control as content, and Close
 * releases the editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ProgramConfig.ViewModel;
using System.ComponentModel;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.Common.Log;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.ScriptConfig;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.Controls;

namespace ZALVIRIO.SCADA.ProgramConfig.View
{
    /// <summary>
    /// ExpressionConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ExpressionConfigView : BaseMELLARIAUserControl
    {
        private bool _firstLoad = true;

        private string _title;
        
        /// <summary>
        /// Set only after a confirmed save, and it holds null when the saved model is not an
        /// ExpressionScriptRule.
        /// </summary>
        public IScriptRule CacheRule { get; set; } //弹框取消重新打开缓存用户上一次编辑规则

        public ExpressViewModel ExpressionViewModel { get; set; }

        public ExpressionConfigView(string paramCheckExpress, string title)
        {
            InitializeComponent();
            this._title = title;
            if (ExpressionViewModel == null)
                ExpressionViewModel = new ExpressViewModel(paramCheckExpress);

            this.Editor.Text = paramCheckExpress;
            this.ExpressionViewModel.Expression = paramCheckExpress;
            this.DataContext = this.ExpressionViewModel;
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting windowSetting = new MellariaWindowSetting();
            windowSetting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            windowSetting.ResizeMode = ResizeMode.NoResize;
            windowSetting.Title = this._title;
            windowSetting.Height = 450;
            windowSetting.Width = 750;
            windowSetting.Content = this;
            return windowSetting;
        }

        private void Yes(object sender, RoutedEventArgs e)
        {
            string msg = this.Editor.SyntaxCheck();
            if (!string.IsNullOrEmpty(msg))
            {
                // Keeps only the last line of the checker message. Trailing CR/LF are stripped
                // first so the split does not end in an empty entry, so "a\r\nb\r\n" gives "b".
                msg = msg.TrimEnd(new char[]{ '\r', '\n' }).Split(new string[]{ "\r\n" },StringSplitOptions.None).Last();
                if (!ScadaWorkbenchManager.AskQuestion(string.Format("表达式错误：{0}{0}{1}{0}{0}是否继续保存？", Environment.NewLine, msg)))
                {
                    // Marking the event handled and returning leaves the expression unsaved and
                    // CacheRule unchanged.
                    e.Handled = true;
                    return;
                }      
            }

            
            // The editor text is copied before SaveModel so the save runs with the current edit
            // rather than the constructor value.
            this.ExpressionViewModel.Expression = this.Editor.Text;
            ExpressionViewModel.SaveModel();
            CacheRule = ExpressionViewModel.Model as ExpressionScriptRule;
        }

        private void No(object sender, RoutedEventArgs e)
        { 
            
        }

        public void Close()
        {
            Editor.Close();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection change is skipped. Later ones rebind the expression tab to the
            // view model, creating an empty one if none exists.
            if (_firstLoad)
            {
                _firstLoad = false;
                return;
            }
            if (ExpressionViewModel == null)
                ExpressionViewModel = new ExpressViewModel(string.Empty);
            ExpressView.DataContext = ExpressionViewModel;
        }

        private void ChooseEvent(object sender, RoutedEventArgs e)
        {
            

        }
    }
}
