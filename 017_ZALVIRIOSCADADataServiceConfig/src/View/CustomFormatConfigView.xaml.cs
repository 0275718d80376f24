/*
 * Editor for a custom format string held in a text box. Symbols, property names and tag paths are
 * inserted at the caret, wrapped in the view model's variable and key-value markers. Save writes
 * the text back to the view model, persists it and then exposes the saved model. Tag renames in
 * the designer are applied to the text through UpdateString.
 */
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.View {
    /// <summary>
    ///     CustomFormatConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class CustomFormatConfigView : UserControl, IFormatView {
        public CustomFormatViewModel ViewModel { get; set; }

        public CustomFormatConfigView(CustomFormatViewModel viewModel) {
            InitializeComponent();
            ViewModel = viewModel;
            // The same view model serves as the symbol source for the host control.
            SymbolViewModel = ViewModel;
            DataContext = ViewModel;
            // The box starts with the stored format, so unsaved edits exist only in the text box
            // until Save.
            EditArea.Text = ViewModel.Format;
        }

        #region IFormatView接口

        public FormatType FormatType { get; set; } = FormatType.Custom;

        public IFormat Model { get; set; }

        public ISymbolViewModel SymbolViewModel { get; set; }

        public bool Save() {
            // The text must be copied before SaveModel, or the old format would be persisted.
            // Model is read afterwards so it reflects the saved state.
            ViewModel.Format = EditArea.Text;
            ViewModel.SaveModel();
            Model = ViewModel.Model as IFormat;
            return true;
        }

        #endregion

        #region 主控件提供的接口

        /// <summary>
        ///     插入符号,如{0}
        /// </summary>
        /// <param name="symbol"></param>
        public void InsertSymbol(string symbol) {
            StringHelp.InsertString(symbol, EditArea);
        }

        /// <summary>
        ///     插入属性，如：ConnectQuality
        /// </summary>
        public void InsertProperty(string str) {
            // The property name is enclosed by VariableSymbol on both sides.
            StringHelp.InsertString(ViewModel.VariableSymbol + str + ViewModel.VariableSymbol, EditArea);
        }

        /// <summary>
        ///     插入全路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="propertyName"></param>
        public void InsertTagPath(string path, string propertyName) {
            if (string.IsNullOrEmpty(propertyName))
                propertyName = "Value";
            // Inserted as VariableSymbol, path, KeyValueSymbol, property, VariableSymbol. Example:
            // path "Dev.Tag1" with no property gives the symbol, "Dev.Tag1", the key-value symbol,
            // "Value", then the symbol again.
            StringHelp.InsertString(
                ViewModel.VariableSymbol + path + ViewModel.KeyValueSymbol + propertyName + ViewModel.VariableSymbol,
                EditArea);
        }

        /// <summary>
        ///     初始化
        /// </summary>
        public void Init() {
            StringHelp.InitString(EditArea.Text, EditArea);
        }

        /// <summary>
        ///     如果在设计器中更改标签，那么需要更新Format字符串中对应的变量
        /// </summary>
        /// <param name="oldString"></param>
        /// <param name="newString"></param>
        public void UpdateString(string oldString, string newString) {
            EditArea.Text = StringHelp.UpdateString(oldString, newString, EditArea.Text);
            // After the replacement, the caret moves to the end and the box takes focus.
            EditArea.Select(EditArea.Text.Length, 0);
            EditArea.Focus();
        }

        #endregion

        public bool Check() {
            // No validation is done; the format is always accepted.
            return true;
        }
    }
}
