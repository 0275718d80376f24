/*
 * Builds a read-only tree of device groups and devices from a DAQManager and keeps it live by
 * polling a gateway channel. Construction calls LoadModel, which turns dotted group names and
 * devices into a DeviceGroup hierarchy. It then creates tree nodes, each of which builds a grid
 * that registers its tags in IOTagViewModels. Last, it starts two loops: one reads every
 * registered tag every 2 s, the other reads the current device's status every second while
 * selected. UpdateSubTag chooses the device the status loop queries, and Dispose clears _isAlive
 * so both loops end.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ZALVIRIO.SCADA.GatewayConfig.Clients;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayIOViewModel : BaseCollectionViewModel<BaseViewModel>, IDisposable
    {
        protected override bool IsModelMap
        {
            get;
            set;
        }

        private string _ip;
        private bool _IsSelected;
        private string _deviceStatus;
        private string _currentDevice;
        private string _channelStatus;
        private string _channelInfo;
        private string _lastSelectedFullPath = null;
        protected Thread ThreadRecieve
        {
            get;
            set;
        }
        public IGatewayChannel Channel { get; set; }

        internal DAQManager DAQManager { get; set; }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Keyed by tag full name; its keys are the tag list OnTrick sends to ReadIO, and replies
        /// are routed back through their "Key" entry.
        /// </summary>
        public Dictionary<string, GatewayIOItemViewModel> IOTagViewModels
        {
            get;
            set;
        }

        /// <summary>
        /// A blank stored value reads as "None", so after UpdateSubTag resets it the view shows
        /// "None" until the status loop fills it.
        /// </summary>
        public string DeviceStatus
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_deviceStatus))
                {
                    return _deviceStatus;
                }
                else
                {
                    return "None";
                }

            }
            set
            {
                if (_deviceStatus != value)
                {
                    _deviceStatus = value;
                    this.OnPropertyChanged("DeviceStatus");
                }
            }
        }
        public string ChannelStatus
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_channelStatus))
                {
                    return _channelStatus;
                }
                else
                {
                    return "UnKnown";
                }

            }
            set
            {
                if (_channelStatus != value)
                {
                    _channelStatus = value;
                    this.OnPropertyChanged("ChannelStatus");
                }
            }
        }

        public string ChannelInfo
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_channelInfo))
                {
                    return _channelInfo;
                }
                else
                {
                    return "Null";
                }
            }
            set
            {
                if (_channelInfo != value)
                {
                    _channelInfo = value;
                    this.OnPropertyChanged("ChannelInfo");
                }
            }
        }

        /// <summary>
        /// Clears the three status fields before switching, so values from the previous device are
        /// not left on screen. The root name "IO" maps to an empty device name, which makes
        /// GetStatus skip polling.
        /// </summary>
        internal void UpdateSubTag(string deviceFullName, IEnumerable<GatewayIOItemViewModel> group)
        {
            DeviceStatus = string.Empty;
            ChannelStatus = string.Empty;
            ChannelInfo = string.Empty;
            if (this._currentDevice != deviceFullName)
            {
                _currentDevice = deviceFullName == "IO" ? string.Empty : deviceFullName;
            }
        }

        private void UpdateDeviceStatus()
        {
            // Asks the gateway which channel the device is currently on, with a 5000 timeout; the
            // status properties are read only when a non-empty name comes back.
            var channelInfo = Channel.ExecRemoteMethod<string>("GetDeviceCurrentChannelName", new object[] { this._currentDevice }, null, 5000);
            if (!string.IsNullOrEmpty(channelInfo))
            {
                ChannelInfo = channelInfo;
                var deviceStatus = Channel.ReadProperty(this._currentDevice, "DeviceStatus");
                var channelStatus = Channel.ReadProperty(this._currentDevice, "ChannelStatus");
                int status;
                // The raw value is parsed as an int and turned into the enum member name. A number
                // with no matching member gives null from Enum.GetName, which the getter shows as
                // "None".
                if (deviceStatus?.Value != null && int.TryParse(deviceStatus.Value.ToString(), out status))
                {
                    DeviceStatus = Enum.GetName(typeof(ZALVIRIO.SCADA.IOCore.Device.DeviceStatus), status);
                }
                if (channelStatus?.Value != null && int.TryParse(channelStatus.Value.ToString(), out status))
                {
                    ChannelStatus = Enum.GetName(typeof(ZALVIRIO.SCADA.IOCore.Device.ChannelStatus), status);
                }
            }
        }

        /// <summary>
        /// 当前在dataGridview显示的所有item
        /// </summary>
        public List<GatewayIOItemViewModel> CurrentShowRowsItem { get; set; } = new List<GatewayIOItemViewModel>();
        private bool _isAlive = true;
        /// <summary>
        /// 显示根Node名称
        /// </summary>
        public string RootDisplayGroupName
        {
            get; set;
        } = "IO";
        /// <summary>
        /// 存储根Node名称
        /// </summary>
        public string RootSaveGroupName
        {
            get; set;
        } = "IO";
        /// <summary>
        /// Maps dotted full paths to group and device nodes; a parent path must already be present
        /// when a child or device is added.
        /// </summary>
        private Dictionary<string, DeviceGroup> _dicDeviceGroups { get; set; } = new Dictionary<string, DeviceGroup>();

        #region 初始化
        public GatewayIOViewModel(IGatewayChannel channel, DAQManager dAQManager)
        {
            IOTagViewModels = new Dictionary<string, GatewayIOItemViewModel>();
            this.Channel = channel;
            DAQManager = dAQManager;
            // With no DAQManager nothing is loaded and no polling thread starts.
            if (DAQManager == null)
            {
                Logger.Warn("服务节点界面加载时获取到的dAQManager为Null");
                return;
            }
            if (DAQManager?.DeviceGroupNames == null)
            {
                DAQManager.DeviceGroupNames = new List<DeviceGroupName>();
            }
            LoadModel();
            IsSelected = true;
        }
        #endregion

        #region LoadModel

        /// <summary>
        /// 加载model
        /// </summary>
        public sealed override void LoadModel()
        {
            if (DAQManager == null)
            {
                return;
            }
            LoadTreeAndDataGrid();
            // Only the receive thread is marked background; the status thread started below is a
            // foreground thread and keeps running until _isAlive is cleared.
            ThreadRecieve = new Thread(OnTrick);
            ThreadRecieve.IsBackground = true;
            ThreadRecieve.Start(this);
            new Thread(GetStatus).Start();
        }
        /// <summary>
        /// Polls about once a second. After an exception it logs, waits 3 s and then the 1 s in
        /// finally, so about 4 s pass before the next try.
        /// </summary>
        private void GetStatus(object state)
        {
            while (this._isAlive)
            {
                try
                {
                    if (IsSelected && !string.IsNullOrEmpty(_currentDevice))
                    {
                        UpdateDeviceStatus();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info(ex.Message);
                    Thread.Sleep(3000);
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }
        }
        /// <summary>
        /// Every 2 s, sends all registered tag names to ReadIO. Each returned item is JSON text
        /// deserialized into a dictionary: "Key" names the tag, and every other entry is set as a
        /// property on that tag's view model. For example, an item with Key "A.B.T1" and two other
        /// entries sets those two properties on the row registered as "A.B.T1". Any error is logged
        /// and the loop goes on.
        /// </summary>
        private void OnTrick(object state)
        {
            while (this._isAlive)
            {
                try
                {
                    var list = Channel.ReadIO(IOTagViewModels.Keys.ToList());
                    if (list != null)
                    {
                        foreach (var value in list)
                        {
                            var pair = JsonHelper.JsonDeserialize<Dictionary<string, object>>(value.ToString());
                            if (pair != null && pair.ContainsKey("Key"))
                            {
                                var key = pair["Key"];
                                var ioValue = IOTagViewModels[key.ToString()];
                                foreach (var item in pair)
                                {
                                    if (item.Key == "Key")
                                    {
                                        continue;
                                    }
                                    ioValue.SetIOPropertyValue(item.Key, item.Value);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                }
                finally
                {
                    Thread.Sleep(2000);
                }
            }
        }

        public GatewayIOGroupTreeNodeViewModel TreeViewModel
        { get; set; }

        public DeviceGroup RootDeviceGroup
        { get; set; }

        /// <summary>
        /// 负责treeNode、右侧dataGridView创建
        /// </summary>
        public void LoadTreeAndDataGrid()
        {
            // "?.Count <= 0" is false for a null list, so only an empty list is replaced, with a
            // single root group named by RootSaveGroupName.
            if (DAQManager.DeviceGroupNames?.Count <= 0)
            {
                DAQManager.DeviceGroupNames = new List<DeviceGroupName> { new DeviceGroupName() { Name = RootSaveGroupName } };
            }

            // Groups must be built before devices, because the device overload looks up its group
            // in _dicDeviceGroups.
            foreach (var item in DAQManager.DeviceGroupNames)
            {
                GetDeviceGroup(item);
            }
            if (DAQManager?.Devices?.Count > 0)
            {
                foreach (var item in DAQManager?.Devices)
                {
                    GetDeviceGroup(item);
                }
            }

            TreeViewModel = new GatewayIOGroupTreeNodeViewModel(DAQManager);
            AddChild(TreeViewModel);

            // RootDeviceGroup is the node of the last new single-segment name seen, and it cannot
            // be renamed, deleted or given siblings.
            var RootTreeNode = new GatewayIOGroupTreeNodeViewModel(this, RootDeviceGroup);
            RootTreeNode.AllowAddSameLevelNode = false;
            RootTreeNode.AllowReName = false;
            RootTreeNode.AllowDelete = false;
            RootTreeNode.EnableDisplayName = true;
            RootTreeNode.DisplayName = RootDisplayGroupName;
            TreeViewModel.AddChild(RootTreeNode);


            //迭代查找所有的treeView所有的子节点
            RecursionCreateTree(RootTreeNode, RootDeviceGroup.ChildGroups);
            // Restores the group whose DeviceGroupName was flagged isSelected (the last flagged
            // one wins) and otherwise selects the root.
            var selectNode = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(TreeViewModel.ChildViewModels, _lastSelectedFullPath) as GatewayIOGroupTreeNodeViewModel;
            if (selectNode != null)
            {
                TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(selectNode, true);
            }
            else
            {
                TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(RootTreeNode, true);
            }

            // Building the tree is not an edit, so the view starts unmodified.
            IsModify = false;
        }

        /// <summary>
        /// Creates a node for each missing prefix of a dotted name and links it under its parent.
        /// For "IO.Line1.Pump", i=0 gives "IO" with parent "" and makes it the root if new; i=1
        /// adds "IO.Line1" under "IO"; i=2 adds "IO.Line1.Pump" under "IO.Line1". Existing prefixes
        /// are reused, so a later "IO.Line2" adds one node.
        /// </summary>
        private void GetDeviceGroup(DeviceGroupName deviceGroupName)
        {
            if (deviceGroupName == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(deviceGroupName.Name))
            {
                return;
            }
            if (deviceGroupName.isSelected)
            {
                _lastSelectedFullPath = deviceGroupName.Name;
            }
            var nameParts = deviceGroupName.Name.Split('.');
            if (nameParts.Length == 0)
            {
                return;
            }
            for (int i = 0; i < nameParts.Length; i++)
            {
                var currentName = nameParts[i];
                var currentFullPath = string.Join(".", nameParts, 0, i + 1);
                var parentFullPath = string.Join(".", nameParts, 0, i);
                if (!_dicDeviceGroups.ContainsKey(currentFullPath))
                {
                    var addNode = new DeviceGroup(DAQManager) { Name = currentName, FullName = currentFullPath };
                    _dicDeviceGroups.Add(currentFullPath, addNode);
                    if (currentName == currentFullPath)
                    {
                        RootDeviceGroup = addNode;
                    }
                    else
                    {
                        _dicDeviceGroups[parentFullPath].ChildGroups.Add(addNode);
                    }
                }
            }
        }

        /// <summary>
        /// DeviceGroupName must be a full path already in _dicDeviceGroups, or the indexer throws
        /// KeyNotFoundException. A repeated device FullName makes Add throw ArgumentException.
        /// Either exception leaves LoadTreeAndDataGrid and the constructor. The device is added to
        /// its group's Devices and to a new IsDevice leaf under that group.
        /// </summary>
        private void GetDeviceGroup(BaseDevice device)
        {
            if (device == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(device.DeviceGroupName))
            {
                Logger.Warn($"device里面的DeviceGroupName为空");
                return;
            }
            var deviceGroup = _dicDeviceGroups[device.DeviceGroupName];
            deviceGroup.Devices.Add(device);
            var deviceNode = new DeviceGroup(DAQManager, true) { Name = device.Name, FullName = device.FullName };
            deviceNode.Devices.Add(device);
            deviceGroup.ChildGroups.Add(deviceNode);
            _dicDeviceGroups.Add(device.FullName, deviceNode);
        }

        /// <summary>
        /// Walks the hierarchy depth first. Device nodes stay leaves, and creating each node also
        /// builds its grid.
        /// </summary>
        private void RecursionCreateTree(GatewayIOGroupTreeNodeViewModel parentTreeNode, List<DeviceGroup> childGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }
            if (childGroups == null || childGroups.Count <= 0)
            {
                return;
            }
            foreach (var childNode in childGroups)
            {
                var childGroupNode = new GatewayIOGroupTreeNodeViewModel(this, childNode);
                parentTreeNode.AddChild(childGroupNode);
                if (!childNode.IsDevice)
                {
                    if (childNode.ChildGroups?.Count > 0)
                    {
                        RecursionCreateTree(childGroupNode, childNode.ChildGroups);
                    }
                }
            }

        }

        /// <summary>
        /// Recursively turns off rename, delete and move on every node in the given collection.
        /// </summary>
        private void SetNodeReadOnly(ObservableCollection<TreeNodeBaseViewModel> listNodes)
        {
            foreach (var treeNode in listNodes)
            {
                treeNode.AllowReName = false;
                treeNode.AllowDelete = false;
                treeNode.AllowMove = false;
                if (treeNode.ChildViewModels == null || treeNode.ChildViewModels.Count == 0)
                {
                    continue;
                }
                SetNodeReadOnly(treeNode.ChildViewModels);
            }
        }

        #endregion

        /// <summary>
        /// 设置IO点的值
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="value"></param>
        internal void SetIOTagValue(string fullPath, object value)
        {
            if (Channel != null)
            {
                ValueItem item = new ValueItem(fullPath, value);
                Channel.Write(item);
            }
        }
        #region 保存
        public override void SaveModel()
        {
        }
        #endregion

        /// <summary>
        /// Clearing the dictionary makes OnTrick send an empty tag list. Both loops stop only after
        /// their current sleep, once they see _isAlive false.
        /// </summary>
        public override void Dispose()
        {
            this.IOTagViewModels.Clear();
            this._isAlive = false;
        }
    }

    /// <summary>
    /// A node of the IO hierarchy: a group holds child groups plus the devices attached directly to
    /// it. A node made with isDevice true is a leaf holding just its own device.
    /// </summary>
    public class DeviceGroup
    {
        public DAQManager DAQManager { get; set; }

        public bool IsDevice { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public List<DeviceGroup> ChildGroups { get; set; } = new List<DeviceGroup>();

        public List<BaseDevice> Devices { get; set; } = new List<BaseDevice>();

        public DeviceGroup(DAQManager dAQManager, bool isDevice = false)
        {
            DAQManager = dAQManager;
            IsDevice = isDevice;
        }
    }
}
