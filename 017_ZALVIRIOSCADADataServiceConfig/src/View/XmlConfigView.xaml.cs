/*
 * Hosts a plain text editor for an XML message template and connects it to an XmlFormatViewModel,
 * which also serves as the symbol source for inserts. The insert methods splice text at the caret
 * of EditArea through StringHelp, and Init loads the stored template the same way. Check validates
 * the text as XML, and Save pushes the text into the view model and reads back the saved model.
 */
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.ScriptConfig;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// XmlConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class XmlConfigView : UserControl, IFormatView
    {
        public IFormat Model { get; set; }

        public FormatType FormatType { get; set; } = FormatType.Xml;

        public ISymbolViewModel SymbolViewModel { get; set; }

        public XmlFormatViewModel ViewModel { get; set; }

        public XmlConfigView(XmlFormatViewModel viewModel)
        {
            this.InitializeComponent();
            ViewModel = viewModel;
            // The same view model also fills SymbolViewModel, so code that only holds the
            // IFormatView interface sees the XML symbols.
            SymbolViewModel = ViewModel;
            DataContext = ViewModel;
        }

        public bool Save()
        {
            // The editor text is copied into Format first so SaveModel sees the current edit;
            // Model is then read back as the saved IFormat.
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
            if (string.IsNullOrEmpty(propertyName))
                propertyName = "Value";
            // Wraps path and property in the variable symbol, separated by the key-value symbol;
            // an empty property name falls back to "Value". For instance, if the symbols were "#"
            // and ":", path A.B with no property would give #A.B:Value#.
            StringHelp.InsertString(ViewModel.VariableSymbol + path + ViewModel.KeyValueSymbol + propertyName + ViewModel.VariableSymbol, EditArea);
        }

        public void Init()
        {
            StringHelp.InsertString(ViewModel.Format, EditArea);
        }

        public void UpdateString(string oldString, string newString)
        {
            EditArea.Text = StringHelp.UpdateString(oldString, newString, EditArea.Text);
            // After the whole text is replaced, the caret moves to the end and the editor takes
            // focus.
            EditArea.Select(EditArea.Text.Length, 0);
            EditArea.Focus();
        }

        /// <summary>
        /// 检查该视图是否可以保存！
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // Empty text passes, so an unset template never blocks saving; otherwise the text
            // counts as valid only if FormatXml returns a non-empty result without throwing.
            if (string.IsNullOrEmpty(EditArea.Text))
                return true;

            try
            {
                return !string.IsNullOrEmpty(DataService.CommonAnalysis.CommonAnalysis.FormatXml(EditArea.Text));
            }
            catch
            {
                return false;
            }
        }
    }
}
