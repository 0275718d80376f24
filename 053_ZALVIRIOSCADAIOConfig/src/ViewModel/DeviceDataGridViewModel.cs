using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOConfig.View;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 设备组下的设备列表：每行一个 DeviceViewModel，与树上的设备节点同序
    /// </summary>
    public class DeviceDataGridViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// 所属树节点
        /// </summary>
        public DeviceTreeNodeViewModel TreeNode { get; set; }

        /// <summary>
        /// 设备组
        /// </summary>
        public DeviceGroup DeviceGroup { get; set; }

        public DeviceDataGridViewModel(DeviceTreeNodeViewModel treeNode, DeviceGroup deviceGroup)
        {
            TreeNode = treeNode;
            Parent = treeNode;
            DeviceGroup = deviceGroup;
            Model = deviceGroup;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (DeviceGroup == null) return;
            foreach (var device in DeviceGroup.Devices)
            {
                AddChild(new DeviceViewModel(this, device));
            }
            IsModify = false;
        }

        /// <summary>
        /// 树的根节点
        /// </summary>
        public TreeNodeBaseViewModel GetRootNode()
        {
            return TreeNode?.RootTreeNode;
        }

        /// <summary>
        /// 列表中是否已有同名设备
        /// </summary>
        public bool JudgeExistDevice(ObservableCollection<BaseViewModel> devices, string name)
        {
            return devices != null && devices.Any(d => d.Name == name);
        }

        /// <summary>
        /// 选驱动、建设备（驱动的 RunType），在设备配置窗口里编辑，确定后加入列表和树
        /// </summary>
        public void AddDevice()
        {
            var selectView = new SelectDeviceView();
            ScadaWorkbenchManager.ShowWindow(selectView.CreateWindowSetting());
            BaseDevice device = selectView.Device;
            if (device == null) return;
            device.Name = GetNewName(device.DeviceType, 1);
            device.DeviceGroupName = TreeNode?.GetFullPathNameToRoot();

            var view = new CreateOrModifyDevice(this, device, false);
            if (ScadaWorkbenchManager.ShowWindow(view.CreateWindowSetting("添加设备", false)) != true) return;

            var deviceGroup = new DeviceGroup(DeviceGroup?.DAQManager, true) { Name = device.Name, FullName = device.FullName };
            deviceGroup.Devices.Add(device);
            DeviceGroup?.Devices.Add(device);
            DeviceGroup?.ChildGroups.Add(deviceGroup);
            AddChild(new DeviceViewModel(this, device));
            TreeNode?.AddChild(new DeviceTreeNodeViewModel(deviceGroup));
            SelectedRow = ChildViewModels.LastOrDefault();
            IsModify = true;
        }

        /// <summary>
        /// 在设备配置窗口里修改设备，确定后刷新该行
        /// </summary>
        public void EditDevice(DeviceDataGridViewModel deviceDataGridViewModel, DeviceViewModel deviceViewModel)
        {
            if (deviceViewModel?.Device == null) return;
            var view = new CreateOrModifyDevice(deviceDataGridViewModel, deviceViewModel.Device, true);
            if (ScadaWorkbenchManager.ShowWindow(view.CreateWindowSetting("修改设备", true)) != true) return;
            deviceViewModel.LoadModel();
            deviceViewModel.IsModify = true;
        }

        /// <summary>
        /// 从列表删除设备；isMove 为 true 时只是移到别的组，树节点由移动处理
        /// </summary>
        public void DeleteDevice(DeviceViewModel deviceViewModel, bool isMove)
        {
            if (deviceViewModel == null) return;
            DeviceGroup?.Devices.Remove(deviceViewModel.Device);
            DeviceGroup?.ChildGroups.RemoveAll(g => g.IsDevice && g.Devices.Contains(deviceViewModel.Device));
            if (!isMove && TreeNode != null)
            {
                var node = TreeNode.ChildViewModels.FirstOrDefault(n => n.Name == deviceViewModel.Name);
                if (node != null) TreeNode.RemoveChild(node);
            }
            Remove(deviceViewModel);
        }

        /// <summary>
        /// 设备或设备组改名：组改名改各设备的组名，设备改名改对应的树节点
        /// </summary>
        public void DeviceNameChangeHandler(NameChangedArgs args)
        {
            if (args == null) return;
            if (args.GroupNameChanged)
            {
                foreach (DeviceViewModel item in ChildViewModels.OfType<DeviceViewModel>())
                {
                    if (item.Device != null) item.Device.DeviceGroupName = TreeNode?.GetFullPathNameToRoot();
                }
                return;
            }
            var node = TreeNode?.ChildViewModels.FirstOrDefault(n => n.Name == args.OldName);
            if (node != null) node.Name = args.NewName;
        }

        /// <summary>
        /// 导出设备列表（名称、类型、组、描述）到 Excel 文件
        /// </summary>
        public bool ExportDevice(string fileName, out string result)
        {
            return ExportDevices(fileName, ChildViewModels.OfType<DeviceViewModel>().Select(d => d.Device), out result);
        }

        /// <summary>
        /// 每个设备一行：名称、类型、组、描述
        /// </summary>
        public static bool ExportDevices(string fileName, IEnumerable<BaseDevice> devices, out string result)
        {
            var list = devices.ToList();
            var columns = new List<ColumnInfo> { new ColumnInfo("Name", "名称"), new ColumnInfo("DeviceType", "设备类型"), new ColumnInfo("DeviceGroupName", "设备组"), new ColumnInfo("Description", "描述") };
            if (!ImportAndExportHelper.Export(fileName, list, columns, out result))
            {
                return false;
            }
            result = "共导出" + list.Count + "个设备";
            return true;
        }
    }
}
