/*
 * Turns a DAQManager's flat configuration into an editable device tree and back again. On load,
 * dotted group names such as IO.Line1 are split into a chain of DeviceGroup objects held in
 * _dicDeviceGroups. Each device is attached under its group, and RecursionCreateTree mirrors the
 * result as tree node view models under a fixed root node. On save, the group names and device
 * list are cleared and SaveTreeInfo walks the tree to rebuild them while collecting tag dispatcher
 * settings, which SaveDatabaseConfig passes to the HDA plug-in. LoadDatabaseConfig does the
 * reverse for the database configuration and the per-tag settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public partial class DeviceListViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        #region 字段

        /// <summary>
        /// Keyed by dotted full path for both groups and devices. A device's FullName must differ
        /// from every group path and from every other device's FullName, or Dictionary.Add throws.
        /// </summary>
        private Dictionary<string, DeviceGroup> _dicDeviceGroups { get; set; } = new Dictionary<string, DeviceGroup> ();
        /// <summary>
        /// The data source registered under the module name TagServer. LoadDatabaseConfig reads it,
        /// and SaveDatabaseConfig gives it the current database configuration.
        /// </summary>
        private DataSource _tagDataSource;
        /// <summary>
        /// Tag dispatcher settings gathered from modified device nodes during SaveTreeInfo and
        /// handed to SaveDatabaseConfig. It is cleared at the start of each save.
        /// </summary>
        private List<KeyValuePair<string, DispatcherSetting>> _dataBaseList =
            new List<KeyValuePair<string, DispatcherSetting>> ();

        /// <summary>
        /// Full path of the last group name marked as selected, used to reselect that node after
        /// loading.
        /// </summary>
        private string _lastSelectedFullPath;
        #endregion 字段
        #region 属性

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 树的ViewModel
        /// </summary>
        public DeviceGroupTreeNodeViewModel TreeViewModel { get; set; }

        /// <summary>
        /// 根设备组
        /// </summary>
        public DeviceGroup RootDeviceGroup { get; set; }

        public DAQManager DAQManager { get; set; }

        /// <summary>
        /// Label shown on the root tree node; saved paths use RootSaveGroupName instead.
        /// </summary>
        public string RootDisplayGroupName { get; set; } = "设备集合";

        public string RootSaveGroupName { get; set; } = "IO";

        #endregion 属性

        #region 构造函数

        public DeviceListViewModel (DAQManager dAQManager)
        {
            try
            {
                // With a null manager the constructor returns early, leaving DAQManager null and
                // nothing loaded.
                if (dAQManager == null)
                {
                    Logger.Info ("设备列表页面传进来的dAQManager为Null");
                    return;
                }
               
                DAQManager = dAQManager;
                // LoadModel tests the group-name list with a null-conditional Count, which
                // evaluates to false for a null list. The list must therefore exist before
                // LoadModel runs, or the default root group is never added.
                if (dAQManager?.DeviceGroupNames == null)
                {
                    dAQManager.DeviceGroupNames = new List<DeviceGroupName> ();
                }
               
                Model = dAQManager;
                LoadModel ();
            
            }     
            catch (System.Threading.ThreadAbortException)
            {
                // A ThreadAbortException while loading disposes the partly built tree and
                // collections.
                Dispose();
            }
            catch (Exception)
            {
                throw;
            }




        }

        #endregion 构造函数



        #region 公有成员
        /// <summary>
        /// 加载
        /// </summary>
        public override void LoadModel ()
        {

            // 从设备列表模版里面构造出设备树
            // 首先要明确那个是第一层
            // 添加根节点
            if (DAQManager.DeviceGroupNames?.Count <= 0)
            {
                // An empty list gets a single root group named by RootSaveGroupName, so even a new
                // configuration has a root.
                DAQManager.DeviceGroupNames = new List<DeviceGroupName> ();
                DAQManager.DeviceGroupNames.Add (new DeviceGroupName () { Name = RootSaveGroupName });
            }



            // 遍历有效的设备组信息
            List<DeviceGroupName> deviceGroupNames = DAQManager.DeviceGroupNames;
            // Groups are built before devices, because attaching a device looks up its group by
            // path and throws KeyNotFoundException if the group is missing.
            foreach (var item in deviceGroupNames)
            {
                // 根据设备组名称创建设备组对象
                GetDeviceGroup (item);
            }

            // 遍历设备
            if (DAQManager?.Devices?.Count > 0)
            {
                foreach (var item in DAQManager?.Devices)
                {
                    GetDeviceGroup (item);
                }
            }

            // The outermost node wraps the manager itself. The fixed root group node below becomes
            // its first child, and SaveModel relies on that position.
            TreeViewModel = new DeviceGroupTreeNodeViewModel (DAQManager);
            AddChild (TreeViewModel);
            // 添加设备集合节点
            DeviceGroupTreeNodeViewModel treeNodeGroup = new DeviceGroupTreeNodeViewModel (RootDeviceGroup);
            // The root group cannot be renamed, deleted, moved or given a sibling, so the first
            // segment of every saved path stays under this view model's control.
            treeNodeGroup.AllowAddSameLevelNode = false;
            treeNodeGroup.AllowReName = false;
            treeNodeGroup.AllowDelete = false;
            treeNodeGroup.AllowMove = false;
            treeNodeGroup.EnableDisplayName = true;
            treeNodeGroup.DisplayName = RootDisplayGroupName;
            TreeViewModel.AddChild (treeNodeGroup);

            // 递归创建
            RecursionCreateTree (treeNodeGroup, RootDeviceGroup.ChildGroups);

            // 加载数据库配置
            LoadDatabaseConfig ();

            // Reselects the node whose path matches the last group saved as selected. When none
            // matches, for example on a first load, the root group is selected and expanded
            // instead.
            DeviceTreeNodeViewModel treeNode = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot (TreeViewModel.ChildViewModels, _lastSelectedFullPath)
                as DeviceTreeNodeViewModel;
            if (treeNode != null)
            {
                TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode (treeNode, true);
            }
            else
            {
                // 展开总节点的显示
                TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode (treeNodeGroup, true);
            }

            // 加载完成设定成false
            IsModify = false;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public override void SaveModel ()
        {
            try
            {
                // Everything is rebuilt from the tree, so groups or devices removed in the tree
                // disappear from the manager.
                DAQManager.DeviceGroupNames.Clear ();
                DAQManager.Devices.Clear ();
                _dataBaseList.Clear ();
                // Index 0 is the root group node added in LoadModel. SaveTreeInfo must run before
                // SaveDatabaseConfig, because it fills _dataBaseList.
                SaveTreeInfo (TreeViewModel.ChildViewModels[0]);

                TagDbConfigViewModel.DatabaseConfigViewModel?.SaveModel ();
                if (TagDbConfigViewModel.DatabaseConfigViewModel?.Model != null)
                {
                    // The edited configuration replaces the shared one only when the editor holds
                    // a DatabaseConfig model.
                    TagDbConfigViewModel.DatabaseConfig = TagDbConfigViewModel.DatabaseConfigViewModel?.Model as DatabaseConfig;
                }
                SaveDatabaseConfig (_dataBaseList, TagDbConfigViewModel.DatabaseConfig);
                IsModify = false;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 根据设备组名称创建设备组对象
        /// </summary>
        /// <param name="deviceGroupName"></param>
        private void GetDeviceGroup (DeviceGroupName deviceGroupName)
        {
            if (deviceGroupName == null)
            {
                return;
            }
            if (String.IsNullOrEmpty (deviceGroupName.Name))
            {
                return;
            }
            if (deviceGroupName.isSelected)
            {
                // When several names are marked selected, the last one in the list wins.
                _lastSelectedFullPath = deviceGroupName.Name;
            }
            // Each prefix of the path becomes a group. For IO.Line1.PLC the loop creates IO with
            // an empty parent path, then IO.Line1 under IO, then IO.Line1.PLC under IO.Line1.
            // Prefixes that already exist are reused, so all names starting with IO.Line1 share
            // one group object.
            string[] subNames = deviceGroupName.Name.Split ('.');
            if (subNames.Length == 0)
            {
                return;
            }

            for (int i = 0; i < subNames.Length; i++)
            {
                string subName = subNames[i];
                string fullName = String.Join (".", subNames, 0, i + 1);
                string parentFullName = String.Join (".", subNames, 0, i);

                if (!_dicDeviceGroups.ContainsKey (fullName))
                {
                    // 创建DeviceGroup
                    DeviceGroup deviceGroup = new DeviceGroup (DAQManager) { Name = subName, FullName = fullName };
                    _dicDeviceGroups.Add (fullName, deviceGroup);
                    // 将改 DeviceGroup 添加到父级
                    if (subName == fullName)
                    {
                        // Only the first segment contains no dot, so only i equal to 0 makes the
                        // segment equal the full path and sets RootDeviceGroup.
                        RootDeviceGroup = deviceGroup;
                    }
                    else
                    {
                        // The parent exists here because the previous iteration added or found it.
                        _dicDeviceGroups[parentFullName].ChildGroups.Add (deviceGroup);
                    }
                }

            }
        }

        /// <summary>
        /// 根据设备对象材料设备组对象
        /// </summary>
        /// <param name="device"></param>
        private void GetDeviceGroup (BaseDevice device)
        {
            if (device == null)
            {
                return;
            }
            if (String.IsNullOrEmpty (device.DeviceGroupName))
            {
                Logger.Info (string.Format ("device里面的DeviceGroupName为空"));
                return;
            }
            // The device's group must already exist from the group names, otherwise the indexer
            // throws KeyNotFoundException.
            DeviceGroup deviceGroup = _dicDeviceGroups[device.DeviceGroupName];
            deviceGroup.Devices.Add (device);

            // 根据设备创建新的设备组
            DeviceGroup newDeviceGroup = new DeviceGroup (DAQManager, true) { Name = device.Name, FullName = device.FullName };
            // Besides being listed in its group, each device gets its own node with IsDevice set,
            // so the tree shows it as a child leaf. Its FullName becomes a key in
            // _dicDeviceGroups.
            newDeviceGroup.Devices.Add (device);
            deviceGroup.ChildGroups.Add (newDeviceGroup);
            _dicDeviceGroups.Add (device.FullName, newDeviceGroup);
        }

        /// <summary>
        /// 递归创建树
        /// </summary>
        /// <param name="parentTreeNode"></param>
        /// <param name="childGroups"></param>
        private void RecursionCreateTree (DeviceTreeNodeViewModel parentTreeNode, List<DeviceGroup> childGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }
            if (childGroups == null || childGroups.Count <= 0)
            {
                return;
            }
            foreach (var item in childGroups)
            {
                DeviceTreeNodeViewModel deviceTreeNode = null;
                // Device groups become device leaf nodes and are not recursed into. Ordinary
                // groups become group nodes, and their children are added beneath them.
                if (item.IsDevice)
                {
                    deviceTreeNode = new DeviceTreeNodeViewModel (item);
                }
                else
                {
                    deviceTreeNode = new DeviceGroupTreeNodeViewModel (item);
                }
                parentTreeNode.AddChild (deviceTreeNode);
                if (!item.IsDevice)
                {
                    if (item.ChildGroups?.Count > 0)
                    {
                        RecursionCreateTree (deviceTreeNode, item.ChildGroups);
                    }
                }
            }
        }

        public void SaveTreeInfo (TreeNodeBaseViewModel treeNode)
        {
            if (treeNode == null)
            {
                return;
            }
            DeviceTreeNodeViewModel currentNode = treeNode as DeviceTreeNodeViewModel;
            // The node must be a DeviceTreeNodeViewModel, since currentNode is dereferenced
            // without a null check.
            if (!currentNode.IsDevice)
            {


                // A group node whose data collection is not a device grid is skipped, together
                // with its whole subtree.
                DeviceDataGridViewModel deviceViewModels = treeNode.DataCollection as DeviceDataGridViewModel;
                if (deviceViewModels == null)
                {
                    return;
                }
                DeviceGroupName tempDeviceGroupName = new DeviceGroupName ();
                tempDeviceGroupName.isSelected = treeNode.IsSelected;
                tempDeviceGroupName.Name = treeNode.GetFullPathNameToRoot ();
                // 将内存里面的设备名称修改成IO开始
                string[] names = tempDeviceGroupName.Name.Split ('.');
                // The root node's in-memory name is replaced by RootSaveGroupName in the stored
                // path. A path such as A.Line1 is saved as IO.Line1, whatever the root is called
                // in the tree.
                names[0] = RootSaveGroupName;
                tempDeviceGroupName.Name = string.Join (".", names);
                DAQManager.DeviceGroupNames.Add (tempDeviceGroupName);

                if (deviceViewModels.ChildViewModels?.Count > 0)
                {
                    foreach (var item in deviceViewModels.ChildViewModels)
                    {
                        DeviceViewModel deviceView = item as DeviceViewModel;
                        // Each device view model first writes its edits into its device. The
                        // device is then initialized, tagged with the saved group path, detached
                        // from its parent and added back to the manager.
                        deviceView.SaveModel ();
                        if (deviceView.Device != null)
                        {
                            deviceView.Device.Init ();
                            deviceView.Device.DeviceGroupName = tempDeviceGroupName.Name;
                            deviceView.Device.Parent = null;
                            DAQManager.Devices.Add (deviceView.Device);
                        }
                    }
                }

                if (treeNode.ChildViewModels.Count > 0)
                {
                    foreach (var item in treeNode.ChildViewModels)
                    {
                        // Children are saved after their group, so DeviceGroupNames and Devices
                        // follow a depth-first, parent-first order of the tree.
                        SaveTreeInfo (item);
                    }
                }
            }
            else
            {
                // Device nodes contribute only when their tag list was modified. Tag settings from
                // unmodified device nodes are not added to _dataBaseList for this save.
                if (currentNode.DataCollection.IsModify)
                {
                    currentNode.DataCollection.SaveModel ();
                    // The data collection of a device node is treated as an IOTagListViewModel
                    // here.
                    IOTagListViewModel tagListViewModel = currentNode.DataCollection as IOTagListViewModel;
                    if(tagListViewModel.DataBaseList.Count!=0)
                    {
                        foreach (var item in tagListViewModel.DataBaseList)
                        {
                            _dataBaseList.Add (item);
                        }
                    }
                   
                }
            }

        }
        #endregion 公有成员
        #region 私有方法

        private void SaveDatabaseConfig (List<KeyValuePair<string, DispatcherSetting>> listValue,
                                DatabaseConfig config)
        {
            try
            {
                // The HDA plug-in is looked up from the current server project. Any failure in
                // this method is logged and not rethrown, so the device save still completes.
                HDAServer hdaServer = ServerHostManager.GetServerHost ()
                                             .Project.PlugIns["HDA"] as HDAServer;

                // The IOLink data source is built from the collected tag settings and the given
                // configuration. When no configuration is given, a new InfluxDB-based one is used.
                DataSource source = HDAConfigHelper.CreateNewDataSource (listValue, "IOLink",
                                                                         config ??
                                                                         DatabaseConfigViewModel
                                                                             .CreateNewDatabaseConfigWithInfluxDb ());
                // The TagServer data source is created on first use, then receives the same
                // configuration choice as IOLink.
                if (_tagDataSource == null)
                {
                    _tagDataSource = new DataSource ()
                    {
                        ModuleName = "TagServer"
                    };

                }
                _tagDataSource.DatabaseConfig = config ??
                                                DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb ();
                HDAConfigHelper.AddDataSource (source, hdaServer, true);
            }
            catch (Exception ex)
            {
                Logger.Error (ex.Message);
            }


        }

        private void LoadDatabaseConfig ()
        {
            try
            {
                HDAServer hdaServer =
                    ServerHostManager.GetServerHost ().Project.PlugIns["HDA"] as HDAServer;
                DatabaseConfig databaseConfig;
                DataSource dataSource;
                // The result of the lookup is not checked, so _tagDataSource takes whatever the
                // out parameter holds. If that is null, SaveDatabaseConfig creates the source on
                // save.
                HDAConfigHelper.TryGetDataSource (hdaServer, "TagServer", out dataSource);
                _tagDataSource = dataSource;

                if (HDAConfigHelper.TryGetDatabaseConfig (hdaServer, "IOLink", out databaseConfig))
                {

                    // An existing shared configuration is kept, and the stored one is used only
                    // when none is set yet. An empty RpName then defaults to Tag.
                    if (TagDbConfigViewModel.DatabaseConfig==null)
                    {
                        TagDbConfigViewModel.DatabaseConfig = databaseConfig;
                    }
                    TagDbConfigViewModel.DatabaseConfig.DatabaseStrategies.RpName =
                        string.IsNullOrEmpty (TagDbConfigViewModel.DatabaseConfig.DatabaseStrategies.RpName)
                            ? "Tag"
                            : TagDbConfigViewModel.DatabaseConfig.DatabaseStrategies.RpName;
                }
                else
                {
                    // Without a stored IOLink configuration, a new InfluxDB-based one is created
                    // with RpName set to Tag.
                    TagDbConfigViewModel.DatabaseConfig = DatabaseConfigViewModel
                        .CreateNewDatabaseConfigWithInfluxDb ();
                    TagDbConfigViewModel.DatabaseConfig.DatabaseStrategies.RpName = "Tag";
                }


                IEnumerable<KeyValuePair<string, DispatcherSetting>> setting;
                if (HDAConfigHelper.TryGetTagDispatcherSettings (hdaServer,
                                                                 "IOLink",
                                                                 out setting))
                {
                    if (setting != null)
                    {

                        // Settings are applied to tag view models found by key in the reference
                        // registry. Without a registry the method stops here.
                        var dictionary = UICommon.WindowManage.ScadaWindowManager.GetInstance<IReferenceAccess>()?.GetAllRefObjects();

                        if (dictionary == null)
                            return;
                        foreach (var kvp in setting)
                        {

                            if (dictionary.ContainsKey(kvp.Key))
                            {
                                IOTagViewModel iot = dictionary[kvp.Key] as IOTagViewModel;
                                if (iot != null)
                                {
                                    // Each view model receives its own copy, so editing it does
                                    // not change the setting object held by the HDA configuration.
                                    iot.Setting = CloneSetting(kvp.Value);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are logged at info level and keep whatever was set before the
                // failure.
                Logger.Info (ex.Message);

            }
        }

        private DispatcherSetting CloneSetting (DispatcherSetting setting)
        {
            if (setting == null)
            {
                return null;
            }

            // Copies the six dispatcher fields one by one; a null setting gives null.
            return new DispatcherSetting ()
            {
                AbsTime = setting.AbsTime,
                DeadZone = setting.DeadZone,
                DispatcherPattern = setting.DispatcherPattern,
                Interval = setting.Interval,
                IsUseAbsTime = setting.IsUseAbsTime,
                IsStateRecord = setting.IsStateRecord
            };
        }

        public override void Dispose ()
        {
            // Disposes the base first, then the tree, then clears the group index and the
            // collected settings.
            base.Dispose ();
            TreeViewModel?.Dispose ();
            _dataBaseList?.Clear ();
            _dicDeviceGroups?.Clear ();
        }
        #endregion 私有方法

    }
}
