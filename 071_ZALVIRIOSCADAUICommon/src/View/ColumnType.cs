/*
 * Lists the kinds of DataGrid column. Ten base members take implicit values 0 to 9 in order, and
 * many aliases are fixed to one of them. An alias is only another name for the same number, so a
 * switch can have cases for the ten base values only, parsing an alias name gives the base value,
 * and code cannot tell which name was used. Inserting a base member before DataGridColDateTime
 * would shift the numbers of the members after it, while aliases follow their targets by name.
 */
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

        // 同义名称
        /// <summary>
        /// 只读文本（同DataGridColTextBlock）
        /// </summary>
        TextBlock = DataGridColTextBlock,
        /// <summary>
        /// TxtOrLabel, NoEdit, NoEditText, Normal and Led all equal DataGridColTextBlock (0).
        /// </summary>
        TxtOrLabel = DataGridColTextBlock,
        NoEdit = DataGridColTextBlock,
        NoEditText = DataGridColTextBlock,
        Normal = DataGridColTextBlock,
        Led = DataGridColTextBlock,
        /// <summary>
        /// 可编辑文本（同DataGridColTextBox）
        /// </summary>
        Text = DataGridColTextBox,
        String = DataGridColTextBox,
        StringCol = DataGridColTextBox,
        TextCol = DataGridColTextBox,
        TextColumn = DataGridColTextBox,
        TextBox = DataGridColTextBox,
        文本框 = DataGridColTextBox,
        EditText = DataGridColTextBox,
        InputTextBox = DataGridColTextBox,
        TextEditable = DataGridColTextBox,
        TextLineEdit = DataGridColTextBox,
        MultiLine = DataGridColTextBox,
        BigTextBox = DataGridColTextBox,
        /// <summary>
        /// NumericUpDown equals DataGridColTextBox (1), not DataGridColNumberUpDown (2), which has
        /// no alias; MultiLine and BigTextBox likewise give 1.
        /// </summary>
        NumericUpDown = DataGridColTextBox,
        /// <summary>
        /// 下拉列表（同DataGridColComboBox）
        /// </summary>
        ComboBox = DataGridColComboBox,
        下拉框 = DataGridColComboBox,
        ComboBoxCol = DataGridColComboBox,
        ComboBoxColumn = DataGridColComboBox,
        /// <summary>
        /// ComboBoxWithDic is the non-editable ComboBox value 3.
        /// </summary>
        ComboBoxWithDic = DataGridColComboBox,
        /// <summary>
        /// 可编辑下拉列表（同DataGridColComboBoxEditable）
        /// </summary>
        EditableComboBox = DataGridColComboBoxEditable,
        /// <summary>
        /// TagEditable equals 4, while Tag below equals DataGridColTextDialog (5).
        /// </summary>
        TagEditable = DataGridColComboBoxEditable,
        /// <summary>
        /// 文本加查找/删除按钮（同DataGridColTextDialog）
        /// </summary>
        TextDialog = DataGridColTextDialog,
        TextDialogColumn = DataGridColTextDialog,
        TxtButton = DataGridColTextDialog,
        ButtonTextDialog = DataGridColTextDialog,
        ChooseTextBox = DataGridColTextDialog,
        ChooseColumn = DataGridColTextDialog,
        ChooseAddButton = DataGridColTextDialog,
        ChooseDeleteButton = DataGridColTextDialog,
        TextChooseButton = DataGridColTextDialog,
        TextLineChooseAndDelete = DataGridColTextDialog,
        关联变量带删 = DataGridColTextDialog,
        StringWithDialog = DataGridColTextDialog,
        ButtonAddDialog = DataGridColTextDialog,
        Reference = DataGridColTextDialog,
        /// <summary>
        /// ReferenceComboBox, ComboButton, ComboTextbox and MultiButtonComboEditColumn equal
        /// DataGridColTextDialog (5), not either ComboBox value.
        /// </summary>
        ReferenceComboBox = DataGridColTextDialog,
        ComboButton = DataGridColTextDialog,
        ComboTextbox = DataGridColTextDialog,
        MultiButtonComboEditColumn = DataGridColTextDialog,
        SSelect = DataGridColTextDialog,
        Tag = DataGridColTextDialog,
        Other = DataGridColTextDialog,
        UserGroup = DataGridColTextDialog,
        PermissionCol = DataGridColTextDialog,
        /// <summary>
        /// 复选框（同DataGridColCheckBox）
        /// </summary>
        CheckBox = DataGridColCheckBox,
        /// <summary>
        /// 复选框 and Check equal DataGridColCheckBox (6).
        /// </summary>
        复选框 = DataGridColCheckBox,
        Check = DataGridColCheckBox,
        /// <summary>
        /// 按钮（同DataGridColButton）
        /// </summary>
        Button = DataGridColButton,
        BUTTON = DataGridColButton,
        ButtonCol = DataGridColButton,
        /// <summary>
        /// Command equals DataGridColButton (7).
        /// </summary>
        Command = DataGridColButton,
        /// <summary>
        /// 密码框（同DataGridColPasswordBox）
        /// </summary>
        Password = DataGridColPasswordBox,
        /// <summary>
        /// PasswordCol equals DataGridColPasswordBox (8); Time below equals DataGridColDateTime
        /// (9), the last base value.
        /// </summary>
        PasswordCol = DataGridColPasswordBox,
        /// <summary>
        /// 时间框（同DataGridColDateTime）
        /// </summary>
        Time = DataGridColDateTime,
    }
}
