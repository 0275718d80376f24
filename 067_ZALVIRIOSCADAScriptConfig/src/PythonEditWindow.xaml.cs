/*
 * Hosts a Python script editor window with an object tree on the side, a search box that filters
 * that tree, and a bottom panel with Error and Help tabs. Text reaches the editor from the view
 * model's program string, from a file, or from double-clicked tree nodes. F8 or the run click does
 * a syntax check, and a separate run compiles on a background task with a five-second wait. The
 * tree is loaded on a worker thread once the window first renders. Yes and No set IsSave and close
 * the window, and closing unhooks the view model and disposes the shared resources.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Microsoft.Win32;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;
using ZALVIRIO.SCADA.ScriptConfig.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.ScriptConfig
{
    /// <summary>
    /// PythonEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PythonEditWindow : Window
    {
        /// <summary>
        /// One filter is used by both the open and save dialogs, so only .py files are offered.
        /// </summary>
        private const string Filter = "文件类型(*.py) | *.py";
        //记录当前打开的文件
        private string currentFileName;
        /// <summary>
        /// Set to true only by Yes and to false by No, so the caller can read it after the window
        /// closes.
        /// </summary>
        public bool IsSave { get; set; }

        /// <summary>
        /// Reads the editor's live text on each get, so it reflects unsaved edits.
        /// </summary>
        public string EditorString
        {
            get
            { return textEditor.Text; }
        }

        public PythonEditWindowViewModel PythonEditWindowViewModel { get; set; }
        private PythonTextEditor _pythonTextEditor;
        /// <summary>
        /// 树形菜单控件
        /// </summary>
        private CustomTreeView _objectTreeView;
        /// <summary>
        /// 树形菜单数据对象
        /// </summary>
        private ScriptObjectGroup _treeViewModel;
        /// <summary>
        /// 搜索框默认文本
        /// </summary>
        private const string DefaultText = "搜索...";

        /// <summary>
        /// Order matters here: the view model's text is inserted at the caret of the still-empty
        /// editor (position 0) before folding is computed. ContentEmpty is subscribed here and
        /// unsubscribed in Window_Closed.
        /// </summary>
        public PythonEditWindow(PythonEditWindowViewModel viewModel, string title = null)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(title)) this.Title = title;
            PythonEditWindowViewModel = viewModel;
            this.PythonEditWindowViewModel.ContentEmpty += PythonEditWindowViewModel_ContentEmpty;
            this.TextBox.GotFocus += TextBoxGetFocus;
            this.TextBox.TextChanged += TextChange;
            InsertString(viewModel.ProgramString);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.DataContext =this.PythonEditWindowViewModel;
            _pythonTextEditor = this.textEditor.PythonTextEditor;
            textEditor.PreviewKeyDown += textEditor_PreviewKeyDown;
            InitBottomControl();
            this.textEditor.UpdataFolding();
        }

        /// <summary>
        /// This constructor sets no view model, so only the editor, its key handling and the bottom
        /// panels are ready after it.
        /// </summary>
        public PythonEditWindow()
        {
            InitializeComponent();
            _pythonTextEditor = this.textEditor.PythonTextEditor;
            textEditor.PreviewKeyDown += textEditor_PreviewKeyDown;
            InitBottomControl();
        }

        /// <summary>
        /// Forwards to the completion provider, so the value is offered to completion under that
        /// key.
        /// </summary>
        public void SetVariable(string key,object value)
        {
            this.textEditor.PythonTextEditor.CompletionProvider.SetVariable(key, value);
        }

        /// <summary>
        /// Runs on the UI thread because the view model may raise ContentEmpty from another thread.
        /// It assumes the tree tab already exists at index 0. A null sender shows a fixed not-found
        /// message, a string sender shows that string, and any other sender puts the object tree
        /// back into the tab.
        /// </summary>
        private void PythonEditWindowViewModel_ContentEmpty(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TabItem tabItem = TreeViews.Items[0] as TabItem;
                if (sender == null)
                {
                    tabItem.Content = new TextBlock { Text = "抱歉!未找到相关节点!",VerticalAlignment=VerticalAlignment.Center,HorizontalAlignment=HorizontalAlignment.Center };
                    return;
                }

                if (sender is string)
                {
                    var info = sender as string;
                    tabItem.Content = new TextBlock { Text = info, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                    return;
                }
                tabItem.Content =_objectTreeView;
            }));
            
        }
        /// <summary>
        /// 双击树形菜单节点操作方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoubleClick(object sender, EventArgs e)
        {
            // Any sender that is not a ScriptObjectGroup is ignored, so no text is inserted.
            var parent = sender as ScriptObjectGroup;
            if (parent != null)
            {
                string symbol = parent.OutPath;
                InsertString(symbol);
            }
        }
        /// <summary>
        /// After loading, folding is rebuilt and the completion provider is refreshed from the new
        /// document text, so completions match the loaded script.
        /// </summary>
        private void openFileClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = Filter;
            if (dlg.ShowDialog() == true)
            {
                currentFileName = dlg.FileName;
                textEditor.Load(currentFileName);
                this.textEditor.UpdataFolding();
                _pythonTextEditor.CompletionProvider.UpdataObject(textEditor.TextArea.Document.Text);
            }
        }

        /// <summary>
        /// Once a name is known, later saves write to it without showing a dialog. Cancelling the
        /// first dialog leaves the file unsaved.
        /// </summary>
        private void saveFileClick(object sender, RoutedEventArgs e)
        {
            if (currentFileName == null)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = Filter;
                if (dlg.ShowDialog() == true)
                {
                    currentFileName = dlg.FileName;
                }
                else
                {
                    return;
                }
            }
            textEditor.Save(currentFileName);
        }
        private void runClick(object sender, RoutedEventArgs e)
        {
            Complier();
        }

        /// <summary>
        /// Runs in the preview phase, before the editor handles the key. F8 runs the syntax check,
        /// and F1 shows the description of the word under the caret in the Help tab. F1 does
        /// nothing when that description is empty.
        /// </summary>
        private void textEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F8))
            {
                Complier();
                return;
            }
            if (e.Key.Equals(Key.F1))
            {
                string result = GetInfo();
                if (!string.IsNullOrEmpty(result))
                {
                    ShowHelpInfo(new List<string>() { result });
                }
            }
        }

        /// <summary>
        /// 获取当前光标下单词含义
        /// </summary>
        /// <returns></returns>
        private string GetInfo()
        {
            // Any exception from the lookup becomes an empty string, so F1 then shows nothing.
            try
            {
                return _pythonTextEditor.GetCurrentObjDescription();
            }
            catch { return string.Empty; }
        }

        private void runComplier(object sender, RoutedEventArgs e)
        {
            // Compliered works as a busy flag: it is false while a check or run is in progress, so
            // a second click is ignored.
            if (PythonEditWindowViewModel.Compliered)
            {
                try
                {
                    RunScript();
                }
                catch { }
            }
        }

        /// <summary>
        /// Clears Compliered for the whole run and restores it in finally, even on failure. An
        /// empty result shows success and closes the Error tab. A non-empty result shows the error
        /// and expands the panel.
        /// </summary>
        private async Task RunScript()
        {
            CheckResult.Text = "正在运行...";
            PythonEditWindowViewModel.Compliered = false;
            try
            {
                // WaitAsync only stops waiting after five seconds; it does not stop the compile,
                // which keeps running on its task.
                string error = await GetComplierResult().WaitAsync(new TimeSpan(0, 0, 5));
                if (string.IsNullOrEmpty(error))
                {
                    ShowError(null, false);
                    CheckResult.Text = "运行成功";
                }
                else
                {
                    ShowError(new List<string> { error }, true);
                    CheckResult.Text = "运行失败";
                }
            }
            catch (Exception)
            {
                // Every exception lands here, not only the timeout, so any failure shows the
                // timeout text.
                CheckResult.Text = "运行超时";
            }
            finally
            {
                PythonEditWindowViewModel.Compliered = true;
            }
        }
        /// <summary>
        /// Runs the editor's compile on the thread pool so the UI stays responsive. An empty or
        /// null string means success.
        /// </summary>
        private Task<string> GetComplierResult()
        {
            return Task.Run(() =>
            {
                return this.textEditor.Complier();
            });

        }

        /// <summary>
        /// The null checks allow this to run in a window built with the parameterless constructor.
        /// On success the panel keeps its current expanded state; on error it is forced open.
        /// </summary>
        private void Complier()
        {
            if (PythonEditWindowViewModel != null) PythonEditWindowViewModel.Compliered = false;
            string error = textEditor.SyntaxCheck();
            if (string.IsNullOrEmpty(error))
            {
                ShowError(null, ComExpander.IsExpanded);
                CheckResult.Text = "编译成功";
            }
            else
            {
                ShowError(new List<string> { error }, true);
                CheckResult.Text = "编译失败";
            }
            if (PythonEditWindowViewModel != null) PythonEditWindowViewModel.Compliered = true;
        }

        /// <summary>
        /// Collapses the bottom panel and returns keyboard focus to the editor.
        /// </summary>
        private void InfoTabControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ComExpander.IsExpanded = false;
            textEditor.Focus();
        }

        private void ExecuteSerach(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens modally with this window as its owner, so editing is blocked until the dialog
            // closes.
            FindReplaceDialog dlg = new FindReplaceDialog(textEditor);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void CanExecuteSerach(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Replaces the selection if there is one, otherwise inserts at the caret, then puts the
        /// caret after the new text. Example: selection start 10, length 4, symbol "abc":
        /// characters 10–13 become "abc" and the caret moves to 13. Empty or null symbols are
        /// ignored.
        /// </summary>
        private void InsertString(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            //原文档光标所在位置
            int currentIndex = textEditor.SelectionStart;
            //选中长度
            int currentLength = textEditor.SelectionLength;
            if (currentLength == 0)
            {
                textEditor.TextArea.Document.Insert(currentIndex, symbol);
            }
            else
            {
                textEditor.TextArea.Document.Replace(currentIndex, currentLength, symbol);
            }
            int curor = currentIndex + symbol.Length;
            textEditor.Select(curor, 0);
            textEditor.Focus();
        }

        private void Yes(object sender, RoutedEventArgs e)
        {
            // A failing check does not block saving; the user is asked whether to save anyway.
            string error = textEditor.SyntaxCheck();
            if (!string.IsNullOrEmpty(error))
            {
                // Only the last line of the error is shown. For example, "File x\r\nSyntaxError:
                // y\r\n" has its trailing newline trimmed, is split on CRLF, and yields
                // "SyntaxError: y".
                error = error.TrimEnd('\r', '\n').Split(new string[] { "\r\n" }, StringSplitOptions.None).Last();
                if (!ScadaWorkbenchManager.AskQuestion(string.Format("脚本错误：{0}{0}{1}{0}{0}是否继续保存？", Environment.NewLine, error), null))
                {
                    // Declining keeps the window open with IsSave unchanged.
                    e.Handled = true;
                    return;
                }
            }
            IsSave = true;
            this.Close();
        }

        private void No(object sender, RoutedEventArgs e)
        {
            IsSave = false;
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the side panel. Hiding uses Hidden for the panel's controls, which keeps
            // their layout space, and Collapsed for the hide button. Showing makes the delete
            // button visible even when the search box is empty.
            if (ShowButton.Visibility != Visibility.Visible && HideButton.Visibility == Visibility.Visible)
            {
                TreeViews.Visibility = Visibility.Hidden;
                TextBox.Visibility = Visibility.Hidden;
                FilterButtons.Visibility = Visibility.Hidden;
                SearchButton.Visibility = Visibility.Hidden;
                HideButton.Visibility = Visibility.Collapsed;
                ShowButton.Visibility = Visibility.Visible;
                DeleteButton.Visibility = Visibility.Hidden;
                return;
            }
            TreeViews.Visibility = Visibility.Visible;
            TextBox.Visibility = Visibility.Visible;
            FilterButtons.Visibility = Visibility.Visible;
            SearchButton.Visibility = Visibility.Visible;
            HideButton.Visibility = Visibility.Visible;
            DeleteButton.Visibility = Visibility.Visible;
            ShowButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hovering a group node shows its tooltip in the Help tab and opens the bottom panel.
        /// Other node types are ignored.
        /// </summary>
        private void TreeViewItemMouseEnter(object obj)
        {
            if (obj is ScriptObjectGroup)
            {
                ScriptObjectGroup objectGroup = obj as ScriptObjectGroup;
                ShowHelpInfo(new List<string>() { objectGroup.ToolTip });
            }
        }

        /// <summary>
        /// Keyed by tab type so ShowError and ShowHelpInfo can reach their tab and view directly.
        /// Both constructors fill it, which those methods rely on.
        /// </summary>
        private Dictionary<BottomControlType, BottomControlInfo> _bottomControlDics { get; set; }
        private void InitBottomControl()
        {
            _bottomControlDics = new Dictionary<BottomControlType, BottomControlInfo>();
            _bottomControlDics.Add(BottomControlType.Error, new BottomControlInfo(BottomControlType.Error));
            _bottomControlDics.Add(BottomControlType.Help, new BottomControlInfo(BottomControlType.Help));
            foreach (KeyValuePair<BottomControlType, BottomControlInfo> dic in _bottomControlDics)
            {
                InfoTabControl.Items.Add(dic.Value.TabItem);
            }
        }
        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="infos"></param>
        private void ShowError(List<string> infos, bool isExpanded)
        {
            // Selects the Error tab before filling it. A null list is passed on success to clear
            // the tab.
            _bottomControlDics[BottomControlType.Error].TabItem.IsSelected = true;
            _bottomControlDics[BottomControlType.Error].BottomView.ShowInfo(infos);
            ComExpander.IsExpanded = isExpanded;
        }

        private void ShowHelpInfo(List<string> infos)
        {
            _bottomControlDics[BottomControlType.Help].TabItem.IsSelected = true;
            _bottomControlDics[BottomControlType.Help].BottomView.ShowInfo(infos);
            this.ComExpander.IsExpanded = true;
        }

        /// <summary>
        /// Enter is marked handled so the key goes no further. It starts a filter like Search does,
        /// but without Search's checks for an unchanged or placeholder search text.
        /// </summary>
        private void TextEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                (TreeViews.Items[0] as TabItem).Content = null;
                PythonEditWindowViewModel?.ButtonClickFilter();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Skipped for a window built with the parameterless constructor. The timer is stopped
            // with Change(Infinite, Infinite) before Dispose so it does not fire while being torn
            // down.
            if (this.PythonEditWindowViewModel != null)
            {
                this.PythonEditWindowViewModel.ContentEmpty -= PythonEditWindowViewModel_ContentEmpty;
                this.PythonEditWindowViewModel.FilterTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                this.PythonEditWindowViewModel.FilterTimer?.Dispose();
                this.PythonEditWindowViewModel.FilterTimer = null;
                this.PythonEditWindowViewModel.FilterTask = null;
                PythonEditWindowViewModel.Dispose();
            }
            // Disposes the shared ScriptObjectManager instance that supplied the tree data.
            ScriptObjectManager.GetInstance().Dispose();
            _objectTreeView = null;
            _treeViewModel = null;
            this.textEditor.Close();
            foreach (BottomControlInfo contorl in _bottomControlDics.Values)
            {
                contorl.BottomView.Close();
            }
            _bottomControlDics.Clear();
        }

        private void EmptyString(object sender, RoutedEventArgs e)
        {
            this.PythonEditWindowViewModel.SearchName = string.Empty;
        }

        #region 搜索
        /// <summary>
        /// The clear button is shown only when the box holds real text, not when it is empty or
        /// shows the placeholder.
        /// </summary>
        private void TextChange(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(TextBox.Text) || TextBox.Text == DefaultText)
                DeleteButton.Visibility = Visibility.Hidden;
            else
                DeleteButton.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 输入框得到焦点
        /// </summary>
        private void TextBoxGetFocus(object sender, RoutedEventArgs e)
        {
            // Removes the placeholder as soon as the box gets focus, so typing does not append to
            // it.
            TextBox.Focus();
            if (TextBox.Text == DefaultText)
            {
                TextBox.Text = "";
            }
        }
        /// <summary>
        /// 搜索树形菜单节点
        /// </summary>
        private void Search(object sender, RoutedEventArgs e)
        {
            // Skips the filter when the search text matches the last filtered text or is still the
            // placeholder. That avoids rebuilding the tree for the same query.
            if (PythonEditWindowViewModel.FilerCacheString == PythonEditWindowViewModel.SearchName
                || DefaultText == PythonEditWindowViewModel.SearchName)
                return;
            /*此句目的:排除后续搜索的高亮显示占据Pattent模式的IsSelected属性,导致下次再打开Pattent时不能正确选中*/
            (TreeViews.Items[0] as TabItem).Content = null;
            PythonEditWindowViewModel?.ButtonClickFilter();
        }
        #endregion
        /// <summary>
        /// Loads the tree data on a new thread because GetScriptTree may be slow. The control is
        /// built and added inside Dispatcher.Invoke because WPF controls must be created and
        /// attached on the UI thread. The tab it adds at index 0 is what ContentEmpty, Search and
        /// the Enter handler later rely on.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            CustomTreeView objectTreeView = null;
            new Thread(() =>
            {
                
                //获取对象树节点数据对象
                _treeViewModel = ScriptObjectManager.GetInstance().GetScriptTree();
                this.Dispatcher.Invoke(() =>
                {
                    //树形菜单
                    objectTreeView = new CustomTreeView(null, false, false) { Name = "对象树" };
                    List<UserControl> lists = new List<UserControl>();
                    objectTreeView?.SetDataContext(_treeViewModel);
                    lists.Add(objectTreeView);
                    // The view model receives the same list, so its filtering works on the same
                    // tree control.
                    PythonEditWindowViewModel.TreeViews = lists;
                    TreeViews.Items.Clear();
                    foreach (var control in lists)
                    {
                        var userControl = control as CustomTreeView;
                        if (userControl != null)
                        {
                            //树形菜单事件
                            userControl.DoubleClick += DoubleClick;
                            userControl.TreeViewItemMouseEnterHandler += TreeViewItemMouseEnter;
                            userControl.TreeView.BorderThickness = new Thickness(0);
                            TabItem item = new TabItem { Content = control, Header = control.Name ,BorderThickness=new Thickness(0)};
                            item.IsSelected = true;
                            TreeViews.Items.Add(item);
                            _objectTreeView = userControl;
                        }
                    }
                });
            }).Start();

        }

        /// <summary>
        /// Does nothing without a selection. The tree is unbound while the whole subtree is
        /// expanded or folded, then bound again so the view picks up the new state. The selected
        /// node decides the direction: an expanded node folds, a collapsed one expands.
        /// </summary>
        private void Btn_ExtendedAndFoldSelectNode_Click(object sender, RoutedEventArgs e)
        {
            if (_objectTreeView?.TreeView?.SelectedItem == null)
            {
                return;
            }
            ScriptObjectGroup objectGroup = _objectTreeView?.TreeView?.SelectedItem as ScriptObjectGroup;
            _objectTreeView.DataContext = null;
            if (objectGroup.IsExpanded)
            {
                objectGroup.ExecuteFoldCurrentAndChildNode();
            }
            else
            {
                objectGroup.ExecuteExpandCurrentAndChildNode();
            }
            _objectTreeView.SetDataContext(_treeViewModel);
        }
    }

    /// <summary>
    /// Pairs one bottom panel type with its view, display name and ready-built tab, so the window
    /// only adds the tab and calls ShowInfo.
    /// </summary>
    public class BottomControlInfo
    {
        public BottomControlType ControlType { get; private set; }

        public IBottomView BottomView { get; private set; }
        public string DisplayName { get; private set; }

        public TabItem TabItem { get; private set; }

        /// <summary>
        /// Error gets an ErrorInfosView and Help gets a HelpInfo. Any other value leaves BottomView
        /// and DisplayName null, and the tab is still created around them.
        /// </summary>
        public BottomControlInfo(BottomControlType bottomControlType)
        {
            ControlType = bottomControlType;
            switch (bottomControlType)
            {
                case BottomControlType.Error:
                    BottomView = new ErrorInfosView();
                    DisplayName = "错误";
                    break;
                case BottomControlType.Help:
                    BottomView = new HelpInfo();
                    DisplayName = "帮助";
                    break;
            }
            TabItem = new TabItem { Header = DisplayName, Content = BottomView };
        }
    }
}
