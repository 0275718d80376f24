/*
 * Builds WPF DataGrid template columns in code from property-path strings, so a grid can get text,
 * multi-value and drop-down columns without XAML. The base class holds the settings and one
 * CustomDataGridTemplateColumn per object; its constructor sets that column's DataSource and
 * FilterProperty. Each subclass's CreateColumn first copies header, visibility and width through
 * SetCommonParameters. It then builds a display template and an editing template with
 * FrameworkElementFactory and returns that same column instance. Settings such as isNumberCol,
 * ValueConverter, IsEnableSource or RelativeSource are read only inside CreateColumn, so they must
 * be assigned before it is called.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.View
{
    #region  表格自定义基类
    /// <summary>
    /// 基础功能实现类
    /// </summary>
    public class DataGridCustomColumn
    {
        public string Header { get; set; }
        public string DataSource { get; set; }
        /// <summary>
        /// Used as the Converter of the single-path bindings in DataGridColTextBox and both
        /// combo-box columns, only when it is not null.
        /// </summary>
        public IValueConverter ValueConverter { get; set; }
        /// <summary>
        /// Binding path resolved against the row item and bound to the editor's IsEnabled, so each
        /// row can enable or disable its own cell; null or empty leaves the editor enabled.
        /// </summary>
        public string IsEnableSource { get; set; }
        /// <summary>
        /// Like IsEnableSource but bound to IsReadOnly; null or empty leaves the editor writable.
        /// </summary>
        public string IsReadOnlySource { get; set; }
        public string ToolTipSource { get; set; }
        /// <summary>
        /// Defaults to Visible, because that is the zero value of the Visibility enum.
        /// </summary>
        public Visibility Visibility { get; set; }
        /// <summary>
        /// Auto sizing fits the column to its content unless the caller assigns another width
        /// before CreateColumn.
        /// </summary>
        public DataGridLength Width { get; set; } = new DataGridLength(1, DataGridLengthUnitType.Auto);
        /// <summary>
        /// A value of 0 is treated as "not set", and SetCommonParameters then leaves the DataGrid's
        /// own minimum in place; MaxWidth follows the same rule.
        /// </summary>
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        /// <summary>
        /// When true, the display TextBlock is right-aligned so that numbers line up; otherwise it
        /// is left-aligned.
        /// </summary>
        public bool isNumberCol{get;set;}
        /// <summary>
        /// Created once per object; every CreateColumn call fills and returns this same instance,
        /// so calling it twice yields one column with its templates replaced, not two columns.
        /// </summary>
        public CustomDataGridTemplateColumn column { get; set; } = new CustomDataGridTemplateColumn();
        public string DataTimeFormate { get; set; }
        /// <summary>
        /// The binding path is given to the shared column as both its data path and its filter
        /// path; the combo-box constructor later replaces the filter path with the text path.
        /// </summary>
        public DataGridCustomColumn(string header, string bindingSource)
        {
            Header = header;
            DataSource = bindingSource;

            column.DataSource = bindingSource;
            column.FilterProperty = bindingSource;
        }

        /// <summary>
        /// 基础列数据
        /// </summary>
        /// <param name="column"></param>
        protected void SetCommonParameters(DataGridTemplateColumn column)
        {
            // Guards the shared column in case it was set to null from outside; nothing is copied
            // then.
            if (column == null)
                return;

            column.Header = Header;
            column.Visibility = Visibility;
            column.Width = Width;
            // Example: MinWidth 60 sets a 60-unit floor, while the default 0 skips the assignment
            // so no floor is forced.
            if (MinWidth!=0)
            {
                column.MinWidth = MinWidth;
            }
            if (MaxWidth!=0)
            {
                column.MaxWidth = MaxWidth;
            }
        }
    }
    #endregion
    #region 普通列
    /// <summary>
    /// 只读列
    /// </summary>
    public class DataGridColTextBlock : DataGridCustomColumn, IDataGridCustomColumn
    {
        public DataGridColTextBlock(string header, string bindingSource) : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
        }
        /// <summary>
        /// 绑定数据源自定义列
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            // Common settings are copied first, so values assigned after CreateColumn returns do
            // not reach the column.
            SetCommonParameters(column);
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory txtFactory = new FrameworkElementFactory(typeof(TextBlock));
            // The row item is the cell's DataContext, so the path is resolved per row, e.g. "Name"
            // shows each row's Name.
            Binding bindingData = new Binding(DataSource);
            bindingData.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            //TextBlock设置数据右边
            txtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            // Chooses the alignment from isNumberCol at build time; changing the flag later does
            // not affect a column that is already built.
            if (isNumberCol)
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            }
            else
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            txtFactory.SetBinding(TextBlock.TextProperty, bindingData);
            dataTemplate.VisualTree = txtFactory;
            //设置显示列
            column.CellTemplate = dataTemplate;
            //设置编辑列数据模板
            column.CellEditingTemplate = dataTemplate;
            // The same TextBlock template is also used for editing, so entering edit mode still
            // shows plain text and the cell cannot be typed into; the shared column is returned.
            return column;
        }

    }
    /// <summary>
    /// 可编辑态普通文本列
    /// </summary>
    public class DataGridColTextBox : DataGridCustomColumn, IDataGridCustomColumn
    {
        public DataGridColTextBox(string header, string bindingSource) : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
        }

        /// <summary>
        /// 绑定数据源自定义列
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            // The display template mirrors DataGridColTextBlock but also passes the value through
            // ValueConverter when one is set.
            SetCommonParameters(column);
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory txtFactory = new FrameworkElementFactory(typeof(TextBlock));
            Binding bindingData = new Binding(DataSource);
            bindingData.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            if (ValueConverter!=null)
            {
                bindingData.Converter = ValueConverter;
            }
            //TextBlock设置数据右边
            txtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (isNumberCol)
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            }
            else
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            txtFactory.SetBinding(TextBlock.TextProperty, bindingData);
            dataTemplate.VisualTree = txtFactory;
            //设置显示列
            column.CellTemplate = dataTemplate;


            //设置编辑列数据模板
            DataTemplate dataTemplate1 = new DataTemplate();
            // The TextBox stretches to fill the whole cell while its text stays left and
            // vertically centred.
            FrameworkElementFactory txtBoxFactory = new FrameworkElementFactory(typeof(TextBox));
            txtBoxFactory.SetValue(TextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            txtBoxFactory.SetValue(TextBox.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            txtBoxFactory.SetValue(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            txtBoxFactory.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            Binding bindingData1 = new Binding(DataSource);
            bindingData1.Mode = BindingMode.TwoWay;
            // The edited text is written back to the row property only when the box loses focus,
            // so a half-typed value is not pushed on every keystroke; ValueConverter's ConvertBack
            // handles the way back.
            bindingData1.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus; //设置为LostFocus,编辑态双向绑定
            if (ValueConverter!=null)
            {
                bindingData1.Converter = ValueConverter;
            }
            // Per-row enable state: the path is read from the row item, and the editor is left
            // enabled when the path is empty.
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                txtBoxFactory.SetBinding(TextBox.IsEnabledProperty, new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            if (!string.IsNullOrEmpty(IsReadOnlySource))
            {
                txtBoxFactory.SetBinding(TextBox.IsReadOnlyProperty, new Binding(IsReadOnlySource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            // The Text binding is applied after the enable and read-only bindings; all of them
            // resolve against the same row item.
            txtBoxFactory.SetBinding(TextBox.TextProperty, bindingData1);
            dataTemplate1.VisualTree = txtBoxFactory;
            column.CellEditingTemplate = dataTemplate1;
            return column;
        }

    }
    #endregion
    #region 根据多个值绑定的显示方式   
    /// <summary>
    /// 多值绑定列
    /// </summary>
    public class DataGridColMulBindingTextBox : DataGridCustomColumn, IDataGridCustomColumn
    {
        /// <summary>
        /// Property paths on the row item whose values are passed together to MultiValueConverter
        /// in this list order.
        /// </summary>
        public List<string> BindingSources { get; set; }

        /// <summary>
        /// Receives the values of BindingSources followed by the cell's and the grid's DataContext,
        /// and gets the shared column as its parameter.
        /// </summary>
        public IMultiValueConverter MultiValueConverter { get; set; }


        /// <summary>
        /// bindingSources[0] is read before the body runs, so a null list throws
        /// NullReferenceException and an empty list throws ArgumentOutOfRangeException; the first
        /// path also becomes the column's data and filter path.
        /// </summary>
        public DataGridColMulBindingTextBox(string header, List<string> bindingSources, IMultiValueConverter multiValueConverter) : base(header, bindingSources[0])
        {
            Header = header;
            BindingSources = bindingSources;
            MultiValueConverter = multiValueConverter;
        }
        /// <summary>
        /// 绑定数据源自定义列
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            SetCommonParameters(column);
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory txtFactory = new FrameworkElementFactory(typeof(TextBlock));
            // Child bindings are added in a fixed order, and the converter receives its values by
            // that position. Example: with sources ["A","B"], values[0]=A, values[1]=B,
            // values[2]=row item, values[3]=grid DataContext.
            MultiBinding bindingDatas = new MultiBinding();
            foreach (var bindingSource in BindingSources)
            {
                Binding bindingData = new Binding(bindingSource);
                bindingData.Mode = BindingMode.OneWay;
                bindingData.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                bindingDatas.Bindings.Add(bindingData);
            }
            //绑定行的DataContext
            Binding bindingCell = new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1)
            };
            // Walks up to the nearest DataGridCell and takes its DataContext, which is the row
            // item, so the converter can read any other property of the row.
            bindingDatas.Bindings.Add(bindingCell);

            //绑定表的DataContext
            Binding bindingGrid = new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            };
            // Also adds the DataGrid's own DataContext, typically the view model behind the grid,
            // as the last value.
            bindingDatas.Bindings.Add(bindingGrid);
            if (MultiValueConverter != null)
            {
                bindingDatas.Converter = MultiValueConverter;
                // Passing the column itself lets the converter see which column it is formatting,
                // such as its header or width.
                bindingDatas.ConverterParameter = column;
            }

            //TextBlock设置数据右边
            txtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (isNumberCol)
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            }
            else
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            // The MultiBinding's converter output becomes the displayed text.
            txtFactory.SetBinding(TextBlock.TextProperty, bindingDatas);
            dataTemplate.VisualTree = txtFactory;
            //设置显示列
            column.CellTemplate = dataTemplate;


            //设置编辑列数据模板
            DataTemplate dataTemplate1 = new DataTemplate();
            FrameworkElementFactory txtBoxFactory = new FrameworkElementFactory(typeof(TextBox));
            txtBoxFactory.SetValue(TextBox.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            txtBoxFactory.SetValue(TextBox.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            txtBoxFactory.SetValue(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            txtBoxFactory.SetValue(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            // Rebuilt separately from the display MultiBinding because each template needs its own
            // binding instances. The children here are TwoWay, so text typed into the box can flow
            // back through ConvertBack.
            MultiBinding bindingDatas1 = new MultiBinding();
            foreach (var ds in BindingSources)
            {
                Binding bindingData1 = new Binding(ds);
                bindingData1.Mode = BindingMode.TwoWay;
                bindingDatas1.Bindings.Add(bindingData1);
            }
            //绑定行的DataContext
            Binding bindingCell1 = new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1)
            };
            // The same two DataContext values follow the path bindings, in the same order as in
            // the display template, so one converter can serve both templates.
            bindingDatas1.Bindings.Add(bindingCell1);

            //绑定表的DataContext
            Binding bindingGrid1 = new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            };
            bindingDatas1.Bindings.Add(bindingGrid1);
            if (MultiValueConverter != null)
            {
                bindingDatas1.Converter = MultiValueConverter;
                // ConvertBack's results are matched to these child bindings by position, so their
                // order must stay the same as in Convert.
                bindingDatas1.ConverterParameter = column;
            }
            // The enable and read-only paths are resolved against the row item, as in
            // DataGridColTextBox.
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                txtBoxFactory.SetBinding(TextBox.IsEnabledProperty, new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            if (!string.IsNullOrEmpty(IsReadOnlySource))
            {
                txtBoxFactory.SetBinding(TextBox.IsReadOnlyProperty, new Binding(IsReadOnlySource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            // The TextBox shows the converted combination of all values and writes edits back
            // through the MultiBinding.
            txtBoxFactory.SetBinding(TextBox.TextProperty, bindingDatas1);
            dataTemplate1.VisualTree = txtBoxFactory;
            column.CellEditingTemplate = dataTemplate1;
            return column;
        }
    }
    #endregion
    #region 下拉列表
    /// <summary>
    /// 只读下拉列表列
    /// </summary>
    public class DataGridColComboBox : DataGridCustomColumn, IDataGridCustomColumn
    {
        /// <summary>
        /// bindingSource holds the stored key, comboBoxItemSource is the path to the list of
        /// choices, and comboBoxTxtDataSource is the row property that holds the shown text.
        /// </summary>
        public DataGridColComboBox(string header, string bindingSource, string comboBoxItemSource, string comboBoxTxtDataSource) : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
            ComboBoxItemSource = comboBoxItemSource;
            ComboBoxTxtDataSource = comboBoxTxtDataSource;
            // Replaces the filter path set by the base constructor, so filtering works on the
            // readable text rather than the key.
            column.FilterProperty = comboBoxTxtDataSource;
        }
        /// <summary>
        /// 下拉列表的值绑定属性
        /// </summary>
        public string ComboBoxItemSource { get; set; }

        /// <summary>
        /// 显示下拉值的属性名
        /// </summary>
        public string ComboBoxTxtDataSource { get; set; }

        /// <summary>
        /// When set, the ItemsSource path is resolved against this source, for example an
        /// ancestor's DataContext, instead of the row item; when null, each row supplies its own
        /// list.
        /// </summary>
        public RelativeSource RelativeSource { get; set; } = null;
        /// <summary>
        /// 绑定数据源自定义列
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            SetCommonParameters(column);
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory txtFactory = new FrameworkElementFactory(typeof(TextBlock));
            // Outside edit mode the cell shows the text property, not the key, passed through
            // ValueConverter when one is set.
            Binding bindingData = new Binding(ComboBoxTxtDataSource);
            bindingData.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            if (ValueConverter != null)
            {
                bindingData.Converter = ValueConverter;
            }
            //TextBlock设置数据右边
            txtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (isNumberCol)
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            }
            else
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            txtFactory.SetBinding(TextBlock.TextProperty, bindingData);
            dataTemplate.VisualTree = txtFactory;
            //设置显示列
            column.CellTemplate = dataTemplate;


            //设置编辑列数据模板
            DataTemplate dataTemplate1 = new DataTemplate();
            FrameworkElementFactory comboBoxFactory = new FrameworkElementFactory(typeof(ComboBox));
            //设置comboBox列绑定
            //ItemsSource 集合数据,ComboBox一般会绑定此集合
            //DisplayMemberPath 显示下来列表项的路径值
            //SelectedValuePath 每一项的索引值
            //Text 会动态修改那一行绑定的放字符串属性值，一般需要这个属性
            //SelectedValue 当row值筛选修改后，会影响combox的显示值。
            comboBoxFactory.SetValue(ComboBox.DisplayMemberPathProperty, "Value");
            // Items must expose Key and Value members, e.g. KeyValuePair. The list shows each
            // Value while SelectedValue carries the Key.
            comboBoxFactory.SetValue(ComboBox.SelectedValuePathProperty, "Key");
            // The item collection comes from ComboBoxItemSource, resolved against RelativeSource
            // when one was given and against the row item otherwise.
            Binding bindingData1 = new Binding(ComboBoxItemSource);
            bindingData1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            //绑定行的DataContext
            if (RelativeSource != null)
            {
                bindingData1.RelativeSource = RelativeSource;
            }
            comboBoxFactory.SetBinding(ComboBox.ItemsSourceProperty, bindingData1);
            Binding bindingData2 = new Binding(DataSource);
            bindingData2.Mode = BindingMode.TwoWay;
            bindingData2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // Two-way key binding: choosing an item writes its Key into DataSource, and an
            // existing key in the row selects the matching item when the editor opens.
            comboBoxFactory.SetBinding(ComboBox.SelectedValueProperty, bindingData2);

            Binding bindingData3 = new Binding(ComboBoxTxtDataSource);
            bindingData3.Mode = BindingMode.TwoWay;
            bindingData3.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            if (ValueConverter != null)
            {
                bindingData3.Converter = ValueConverter;
            }
            // Example: with items {1:"Run", 2:"Stop"}, choosing "Stop" writes 2 to DataSource and
            // "Stop" (through ConvertBack, if a converter is set) to ComboBoxTxtDataSource, so the
            // display template shows "Stop" after editing.
            comboBoxFactory.SetBinding(ComboBox.TextProperty, bindingData3);
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                comboBoxFactory.SetBinding(ComboBox.IsEnabledProperty, new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            // Per-row read-only state, bound only when a path is given, as with IsEnabled above.
            if (!string.IsNullOrEmpty(IsReadOnlySource))
            {
                comboBoxFactory.SetBinding(ComboBox.IsReadOnlyProperty, new Binding(IsReadOnlySource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            dataTemplate1.VisualTree = comboBoxFactory;
            column.CellEditingTemplate = dataTemplate1;
            // Only the editing template contains the ComboBox; the display template stays a plain
            // TextBlock.
            return column;
        }

    }
    /// <summary>
    /// 可编辑的下拉列表列
    /// </summary>
    public class DataGridColComboBoxEditable : DataGridCustomColumn, IDataGridCustomColumn
    {
        /// <summary>
        /// Key and text point to the same row property, and the filter path stays bindingSource as
        /// set by the base constructor.
        /// </summary>
        public DataGridColComboBoxEditable(string header, string bindingSource, string comboBoxItemSource) : base(header, bindingSource)
        {
            Header = header;
            DataSource = bindingSource;
            ComboBoxItemSource = comboBoxItemSource;
            ComboBoxTxtDataSource = bindingSource;
        }
        /// <summary>
        /// 下拉列表的值绑定属性
        /// </summary>
        public string ComboBoxItemSource { get; set; }

        /// <summary>
        /// 显示下拉值的属性名
        /// </summary>
        public string ComboBoxTxtDataSource { get; set; }

        public RelativeSource RelativeSource { get; set; } = null;
        /// <summary>
        /// 绑定数据源自定义列
        /// </summary>
        public DataGridTemplateColumn CreateColumn()
        {
            SetCommonParameters(column);
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory txtFactory = new FrameworkElementFactory(typeof(TextBlock));
            // Shows the same property that the editor writes, since ComboBoxTxtDataSource equals
            // DataSource.
            Binding bindingData = new Binding(ComboBoxTxtDataSource);
            bindingData.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            //TextBlock设置数据右边
            txtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            if (isNumberCol)
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            }
            else
            {
                txtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            }
            txtFactory.SetBinding(TextBlock.TextProperty, bindingData);
            dataTemplate.VisualTree = txtFactory;
            //设置显示列
            column.CellTemplate = dataTemplate;


            //设置编辑列数据模板
            DataTemplate dataTemplate1 = new DataTemplate();
            FrameworkElementFactory comboBoxFactory = new FrameworkElementFactory(typeof(ComboBox));
            //设置comboBox列绑定
            //ItemsSource 集合数据,ComboBox一般会绑定此集合
            //DisplayMemberPath 显示下来列表项的路径值
            //SelectedValuePath 每一项的索引值
            //Text 会动态修改那一行绑定的放字符串属性值，一般需要这个属性
            //SelectedValue 当row值筛选修改后，会影响combox的显示值。
            comboBoxFactory.SetValue(ComboBox.DisplayMemberPathProperty, "Value");
            // Both the display path and the selected-value path are "Value", so selecting an item
            // stores its shown text rather than a key.
            comboBoxFactory.SetValue(ComboBox.SelectedValuePathProperty, "Value");
            // An editable ComboBox lets the user type text that is not in the list.
            comboBoxFactory.SetValue(ComboBox.IsEditableProperty, true);
            Binding bindingData1 = new Binding(ComboBoxItemSource);
            bindingData1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            //绑定行的DataContext
            if (RelativeSource != null)
            {
                bindingData1.RelativeSource = RelativeSource;
            }
            // ItemsSource follows the same RelativeSource rule as in DataGridColComboBox.
            comboBoxFactory.SetBinding(ComboBox.ItemsSourceProperty, bindingData1);
            Binding bindingData2 = new Binding(DataSource);
            bindingData2.Mode = BindingMode.TwoWay;
            bindingData2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            comboBoxFactory.SetBinding(ComboBox.SelectedValueProperty, bindingData2);
            Binding bindingData3 = new Binding(ComboBoxTxtDataSource);
            bindingData3.Mode = BindingMode.TwoWay;
            bindingData3.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // SelectedValue and Text are both bound two-way to the same property. Picking "Stop"
            // writes "Stop" through both bindings, and typing a new word writes it through Text,
            // which has no matching item to select.
            comboBoxFactory.SetBinding(ComboBox.TextProperty, bindingData3);
            if (!string.IsNullOrEmpty(IsEnableSource))
            {
                comboBoxFactory.SetBinding(ComboBox.IsEnabledProperty, new Binding(IsEnableSource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            // The read-only binding is set only when a path is given; otherwise the editor stays
            // writable.
            if (!string.IsNullOrEmpty(IsReadOnlySource))
            {
                comboBoxFactory.SetBinding(ComboBox.IsReadOnlyProperty, new Binding(IsReadOnlySource)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            dataTemplate1.VisualTree = comboBoxFactory;
            column.CellEditingTemplate = dataTemplate1;
            // Returns the shared column with both templates in place, ready to add to a DataGrid's
            // Columns.
            return column;
        }
    }
    #endregion
}
