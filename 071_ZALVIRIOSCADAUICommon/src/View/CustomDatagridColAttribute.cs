/*
 * A property attribute that describes one data grid column: its type, header text, bound path,
 * order, size, visibility, and extra property paths for combo box, dialog, button and time
 * columns. The attribute only holds these values. ColType and FieldPath are second names for
 * ColumnType and DataSource, so either name reads and writes the same value. Unset options keep
 * their defaults: Order -1, Visible, an editable dialog text, and null strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 标记在行模型的属性上，CustomDataGridView.CreateCol 据此生成表格列
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomDatagridColAttribute : Attribute
    {
        /// <summary>
        /// For use with named arguments only: ColumnType keeps the enum's zero value, and ColHeader
        /// and DataSource stay null until they are set.
        /// </summary>
        public CustomDatagridColAttribute()
        {
        }

        /// <param name="colType">列类型</param>
        /// <param name="colHeader">列头</param>
        /// <param name="dataSource">单元格绑定的属性路径</param>
        public CustomDatagridColAttribute(ColumnType colType, string colHeader, string dataSource)
        {
            ColumnType = colType;
            ColHeader = colHeader;
            DataSource = dataSource;
        }

        /// <summary>
        /// 列类型
        /// </summary>
        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// 列类型（同ColumnType）
        /// </summary>
        public ColumnType ColType
        {
            // ColType has no storage of its own, so writing either name changes both, and the last
            // one written wins.
            get { return ColumnType; }
            set { ColumnType = value; }
        }

        /// <summary>
        /// 列头
        /// </summary>
        public string ColHeader { get; set; }

        /// <summary>
        /// 列头的语言资源键，设置后列头取该键的文本
        /// </summary>
        public string LanguageSourceKey { get; set; }

        /// <summary>
        /// 单元格绑定的属性路径
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// 单元格绑定的属性路径（同DataSource）
        /// </summary>
        public string FieldPath
        {
            // Like ColType, FieldPath forwards to DataSource, so a path set under one name is read
            // back under the other.
            get { return DataSource; }
            set { DataSource = value; }
        }

        /// <summary>
        /// 列序号，小于0时按属性顺序追加到最后
        /// </summary>
        public int Order { get; set; } = -1;

        public Visibility Visibility { get; set; } = Visibility.Visible;

        /// <summary>
        /// 列宽方式，Pixel时取Width
        /// </summary>
        public DataGridLengthUnitType WithType { get; set; }

        /// <summary>
        /// Width, MinWidth and MaxWidth are 0 unless they are set as named arguments.
        /// </summary>
        public double Width { get; set; }

        public double MinWidth { get; set; }

        public double MaxWidth { get; set; }

        /// <summary>
        /// 数值列（右对齐）
        /// </summary>
        public bool isNumberCol { get; set; }

        public string ToolTipSource { get; set; }

        public string IsEnableSource { get; set; }

        public string IsReadOnlySource { get; set; }

        /// <summary>
        /// 下拉列表的数据源属性
        /// </summary>
        public string ComboBoxItemSource { get; set; }

        /// <summary>
        /// 下拉列表显示文本的属性
        /// </summary>
        public string ComboBoxTxtDataSource { get; set; }

        /// <summary>
        /// 对话框列查找按钮的命令属性
        /// </summary>
        public string ChooseButtonCommand { get; set; }

        /// <summary>
        /// 对话框列删除按钮的命令属性
        /// </summary>
        public string DeleteButtonCommand { get; set; }

        /// <summary>
        /// 对话框列的文本是否可编辑
        /// </summary>
        public bool DataGridColTextDialogEditable { get; set; } = true;

        /// <summary>
        /// 对话框列是否隐藏删除按钮
        /// </summary>
        public bool HideDeleteButton { get; set; }

        /// <summary>
        /// 按钮列的命令属性
        /// </summary>
        public string ButtonCommandSource { get; set; }

        /// <summary>
        /// 时间列的显示格式
        /// </summary>
        public string DataTimeFormate { get; set; }
    }
}
