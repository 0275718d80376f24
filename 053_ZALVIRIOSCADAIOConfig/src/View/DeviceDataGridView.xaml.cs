/*
 * Code-behind for a WPF grid that lists a tree node's devices. It adds a read/write-mode combo
 * column and handles routed commands and buttons for edit, delete, save and export.
 * Double-clicking a device, protocol or channel cell opens a pop-up editor for that part of the
 * device. SetDataContext must run first, because almost every handler dereferences ViewModel
 * without checking it. Saving and switching to the IO tag list are not done here: the view raises
 * SaveButtonEvent or ChangeToIoTagListViewEvent and leaves the work to the subscriber. Cell
 * double-click handlers set a flag that makes the grid's row double-click handler skip its next
 * call.
 */
#region

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.Controls.ProgressBars.ProgressBar;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;
using DataGrid = System.Windows.Controls.DataGrid;

#endregion

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// Interaction logic for DeviceDataGridView
    /// </summary>
    public partial class DeviceDataGridView
    {
        #region 命令

        /// <summary>
        /// Static routed commands; the CanExcute and Excute/Execute handlers further down decide
        /// when each is available and what it does. ImportCommand's handler exports devices to a
        /// file.
        /// </summary>
        public static RoutedUICommand EditCommand = new RoutedUICommand();

        public static RoutedUICommand EditIOTagCommand = new RoutedUICommand();

        public static RoutedUICommand DeleteCommand = new RoutedUICommand();

        public static RoutedUICommand SaveCommand = new RoutedUICommand();

        public static RoutedUICommand RddcChannelCommand = new RoutedUICommand();

        public static RoutedUICommand RddcDeviceCommand = new RoutedUICommand();

        public static RoutedUICommand ImportCommand = new RoutedUICommand();

        #endregion
        private int _count;

        private ProgressBarWindow _animation;

        /// <summary>
        /// Tree node passed to SetDataContext, kept alongside the view model it belongs to.
        /// </summary>
        private DeviceTreeNodeViewModel _treeNode;

        #region 属性

        /// <summary>
        /// Null until SetDataContext assigns it; the command handlers assume it is set.
        /// </summary>
        public DeviceDataGridViewModel ViewModel { get; set; }

        /// <summary>
        /// Taken from the tree node's root grandparent with an as-cast, so it is null when that
        /// node is not a DeviceListViewModel.
        /// </summary>
        public DeviceListViewModel DeviceListViewModel { get; set; }

        /// <summary>
        /// Exposes the markup grid to other code; assigned once in the constructor.
        /// </summary>
        public DataGrid DataGrid { get; set; }
        #endregion
        #region 绑定呈现事件（“保存”，“切换IO变量”）

        /// <summary>
        /// 保存事件（为了通知设备树模型）
        /// </summary>
        public EventHandler SaveButtonEvent { get; set; }

        /// <summary>
        /// 跳转到IO变量面板事件（为了通知设备树模型）
        /// </summary>
        public EventHandler ChangeToIoTagListViewEvent { get; set; }

        #endregion //绑定呈现事件（“保存”，“切换IO变量”）

        #region 构造方法
        public DeviceDataGridView()
        {
             InitializeComponent();

             // The column binds each row's RWModeSelectVaue, which DeviceComInfo_MouseDoubleClick
             // also reads and writes back after its dialog closes.
             var column = new DataGridColComboBox("读写方式", "RWModeSelectVaue", "DicRWMode", "RWModeText")
             {
                 MinWidth = 100
             };
             // Index 3 places the combo column fourth, so the markup must already declare at least
             // three columns or Insert throws.
             myDataGrid.Columns.Insert(3, column.CreateColumn());
             DataGrid = myDataGrid;
        }
        #endregion

        #region 事件

        /// <summary>
        /// Set by the cell double-click handlers; grid_MouseDoubleClick resets it and skips
        /// navigation once, so one double-click does not both open a cell editor and switch to the
        /// IO tag page.
        /// </summary>
        private bool _mouseDoubleClickEvent { get; set; }

        /// <summary>
        ///  用户控件加载事件
        /// </summary>
        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional chain makes the comparison false when ViewModel or its list is
            // null, so no row is selected in that case.
            if (ViewModel?.ChildViewModels?.Count > 0) myDataGrid.SelectedIndex = 0;
        }

        /// <summary>
        ///数据上下文
        /// </summary>
        /// <param name="deviceDataGridViewModel"></param>
        /// <param name="treeNode"></param>
        public void SetDataContext(DeviceDataGridViewModel deviceDataGridViewModel, DeviceTreeNodeViewModel treeNode)
        {
            _treeNode = treeNode;
            ViewModel = deviceDataGridViewModel;
            // Walks two levels above the root node to reach the owning device list model.
            DeviceListViewModel = treeNode.RootTreeNode.Parent.Parent as DeviceListViewModel;
            DataContext = ViewModel;
            // Called directly so the first row is selected even when the data context changes
            // after the control has already loaded.
            UserControl_Loaded(null, null);
        }

        /// <summary>
        /// 新增按钮事件处理
        /// </summary>
        private void Btn_New_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.AddDevice();
                // The new device is selected by taking the last row, so this matches it only when
                // AddDevice appends to the end of the list.
                SelectLastRow();
                ScrollIntoView();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
                // Shows the stack trace with the message, unlike the other handlers, which use
                // ShowException.
                ScadaWorkbenchManager.ShowMessage(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        ///编辑点击按钮事件 
        /// </summary>
        private void Btn_Edit_OnClick(object sender, RoutedEventArgs e)
        {
            // ExcuteEdit ignores its arguments, so passing nulls is enough.
            ExcuteEdit(null, null);
        }

        /// <summary>
        /// 编辑按钮可用性判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing needs a view model, at least one device and a selected row; the same three
            // conditions gate the IO tag and delete commands.
            if (ViewModel == null || ViewModel.ChildViewModels.Count <= 0 || ViewModel.SelectedRow == null)
            {
                e.CanExecute = false;                
                // Keeps the context-menu item's enabled state in step with the command's result.
                if(editMenuItem != null)
                {
                    editMenuItem.IsEnabled = false;
                }

                return;
            }
            e.CanExecute = true;
            if (editMenuItem != null)
            {
                editMenuItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// 编辑按钮事件处理
        /// </summary>
        private void ExcuteEdit(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedRow != null)
                {
                    var deviceViewModel = ViewModel.SelectedRow as DeviceViewModel;
                    // A row whose Device is null is silently ignored rather than opened.
                    if (deviceViewModel.Device == null) return;
                    ViewModel.EditDevice(ViewModel, deviceViewModel);
                }
                else
                {
                    ScadaWorkbenchManager.ShowMessage("请选择要修改的设备", "提示");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "编辑设备出现异常！");
            }
        }

        /// <summary>
        ///编辑IO变量按钮判断 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteEditIOTag(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same availability rule as editing, but there is no menu item to update here.
            if (ViewModel == null || ViewModel.ChildViewModels.Count <= 0 || ViewModel.SelectedRow == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        ///编辑IO变量按钮事件处理 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteEditIOTag(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectedRow != null)
                {
                    ChangeToIOTagListView();
                }
                else
                {
                    ScadaWorkbenchManager.ShowMessage("请选择对应的设备", "提示");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "跳转到编辑变量页面出现异常！");
            }
        }

        /// <summary>
        ///双击事件切换到IO变量 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDoubleClickEvent)
            {
                _mouseDoubleClickEvent = false;
                return;
            }
            (sender as DataGrid)?.Focus();
            ChangeToIOTagListView();
        }

        /// <summary>
        /// 切换到IO变量页
        /// </summary>
        private void ChangeToIOTagListView()
        {
            try
            {
                if (ViewModel.SelectedRow != null)
                {

                    // Passes the view model as the sender so the subscriber can read the selected
                    // row from it.
                    ChangeToIoTagListViewEvent?.Invoke(ViewModel, null);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///删除按钮事件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Delete_OnClick(object sender, RoutedEventArgs e)
        {
            ExcuteDelete(null, null);
        }

        /// <summary>
        /// 删除按钮可用性判断 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ViewModel == null || ViewModel.ChildViewModels.Count <= 0 || ViewModel.SelectedRow == null)
            {
                e.CanExecute = false;
                if (deleteMenuItem != null)
                {
                    deleteMenuItem.IsEnabled = false;

                }

                return;
            }

            e.CanExecute = true;
            if (deleteMenuItem != null)
            {
                deleteMenuItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// 删除按钮事件处理 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
               if(ViewModel.SelectedRow != null) 
               {
                    // Nothing is removed unless the user confirms the question naming the selected
                    // device.
                    var isConfirm = ScadaWorkbenchManager.AskQuestion("请确认是否删除设备：" + ViewModel.SelectedRow.Name, "提示");
                    if (isConfirm)
                    {
                        // Index is captured before deletion so a neighbouring row can be selected
                        // afterwards.
                        var index = myDataGrid.SelectedIndex;
                        var currentDevice = ViewModel.SelectedRow as DeviceViewModel;
                        ViewModel.DeleteDevice(currentDevice, false);
                        // Refresh makes the grid re-read its source so Items.Count below reflects
                        // the removal.
                        myDataGrid.Items.Refresh();
                        // Example with five rows: deleting index 2 leaves four, 3 >= 2, so index 2
                        // (the next device) is selected; deleting index 4 leaves four, 3 >= 4
                        // fails, so index 3 is selected; deleting the only row leaves nothing
                        // selected.
                        if (index >= 0 && myDataGrid.Items.Count - 1 >= index)
                            myDataGrid.SelectedIndex = index;
                        else if (index > 0)
                            myDataGrid.SelectedIndex = index - 1;
                        myDataGrid.Focus();
                    }
                }
                else
                {
                    ScadaWorkbenchManager.ShowMessage("请选择要删除的设备", "提示");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "删除出现异常！");
            }
        }

        /// <summary>
        /// 保存按钮事件 
        /// </summary>
        private void Btn_Save_OnClick(object sender, RoutedEventArgs e)
        {
            ExcuteSave(null, null);
        }

        /// <summary>
        /// 保存按钮可用性判断 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExcuteSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is available only while the view model reports unsaved changes.
            if (ViewModel == null || !ViewModel.IsModify)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        /// <summary>
        /// 保存按钮事件处理 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExcuteSave(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The sender and arguments are passed on as received, so they are null when the
                // Save button triggers this.
                SaveButtonEvent?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex); 
                ScadaWorkbenchManager.ShowException(ex, "设备列表页面保存出现异常！");
            }
        }

        /// <summary>
        /// 设备类型/地址/选项双击事件（弹出协议页面）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceComInfo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The flag is set first, so even an early return below still stops the row
            // double-click from navigating.
            _mouseDoubleClickEvent = true;
            var deviceModel = (DeviceViewModel)myDataGrid.CurrentItem;
            if (deviceModel == null)
            {
                return;
            }
            // The combo's current value is copied into the device before the dialog opens, so the
            // dialog starts from what the grid shows; the old mode is kept to restore on cancel.
            var preReadWirte = deviceModel.Device.ReadWriteMode;
            deviceModel.Device.ReadWriteMode = (ReadWriteMode)deviceModel.RWModeSelectVaue;
            var frm = new AutoPopFrm { ContentSource = new DeviceAdvanceConfigView(deviceModel.Device) };
            if (frm == null) return;
            var ret = ScadaWorkbenchManager.ShowWindow(frm.CreateWindowSetting("修改设备信息"));
            if (ret.Value)
            {
                // On OK the summary text is rebuilt from the edited device, and the mode chosen in
                // the dialog is copied back to the combo column.
                deviceModel.DeviceComInfo = deviceModel.JoinDeviceComInfo();
                deviceModel.RWModeSelectVaue = (int)deviceModel.Device.ReadWriteMode;
            }
            else
            {
                // On cancel only the read/write mode is restored; the dialog may already have
                // edited other device fields directly.
                deviceModel.Device.ReadWriteMode = preReadWirte;
            }
        }

        /// <summary>
        /// 通道/选项双击事件（弹出通道页面）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Channels_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _mouseDoubleClickEvent = true;
            var deviceModel = (DeviceViewModel)myDataGrid.CurrentItem;
            if (deviceModel == null)
            {
                return;
            }
            // The channel editor works on the device object itself; on OK the row's channel text
            // is rebuilt and the channel redundancy model re-checks it.
            var frm = new AutoPopFrm { ContentSource = new ChannelListView(deviceModel.Device) };
            if (frm == null) return;
            var ret = ScadaWorkbenchManager.ShowWindow(frm.CreateWindowSetting("通道信息修改"));
            if (ret.Value)
            {
                deviceModel.Channels = deviceModel.JoinChannels();
                deviceModel.RddcChannelViewModel.Check();
            }
        }


        /// <summary>
        /// 协议/选项双击事件（弹出协议页面）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Protocol_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _mouseDoubleClickEvent = true;
            var deviceModel = (DeviceViewModel)myDataGrid.CurrentItem;
            if (deviceModel == null)
            {
                return;
            }
            // The protocol editor is chosen by device type; when no configuration is registered
            // for that type, the event is logged and nothing opens.
            DeviceConfigInfo deviceConfigInfo = DeviceInfoHelper.GetDeviceConfigInfo(deviceModel.Device.DeviceType); //获取通用区
            if (deviceConfigInfo == null)
            {
                Logger.Warn("协议信息双击事件中，_deviceConfigInfo为null");
                return;
            }
            // The view is created with the device as its only constructor argument and must be a
            // BaseView, or the cast throws.
            var view = deviceConfigInfo.GetDeviceView(new object[] { deviceModel.Device });          
            var frm = new AutoPopFrm { ContentSource = (BaseView)view };
            if (frm == null) return;
            var ret = ScadaWorkbenchManager.ShowWindow(frm.CreateWindowSetting("协议信息修改"));
            if (ret.Value)
            {
                // Only the protocol text is refreshed on OK; nothing is rolled back on cancel.
                deviceModel.Protocol = deviceModel.JoinProtocol();
            }

        }

        //在父级元素中查找符合类型T的元素
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches the exact type only, not subclasses, and returns null when no ancestor
            // matches.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }

        /// <summary>
        /// DataGrid添加行号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show 1-based numbers, so the row at index 0 is labelled 1.
            e.Row.Header = (e.Row.GetIndex() + 1);
        }

        #endregion

        #region 方法

        /// <summary>
        /// 选中最后一行
        /// </summary>
        private void SelectLastRow()
        {
            // With four items the selection moves to index 3; an empty grid is left unchanged.
            if (myDataGrid.Items.Count >= 1)
            {
                myDataGrid.SelectedIndex = myDataGrid.Items.Count - 1;
                myDataGrid.Focus();
            }
        }

        private void ScrollIntoView()
        {
            // Scrolls only when something is selected, for example after SelectLastRow.
            if (myDataGrid.SelectedItem != null) myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
        }
        #endregion

        //通道冗余按钮
        private void ExecuteRddcChannelConfig(object sender, ExecutedRoutedEventArgs e)
        {
            var deviceModel = ViewModel.SelectedRow as DeviceViewModel;
            if (deviceModel.Device == null)
            {
                return;
            }
            // Virtual devices are refused with a message.
            if (deviceModel.Device is VirtualDevice)
            {
                ScadaWorkbenchManager.ShowMessage("虚拟设备不支持通道冗余");
                return;
            }
        }

        /// <summary>
        /// 设备冗余按钮
        /// </summary>
        private void ExecuteRddcDeviceConfig(object sender, ExecutedRoutedEventArgs e)
        {
            var device = (ViewModel.SelectedRow as DeviceViewModel).Device;
        }

        /// <summary>
        /// 导出按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteImportConfig(object sender, ExecutedRoutedEventArgs e)
        {
            // An empty list ends the command with a message before any dialog opens.
            if (ViewModel.ChildViewModels.Count == 0)
            {
                ScadaWindowManager.ShowMessage("表中无数据", "提示");
                return;
            }

            // The view model supplies the suggested file name, and the dialog opens on the desktop
            // with two Excel formats to choose from.
            string fileName = ViewModel.GetDefaultExportFileName();
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Filter = "Excel 97-2003工作簿(*.xls)|*.xls|Excel 工作簿(*.xlsx)|*.xlsx",
                FileName = fileName
            };


            var ret = saveFileDialog.ShowDialog();
            bool rints = true;
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancelled dialog.
            if (ret == rints)//保存文件的路径
            {
                try
                {
                    this._count = 1;
                    string result = "";//存储导出的结果
                    // ExportDevice reports success through its return value and fills result with
                    // details, which are shown on both success and failure.
                    if (ViewModel.ExportDevice(saveFileDialog.FileName, out result))//将设备导出到指定的文件中
                        ScadaWindowManager.ShowMessage("导出成功！\r\n路径：" + saveFileDialog.FileName + ("\r\n" + result), "提示");
                    else ScadaWindowManager.ShowMessage("导出失败！详情如下：\r\n" + result);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    ScadaWindowManager.ShowException(ex, "导出出现异常！");
                }
            }

            // Focus returns to the grid whether the export ran, failed or was cancelled.
            myDataGrid.Focus();
        }

        private void CanExcuteImport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled only when a view model exists and holds no devices; with no view model the
            // command stays enabled.
            if (ViewModel != null && ViewModel.ChildViewModels.Count <= 0)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;

        }

        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete is caught in the preview phase and marked handled, so the grid's own row
            // deletion never runs; deletion always goes through ExcuteDelete and its confirmation.
            if (e.Key == Key.Delete)
            {
                if(myDataGrid.SelectedItems != null && myDataGrid.SelectedItems.Count > 0)
                {
                    ExcuteDelete(null, null);
                }
                e.Handled = true;
            }
        }
    }
}
