/*
 * Edits the two conversion expressions of an IO tag, one from IO value to engineering value and
 * one back, each in its own editor loaded from ValuesChangeViewModel. The explicit
 * IValueChange.Save runs Complier, asks the user whether to go on if either editor reports a
 * syntax error, then copies both texts back and sets the tag's converter mode to ConverterModel,
 * which is Express unless changed. It then saves the model and closes both editors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    public partial class DataConvertExpressionView : IValueChange
    {
        public List<DataType> UnShowType { get; set; }

        public TitleEnum Title { get; set; } = TitleEnum.表达式;

        public IoDataConverterMode ConverterModel { get; set; } = IoDataConverterMode.Express;

        private ValuesChangeViewModel _viewModel;

        public DataConvertExpressionView(ValuesChangeViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;

            IOToEnEditor.Text = viewModel.IOTagToEngineerExpression;//IO变量转换为工程值表达式
            EnToIOEditor.Text = viewModel.EngineerToIOTagExpression;//工程值转换为IO变量表达式
        }

        public void Save()
        {
            //IO变量转换为工程值表达式
            _viewModel.IOTagToEngineerExpression = IOToEnEditor.Text;

            //工程值转换为IO变量表达式
            _viewModel.EngineerToIOTagExpression = EnToIOEditor.Text;
        }

        /// <summary>
        /// Returns an empty string when both editors pass. Otherwise it adds one block per failing
        /// editor: a header plus only the last CRLF-separated line of that editor's SyntaxCheck
        /// output, so "a\r\nb\r\n" gives "b".
        /// </summary>
        public string Complier()
        {
            var warning = string.Empty;
            //IO变量转换为工程值表达式
            var showEnErrorMessage = IOToEnEditor.SyntaxCheck();
            if (!string.IsNullOrEmpty(showEnErrorMessage))
            {
                showEnErrorMessage =
                    showEnErrorMessage.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None).Last();
                warning = $"IO变量转工程值表达式错误：{Environment.NewLine}{showEnErrorMessage}{Environment.NewLine}";
               
            }

            //工程值转换为IO变量表达式
            var showIOErrorMessage = EnToIOEditor.SyntaxCheck();
            if (!string.IsNullOrEmpty(showIOErrorMessage))
            {
                showIOErrorMessage =
                    showIOErrorMessage.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None).Last();
                var mes = $"工程值转IO变量表达式错误：{Environment.NewLine}{showIOErrorMessage}{Environment.NewLine}";
                warning += mes;
               
            }

            return warning;
        }

        public void Close()
        {
            IOToEnEditor.Close();
            EnToIOEditor.Close();
        }

        public void Init()
        {
        }

        bool IValueChange.Save()
        {
            var error = Complier();
            if (!string.IsNullOrEmpty(error))
            {
                // Only the last line of the combined warning reaches the prompt, so when both
                // editors fail the user sees just the engineering-to-IO message.
                error = error.TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None).Last();
                // If the user declines, nothing is copied or saved and the editors stay open.
                if (!ScadaWorkbenchManager.AskQuestion($"表达式错误：{Environment.NewLine}{Environment.NewLine}{error}{Environment.NewLine}{Environment.NewLine}是否继续保存？", null))
                    return false;
            }

            Save();
            // The mode is set after the texts are copied and before SaveModel, so both go out in
            // one save.
            _viewModel.IOTagViewModel.ConverterMode = ConverterModel;
            _viewModel.SaveModel();
            Close();
            return true;
        }
    }
}
