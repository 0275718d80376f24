/*
 * Hosts a format editor that loads one IFormatView for the chosen format type and turns its edited
 * text into an IFormat result. The view model's three events drive the editor: choosing a view
 * name loads that editor from ViewsDictionary into EditGrid and refreshes the symbol list, and
 * choosing a symbol or property entry inserts text at the editor's caret. Commands insert a
 * browsed tag path or change the symbol set, and confirming checks the editor, saves it and copies
 * its symbols onto the model. StringHelp supplies the caret-aware insertion and symbol replacement
 * that the editors apply to a PythonEditControl.
 */
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// FormatConfig.xaml 的交互逻辑
    /// </summary>
    public partial class FormatConfig : UserControl
    {
        public static RoutedUICommand InsertCommand = new RoutedUICommand();
        public static RoutedUICommand EditCommand = new RoutedUICommand();
        public static RoutedUICommand HelpCommand = new RoutedUICommand();
        public FormatViewModel ViewModel { get; set; }
        /// <summary>
        /// Stays null until a confirm saves the editor; after that it holds the editor's saved
        /// model.
        /// </summary>
        public IFormat Result { get; set; }
        public FormatConfig(FormatViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = ViewModel;

            // Places an AutoView for the view model's NameOfView property into ViewsChangeCombox,
            // giving the user the control that picks the format view.
            UICommon.AutoUI.AutoView autoView = new UICommon.AutoUI.AutoView(ViewModel, 1, Orientation.Vertical, new string[] { "NameOfView" });
            ViewsChangeCombox.Children.Add(autoView);
            // Handlers are attached before NameOfView is set from the model's FormatType, so any
            // event that assignment raises already reaches them.
            ViewModel.ViewsChangeEvent += new EventHandler(ViewModel_ViewsChangeEvent);
            ViewModel.PropertyChangeEvent += new EventHandler(ViewModel_PropertyChangeEvent);
            ViewModel.SymbolChangeEvent += new EventHandler(ViewModel_SymbolChangeEvent);
            var format = ViewModel.Model as IFormat;
            if(format != null)
            {
                ViewModel.NameOfView = format.FormatType;
            }
        }
        /// <summary>
        /// The sender is a symbol-list entry: a label followed by the symbol. Nothing happens
        /// unless EditGrid holds an IFormatView.
        /// </summary>
        void ViewModel_SymbolChangeEvent(object sender, EventArgs e)
        {
            var str = sender as string;
            var view = EditGrid.Children[0] as IFormatView;
            if(view != null)
            {
                if(!string.IsNullOrEmpty(str))
                {
                    // Only the last character is inserted; an entry ending in "#" inserts just
                    // "#".
                    view.InsertSymbol(str.Substring(str.Length - 1, 1));
                }
                var listBox = DropButton.Content as ListBox;
                if(listBox == null)
                {
                    return;
                }
                // Clears the list selection after each insert; if DropButton holds no ListBox, the
                // method stops before this.
                listBox.SelectedItem = null;
            }
        }
        /// <summary>
        /// Inserts the whole property name; the editor decides how to wrap it (the JSON editor puts
        /// the variable symbol on both sides).
        /// </summary>
        void ViewModel_PropertyChangeEvent(object sender, EventArgs e)
        {
            var str = sender as string;
            var view = EditGrid.Children[0] as IFormatView;
            if(view != null)
            {
                if(!string.IsNullOrEmpty(str))
                {
                    view.InsertProperty(str);
                }
                var listBox = DropButton.Content as ListBox;
                if(listBox == null)
                {
                    return;
                }
                listBox.SelectedItem = null;
            }
        }
        /// <summary>
        /// The sender is the view name. A null name or one missing from ViewsDictionary leaves the
        /// current editor in place.
        /// </summary>
        void ViewModel_ViewsChangeEvent(object sender, EventArgs e)
        {
            var str = sender as string;
            if(str == null)
            {
                return;
            }
            if(!ViewModel.ViewsDictionary.ContainsKey(str))
            {
                return;
            }
            var uiController = ViewModel.ViewsDictionary[str] as UserControl;
            // The grid is cleared before the new editor is added, so Children[0] is always the
            // editor that is showing.
            EditGrid.Children.Clear();
            if(uiController != null)
            {
                EditGrid.Children.Add(uiController);
            }
            var view = EditGrid.Children[0] as IFormatView;
            if(view == null)
            {
                return;
            }
            // The symbol list is rebuilt from the new editor before Init fills in its default
            // text.
            UpdateSymbol(view);
            view.Init();
        }

        /// <summary>
        /// On confirm the editor must pass Check, or the user must agree to save an invalid format;
        /// either way the same save steps run.
        /// </summary>
        private void Button_Click_Comfirm(object sender, RoutedEventArgs e)
        {
            var uiController = EditGrid.Children[0] as IFormatView;
            if(uiController == null)
            {
                return;
            }
            if(uiController.Check())
            {
                uiController.Save();
                // The local uiController still holds the editor, so clearing the cached views does
                // not affect the save steps that follow.
                ViewModel.ViewsDictionary.Clear();

                // Convert.ToChar needs a one-character string; the split symbol is optional and is
                // copied only when set, while the variable and key-value symbols are always
                // copied.
                uiController.Model.VariableSymbol = Convert.ToChar(uiController.SymbolViewModel.VariableSymbol);
                if(!string.IsNullOrEmpty(uiController.SymbolViewModel.MessageSplitSymbol))
                {
                    uiController.Model.MessageSplitSymbol = Convert.ToChar(uiController.SymbolViewModel.MessageSplitSymbol);
                }
                uiController.Model.KeyValueSymbol = Convert.ToChar(uiController.SymbolViewModel.KeyValueSymbol);

                Result = uiController.Model;
            }
            else
            {
                // Marked handled while the question is open, so handlers further up the route see
                // the click only if the user agrees and it is set back to false.
                e.Handled = true;
                if(ScadaWindowManager.AskQuestion("当前格式不合法,是否继续保存?"))
                {
                    uiController.Save();
                    ViewModel.ViewsDictionary.Clear();
                    
                    uiController.Model.VariableSymbol = Convert.ToChar(uiController.SymbolViewModel.VariableSymbol);
                    if (!string.IsNullOrEmpty(uiController.SymbolViewModel.MessageSplitSymbol))
                    {
                        uiController.Model.MessageSplitSymbol = Convert.ToChar(uiController.SymbolViewModel.MessageSplitSymbol);
                    }
                    uiController.Model.KeyValueSymbol = Convert.ToChar(uiController.SymbolViewModel.KeyValueSymbol);
                    Result = uiController.Model;
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// Describes a centred, fixed-size 800×600 window whose content is this control.
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting setting = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "格式编辑",
                Height = 600,
                Width = 800,
                Content = this
            };
            return setting;
        }
        /// <summary>
        /// Reports every command routed here as executable.
        /// </summary>
        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void ExecuteInsert(object sender, ExecutedRoutedEventArgs e)
        {
            // Browses structure and service modules for a tag path; an empty result inserts
            // nothing.
            var path = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType> { ModuleType.Structure, ModuleType.Service }, string.Empty, null, ValueEnum.TagPath);
            if(string.IsNullOrEmpty(path))
            {
                return;
            }
            var uiController = EditGrid.Children[0] as IFormatView;
            if(uiController != null)
            {
                // The tag is inserted with the property "Value".
                uiController.InsertTagPath(path, "Value");
            }
        }
        /// <summary>
        /// Symbols are edited on a copy, so cancelling the dialog leaves the editor unchanged.
        /// </summary>
        private void ExecuteEditSymbol(object sender, ExecutedRoutedEventArgs e)
        {
            var uiController = EditGrid.Children[0] as IFormatView;
            if(uiController != null)
            {
                var originModel = new SymbolViewModel(uiController.SymbolViewModel);
                var configView = new SymbolEdit(originModel);
                // The old values are kept so that, after the dialog, every old symbol in the text
                // can be swapped for its new one.
                var oldVariableSymbol = originModel.VariableSymbol;
                var oldMessageSplitSymbol = originModel.MessageSplitSymbol;
                var oldKeyValueSymbol = originModel.KeyValueSymbol;
                var result = ScadaWindowManager.ShowWindow(configView.CreateWindowSetting());
                // ShowWindow returns a nullable bool, and Value is read directly.
                if (result.Value)
                {
                    uiController.SymbolViewModel = originModel.Source;
                    UpdateSymbol(uiController);
                    // Changing the variable symbol from "#" to "$" turns "#Tag#" in the editor
                    // into "$Tag$".
                    uiController.UpdateString(oldVariableSymbol, originModel.VariableSymbol);
                    uiController.UpdateString(oldMessageSplitSymbol, originModel.MessageSplitSymbol);
                    uiController.UpdateString(oldKeyValueSymbol, originModel.KeyValueSymbol);
                }
            }
        }
        /// <summary>
        /// Rebuilds the symbol list as label-plus-symbol entries; ViewModel_SymbolChangeEvent later
        /// takes the last character back off the chosen entry.
        /// </summary>
        private void UpdateSymbol(IFormatView iView)
        {
            if (iView != null)
            {
                ObservableCollection<string> list = new ObservableCollection<string>
                {
                    "插入变量标识符" + iView.SymbolViewModel.VariableSymbol,
                    "插入键值对标识符" + iView.SymbolViewModel.KeyValueSymbol
                };
                // The split entry is listed only when a split symbol is set.
                if(!string.IsNullOrEmpty(iView.SymbolViewModel.MessageSplitSymbol))
                {
                    list.Add("插入分割标识符" + iView.SymbolViewModel.MessageSplitSymbol);
                }
                
                ViewModel.SymbolList = list;
            }
        }
        private void ExecuteHelp(object sender, ExecutedRoutedEventArgs e)
        {
            MessageBox.Show("还没想好要些什么。。。。。");
        }
    }
    public static class StringHelp
    {
        /// <summary>
        /// 获取symbol在str中的位置
        /// </summary>
        static List<int> GetCharIndex(string symbol, string str)
        {
            // Collects every position of the symbol's character; "#" in "a#b#" gives [1, 3].
            List<int> indexes = new List<int>();
            int index = 0;
            foreach (var item in str)
            {
                // The symbol must be exactly one character, or Convert.ToChar throws.
                if (item == Convert.ToChar(symbol))
                {
                    indexes.Add(index);
                }
                index++;
            }
            return indexes;
        }
        /// <summary>
        /// 替换字符串
        /// </summary>
        public static string UpdateString(string oldChar, string newChar, string initStr)
        {
            // The text comes back unchanged when it is empty, when the symbols are equal, or when
            // the old symbol is empty or absent.
            if(string.IsNullOrEmpty(initStr))
            {
                return initStr;
            }
            if(oldChar == newChar)
            {
                return initStr;
            }
            if(string.IsNullOrEmpty(oldChar) || !initStr.Contains(oldChar))
            {
                return initStr;
            }
            // "#" → "$$" in "a#b#" edits index 3, then 1: "a#b$$", then "a$$b$$". A null new
            // symbol deletes every occurrence.
            var indexes = GetCharIndex(oldChar, initStr);
            foreach (var index in Enumerable.Reverse(indexes))
            {
                // Indexes are found once, before any edits. They are applied from the end, so
                // positions still to be replaced never shift, whatever the replacement length.
                initStr = initStr.Remove(index, 1).Insert(index, newChar ?? string.Empty);
            }
            return initStr;
        }
        /// <summary>
        /// 插入字符串
        /// </summary>
        public static void InsertString(string str, ScriptConfig.PythonEditControl control)
        {
            if(string.IsNullOrEmpty(str))
            {
                return;
            }

            var insertIndex = control.SelectionStart;
            var selectLength = control.SelectionLength;
            // With no selection the text is inserted at the caret; otherwise the selection is
            // replaced.
            if(selectLength == 0)
            {
                control.Text = control.Text.Insert(insertIndex, str);
            }
            else
            {
                // Text "abcd" with selection start 1 and length 2, inserting "X", gives "aXd".
                string formatBeforeInsert = control.Text.Remove(insertIndex, selectLength);//先删除选择部分
                control.Text = formatBeforeInsert.Insert(insertIndex, str);
            }
            // The caret ends up after the inserted text, at 2 in the example above.
            int setPosition = insertIndex + str.Length;
            control.Select(setPosition, 0);
            control.Focus();
        }

        /// <summary>
        /// Replaces the whole text and puts the caret at the end; an empty or null string leaves
        /// the text unchanged.
        /// </summary>
        public static void InitString(string str, ScriptConfig.PythonEditControl control)
        {
            if(string.IsNullOrEmpty(str))
            {
                return;
            }
            control.Text = string.Empty;
            control.Text = str;
            control.Select(control.Text.Length, 0);
            control.Focus();
        }
    }
}
