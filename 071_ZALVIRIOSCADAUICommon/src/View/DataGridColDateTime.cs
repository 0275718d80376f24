/*
 * Builds a DataGrid template column for date-time values. A left-aligned TextBlock shows the value
 * formatted by DataTimeFormate, and in edit mode the cell switches to an Xceed DateTimeUpDown
 * bound to the same row property. The constructor stores the header, the binding path and the
 * optional format. CreateColumn applies SetCommonParameters, attaches both templates to the
 * inherited column and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 日期时间
    /// </summary>
    public class DataGridColDateTime : DataGridCustomColumn, IDataGridCustomColumn
    {
        /// <summary>
        /// 日期的构造函数
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bindingSource"></param>
        /// <param name="stringFormate">显示的样式，如yyyyMMdd等</param>
        public DataGridColDateTime(string header, string bindingSource, string stringFormate = null)
            : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
            // A null format is allowed here, because CreateColumn falls back to a fixed pattern
            // whenever DataTimeFormate is null or empty.
            DataTimeFormate = stringFormate;
        }

        
        public DataGridTemplateColumn CreateColumn()
        {
            // 公共参数设置
            SetCommonParameters(column);

            #region 单元格模板

            //利用文字块创建单元格
            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory lblState = new FrameworkElementFactory(typeof(TextBlock));
            // TextBlock.Text binds one-way by default, so the format changes only what is shown,
            // never the stored row value.
            Binding colBdState = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                StringFormat = string.IsNullOrEmpty(DataTimeFormate) ? "yyyy - MM - dd HH:mm: ss" : DataTimeFormate
            };

            lblState.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            lblState.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            lblState.SetBinding(TextBlock.TextProperty, colBdState);
            cellTemplate.VisualTree = lblState;
            column.CellTemplate = cellTemplate;
            #endregion

            // The DataGrid swaps this template in for the TextBlock only while the cell is in edit
            // mode.
            DataTemplate cellEditingTemplate = new DataTemplate();

            //使用第三方提供的一个时间选择控件，引入Xceed.Wpf.Toolkit
            FrameworkElementFactory cellEditingTimePicker = new FrameworkElementFactory(typeof(Xceed.Wpf.Toolkit.DateTimeUpDown));
            cellEditingTimePicker.SetValue(Xceed.Wpf.Toolkit.DateTimeUpDown.FormatProperty, Xceed.Wpf.Toolkit.DateTimeFormat.ShortTime);
            cellEditingTimePicker.SetValue(Xceed.Wpf.Toolkit.DateTimePicker.TimePickerShowButtonSpinnerProperty, true);//显示下部调节希冀

            // The picker reads from the same row property as the TextBlock, with the same fallback
            // rule for the format.
            Binding cellEditingBinding = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                StringFormat = string.IsNullOrEmpty(DataTimeFormate) ? "yyyy - MM - dd HH:mm: ss" : DataTimeFormate
            };

            cellEditingTimePicker.SetBinding(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty, cellEditingBinding);

            cellEditingTemplate.VisualTree = cellEditingTimePicker;
            column.CellEditingTemplate = cellEditingTemplate;
            return column;
        }
    }
}
