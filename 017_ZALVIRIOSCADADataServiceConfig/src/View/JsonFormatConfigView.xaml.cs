/*
 * Edits a JSON format template in EditArea for FormatConfig, using the view model as its symbol
 * source. Insert helpers wrap names in the variable symbol. Check quotes bare variables so the
 * text can parse as JSON, and Save writes the text back into the model.
 */
using ICSharpCode.AvalonEdit.Document;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.CommonAnalysis;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System;
using ZALVIRIO.SCADA.UICore;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// JsonFormatConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class JsonFormatConfigView : UserControl, IFormatView
    {
        public JsonFormatViewModel ViewModel { get; set; }
        public JsonFormatConfigView(JsonFormatViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            // The view model also serves as the symbol source that FormatConfig reads and
            // replaces.
            SymbolViewModel = ViewModel;
            DataContext = ViewModel;
        }
        public FormatType FormatType { get; set; }
        public IFormat Model { get; set; }
        public ISymbolViewModel SymbolViewModel { get; set; }
        public bool Save()
        {
            // The text is written into the view model before SaveModel, so the saved model holds
            // the current text.
            ViewModel.Format = EditArea.Text;
            ViewModel.SaveModel();
            Model = ViewModel.Model as IFormat;
            return true;
        }
        public void InsertSymbol(string str)
        {
            StringHelp.InsertString(str, EditArea);
        }
        public void InsertProperty(string str)
        {
            StringHelp.InsertString(ViewModel.VariableSymbol + str + ViewModel.VariableSymbol, EditArea);
        }
        public void InsertTagPath(string path, string propertyName)
        {
            if(string.IsNullOrEmpty(propertyName))
            {
                propertyName = "Value";
            }
            // With "#" as the variable symbol and "|" as the key-value symbol, path "Dev.Tag"
            // inserts "#Dev.Tag|Value#".
            StringHelp.InsertString(ViewModel.VariableSymbol + path + ViewModel.KeyValueSymbol + propertyName + ViewModel.VariableSymbol, EditArea);
        }
        public void Init()
        {
            // 只有在第一次打开时添加默认格式
            if(!string.IsNullOrEmpty(EditArea.Text))
            {
                return;
            }
            StringHelp.InsertString(ViewModel.Format, EditArea);
        }
        public void UpdateString(string oldString, string newString)
        {
            // The caret moves to the end because the text is replaced as a whole.
            EditArea.Text = StringHelp.UpdateString(oldString, newString, EditArea.Text);
            EditArea.Select(EditArea.Text.Length, 0);
            EditArea.Focus();
        }
        public bool Check()
        {
            #region 检查格式
            // An empty template passes the check.
            if(string.IsNullOrEmpty(EditArea.Text))
            {
                return true;
            }
            try
            {
                var editAreaText = EditArea.Text;
                var symbol = Convert.ToChar(ViewModel.VariableSymbol);
                // The lookarounds match the text between each pair of neighbouring symbols. In
                // {"a":#X#,"b":#Y#} they match "X", ,"b": and "Y".
                var symbol1 = symbol == '$' ? @"(?<=\$).*?(?=\$)" : string.Format(@"(?<={0}).*?(?={1})", symbol, symbol);
                var matches = Regex.Matches(editAreaText, symbol1);//给每个变量两边加上双引号变为json可接受的标准格式
                foreach (Match item in matches)
                {
                    // Segments holding separators, such as ,"b": between two variables, are
                    // skipped, and so are variables that are already quoted.
                    if(item.Value.Contains(",")
                        || item.Value.Contains(":")
                        || item.Value == "#"
                        || item.Value.Contains(";")
                        || item.Value.Contains("/")
                        || editAreaText.Contains("\"" + symbol + item.Value + symbol + "\""))
                    {
                        continue;
                    }
                    // Each bare #X# becomes "#X#", so the JSON parser sees a string value.
                    editAreaText = editAreaText.Replace(symbol + item.Value + symbol, "\"" + symbol + item.Value + symbol + "\"");
                }
                // The template is valid when FormatJson returns a non-empty result for the quoted
                // text.
                return !string.IsNullOrEmpty(CommonAnalysis.FormatJson(editAreaText));
            }
            catch
            {
                // Exceptions from a symbol that is not exactly one character, or from parsing,
                // count as an invalid format.
                return false;
            }
            #endregion
        }
    }
}
