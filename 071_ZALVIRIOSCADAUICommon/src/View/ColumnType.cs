namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 列信息种类
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// TextBlock
        /// </summary>
        DataGridColTextBlock,
        /// <summary>
        /// TextBox
        /// </summary>
        DataGridColTextBox,
        /// <summary>
        /// NumberUpDown
        /// </summary>
        DataGridColNumberUpDown,
        /// <summary>
        /// ComboBox
        /// </summary>
        DataGridColComboBox,
        /// <summary>
        /// ComboBox编辑
        /// </summary>
        DataGridColComboBoxEditable,
        /// <summary>
        /// TextDialog
        /// </summary>
        DataGridColTextDialog,
        /// <summary>
        /// CheckBox
        /// </summary>
        DataGridColCheckBox,
        /// <summary>
        /// 按钮
        /// </summary>
        DataGridColButton,
        /// <summary>
        /// 密码框
        /// </summary>
        DataGridColPasswordBox,
        /// <summary>
        /// 时间框
        /// </summary>
        DataGridColDateTime,
    }
}
