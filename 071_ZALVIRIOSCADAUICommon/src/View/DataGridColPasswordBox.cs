/*
 * Builds a DataGrid template column whose cells hold a borderless, stretched PasswordBox linked to
 * the row property named by DataSource. PasswordBox.Password is not a dependency property, so the
 * value travels through the attached PasswordBoxHelper properties instead. AttachProperty is
 * switched on, and PasswordProperty carries a two-way binding through PasswordConvert.
 * CreateColumn applies SetCommonParameters to the inherited column first and returns it with this
 * single cell template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 密文框
    /// </summary>
    public class DataGridColPasswordBox : DataGridCustomColumn, IDataGridCustomColumn
    {
        /// <summary>
        /// 密文框
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bindingSource"></param>
        public DataGridColPasswordBox(string header, string bindingSource) 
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
            FrameworkElementFactory pbd = new FrameworkElementFactory(typeof(PasswordBox));
            // With LostFocus, the row's property is written only when the box loses focus, not on
            // every keystroke.
            Binding pbdBd = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                Mode = BindingMode.TwoWay,
                Converter = new PasswordConvert()
            };

            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                Binding isEnableBinding = new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                pbd.SetBinding(TextBox.IsEnabledProperty, isEnableBinding);
            }
            pbd.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            pbd.SetValue(Control.BorderThicknessProperty, new Thickness(0.0));
            pbd.SetValue(PasswordBoxHelper.AttachProperty, true);
            // The two-way binding targets the helper's attached property rather than any
            // PasswordBox member.
            pbd.SetBinding(PasswordBoxHelper.PasswordProperty, pbdBd);
            pbd.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            pbd.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
          
            cellTemplate.VisualTree = pbd;
            column.CellTemplate = cellTemplate;
            #endregion

            return column;
        }
    }
}
