using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.ProgramConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.ProgramConfig.View
{
    /// <summary>
    /// 执行策略
    /// </summary>
    public partial class StrategyConfig : BaseMELLARIAUserControl
    {
        private readonly ScriptStrategyViewModel _strategyViewModel;

        #region 原始值

        /// <summary>
        /// 执行次数
        /// </summary>
        private readonly int _executeCount;

        /// <summary>
        /// 执行间隔
        /// </summary>
        private readonly int _executeInterval;

        /// <summary>
        /// 开始策略
        /// </summary>
        private IScriptRule _startScriptRule;

        /// <summary>
        /// 结束策略
        /// </summary>
        private IScriptRule _stopScriptRule;

        /// <summary>
        /// 执行方式
        /// </summary>
        private ExecuteType _executeType;

        /// <summary>
        /// 执行
        /// </summary>
        private string _startString;

        /// <summary>
        /// 结束
        /// </summary>
        private string _stopString;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="strategyViewModel"></param>
        public StrategyConfig(ScriptStrategyViewModel strategyViewModel)
        {
            // The snapshot is taken before InitializeComponent and any binding, so it holds the
            // values as they were when the dialog opened.
            _strategyViewModel = strategyViewModel;
            _executeCount = _strategyViewModel.ExecuteCount;
            _executeInterval = _strategyViewModel.ExecuteInterval;
            _startScriptRule = _strategyViewModel.StartScriptRule;
            _stopScriptRule = _strategyViewModel.StopScriptRule;
            _executeType = _strategyViewModel.ExecuteType;
            _startString = _strategyViewModel.StartString;
            _stopString = _strategyViewModel.StopString;
            InitializeComponent();
            AutoView autoView = new AutoView();
            // AutoView builds editors for only these three properties, in one column stacked
            // vertically, bound to this same view model instance.
            autoView.Init<ScriptStrategyViewModel>(_strategyViewModel, 1, System.Windows.Controls.Orientation.Vertical, new[]
            {
                "ExecuteTypeString", "ExecuteCount", "ExecuteInterval"
            });

            // The execution type editor takes its choices from ExecuteTypeList, with each string
            // used as both key and value.
            autoView.SetDataContext("ExecuteTypeString", _strategyViewModel.ExecuteTypeList.Select(t => new KeyValuePair<string,string>(t,t)).ToList(), "Key", "Value");
            A.Children.Add(autoView);
            // The remaining XAML bindings read and write the view model directly, so every change
            // is live until No restores the snapshot.
            DataContext = _strategyViewModel;
        }

        #region 事件

        /// <summary>
        /// 是
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Yes(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 否
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void No(object sender, System.Windows.RoutedEventArgs e)
        {
            // Restores every snapshotted field, undoing both the auto-view edits and any rule
            // chosen through the start or stop dialogs.
            _strategyViewModel.ExecuteCount = _executeCount;
            _strategyViewModel.ExecuteInterval = _executeInterval;
            _strategyViewModel.StartScriptRule = _startScriptRule;
            _strategyViewModel.StopScriptRule = _stopScriptRule;
            _strategyViewModel.ExecuteType = _executeType;
            _strategyViewModel.StartString = _startString;
            _strategyViewModel.StopString = _stopString;
        }

        #endregion

        /// <summary>
        /// 创建窗口
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            // A fixed 400 by 300 window, centred and not resizable, that hosts this control.
            var windowSetting = new MellariaWindowSetting
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "执行策略",
                Height = 300,
                Width = 400,
                Content = this
            };
            return windowSetting;
        }


        /// <summary>
        /// 执行策略条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartCondition(object sender, System.Windows.RoutedEventArgs e)
        {
            // The nested dialog starts from the current start rule; a null rule opens on the
            // no-condition tab.
            ScriptRulerConfigView scriptRuler = new ScriptRulerConfigView(_strategyViewModel.StartScriptRule);
            var re = ScadaWindowManager.ShowWindow(scriptRuler.CreateWindowSetting());
            // Only an explicit true result applies the choice; a null or false result leaves the
            // rule unchanged.
            if (re != null && (bool)re)
            {
                _strategyViewModel.StartScriptRule = scriptRuler.CacheRule;
                // The summary follows the mode: an expression rule shows its expression text, an
                // event rule shows a fixed label, and any other mode shows an empty string.
                if (_strategyViewModel.StartScriptRule.ScriptMode ==
                             ScriptConditionMode.Expression)
                {
                    ExpressionScriptRule t = _strategyViewModel.StartScriptRule as ExpressionScriptRule;
                    // The t?. access gives a null summary if the mode says Expression but the rule
                    // is not an ExpressionScriptRule.
                    _strategyViewModel.StartStrategyString = t?.Expression;
                }
                else if (_strategyViewModel.StartScriptRule.ScriptMode ==
                              ScriptConditionMode.Event)
                {
                    _strategyViewModel.StartStrategyString = "事件";
                }
                else
                {
                    _strategyViewModel.StartStrategyString = string.Empty;
                }
            }
            // The nested editor is closed on every path, including cancel.
            scriptRuler.Close();
        }

        /// <summary>
        /// 结束策略条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopCondition(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same flow as StartCondition, applied to the stop rule and StopStrategyString.
            ScriptRulerConfigView scriptRuler = new ScriptRulerConfigView(_strategyViewModel.StopScriptRule);
            var re = ScadaWindowManager.ShowWindow(scriptRuler.CreateWindowSetting());
            if (re != null && (bool)re)
            {
                _strategyViewModel.StopScriptRule = scriptRuler.CacheRule;
                if (_strategyViewModel.StopScriptRule.ScriptMode == ScriptConditionMode.Expression)
                {
                    var t = _strategyViewModel.StopScriptRule as ExpressionScriptRule;
                    _strategyViewModel.StopStrategyString = t?.Expression;
                }
                else if (_strategyViewModel.StopScriptRule.ScriptMode == ScriptConditionMode.Event)
                {
                    _strategyViewModel.StopStrategyString = "事件";
                }
                else
                {
                    _strategyViewModel.StopStrategyString = string.Empty;
                }
            }
            scriptRuler.Close();
        }
    }
}
