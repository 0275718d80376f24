/*
 * Builds a DataGrid template column whose cells each show a stretched Button. The button's content
 * is bound to the row property named by DataSource, and its Command is bound to the row property
 * named by ButtonCommandSource. The constructor stores these names. CreateColumn runs
 * SetCommonParameters on the inherited column and then gives that column a cell template built
 * from the names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 按键
    /// </summary>
    public class DataGridColButton : DataGridCustomColumn,IDataGridCustomColumn
    {

        /// <summary>
        /// 按键命令源
        /// </summary>
        public string ButtonCommandSource { get; set; }

        /// <summary>
        /// 按键
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bindingSource"></param>
        /// <param name="buttonCommandSource"></param>
        public DataGridColButton(string header, string bindingSource, string buttonCommandSource) : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
            // The command is kept as a property path, not as a command object; it is resolved
            // against each row's data context when the template is applied.
            ButtonCommandSource = buttonCommandSource;
        }

        
        /// <summary>
        /// Each call assigns a new cell template to the same inherited column and returns that
        /// column, so a second call replaces the template instead of making another column.
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            // 公共参数设置
            SetCommonParameters(column);

            #region 单元格模板
            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory btn = new FrameworkElementFactory(typeof(Button));
            Binding btnBd = new Binding(DataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            Binding btnCmdBd = new Binding(ButtonCommandSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            btn.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            btn.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);//让内容属性 文字处于垂直居中
            btn.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            btn.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);

            btn.SetBinding(ContentControl.ContentProperty, btnBd);
         
            btn.SetBinding(ButtonBase.CommandProperty, btnCmdBd);

            // The enable binding is added only when IsEnableSource is non-empty.
            // TextBox.IsEnabledProperty is the inherited UIElement.IsEnabledProperty, so it
            // applies to the Button as well.
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                Binding isEnableBinding = new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                btn.SetBinding(TextBox.IsEnabledProperty, isEnableBinding);
            }

            cellTemplate.VisualTree = btn;   
            column.CellTemplate = cellTemplate;
            #endregion
            return column;

        }
    }
}
