/*
 * Shows and edits one recipe value per DataGrid cell. Each recipe record keeps its values in a
 * positional list, and each column maps to a slot by matching the column header against the names
 * of the parent recipe's elements. Convert reads that slot as a string for display. ConvertBack
 * checks the edited value against the element's DataType, grows the list with nulls if needed,
 * writes the value and marks the record set as modified. Both directions read the grid's
 * DataContext as the RecordsViewModel, and that collection's Parent as the RecipeViewModel that
 * owns the elements.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方记录的DataGrid列转换器
    /// </summary>
    public class RecordConverter : IMultiValueConverter
    {
        /// <summary>
        /// Gets the custom data grid view.
        /// </summary>
        /// <value>The custom data grid view.</value>
        public CustomDataGridView CustomDataGridView { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="customDataGridView"></param>
        public RecordConverter(CustomDataGridView customDataGridView)
        {
            // The grid is kept because ConvertBack gets only the edited value and needs the grid's
            // DataContext and last edited cell to find the record.
            CustomDataGridView = customDataGridView;
        }

        /// <summary>
        /// 转换: DataGrid加载值或者是值发生了变化
        /// </summary>
        /// <param name="values">第二项为RecordViewModel对象</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            //此时设置的数据上下文是RecordsViewModel
            RecordViewModel record = values[1] as RecordViewModel;
            // The parameter must be the DataGridTemplateColumn, and its header text names the
            // element this cell shows.
            String columnHeader = (parameter as DataGridTemplateColumn).Header.ToString();
            RecordsViewModel recordsViewModel = CustomDataGridView.DataContext as RecordsViewModel;
            ElementsViewModel elementsViewModel = (recordsViewModel.Parent as RecipeViewModel).ElementsViewModel;
            Int32 index = recordsViewModel.ChildViewModels.IndexOf(record);
            // A record that is not in the collection gets no text.
            if (index < 0)
            {
                return null;
            }
            // If no element name matches the header, the index stays 0 and the first slot is read.
            int columnIndex = 0;
            //查找元素列的索引
            for (int i = 0; i < elementsViewModel.ChildViewModels.Count; i++)
            {
                if (elementsViewModel.ChildViewModels[i].Name == columnHeader)
                {
                    columnIndex = i;
                    break;
                }
            }
            //值的列表中有这个值，就返回
            if ((recordsViewModel.ChildViewModels[index] as RecordViewModel).Values.Count > columnIndex)
            {
                // A slot can hold null, so the null-conditional yields null for an unset value
                // instead of throwing.
                return (recordsViewModel.ChildViewModels[index] as RecordViewModel).Values[columnIndex]?.ToString();
            }
            return null;
        }

        /// <summary>
        /// 回传: 当DataGrid的Cell编辑后需要刷新源值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The record is taken from the last edited cell's DataContext, because ConvertBack
            // receives no record in its arguments.
            RecordViewModel record = CustomDataGridView.LastEditDataGridCell.DataContext as RecordViewModel;
            String columnHeader = (parameter as DataGridTemplateColumn).Header.ToString();
            RecordsViewModel recordsViewModel = CustomDataGridView.DataContext as RecordsViewModel;
            ElementsViewModel elementsViewModel = (recordsViewModel.Parent as RecipeViewModel).ElementsViewModel;
            Int32 index = recordsViewModel.ChildViewModels.IndexOf(record);
            if (index < 0)
            {
                return null;
            }
            ElementViewModel element = null;
            int columnIndex = 0;
            //查找元素列的索引
            for (int i = 0; i < elementsViewModel.ChildViewModels.Count; i++)
            {
                if (elementsViewModel.ChildViewModels[i].Name == columnHeader)
                {
                    element = elementsViewModel.ChildViewModels[i] as ElementViewModel;
                    columnIndex = i;
                    break;
                }
            }
            //检查类型输出值是否可以转换
            try
            {
                // The conversion result is discarded and the raw value is stored. If no element
                // matched the header, element is null, the resulting exception is caught here too,
                // and nothing is written.
                System.Convert.ChangeType(value, element.DataType);
            }
            catch (Exception)
            {
                return null;
            }
            var recordModel = recordsViewModel.ChildViewModels[index] as RecordViewModel;
            // Pads the list so that the target slot exists. For example, with 2 values and
            // columnIndex 4, three nulls are added (count 5), then slot 4 is set.
            while (recordModel.Values.Count <= columnIndex)
            {
                recordModel.Values.Add(null);
            }
            recordModel.Values[columnIndex] = value;
            recordsViewModel.IsModify = true;
            // Whether or not the write happened, null is returned, so the binding gets no values
            // back from this converter.
            return null;
        }
    }
}
