/*
 * Hosts the device-link grid for the data-sync page and its toolbar commands. The constructor
 * builds the grid once from the view model's device list and binds the data contexts. It then
 * wires delete, clear-filter and refresh-connection commands to the buttons. SetDataContext can
 * later point the same grid at a rebuilt view model without recreating its columns. Delete asks
 * for confirmation, listing the selected MES device ids, before handing removal to the grid, and
 * AddButton lets the owning page append extra toolbar commands.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.ElectronToolKitView.View
{
    /// <summary>
    /// DeviceInfoSync.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceInfoSync : UserControl
    {
        /// <summary>
        /// Replaced by SetDataContext when the owning page rebuilds the device view model, so read
        /// it at call time rather than caching it.
        /// </summary>
        public DeviceInfoViewModel ViewModel;

        public UICommand DeleteCommand { get; set; }

        public UICommand ClearCommand { get; set; }

        public UICommand RefreshCommand { get; set; }
        public CustomDataGridView DeviceDataGridView { get; set; }
        public DeviceInfoSync(DeviceInfoViewModel deviceInfoViewModel)
        {
            InitializeComponent();
            ViewModel = deviceInfoViewModel;
            // Init has to run before SetDataContext, because SetDataContext dereferences the grid
            // that Init creates.
            Init();
            SetDataContext(deviceInfoViewModel);
            // Delete is enabled only while the grid has a selection; clear and refresh are always
            // enabled.
            DeleteCommand = new UICommand(new DelegateCommand(DeleteDevice), CanDelete, null, "删除设备");
            ClearCommand = new UICommand(new DelegateCommand(ClearStuff), () => { return true; }, null, "清除条件");
            RefreshCommand = new UICommand(new DelegateCommand(RefreshUrl), () => { return true; }, null, "刷新连接");
            DeleteDeviceBtn.UICommand = DeleteCommand;
            ClearStuffBtn.UICommand = ClearCommand;
            RefreshStuffBtn.UICommand = RefreshCommand;
        }

        private void Init()
        {
            try
            {
                deviceGrid.Children.Clear();
                DeviceDataGridView = new CustomDataGridView(ViewModel.ElectornDeviceViewModel);
                // Columns are generated once from the item view model type; later rebinds only
                // swap the grid's data context.
                DeviceDataGridView.CreateCol<ElectornDeviceItemViewModel>();
                DeviceDataGridView.SetDataContext(ViewModel.ElectornDeviceViewModel);
                deviceGrid.Children.Add(DeviceDataGridView);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        public void SetDataContext(DeviceInfoViewModel deviceInfoViewModel)
        {
            ViewModel = deviceInfoViewModel;
            DataContext = ViewModel;
            DeviceDataGridView.SetDataContext(deviceInfoViewModel.ElectornDeviceViewModel);
        }
        private bool CanDelete()
        {
            // The null-conditional chain yields null when the grid or its selection is missing,
            // and null > 0 is false, so the command stays disabled.
            if (DeviceDataGridView?.DataGrid?.SelectedItems?.Count > 0)
            {
                return true;
            }

            return false;
        }

        private object DeleteDevice(object[] paremeters)
        {
            IList selectedItems = DeviceDataGridView.DataGrid.SelectedItems;
            if (selectedItems.Count <= 0)
            {
                return null;
            }
            string message = string.Empty;
            foreach (var item in selectedItems)
            {
                // Selected rows that are not device items are left out of the prompt text.
                if (item is ElectornDeviceItemViewModel electornDevice && electornDevice != null)
                {
                    message += "\r\n" + electornDevice.MesDeviceId;
                }
            }

            // Declining leaves the selection untouched. For example, selecting devices 'A' and 'B'
            // lists 'A' and 'B' on separate lines under the question.
            if (!ScadaWindowManager.AskQuestion("是否删除以下设备关联?\r\n" + message))
            {
                return null;
            }
            // Removal is left to the grid, which acts on its own current selection.
            DeviceDataGridView.ExcuteDeleteVariable(null, null);
            return null;
        }

        private object ClearStuff(object[] paremeters)
        {
            // Each setter fires only on a change. Clearing the org empties the workshop list,
            // clearing the workshop empties the resources, and clearing the resource saves the
            // grid and shows an empty fetch. The next line then shows the full stored device set
            // again.
            ViewModel.OrgInfo = null;
            ViewModel.WorkShop = null;
            ViewModel.ResourceInfo = null;
            ViewModel.ElectornDeviceViewModel?.RefreshModel(ViewModel.TotalElectornDevices);
            return null;
        }
        private object RefreshUrl(object[] paremeters)
        {
            // The MES URL is re-read from the server settings, so a changed URL takes effect only
            // once it has been written there.
            ViewModel.RefreshUrl();
            return null;
        }

        public void AddButton(UICommand uICommand)
        {
            // A null command is ignored, so callers may pass optional commands.
            if (uICommand == null)
            {
                return;
            }
            var iconButton = new global::ZALVIRIO.SCADA.UICommon.Controls.IconButton();
            iconButton.UICommand = uICommand;
            stackPanelTools.Children.Add(iconButton);
        }
    }
}
