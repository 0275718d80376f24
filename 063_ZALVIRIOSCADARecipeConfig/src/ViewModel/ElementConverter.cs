/*
 * Maps each cell of the recipe data grid to and from a stored recipe value. Rows are
 * ElementViewModel items, and columns are records whose Name matches the column header. Both
 * directions find the element's position among the ElementsViewModel children and the matching
 * RecordViewModel in the RecordsViewModel of the parent RecipeViewModel, then read or write that
 * record's Values at the same position. The grid passed to the constructor supplies the
 * DataContext and, for writes, the last edited cell.
 */
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方成分转换器
    /// </summary>
    public class ElementConverter : IMultiValueConverter
    {
        /// <summary>
        /// 配方成分视图控件
        /// </summary>
        public CustomDataGridView CustomDataGridView { get; private set; }

        /// <summary>
        /// 初始化配方成分视图控件
        /// </summary>
        /// <param name="customDataGridView">配方成分视图控件</param>
        public ElementConverter(CustomDataGridView customDataGridView)
        {
            // The grid is kept because ConvertBack receives no bound values and must find the
            // edited row through LastEditDataGridCell.
            CustomDataGridView = customDataGridView;
        }  

        /// <summary>
        /// 将合并的属性转变为指定参数
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[1] must be the row's ElementViewModel, and the converter parameter must be
            // the column itself, whose header text names the record.
            ElementViewModel viewModel = values[1] as ElementViewModel;
            string header = (parameter as DataGridTemplateColumn).Header.ToString();

            ElementsViewModel dataViewModel = (this.CustomDataGridView.DataContext as ElementsViewModel);

            RecordsViewModel recordsViewModel = (dataViewModel.Parent as RecipeViewModel).RecordsViewModel;

            int dataCount = dataViewModel.ChildViewModels.IndexOf(viewModel);

            // An element not found in the list gives an empty cell.
            if (dataCount < 0)
            {
                return null;
            }

            int index = 0;
            for (int i = 0; i < recordsViewModel.ChildViewModels.Count; i++)
            {
                if (recordsViewModel.ChildViewModels[i].Name == header)
                {
                    index = i;
                    break;
                }
            }

            // Records can hold fewer values than there are elements. For element position 3, a
            // record with 3 values shows an empty cell, while one with 4 values shows Values[3] as
            // text.
            if ((recordsViewModel.ChildViewModels[index] as RecordViewModel).Values.Count > dataCount)
            {
                return (recordsViewModel.ChildViewModels[index] as RecordViewModel).Values[dataCount]?.ToString();

            }

            return null;

        }

        /// <summary>
        /// 将合并的属性回写入独立属性
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            ElementViewModel viewModel = CustomDataGridView.LastEditDataGridCell.DataContext as ElementViewModel;
            string header = (parameter as DataGridTemplateColumn).Header.ToString();

            ElementsViewModel dataViewModel = (this.CustomDataGridView.DataContext as ElementsViewModel);

            RecordsViewModel recordsViewModel = (dataViewModel.Parent as RecipeViewModel).RecordsViewModel;

            int dataCount = dataViewModel.ChildViewModels.IndexOf(viewModel);

            if (dataCount < 0)
            {
                return null;
            }

            int index = -1;
            for (int i = 0; i < recordsViewModel.ChildViewModels.Count; i++)
            {
                if (recordsViewModel.ChildViewModels[i].Name == header)
                {
                    index = i;
                    break;
                }
            }

            // A header that matches no record writes nothing.
            if (index < 0)
            {
                return null;
            }

            try
            {
                // Only whether the conversion to the element's DataType throws matters here. The
                // converted result is discarded, and the raw edited value is what gets stored.
                System.Convert.ChangeType(value, viewModel.DataType);
            }
            catch (Exception)
            {
                return null;
            }

            // Pads the record with nulls so the position exists. For position 3 and a record of 1
            // value, three nulls are added, and Values[3] is then overwritten.
            while ((recordsViewModel.ChildViewModels[index] as RecordViewModel).Values.Count <= dataCount)
            {
                (recordsViewModel.ChildViewModels[index] as RecordViewModel).Values.Add(null);
            }

            (recordsViewModel.ChildViewModels[index] as RecordViewModel).Values[dataCount] = value;
            // The write goes straight into the record list and marks the records as modified, and
            // the returned array is null.
            recordsViewModel.IsModify = true;

            return null;
        }
    }
}
