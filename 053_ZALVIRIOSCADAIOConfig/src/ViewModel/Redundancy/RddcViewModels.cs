using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy
{
    /// <summary>
    /// 冗余路径转换：树上的根显示名换成保存用的 "IO"
    /// </summary>
    public static class RddcConvertHelper
    {
        /// <summary>
        /// Replaces the first dot-separated segment with "IO", e.g. "Root.Line1.Dev" becomes
        /// "IO.Line1.Dev". A path without dots becomes just "IO". Null or empty is returned
        /// unchanged.
        /// </summary>
        public static string ConvertToSaveFormat(string treePath)
        {
            if (string.IsNullOrEmpty(treePath)) return treePath;
            string[] names = treePath.Split('.');
            names[0] = "IO";
            return string.Join(".", names);
        }

        /// <summary>
        /// 树下所有设备行，键为保存格式的设备全名
        /// </summary>
        public static Dictionary<string, DeviceViewModel> GetTreeInfoDic(TreeNodeBaseViewModel rootNode)
        {
            var dic = new Dictionary<string, DeviceViewModel>();
            Collect(rootNode, dic);
            return dic;
        }

        /// <summary>
        /// Walks the tree depth-first and adds every device row of every node's grid.
        /// </summary>
        private static void Collect(TreeNodeBaseViewModel node, Dictionary<string, DeviceViewModel> dic)
        {
            if (node == null) return;
            if (node.DataCollection is DeviceDataGridViewModel grid)
            {
                foreach (var device in grid.ChildViewModels.OfType<DeviceViewModel>())
                {
                    // A duplicate full name overwrites the earlier entry, so the last row found
                    // wins.
                    dic[ConvertToSaveFormat(node.GetFullPathNameToRoot() + "." + device.Name)] = device;
                }
            }
            foreach (var child in node.ChildViewModels)
            {
                Collect(child, dic);
            }
        }
    }

    /// <summary>
    /// 冗余列表的一项（通道名或设备全名），IsDefault 为默认项
    /// </summary>
    public class RddcItemConfigViewModel : NotifyPropertyChanged
    {
        private bool _isDefault;

        public string Name { get; set; }

        public bool IsDefault
        {
            get => _isDefault;
            set { _isDefault = value; OnPropertyChanged(); }
        }
    }

    /// <summary>
    /// 设备行的通道冗余设置
    /// </summary>
    public class RddcChannelViewModel
    {
        private readonly BaseDevice _device;

        public RddcChannelViewModel(DeviceViewModel deviceViewModel, BaseDevice device)
        {
            DeviceViewModel = deviceViewModel;
            _device = device;
        }

        public DeviceViewModel DeviceViewModel { get; }

        public List<string> RddcChannels { get; set; } = new List<string>();

        public string DefaultChannel { get; set; }

        public void LoadModel()
        {
            // Copied, so editing the list leaves the device untouched until SaveModel; a null list
            // loads as empty.
            RddcChannels = new List<string>(_device.RddcChannels ?? new List<string>());
            DefaultChannel = _device.DefaultChannel;
        }

        public void SaveModel()
        {
            _device.RddcChannels = new List<string>(RddcChannels);
            _device.DefaultChannel = DefaultChannel;
        }

        /// <summary>
        /// 通道改动后去掉已不存在的冗余通道
        /// </summary>
        public void Check()
        {
            // Example: channels {A, B}, RddcChannels {A, C}, default C gives RddcChannels {A} and
            // default A. A null default stays null, and the default becomes null when no channel
            // remains.
            var names = _device.Channels.Select(c => c.Name).ToList();
            RddcChannels.RemoveAll(c => !names.Contains(c));
            if (DefaultChannel != null && !names.Contains(DefaultChannel)) DefaultChannel = RddcChannels.FirstOrDefault();
        }
    }

    /// <summary>
    /// 设备行的设备冗余设置
    /// </summary>
    public class RddcDeviceViewModel
    {
        private readonly BaseDevice _device;

        public RddcDeviceViewModel(DeviceViewModel deviceViewModel, BaseDevice device)
        {
            DeviceViewModel = deviceViewModel;
            _device = device;
        }

        public DeviceViewModel DeviceViewModel { get; }

        public List<string> RddcDevices { get; set; } = new List<string>();

        public string DefaultDevice { get; set; }

        public void LoadModel()
        {
            RddcDevices = new List<string>(_device.RddcDevices ?? new List<string>());
            DefaultDevice = _device.DefaultDevice;
        }

        public void SaveModel()
        {
            _device.RddcDevices = new List<string>(RddcDevices);
            _device.DefaultDevice = DefaultDevice;
        }
    }

    /// <summary>
    /// 冗余配置页的公共部分：切换变量、工作变量、已选冗余项
    /// </summary>
    public abstract class RddcConfigViewModel : NotifyPropertyChanged
    {
        private string _switchTag;
        private string _workTag;

        protected RddcConfigViewModel(DeviceViewModel deviceViewModel, BaseDevice device)
        {
            DeviceViewModel = deviceViewModel;
            // The row's Device takes precedence over the passed device; LoadModel needs one of
            // them to be non-null.
            Device = deviceViewModel?.Device ?? device;
        }

        public DeviceViewModel DeviceViewModel { get; }

        public BaseDevice Device { get; }

        public ObservableCollection<RddcItemConfigViewModel> RddcItems { get; } = new ObservableCollection<RddcItemConfigViewModel>();

        public string SwitchTag
        {
            get => _switchTag;
            set { _switchTag = value; OnPropertyChanged(); }
        }

        public string WorkTag
        {
            get => _workTag;
            set { _workTag = value; OnPropertyChanged(); }
        }

        public abstract void LoadModel();

        public abstract void SaveModel();

        public virtual void Set(ChannelListViewModel channelListViewModel) { }

        public virtual void BeforeOpen() { }

        protected void LoadItems(IEnumerable<string> names, string defaultName)
        {
            RddcItems.Clear();
            foreach (var name in names)
            {
                // Exact name match; with a null defaultName no item is default.
                RddcItems.Add(new RddcItemConfigViewModel { Name = name, IsDefault = name == defaultName });
            }
        }
    }

    /// <summary>
    /// 通道冗余配置：从设备的通道中选冗余通道
    /// </summary>
    public class RddcChannelsConfigViewModel : RddcConfigViewModel
    {
        private ChannelListViewModel _channelListViewModel;

        public RddcChannelsConfigViewModel(DeviceViewModel deviceViewModel) : base(deviceViewModel, null) { }

        public RddcChannelsConfigViewModel(BaseDevice device) : base(null, device) { }

        public ObservableCollection<string> AllChannels { get; } = new ObservableCollection<string>();

        public override void LoadModel()
        {
            AllChannels.Clear();
            foreach (var channel in Device.Channels) AllChannels.Add(channel.Name);
            var rddc = DeviceViewModel?.RddcChannelViewModel;
            // Pending settings on the row win over the values saved on the device.
            LoadItems(rddc?.RddcChannels ?? Device.RddcChannels ?? new List<string>(), rddc != null ? rddc.DefaultChannel : Device.DefaultChannel);
            SwitchTag = DeviceViewModel != null ? DeviceViewModel.SwitchChannelTag : Device.SwitchChannelTag;
            WorkTag = DeviceViewModel != null ? DeviceViewModel.WorkChannelTag : Device.WorkChannelTag;
            IsModify = false;
        }

        public override void SaveModel()
        {
            var names = RddcItems.Select(i => i.Name).ToList();
            // Only the first item marked default is saved.
            var defaultName = RddcItems.FirstOrDefault(i => i.IsDefault)?.Name;
            Device.RddcChannels = names;
            Device.DefaultChannel = defaultName;
            Device.SwitchChannelTag = SwitchTag;
            Device.WorkChannelTag = WorkTag;
            if (DeviceViewModel != null)
            {
                DeviceViewModel.SwitchChannelTag = SwitchTag;
                DeviceViewModel.WorkChannelTag = WorkTag;
                // Reloads the row's copy so it matches what was just written to the device.
                DeviceViewModel.RddcChannelViewModel?.LoadModel();
            }
            IsModify = false;
        }

        /// <summary>
        /// 设备配置窗口里正在编辑的通道列表
        /// </summary>
        public override void Set(ChannelListViewModel channelListViewModel)
        {
            _channelListViewModel = channelListViewModel;
        }

        /// <summary>
        /// 打开前按正在编辑的通道刷新可选通道，去掉已删除的
        /// </summary>
        public override void BeforeOpen()
        {
            if (_channelListViewModel == null) return;
            AllChannels.Clear();
            foreach (var channel in _channelListViewModel.ChildViewModels) AllChannels.Add(channel.Name);
            // ToList first, so removing items does not change the sequence being enumerated.
            foreach (var item in RddcItems.Where(i => !AllChannels.Contains(i.Name)).ToList())
            {
                RddcItems.Remove(item);
                IsModify = true;
            }
        }
    }

    /// <summary>
    /// 设备冗余配置：同组设备共用一份冗余列表
    /// </summary>
    public class RddcDevicesConfigViewModel : RddcConfigViewModel
    {
        private readonly TreeNodeBaseViewModel _rootNode;
        private readonly string _currentDeviceFullName;
        /// <summary>
        /// Group members as loaded; SaveModel compares against them to clear the devices that left.
        /// </summary>
        private List<string> _oldGroup = new List<string>();

        public RddcDevicesConfigViewModel(DeviceViewModel deviceViewModel, TreeNodeBaseViewModel rootNode, string currentDeviceFullName)
            : base(deviceViewModel, null)
        {
            _rootNode = rootNode;
            _currentDeviceFullName = currentDeviceFullName;
        }

        public RddcDevicesConfigViewModel(BaseDevice device, TreeNodeBaseViewModel rootNode, string currentDeviceFullName)
            : base(null, device)
        {
            _rootNode = rootNode;
            _currentDeviceFullName = currentDeviceFullName;
        }

        public override void LoadModel()
        {
            var rddc = DeviceViewModel?.RddcDeviceViewModel;
            _oldGroup = new List<string>(rddc?.RddcDevices ?? Device.RddcDevices ?? new List<string>());
            LoadItems(_oldGroup, rddc != null ? rddc.DefaultDevice : Device.DefaultDevice);
            if (!RddcItems.Any(i => i.Name == _currentDeviceFullName))
            {
                // The current device is always in the list, first, and is default only when no
                // other item is.
                RddcItems.Insert(0, new RddcItemConfigViewModel { Name = _currentDeviceFullName, IsDefault = RddcItems.All(i => !i.IsDefault) });
            }
            SwitchTag = DeviceViewModel != null ? DeviceViewModel.SwitchDeviceTag : Device.SwitchDeviceTag;
            WorkTag = DeviceViewModel != null ? DeviceViewModel.WorkDeviceTag : Device.WorkDeviceTag;
            IsModify = false;
        }

        /// <summary>
        /// 该设备已在别的冗余设备组中
        /// </summary>
        public bool InAnotherDeviceGroup(string treePath)
        {
            var name = RddcConvertHelper.ConvertToSaveFormat(treePath);
            return FindGroup(name) != null;
        }

        /// <summary>
        /// 把当前设备并入所选设备所在的组
        /// </summary>
        public void AddAllGroup(string treePath)
        {
            // The found group's members replace the list; the current device's existing item, if
            // any, is appended at the end.
            var group = FindGroup(RddcConvertHelper.ConvertToSaveFormat(treePath));
            if (group == null) return;
            var current = RddcItems.FirstOrDefault(i => i.Name == _currentDeviceFullName);
            LoadItems(group.RddcDevices, group.DefaultDevice);
            if (!RddcItems.Any(i => i.Name == _currentDeviceFullName))
            {
                RddcItems.Add(current ?? new RddcItemConfigViewModel { Name = _currentDeviceFullName });
                // Cleared so the joined group's default stays the only default.
                RddcItems.Last().IsDefault = false;
            }
            IsModify = true;
        }

        private RddcDeviceViewModel FindGroup(string name)
        {
            // Rebuilds the whole tree dictionary on every call.
            foreach (var item in RddcConvertHelper.GetTreeInfoDic(_rootNode))
            {
                // Only a group of more than one member that contains the name and does not already
                // hold the current device counts. Joining a group that already includes the
                // current device finds nothing.
                if (item.Key == _currentDeviceFullName) continue;
                var rddc = item.Value.RddcDeviceViewModel;
                if (rddc != null && rddc.RddcDevices.Count > 1 && rddc.RddcDevices.Contains(name) && !rddc.RddcDevices.Contains(_currentDeviceFullName))
                {
                    return rddc;
                }
            }
            return null;
        }

        public override void SaveModel()
        {
            var names = RddcItems.Select(i => i.Name).ToList();
            var defaultName = RddcItems.FirstOrDefault(i => i.IsDefault)?.Name;
            var devices = RddcConvertHelper.GetTreeInfoDic(_rootNode);
            // 移出组的设备清空冗余设置，组内各设备写同一份列表
            foreach (var name in _oldGroup.Where(n => !names.Contains(n)))
            {
                // Devices with no tree row or no RddcDeviceViewModel are skipped; the same applies
                // to the members below.
                if (devices.TryGetValue(name, out var removed) && removed.RddcDeviceViewModel != null)
                {
                    removed.RddcDeviceViewModel.RddcDevices = new List<string>();
                    removed.RddcDeviceViewModel.DefaultDevice = null;
                    removed.IsModify = true;
                }
            }
            foreach (var name in names)
            {
                if (name != _currentDeviceFullName && devices.TryGetValue(name, out var member) && member.RddcDeviceViewModel != null)
                {
                    // Each member gets its own copy of the shared list and default.
                    member.RddcDeviceViewModel.RddcDevices = new List<string>(names);
                    member.RddcDeviceViewModel.DefaultDevice = defaultName;
                    member.IsModify = true;
                }
            }
            // A list holding only the current device is saved as no group, and its default is
            // cleared too. For example, {"IO.A"} saves an empty list and a null default.
            var groupNames = names.Count > 1 ? names : new List<string>();
            Device.RddcDevices = new List<string>(groupNames);
            Device.DefaultDevice = groupNames.Count > 0 ? defaultName : null;
            Device.SwitchDeviceTag = SwitchTag;
            Device.WorkDeviceTag = WorkTag;
            if (DeviceViewModel != null)
            {
                DeviceViewModel.SwitchDeviceTag = SwitchTag;
                DeviceViewModel.WorkDeviceTag = WorkTag;
                DeviceViewModel.RddcDeviceViewModel?.LoadModel();
            }
            // The next save compares against this membership.
            _oldGroup = names;
            IsModify = false;
        }
    }
}
