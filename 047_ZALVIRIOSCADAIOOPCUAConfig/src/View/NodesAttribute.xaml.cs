/*
 * A grid control that lists the attribute rows read under a selected tree node, built by
 * NodeAttributeViewModel from a DataValue array. Focusing or double-clicking a row copies its
 * address, access level and data type into the shared OpcUaBrowserViewModel, where the browser's
 * confirm handler reads them. Double-click also sets IsClose.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel;
using Opc.Ua;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.View
{
    /// <summary>
    /// Interaction logic for NodesAttribute.xaml
    /// </summary>
    public partial class NodesAttribute : UserControl
    {
        /// <summary>
        /// With the default arguments the control stays empty, as Init uses it for a placeholder. A
        /// non-empty address preselects and scrolls to the matching row, and sets NodeId, so
        /// confirming without a click keeps the current register.
        /// </summary>
        public NodesAttribute(DataValue[] source=null, OpcUaBrowserViewModel opcUaBrowserViewModel=null,string address=null,string parentName = null)
        {
            InitializeComponent();
            _opcUaBrowserViewModel = opcUaBrowserViewModel;
            if (source != null && opcUaBrowserViewModel!=null)
            {
                var GridModel = new NodeAttributeViewModel(source, opcUaBrowserViewModel.NodeAndAdress, parentName);
                GridModel.LoadModel();
                DataContext = GridModel;
                grid.ItemsSource = GridModel.NodesGroup;
                if (!string.IsNullOrEmpty(address))
                {
                    foreach (var x in GridModel.NodesGroup)
                    {
                        if (x.Address == address)
                        {
                            grid.SelectedItem = x;
                            grid.ScrollIntoView(x);
                            opcUaBrowserViewModel.NodeId = x.Address;
                            break;
                        }
                    }
                }
                
            }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Shows 1-based row numbers in the row header.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void Item_GotFocus(object sender, RoutedEventArgs e)
        {

            DataGridRow row = (DataGridRow)sender;
            // The row's item is taken from the DataContext of its first-column cell; this is null
            // for rows that are not yet rendered, and those are skipped.
            var item = grid.Columns[0].GetCellContent(row);
            if (item != null && item.DataContext != null)
            {

                GridItem tmp = (GridItem)item.DataContext;
                _opcUaBrowserViewModel.NodeId = tmp.Address;
                _opcUaBrowserViewModel.AccessLeveL = tmp.AccessLevel;
                _opcUaBrowserViewModel.DataType = tmp.DataType;
            }
        }

        public OpcUaBrowserViewModel _opcUaBrowserViewModel;

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            var item = grid.Columns[0].GetCellContent(row);
            if (item != null && item.DataContext != null)
            {
                GridItem tmp = (GridItem)item.DataContext;
                _opcUaBrowserViewModel.NodeId = tmp.Address;
                _opcUaBrowserViewModel.AccessLeveL = tmp.AccessLevel;
                _opcUaBrowserViewModel.DataType = tmp.DataType;
            }
            // IsClose is set even when no item was found, in which case the view model keeps its
            // previous selection.
            _opcUaBrowserViewModel.IsClose = true;
        }
    }
}
