/*
 * Builds a WPF DataGridTemplateColumn from the binding path strings held on this object. Callers
 * set the paths and, if needed, RelativeSource, then call CreateColumn. It applies the header and
 * sizing through SetColumnParameters. It then attaches a TextBlock display template and a ComboBox
 * editing template. The ComboBox reads items exposing Key and Value members, shows Value and
 * stores Key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// combobox column
    /// </summary>
    public class DataGridColComboBox : NotifyPropertyChanged
    {
        /// <summary>
        /// Stores the four paths. RelativeSource stays null unless assigned later, so by default
        /// the item list path resolves against the row item like the other bindings.
        /// </summary>
        public DataGridColComboBox(string header, string bindingSource, string comboBoxItemSource, string comboBoxTxtDataSource)
        {
            Header = header;
            DataSource = bindingSource;
            ComboBoxItemSource = comboBoxItemSource;
            ComboBoxTxtDataSource = comboBoxTxtDataSource;
        }

        /// <summary>
        /// 列头
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Datagrid行源
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// ComboBox ItemSource值
        /// </summary>
        public string ComboBoxItemSource { get; set; }

        /// <summary>
        /// combobox文字 数据源
        /// </summary>
        public string ComboBoxTxtDataSource { get; set; }

        /// <summary>
        /// When set, only the ItemsSource binding uses it, so the item list can come from an
        /// ancestor while the selected value and text still bind to the row item.
        /// </summary>
        public RelativeSource RelativeSource { get; set; }

        public DataGridTemplateColumn CreateColumn()
        {
            //创建TemplateColumn
            DataGridTemplateColumn col = new DataGridTemplateColumn();

            //调用这个类的SetColumnParameters方法设置TemplateColumn的基本属性
            SetColumnParameters(col);

            //显示状态下组件信息
            var dt1 = new DataTemplate();
            // FrameworkElementFactory assembles the template in code, so the binding paths can
            // come from this object's strings at run time.
            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            var txtBinding = new Binding(ComboBoxTxtDataSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            fe1.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            fe1.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            fe1.SetBinding(TextBlock.TextProperty, txtBinding);
            dt1.VisualTree = fe1;
            col.CellTemplate = dt1;

            //编辑状态下组件信息(下拉框： 1、需要进行编辑的数据集 2、显示的成员属性值 3、选定项的成员属性值 这3个Binding属性)
            var dt2 = new DataTemplate();
            FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(ComboBox));
            // Each item's Value is the shown text and its Key is what SelectedValue reads and
            // writes, so the row property named by DataSource holds keys, not display text.
            fe2.SetValue(ComboBox.DisplayMemberPathProperty, "Value");
            fe2.SetValue(ComboBox.SelectedValuePathProperty, "Key");


            var bindSource = new Binding(ComboBoxItemSource)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            if (RelativeSource != null)
            {
                bindSource.RelativeSource = RelativeSource;
            }

            fe2.SetBinding(ComboBox.ItemsSourceProperty, bindSource);

            // TwoWay with PropertyChanged pushes a new selection into the row item as soon as
            // SelectedValue changes.
            Binding selectedValue = new Binding(DataSource)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            fe2.SetBinding(ComboBox.SelectedValueProperty, selectedValue);
            var bindingTxt = new Binding(ComboBoxTxtDataSource)
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // Text is bound two-way to the same path the display TextBlock reads, so the read-only
            // cell shows the chosen item's text after editing.
            fe2.SetBinding(ComboBox.TextProperty, bindingTxt);
            dt2.VisualTree = fe2;
            col.CellEditingTemplate = dt2;

            return col;
            //返回创建的TemplateColumn
        }

        /// <summary>
        /// 设置TemplateColumn的基本属性
        /// </summary>
        /// <param name="column">需要设置的TemplateColumn</param>
        protected void SetColumnParameters(DataGridTemplateColumn column)
        {
            // A null column is ignored and nothing is set.
            if (column == null)
                return;

            //TemplateColumn的标题
            column.Header = Header;

            //TemplateColumn的是否可见
            column.Visibility = Visibility.Visible;

            //TemplateColumn的宽度
            column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

            //TemplateColumn的最小宽度
            column.MinWidth = 80;

            // The column is editable, so the DataGrid enters edit mode for it and the
            // ComboBox template is shown by normal cell editing.
            column.IsReadOnly = false;
        }
    }
}
