/*
 * Builds a DataGrid template column whose cells each hold a centred CheckBox. IsChecked is bound
 * to the row property named by DataSource, and IsEnabled is optionally bound to the property named
 * by IsEnableSource. CreateColumn fills the inherited column after SetCommonParameters and returns
 * it. There is no editing template, so the box is toggled directly in the display template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 复选框
    /// </summary>
    public class DataGridColCheckBox : DataGridCustomColumn, IDataGridCustomColumn
    {
       
        /// <summary>
        /// 复选框
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bindingSource"></param>
        public DataGridColCheckBox(string header, string bindingSource)
            : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
        }

       
        public DataGridTemplateColumn CreateColumn()
        {
            // 公共参数设置
            SetCommonParameters(column);

            #region 单元格模板
            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory chkBox = new FrameworkElementFactory(typeof(CheckBox));
            Binding chkBd = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            chkBox.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            chkBox.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);

            // IsChecked binds two-way by default, so with the PropertyChanged trigger each click
            // is written back to the row at once.
            chkBox.SetBinding(ToggleButton.IsCheckedProperty, chkBd);

            // This is skipped when IsEnableSource is null or empty; TextBox.IsEnabledProperty is
            // the shared UIElement property, so it works on the CheckBox.
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                Binding isEnableBinding = new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                chkBox.SetBinding(TextBox.IsEnabledProperty, isEnableBinding);
            }

            cellTemplate.VisualTree = chkBox;
            column.CellTemplate = cellTemplate;
            #endregion

            return column;
        }
    }
}
