/*
 * Lets the user build an ordered list of redundant devices by moving devices from a device tree
 * into a grid. The grid's items are an ObservableCollection of RddcItemConfigViewModel that the
 * host assigns to SelectChannelLB.ItemsSource, and every handler expects it to be set before use.
 * Handlers add one device or every device under a group, remove, reorder, and pick the default
 * item. Whenever a handler changes the list or the default flag it sets ViewModel.IsModify, which
 * the host later uses to decide whether to save.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.View.Redundancy
{
    /// <summary>
    ///     DeviceTransfer.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceTransfer : UserControl
    {
        /// <summary>
        /// Save-format full name of the device being configured; both left-move handlers refuse to
        /// remove the item carrying this name.
        /// </summary>
        public string CurrentDeviceFullName { get; }
        /// <summary>
        /// Null unless the DataContext, usually inherited from the hosting control, is an
        /// RddcDevicesConfigViewModel.
        /// </summary>
        public RddcDevicesConfigViewModel ViewModel => this.DataContext as RddcDevicesConfigViewModel; 

        /// <summary>
        /// The tree shows only the children of the given node, not the node itself.
        /// </summary>
        public DeviceTransfer(DeviceTreeNodeViewModel treeViewModel, DeviceViewModel deviceViewModel, string deviceFullName)
        {
            InitializeComponent();           
            this.TreeViewDeviceGroups.ItemsSource = treeViewModel.ChildViewModels;
            this.CurrentDeviceFullName = deviceFullName;
        }

        private void RightMove_Click(object sender, RoutedEventArgs e)
        {
            var selectItem = this.TreeViewDeviceGroups.SelectedItem;
            var treeNode = selectItem as DeviceTreeNodeViewModel;

            // Nothing happens when nothing is selected or the selection is not a device tree node.
            if (treeNode == null) return;
            var collection = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
            if (treeNode.IsDevice)
            {

                //判断选择的设备是否有其他的设备组   

                if (this.ViewModel.InAnotherDeviceGroup(treeNode.GetFullPathNameToRoot()))
                {
                    // If the device is already in another group and this list already holds more
                    // than one item, adding is refused. With one item or none, the user may merge
                    // this device into that group through AddAllGroup. Either way nothing is added
                    // here.
                    if (this.ViewModel.RddcItems.Count > 1)
                    {
                        ScadaWorkbenchManager.ShowMessage("选择的设备已经包含在其他冗余设备组中");
                    }
                    else if (ScadaWorkbenchManager.AskQuestion("选择的设备已经包含在其他冗余设备组中，是否将当前设备添加到这一分组？"))
                    {
                        this.ViewModel.AddAllGroup(treeNode.GetFullPathNameToRoot());
                    }
                    return;
                }
                // Names are compared in save format, so a device already in the list is not added
                // twice.
                if (!collection.Any(item => item.Name == RddcConvertHelper.ConvertToSaveFormat(treeNode.GetFullPathNameToRoot())))
                {
                    collection.Add(new RddcItemConfigViewModel { Name = RddcConvertHelper.ConvertToSaveFormat(treeNode.GetFullPathNameToRoot()) });
                    this.ViewModel.IsModify = true;
                }

            }
            else
            {
                // For a group node, each device below it is added unless already listed or already
                // in another redundancy group; skipped devices get no message.
                GetAllFullName(treeNode).ForEach(n =>
                {
                    if (!collection.Any(item => item.Name == n))
                        if (!this.ViewModel.InAnotherDeviceGroup(n))
                        {
                            collection.Add(new RddcItemConfigViewModel { Name = n });
                            this.ViewModel.IsModify = true;
                        }

                });
            }

            //要保证只有一个选中项
            if (collection.All(c => c.IsDefault == false) && collection.Count > 0)
            {
                // If no item is default after adding, the first becomes default; for example,
                // adding the first device to an empty list makes it the default.
                collection[0].IsDefault = true;
            }
        }

        /// <summary>
        /// Recursively collects save-format names of every device at or below the node: null gives
        /// an empty list, a device gives its own name, a group concatenates its children's results
        /// in order.
        /// </summary>
        private List<string> GetAllFullName(DeviceTreeNodeViewModel treeNodeVm)
        {
            var list = new List<string>();
            if (treeNodeVm == null)
            {
                return list;
            }
            if (treeNodeVm.IsDevice)
            {
                list.Add(RddcConvertHelper.ConvertToSaveFormat(treeNodeVm.GetFullPathNameToRoot()));
                return list;
            }

            foreach (var subNode in treeNodeVm.ChildViewModels)
            {
                // A child that is not a DeviceTreeNodeViewModel becomes null and contributes
                // nothing, through the null check above.
                list.AddRange(GetAllFullName(subNode as DeviceTreeNodeViewModel));
            }
            return list;
        }

        private void LeftMove_Click(object sender, RoutedEventArgs e)
        {
            if (SelectChannelLB.SelectedItem == null) return;
            var curItem = SelectChannelLB.SelectedItem as RddcItemConfigViewModel;
            // The current device must stay in its own group, so removing it is silently ignored.
            if (curItem.Name == this.CurrentDeviceFullName)
                return;

            var collection = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
            collection.Remove(curItem);
            this.ViewModel.IsModify = true;
        }

        private void LeftMoveAll_Click(object sender, RoutedEventArgs e)
        {
            var collection = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (collection[i].Name != this.CurrentDeviceFullName)
                {
                    // IsModify is set only when at least one item is actually removed.
                    this.ViewModel.IsModify = true;
                    collection.RemoveAt(i);
                }
            }
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (SelectChannelLB.SelectedItem == null) return;
            var curItem = SelectChannelLB.SelectedItem as RddcItemConfigViewModel;
            var collection = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
            int curIndex = collection.IndexOf(curItem);
            if (curIndex > 0)
            {
                // The pre-decrement moves the item one place up, e.g. from index 2 to 1; the first
                // item stays put.
                collection.Move(curIndex, --curIndex);
                this.ViewModel.IsModify = true;
            }
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            if (SelectChannelLB.SelectedItem == null) return;
            var curItem = SelectChannelLB.SelectedItem as RddcItemConfigViewModel;
            var collection = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
            int curIndex = collection.IndexOf(curItem);
            if (curIndex < collection.Count - 1)
            {
                // Moves one place down, e.g. from index 1 to 2; the last item stays put.
                collection.Move(curIndex, ++curIndex);
                this.ViewModel.IsModify = true;
            }
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var checkClick = checkBox.DataContext as RddcItemConfigViewModel;
                // Toggling means clicking the current default clears it, so the list can be left
                // with no default; the loop below only clears the others.
                checkClick.IsDefault = !checkClick.IsDefault;

                //只保留一个选中项，其他都取消
                var allItems = this.SelectChannelLB.ItemsSource as ObservableCollection<RddcItemConfigViewModel>;
                foreach (var item in allItems)
                {
                    if (item != checkClick)
                        item.IsDefault = false;
                }
                this.ViewModel.IsModify = true;
            }
        }

        private void SelectChannelLB_LoadingRow(object sender, DataGridRowEventArgs e)
        {   
           // Row headers are 1-based numbers, so the row at index 0 shows 1.
           e.Row.Header = e.Row.GetIndex() + 1;  
        }
    }

}
