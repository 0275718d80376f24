/*
 * Lets the user pick a script trigger condition (none, an expression, or an event) on three tabs,
 * and exposes the choice through CacheRule. The constructor maps the incoming rule onto a tab and
 * preloads that tab's data. Yes builds a new rule from whichever tab is selected; the owner then
 * reads CacheRule after the dialog returns and calls Close to release the editor. Event names are
 * picked in a variable browser fed either from the open event server view's tree or from the
 * project's event group. When the project has no object keyed "Event", the event tab is hidden and
 * an incoming event rule is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ICSharpCode.AvalonEdit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.NotificationConfig.ViewModel;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.ProgramConfig.ViewModel;
using ZALVIRIO.SCADA.ScriptConfig;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.View
{
    /// <summary>
    ///     ScriptRulerConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ScriptRulerConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rule"></param>
        public ScriptRulerConfigView(IScriptRule rule)
        {
            InitializeComponent();
            //没有事件组，就屏蔽掉事件
            if (!ServerHostManager.GetServerHost().Project.Objects.ContainsKey("Event"))
            {
                // Without an "Event" entry in the project objects there is nothing to pick from,
                // so the tab is hidden and an incoming event rule is replaced by a none rule,
                // which then takes the none branch below.
                Event.Visibility = Visibility.Collapsed;
                //如果当前的条件是事件，默认设置为无条件
                if (rule is EventScriptRule)
                {
                    rule = new NoneScriptRule();
                }
            }
            CacheRule = rule;
            //初始化时，校验一次
            if (rule == null || rule.ScriptMode == ScriptConditionMode.None)
            {                
                // A null rule and a None-mode rule both become a fresh NoneScriptRule, so
                // CacheRule is never null after construction.
                CacheRule = new NoneScriptRule();
                NoneCondition.IsSelected = true;
                return;
            }
#pragma warning disable CS0252
            // An expression rule is loaded into a view model, and its text is copied into the
            // editor; Yes later reads the editor, not the view model, as the source of the
            // expression.
            if (rule.ScriptMode == ScriptConditionMode.Expression)
            {
                ExpressionViewModel = new ExpressionViewModel(rule as ExpressionScriptRule);
                ExpressView.DataContext = ExpressionViewModel;
                Editor.Text = ExpressionViewModel.Expression;
                Express.IsSelected = true;
                return;
            }
            // A rule that is neither none, expression nor event leaves no tab explicitly selected
            // by this constructor.
            var eventRule = rule as EventScriptRule;
            if (eventRule != null)
            {
                // Only the first event name is shown; an event rule with an empty list leaves the
                // text box blank.
                if (eventRule.Events.Count > 0)
                {
                    EventName.Text = eventRule.Events[0];
                }
                Event.IsSelected = true;                
            }
#pragma warning restore CS0252
        }

        /// <summary>
        /// 触发条件
        /// </summary>
        public IScriptRule CacheRule { get; set; }

        /// <summary>
        /// 表达式相关
        /// </summary>
        public ExpressionViewModel ExpressionViewModel { get; set; }

        /// <summary>
        /// 第一次加载
        /// </summary>
        private bool _firstLoad = true;

        /// <summary>
        /// 创建窗口
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            // The dialog is fixed at 750 by 450, centred and not resizable, and hosts this control
            // as its content; the caller passes it to the window manager and reads CacheRule
            // afterwards.
            var windowSetting = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "触发条件",
                Height = 450,
                Width = 750,
                Content = this
            };
            return windowSetting;
        }

        /// <summary>
        /// 是
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Yes(object sender, RoutedEventArgs e)
        {
            //先验证
            if (Express.IsSelected)
            {
                // A null or empty result from SyntaxCheck is treated as no error.
                var result = Editor.SyntaxCheck();
                if (!string.IsNullOrEmpty(result))
                {
                    // Only the last message line is shown: trailing CR and LF characters are
                    // trimmed, then the text is split on CRLF, so "line1\r\nline2\r\n" yields
                    // "line2".
                    var error = result.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None).Last();
                    if (!ScadaWorkbenchManager.AskQuestion(
                        $"表达式错误：{Environment.NewLine}{Environment.NewLine}{error}{Environment.NewLine}{Environment.NewLine}是否继续保存？"))
                    {
                        // If the user declines, the click is marked handled and CacheRule keeps
                        // its previous value.
                        e.Handled = true;
                        return;
                    }
                }
                // Once the user agrees, the expression is saved even with errors; the editor text
                // is copied in before SaveModel so the model receives the latest edit.
                ExpressionViewModel.Expression = Editor.Text;
                ExpressionViewModel.SaveModel();
                // The as cast yields null if the saved model is not an ExpressionScriptRule.
                CacheRule = ExpressionViewModel.Model as ExpressionScriptRule;
            }
            else if (NoneCondition.IsSelected)
            {
                CacheRule = new NoneScriptRule();
            }
            else if (Event.IsSelected)
            {
                // A fresh event rule holds at most one name; an empty text box yields a rule with
                // no events.
                var eventRule = new EventScriptRule();
                if (!string.IsNullOrEmpty(EventName.Text))
                {
                    eventRule.Events.Add(EventName.Text);
                }
                CacheRule = eventRule;
            }
        }

        /// <summary>
        /// 否
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void No(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 对外提供的方法，销毁编辑器
        /// </summary>
        /// <returns></returns>
        public void Close()
        {
            // Releases the embedded editor; StrategyConfig calls this after each condition dialog,
            // whether it was accepted or cancelled.
            Editor.Close();
        }

        /// <summary>
        ///     切换条件，将对象初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first SelectionChanged notification is ignored; only later tab switches run the
            // initialisation below.
            if (_firstLoad)
            {
                _firstLoad = false;
                return;
            }
            if (Express.IsSelected)
            {
                // Switching to the expression tab without a loaded rule creates an empty
                // expression view model, which Yes needs when the expression tab is confirmed.
                if (ExpressionViewModel == null)
                {
                    ExpressionViewModel = new ExpressionViewModel(new ExpressionScriptRule());
                }
                ExpressView.DataContext = ExpressionViewModel;
            }
        }

        /// <summary>
        ///     选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChooseEvent(object sender, RoutedEventArgs e)
        {
            GetEventName();
        }

        /// <summary>
        ///     获得事件名
        /// </summary>
        private void GetEventName()
        {
            // sourceType maps the item type shown in the browser to its column-to-property map;
            // source maps each group's full name to that group's item collection.
            Dictionary<Type, SourceTypeModel> sourceType = new Dictionary<Type, SourceTypeModel>();
            Dictionary<string, object> source = new Dictionary<string, object>();

            // An open event server view is preferred, so the browser lists that view's live tree;
            // otherwise the project's event group is used.
            var frameworkElement = GetOpenView("EventServer");
            VariableBrowserWindow window;
            if (frameworkElement != null)
            {
                var ss = frameworkElement.DataContext as EventServerViewModel;
                // Only the first child of the custom tree is taken as the root of the walk.
                TreeNodeViewModel viewModel = ss.CustomTreeViewModel.ChildViewModels[0] as TreeNodeViewModel;
                GetSource(source, null, viewModel);
                sourceType.Add(typeof(EventItemViewModel), new SourceTypeModel()
                {
                    ColAndProperty = GetColName(true)
                });
            }
            else
            {
                var eventGroup = ServerHostManager.GetServerHost().Project.Objects["Event"] as EventGroup;
                // If the "Event" entry is not an EventGroup, the browser is not opened and the
                // event name is left as it is.
                if (eventGroup == null)
                {
                    return;
                }
                GetSource(source, eventGroup, null);
                sourceType.Add(typeof(EventItem), new SourceTypeModel()
                {
                    ColAndProperty = GetColName()
                });
            }
            window = new VariableBrowserWindow();
            window.Init(source, sourceType, EventName.Text, true, false);
            // The window result goes through Convert.ToBoolean, so a null result counts as cancel
            // and leaves the text unchanged; on true the browser's selected path becomes the event
            // name.
            if (Convert.ToBoolean(ScadaWorkbenchManager.ShowWindow(new MellariaWindowSetting
            {
                Title = "事件浏览器",
                Height = 400,
                Width = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = window
            })))
            {
                EventName.Text = window.Path;
            }
        }

        /// <summary>
        ///     获得事件源
        /// </summary>
        private void GetSource(Dictionary<string, object> source, EventGroup eventGroup, TreeNodeViewModel treeNode)
        {
            // Flattens a tree into entries of full name to item collection, walking either the
            // view-model tree (treeNode set) or the model groups (eventGroup set); treeNode is
            // checked first, and each call uses only one of the two.
            if (treeNode != null)
            {
                if (!source.ContainsKey(treeNode.FullName))
                {
                    EventItemsViewModel rootModels = treeNode.DataCollection as EventItemsViewModel;
                    source.Add(treeNode.FullName, rootModels.ChildViewModels);
                }
                foreach (TreeNodeBaseViewModel model in treeNode.ChildViewModels)
                {
                    EventItemsViewModel viewModel2 = model.DataCollection as EventItemsViewModel;
                    source.Add(model.FullName, viewModel2.ChildViewModels);
                    // Recursion descends only into nodes that have children; leaf nodes are added
                    // just above and are not revisited.
                    if (model.ChildViewModels.Count != 0)
                    {
                        GetSource(source, null, model as TreeNodeViewModel);
                    }
                }
            }
            else
            {
                // The root is added only if it is missing, because each recursive call receives a
                // child that its caller has already added.
                if (!source.ContainsKey(eventGroup.FullName))
                {
                    source.Add(eventGroup.FullName, eventGroup.Items);
                }
                // For root R holding group G, which holds H: R and G are added here, the call for
                // G skips G and adds H, and H has no subgroups, so the recursion stops.
                foreach (EventGroup group in eventGroup.Groups)
                {
                    source.Add(group.FullName, group.Items);
                    if (group.Groups.Count != 0)
                    {
                        GetSource(source, group, null);
                    }
                }
            }
        }

        /// <summary>
        ///     获得列名和类属性
        /// </summary>
        private Dictionary<string, string> GetColName(bool isViewModel = false)
        {
            // Keys are column headers and values are the property names read from each item; the
            // view-model map has six columns, one more than the model map's five.
            if (isViewModel)
            {
                return new Dictionary<string, string>
                {
                        {"名称", "Name"},
                        {"事件源", "EventSource"},
                        {"事件模组", "MoudleName"},
                        {"事件名", "EventName"},
                        {"事件参数", "EventArgs"},
                        {"描述", "Description"},
                };
            }
            else
            {
                return new Dictionary<string, string>
                {
                        {"名称", "Name"},
                        {"事件源", "EventSource"},
                        {"事件模组", "ModuleName"},
                        {"事件名", "EventName"},
                        {"描述", "Description"},
                };
            }
        }

        /// <summary>
        ///     获得已打开的视图
        /// </summary>
        /// <returns></returns>
        private FrameworkElement GetOpenView(string tabName)
        {
            // Looks up the module registered under tabName and returns its view only if the
            // workbench currently has one open; otherwise it returns null.
            ModuleSysInfo moduleSysInfo = ServerHostManager.GetModuleSysInfos()[tabName];
            if (!ScadaWorkbenchManager.HasView(moduleSysInfo.DevType))
            {
                return null;
            }
            return ScadaWorkbenchManager.GetView(moduleSysInfo.DevType);
        }
    }
}
