/*
 * Builds a data grid at run time from a VariableGridViewModel. Each header-to-property pair
 * becomes a one-way text column, rows come from Source's default collection view, and a filter
 * delegate is handed back to the view model so it can filter again later. Selecting a single row
 * writes ItemTreePath + "." + the row's displayed Name into the shared TreeViewModel's
 * ConnectPath, and double-clicking a single row closes the browser through it. Values are read by
 * reflection and passed through the same converters the columns use, so filtering and path
 * matching compare the displayed text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

namespace ZALVIRIO.SCADA.VariableBrowser.View
{
    /// <summary>
    /// 变量表格：列来自 ColAndProperty（列头→属性名），行来自 Source；选中行写入树的 ConnectPath
    /// </summary>
    public partial class VariableGrid : UserControl
    {
        private readonly VariableGridViewModel _viewModel;
        private readonly TreeViewModel _treeViewModel;
        /// <summary>
        /// Null when Source is null; filtering and the initial selection then do nothing.
        /// </summary>
        private readonly ICollectionView _view;

        public VariableGrid(VariableGridViewModel viewModel, TreeViewModel treeViewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _treeViewModel = treeViewModel;
            if (viewModel.ColAndProperty != null)
            {
                foreach (var col in viewModel.ColAndProperty)
                {
                    // col.Key is the header text and col.Value the property path. OneWay fits
                    // because the grid only displays values.
                    var binding = new Binding(col.Value) { Mode = BindingMode.OneWay };
                    if (viewModel.TextConverters != null && viewModel.TextConverters.TryGetValue(col.Value, out var converter))
                    {
                        binding.Converter = converter;
                    }
                    variableGrid.Columns.Add(new DataGridTextColumn { Header = col.Key, Binding = binding });
                }
            }
            if (viewModel.Source != null)
            {
                // The default view is shared by every control bound to the same Source collection,
                // so the filter set here applies to them too.
                _view = CollectionViewSource.GetDefaultView(viewModel.Source);
                variableGrid.ItemsSource = _view;
            }
            // The delegate is handed to the view model before the first call, so later button
            // clicks or searches can apply it again.
            viewModel.filter = Filter;
            // The first filter runs only when a property and at least one value are given; a
            // search name on its own is not applied here.
            if (!string.IsNullOrEmpty(viewModel.FilterProper) && viewModel.ButtonFilterProperValues?.Count > 0)
            {
                Filter(viewModel.FilterProper, viewModel.ButtonFilterProperValues, viewModel.SearchName);
            }
            SelectConnectPath();
        }

        /// <summary>
        /// 选中初始路径对应的行
        /// </summary>
        private void SelectConnectPath()
        {
            if (_view == null || string.IsNullOrEmpty(_viewModel.ConnectPath))
            {
                return;
            }
            // The row path is ItemTreePath + "." + the displayed Name, so "Tag.A" and "Speed"
            // match ConnectPath "Tag.A.Speed". The first matching row is taken.
            var row = _view.Cast<object>().FirstOrDefault(item => _viewModel.ItemTreePath + "." + GetText(item, "Name") == _viewModel.ConnectPath);
            if (row != null)
            {
                variableGrid.SelectedItem = row;
                variableGrid.ScrollIntoView(row);
            }
        }

        /// <summary>
        /// 按属性值（经显示转换器）与变量名过滤；值集合为空时不按属性过滤
        /// </summary>
        private void Filter(string filterProperName, List<string> filterProperValues, string searchName = "")
        {
            if (_view != null)
            {
                // An item passes when either there is no property filter or its displayed value is
                // in the list, and also its Name contains searchName, ignoring case. A null Name
                // counts as empty text.
                _view.Filter = item =>
                    (string.IsNullOrEmpty(filterProperName) || filterProperValues == null || filterProperValues.Count == 0
                     || filterProperValues.Contains(GetText(item, filterProperName)))
                    && (string.IsNullOrEmpty(searchName)
                     || (GetText(item, "Name") ?? string.Empty).IndexOf(searchName, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // IsFilter 复位，下一次按钮点击重新过滤
            _viewModel.IsFilter = false;
        }

        private string GetText(object item, string propertyName)
        {
            // A null item or a missing property gives null. The property is looked up by exact
            // name on the item's runtime type.
            var value = item?.GetType().GetProperty(propertyName)?.GetValue(item);
            if (_viewModel.TextConverters != null && _viewModel.TextConverters.TryGetValue(propertyName, out var converter) && converter != null)
            {
                // The converter receives string as the target type, the current culture and no
                // parameter.
                value = converter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
            }
            return value?.ToString();
        }

        private void VariableGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With several rows selected, ConnectPath is left unchanged, so only a single chosen
            // row names the variable.
            if (_treeViewModel != null && variableGrid.SelectedItems.Count == 1)
            {
                _treeViewModel.ConnectPath = _viewModel.ItemTreePath + "." + GetText(variableGrid.SelectedItem, "Name");
            }
        }

        /// <summary>
        /// 双击行即确认该变量
        /// </summary>
        private void VariableGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_treeViewModel != null && variableGrid.SelectedItems.Count == 1)
            {
                _treeViewModel.CloseMainWindow();
            }
        }
    }
}
