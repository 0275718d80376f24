/*
 * IOConfigCommand is a lazily created singleton that exposes the IO module's devices and tags to
 * other workbench modules. It builds an ObjSource that maps each device's dotted path to its tag
 * collection, plus column maps for each tag type. It takes these from whichever is available: the
 * open device list view, a module loaded from a project file, or the project's DAQManager.
 * IsRealTag and GetTagType rebuild that source on each call and match "key.name" against the
 * requested path, and GetTagType checks net-service tags through the project's IOCommand object
 * first. The static _source is written by the source builders and read by the nested
 * IoTagEditMessage, so a source must be built before its CanEdit reports true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.IO;

using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOConfig.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.VariableBrowser;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;
using Log = ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.IOConfig.Command
{
    /// <summary>
    /// IO模块命令实现类
    /// </summary>
    public class IOConfigCommand : IUICmd, IDevCmd, IDisposable
    {

        /// <summary>
        /// Lock object for the double-checked creation in GetInstance; it is public and static, so
        /// other code can also lock on it.
        /// </summary>
        public static readonly object obj = new object();
        /// <summary>
        /// The one shared instance; Dispose clears it, and the next GetInstance call then creates a
        /// new one.
        /// </summary>
        private static IOConfigCommand _iOConfigCommand;

        /// <summary>
        /// Dictionary from the most recent UpdateSourceFromModel or UpdataSource call, kept across
        /// instances because it is static; IoTagEditMessage.CanEdit reads it.
        /// </summary>
        private static Dictionary<string, object> _source;

        //视图
        private string _id = "ZALVIRIO.SCADA.IOConfig.View.DeviceListView,ZALVIRIO.SCADA.IOConfig.dll";

        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private IOConfigCommand()
        {
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns>IOConfigCommand类型的对象</returns>
        public static IOConfigCommand GetInstance()
        {
            // 如果还没有创建类的实例，就创建一个；否则直接返回
            if (_iOConfigCommand == null)
            {
                // The check is repeated inside the lock because two threads can both see null
                // before either enters it; only the first one to get the lock creates the
                // instance.
                lock (obj) //实现线程安全
                {
                    if (_iOConfigCommand == null)
                        _iOConfigCommand = new IOConfigCommand();
                }
            }
            return _iOConfigCommand;
        }

        public void Dispose()
        {
            // Only the static reference is cleared; _source and any views stay as they are.
            _iOConfigCommand = null;
        }


        /// <summary>
        /// 获取模块对象
        /// </summary>
        public ObjSource GetModuleObj( string projectPath, bool isGetServiceObj = false)
        {
            // An empty ObjSource is returned when the project has no IOLink server, so callers get
            // no entries rather than null on this path.
            var objSource = new ObjSource();
            var ioLinkServer = ServerHostManager.GetServerHost().Project.Objects["IOLink"] as IOLinkServer;
            if (ioLinkServer == null)
                return objSource;

            // Service groups are added first, keyed by each group's FullName, so a device key
            // built later with the same text would make the Add call fail for a duplicate key.
            if (isGetServiceObj) 
            {
                foreach (var group in ioLinkServer.NetServiceIOGroups.Values)
                {
                    UpdateResource(objSource, group);
                }
            }


            // In the SMOM environment the projectPath matters: an open view is reused only if it
            // was opened for that same project; otherwise the module is loaded from the project's
            // files.
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                if (ScadaWorkbenchManager.HasView(_id))
                {
                    if (ScadaWorkbenchManager.GetViewProjectRecord(_id)?.ProjectPath == projectPath)
                    {
                        // The view's DataContext is taken as a DeviceListViewModel, and the first
                        // child of its tree is walked as the root group.
                        var deviceListViewModel = ScadaWorkbenchManager.GetView(_id).DataContext as DeviceListViewModel;
                        //更新资源
                        UpdataSource(objSource, deviceListViewModel.TreeViewModel.ChildViewModels[0], true);
                        //更新列标题
                        UpdateCol(objSource);

                        return objSource;
                    }
                }

                // Unlike the missing-IOLink case above, this path returns null when the module
                // can't be loaded; GetTagType then fails on objSource.Source, and its catch turns
                // that into false.
                var ioLink = LoadModule(projectPath);
                if (ioLink == null)
                {
                    return null;
                }
                // A new view model is built over the loaded DAQManager just to walk its tree; it
                // is not shown in any view.
                var usedDeviceModel = new DeviceListViewModel(ioLink.DAQManager);
                UpdataSource(objSource, usedDeviceModel.TreeViewModel.ChildViewModels[0], true);
                UpdateCol(objSource);
            }
            else
            {
                // Outside SMOM, projectPath is not used: the view registered under the IOLink
                // module's DevType is used if open, else the current project's "IO" object.
                var view = GetOpenView();
                if (view == null)
                {
                    // With no open view the entries come straight from the model, so their values
                    // are raw device tag lists rather than IOTagViewModel collections.
                    var daqManager = ServerHostManager.GetServerHost().Project.Objects["IO"] as DAQManager;
                    UpdateSourceFromModel(objSource, daqManager);
                    UpdateCol(objSource);
                }
                else
                {
                    var usedDeviceModel = view.DataContext as DeviceListViewModel;
                    //更新资源
                    UpdataSource(objSource, usedDeviceModel.TreeViewModel.ChildViewModels[0], true);
                    UpdateCol(objSource);
                }
            }
          
            return objSource;
        }

        /// <summary>
        /// Depth-first: each group's FullName maps to its own Tags, and the group is added before
        /// its sub-groups.
        /// </summary>
        private void UpdateResource(ObjSource source, TagGroup group)
        {
            source.Source.Add(group.FullName, group.Tags);
            foreach (var g in group.TagGroups)
            {
                UpdateResource(source, g);
            }
        }

        /// <summary>
        /// 非编辑模式，界面未打开情况下，获取模块对象
        /// </summary>
        /// <returns></returns>
        private IOLinkServer LoadModule( string projectPath)
        {
            // The module file named in the project's module info is resolved relative to the
            // folder that holds the project file.
            var dir = Path.GetDirectoryName(projectPath);
            var modleInfos = InstallationHelper.Installation.GetProjectModulesInfo(projectPath);

            // Only the first module info named "IOLink" is used; with none, null is returned.
            var info = modleInfos.FirstOrDefault(m => m.Name == "IOLink");
            if (info == null)
            {
                return null;
            }
            var path = Path.Combine(dir, info.FileName);
            if (info != null)
            {
                // The runner type comes from the module info's RunType, loads the module file, and
                // is returned only if it is an IOLinkServer; any other runner gives null.
                var runner = CreateInstanceHelper.CreateInstance<IRunner>(info.RunType);
                runner.Load(path);
                return runner as IOLinkServer;
            }
            return null;
        }

        /// <summary>
        /// 依照资源类型，更新列标题
        /// </summary>
        /// <param name="source"></param>
        private void UpdateCol(ObjSource source)
        {
            // IOTagViewModel entries are filtered by DataTypeText and use the view-model column
            // map; each concrete IO tag type below is filtered by its Address.DataType and uses
            // the Address-based map, with a new map object built for each type.
            source.SourceType.Add(typeof(IOTagViewModel),
                new SourceType() { FilterName = "DataTypeText", ColAndProperty = GetSourceType() });


            // Property path of the filter value, read through the tag's Address object.
            var dataType = "Address.DataType";

            source.SourceType.Add(typeof(BoolIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });
            source.SourceType.Add(typeof(StringIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(SByteIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });
            source.SourceType.Add(typeof(ByteIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(Int16IOTag),
              new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(UInt16IOTag),
              new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(Int32IOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(UInt32IOTag),
              new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(LongIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });
            source.SourceType.Add(typeof(ULongIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(FloatIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(DoubleIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(DateTimeIOTag),
               new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

            source.SourceType.Add(typeof(DynamicIOTag),
              new SourceType() { FilterName = dataType, ColAndProperty = GetSourceTypeFromIoModel() });

        }


        /// <summary>
        /// 设置Source的类型，对应归类属性
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSourceType()
        {
            // Keys are the column captions; values are IOTagViewModel property names. The captions
            // are the same as in GetSourceTypeFromIoModel, so both kinds of source show the same
            // columns.
            return new Dictionary<string, string>
            {
                {"变量名", "Name"},
                {"数据类型", "DataTypeText"},
                {"地址", "RegNo"},
                {"长度", "Length"},
                {"读写类型", "ReadWriteModeText"},
                {"扫描周期", "Cycle"},
                {"小数位", "Digits"},
                {"最小值", "MinValue"},
                {"最大值", "MaxValue"},
                {"死区", "Deadband"},
                {"数据转换", "ConverterModeText"},
                {"描述", "Description"},
            };
        }

        /// <summary>
        /// Same captions as GetSourceType, but the values are property paths on a raw IO tag, most
        /// of them under its Address; the decimal-places column maps to Address.BitNo here.
        /// </summary>
        public Dictionary<string, string> GetSourceTypeFromIoModel()
        {
            return new Dictionary<string, string>
            {
                {"变量名", "Name"},
                {"数据类型", "Address.DataType"},
                {"地址", "Address.Register"},
                {"长度", "Address.Length"},
                {"读写类型", "Address.RwMode"},
                {"扫描周期", "Address.Cycle"},
                {"小数位", "Address.BitNo"},
                {"最小值", "MinValue"},
                {"最大值", "MaxValue"},
                {"死区", "Deadband"},
                {"数据转换", "Address.ConvertToUserTypeValue"},
                {"描述", "Description"},
            };
        }

        private void UpdateSourceFromModel(ObjSource source,  DAQManager daqManager)
        {
            // Every device in the DAQManager gets one entry, whatever its group holds.
            foreach (BaseDevice device in daqManager.Devices)
            {
                // Key example: a device "PLC1" in device group "G1" gives "G1.PLC1"; GetTagType
                // then matches a tag "T1" as "G1.PLC1.T1".
                source.Source.Add(device.DeviceGroupName + "." + device.Name, device.IoTags);
            }
            // Stored so that IoTagEditMessage.CanEdit sees this project's devices.
            _source = source.Source;
        }

        /// <summary>
        /// 打开编辑界面时，更新资源
        /// </summary>
        /// <param name="source"></param>
        /// <param name="group"></param>
        /// <param name="isRootGroup"></param>
        private void UpdataSource(ObjSource source, TreeNodeBaseViewModel group, bool isRootGroup = false)
        {
            var nodeBaseViewModel = group;

            // Only nodes whose DataCollection is a DeviceDataGridViewModel add entries; any other
            // node is only recursed into.
            var deviceDataGridViewModel = nodeBaseViewModel.DataCollection as DeviceDataGridViewModel;

            if (deviceDataGridViewModel?.ChildViewModels.Count > 0)
            {
                foreach (var uit in deviceDataGridViewModel.ChildViewModels)
                {
                    if (uit is DeviceViewModel deviceViewModel)
                    {
                        //获取路径名称
                        var source0 = nodeBaseViewModel.GetFullPathNameToRoot() + "." + deviceViewModel.Name;
                        //同级查找模型变量节点
                        var treeNodeBaseViewModel = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(nodeBaseViewModel.RootTreeNode.ParentNode.ChildViewModels, source0);
                        //获取模型变量
                        var ioTagListViewModel = treeNodeBaseViewModel?.DataCollection as IOTagListViewModel;

                        // The key is the node's full path plus the device name. The value is the
                        // tag list found under that same path in the sibling tree under
                        // RootTreeNode.ParentNode; if no such node exists, the key is added with a
                        // null value.
                        source.Source.Add(source0, ioTagListViewModel?.ChildViewModels);
                    }
                }
            }
            // Children are walked with isRootGroup left at false, so the whole tree below the root
            // is visited depth-first.
            foreach (var t in group.ChildViewModels)
            {
                UpdataSource( source, t);
            }
            // The static _source is overwritten on every recursive call, so after the walk it
            // refers to this ObjSource's dictionary; IoTagEditMessage.CanEdit reads it and reports
            // false while it is still unset.
            _source = source.Source;
        }


        /// <summary>
        /// Returns the root of the device tree from the open view, or from a new view model over
        /// the project's DAQManager; unlike GetModuleObj it doesn't check for the SMOM environment.
        /// </summary>
        public TreeNodeBaseViewModel GetTreeView()
        {
            var daqManager = ServerHostManager.GetServerHost().Project.Objects["IO"] as DAQManager;
            var view = GetOpenView();
            if (view == null)
            {
                var deviceListViewModel = new DeviceListViewModel(daqManager);
                return deviceListViewModel.TreeViewModel.ChildViewModels[0];
            }

            var viewModel = view.DataContext as DeviceListViewModel;
            return viewModel.TreeViewModel.ChildViewModels[0];
        }

        #region 供外部调用方法

        /// <summary>
        /// 获取已打开的编辑器
        /// </summary>
        /// <returns>打开的编辑器</returns>
        private FrameworkElement GetOpenView()
        {
            // The editor is found by the DevType of the "IOLink" module info, which is looked up
            // again for each call.
            if (!ScadaWorkbenchManager.HasView(ServerHostManager.GetModuleSysInfos()["IOLink"].DevType))
                return null;

            var view = ScadaWorkbenchManager.GetView((ServerHostManager.GetModuleSysInfos()["IOLink"]).DevType);
            return view;
        }

        /// <summary>
        /// 标识点是否为真实点位
        /// </summary>
        /// <param name="tagPath">变量路径</param>
        public bool IsRealTag(string tagPath)
        {
            try
            {
                // Only the current project's source is searched, and only IOTagViewModel entries
                // can match, so paths served from raw model tags give false.
                var objSource = GetModuleObj(ServerHostManager.GetServerHost().Project.ProjectFullPath);
                foreach (var tagGroup in objSource.Source)
                {
                    // The Source values are the device's tag lists, so the tag is looked up inside
                    // each list by its full path "device path" + "." + tag name. Only view-model
                    // entries are matched; raw IO tags give false.
                    var viewModel = (tagGroup.Value as System.Collections.IEnumerable)?.OfType<IOTagViewModel>()
                        .FirstOrDefault(t => string.Format("{0}.{1}", tagGroup.Key, t.Name) == tagPath);
                    if (viewModel != null)
                    {
                        // A found tag counts only if JudgeIfIOTagHasMaxMinValue accepts its data
                        // type; a match that fails that check ends the search with false.
                        return viewModel.JudgeIfIOTagHasMaxMinValue(viewModel.DataType);
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception from building the source or matching is logged and treated as "not
                // a real tag".
                Log.Logger.WarnException(e);
                return false;
            }
        }

        /// <summary>
        /// 获取变量数据类型
        /// </summary>
        /// <param name="tagPath">变量路径</param>
        /// <returns>变量数据类型</returns>
        public bool GetTagType(string tagPath, out int tagType)
        {
            try
            {
                //根据连接工作台的点，进行单点区分
                if (CheckIsNetServiceTag(tagPath, out tagType))
                {
                    return true;
                }

                // Reset because a failed net-service check leaves tagType at -1 only through that
                // method; every false return below reports -1.
                tagType = -1;

                if (string.IsNullOrEmpty(tagPath))
                    return false;

                // The current project's path is passed, so in the SMOM branch the open view of that
                // project is used, or the project's module is loaded from its file.
                var objSource = GetModuleObj(ServerHostManager.GetServerHost().Project.ProjectFullPath);

                // No devices means nothing can match, so the search stops early with -1.
                if (objSource.Source.Count == 0)
                    return false;

                foreach (var tagGroup in objSource.Source)
                {
                    // dynamic is used because the values may be IOTagViewModel collections or raw
                    // IO tag lists; Name is resolved at run time, and a null value makes the
                    // foreach throw, which the catch below turns into false.
                    dynamic viewModels = tagGroup.Value;

                    foreach (var viewModel in viewModels)
                    {
                        //拼接变量全路径
                        dynamic model = string.Format("{0}.{1}", tagGroup.Key, viewModel.Name);

                        //路径一致，即找到该点位
                        if (model == tagPath)
                        {
                            // With a dynamic argument the GetTagDataType overload is picked at run
                            // time: view models go through the text-based overload, raw IO tags
                            // through the type-based one.
                            tagType = GetTagDataType(viewModel);
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Logger.WarnException(e);
                tagType = -1;
                return false;
            }
        }


        private bool CheckIsNetServiceTag(string tagPath, out int tagType)
        {
            tagType = -1;
            // If the project has no "IOCommand" object the cast gives null and the call throws;
            // GetTagType catches that and returns false.
            var tag = (ServerHostManager.GetServerHost().Project.Objects["IOCommand"] as IOCommand).GetNetServiceTag(tagPath);
            if (tag != null)
            {
                // The overload is chosen by the static type of the returned net-service tag.
                tagType = GetTagDataType(tag);                  
                return true;
            }
            return false;
        }

        private int GetTagDataType(IOTagViewModel viewModel)
        {
            // The match is case-sensitive: "Bool" or "Boolean" give Bool, "String" gives String,
            // "Datetime" gives DateTime, and any other text, for example "Int32" or "DateTime",
            // gives Number.
            switch ( viewModel.DataTypeText)
            {
                case "Boolean":
                case "Bool":
                    return (int)DataType.Bool;

                case "String":
                    return (int)DataType.String;
                case "Datetime":
                    return (int)DataType.DateTime;
                default:
                    return (int)DataType.Number;
            }
        }

        private int GetTagDataType(IIOTag tag)
        {
            // Decided by the tag's runtime class: Bool, String and DateTime tags map to their own
            // codes, and any other class, for example Int16IOTag, maps to Number.
            if (tag is BoolIOTag)
                return (int)DataType.Bool;
            else if (tag is StringIOTag)
                return (int)DataType.String;
            else if (tag is DateTimeIOTag)
                return (int)DataType.DateTime;
            return (int)DataType.Number;
        }

        private int GetTagDataType(ITag tag)
        {
            // Same mapping as the IIOTag overload, for ITag classes.
            if (tag is BoolTag)
                return (int)DataType.Bool;
            else if (tag is StringTag)
                return (int)DataType.String;
            else if (tag is DateTimeTag)
                return (int)DataType.DateTime;
            return (int)DataType.Number;
        }

        /// <summary>
        /// 获取变量编辑器
        /// </summary>
        /// <returns></returns>
        public IVariableEditController GetVariableEditController()
        {
            // A new editor is made each time, but every one of them reads the same static _source
            // through CanEdit.
            return new IoTagEditMessage();
        }


        #region 连接工作台
        /// <summary>
        /// Each net-service method below forwards to the project's IOCommand object and returns an
        /// empty or false result when it is missing.
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            var ioc = ServerHostManager.GetServerHost().Project.Objects["IOCommand"] as IOCommand;
            if (ioc == null)
                return string.Empty;
            return ioc.GetNetServiceModuleStr(serviceName, groups);
        }

        public bool AddServiceModuleGroup(string serviceName, string serGroup)
        {
            var ioc = ServerHostManager.GetServerHost().Project.Objects["IOCommand"] as IOCommand;
            if (ioc == null)
                return false;
            return ioc.AddServiceModuleGroup(serviceName, serGroup);
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            var ioc = ServerHostManager.GetServerHost().Project.Objects["IOCommand"] as IOCommand;
            if (ioc == null)
                return false;
            return ioc.DeleteServiceModuleGroup(serviceName, groups);
        }

        public List<string> GetNetServiceGroups(string serviceName, bool addServiceName = false)
        {
            var ioc = ServerHostManager.GetServerHost().Project.Objects["IOCommand"] as IOCommand;
            if (ioc == null)
                return new List<string>();
            return ioc.GetNetServiceGroups(serviceName, addServiceName);
        }

        public TreeNodeBaseViewModel GetNetServiceTree(string serviceName)
        {
            try
            {
                // Any failure, such as a service group with no sub-groups, is logged and gives
                // null.
                var tmpIOLink = ServerHostManager.GetServerHost().Project.Objects["IOLink"] as IOLinkServer;

                if (tmpIOLink == null || !tmpIOLink.NetServiceIOGroups.ContainsKey(serviceName))
                    return null;

                // The first sub-group of the service's group is used as the tree root; the service
                // group itself is not shown.
                var root = tmpIOLink.NetServiceIOGroups[serviceName].TagGroups[0];

                // Every node gets the same flags: a check box, no renaming, and a notice when it
                // is checked.
                var rootNode = new TreeNodeNomalViewModel { Name = root.Name };
                rootNode.CheckBoxIsUsed = true;
                rootNode.AllowReName = false;
                rootNode.IsNotifyWhenChecked = true;
                UpdateTree(rootNode, root);
                return rootNode;
            }
            catch (Exception e)
            {
                Log.Logger.WarnException(e);
                return null;
            }
        }

        /// <summary>
        /// Only sub-groups become nodes, not tags; each level is added before its children are
        /// built, depth-first.
        /// </summary>
        private void UpdateTree(TreeNodeBaseViewModel rootNode, TagGroup tagGroup)
        {
          
            foreach (var item in tagGroup.TagGroups)
            {
                var newNode = new TreeNodeNomalViewModel
                {
                    Name = item.Name,
                    CheckBoxIsUsed = true,
                    AllowReName = false,
                    IsNotifyWhenChecked =true
                };
                rootNode.AddChild(newNode);
                UpdateTree(newNode, item);
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// Opens the tag editor for one device path and selects a named tag in it; FinishEdit is
        /// raised only when the path resolves to a tag list.
        /// </summary>
        public class IoTagEditMessage : IVariableEditController
        {
            public string Header
            {
                // Header is the name of the DAQ module type.
                get { return ModuleType.DAQ.ToString(); }
            }

            #region IIoTagEditController

            public string TagName { get; set; }

            /// <summary>
            /// 是否拥有资源，即资源的数量是否大于0
            /// </summary>
            public bool CanEdit
            {
                // Reads the outer class's static _source, so the result reflects the most recent
                // source build rather than this editor's Source property.
                get { return _source != null && _source.Count != 0; }
            }

            /// <summary>
            /// Filled from the edit view after ShowWindow, just before FinishEdit is raised.
            /// </summary>
            public Dictionary<string, object> Source { get; set; }

            public DeviceListView NewIoTagView { get; set; }

            public TreeNodeBaseViewModel TreeNode { get; set; }

            public event EventHandler FinishEdit;

            /// <summary>
            /// Full tree path of the device node whose tags are to be edited; it is kept for
            /// ShowWindow, which can run later from the DataContext handler.
            /// </summary>
            private string _newpath;

            #endregion

            #region IIoTagEditController's method

            /// <summary>
            /// Same lookup as the outer GetOpenView: the view registered under the IOLink module's
            /// DevType.
            /// </summary>
            private FrameworkElement GetOpenView()
            {
                if (!ScadaWorkbenchManager.HasView(ServerHostManager.GetModuleSysInfos()["IOLink"].DevType))
                    return null;

                var view = ScadaWorkbenchManager.GetView((ServerHostManager.GetModuleSysInfos()["IOLink"]).DevType);
                return view;
            }

            /// <summary>
            /// path is matched against the tree's full path names, and ioTagName against row names
            /// in SelectIOTag.
            /// </summary>
            public void Edit(string path, string ioTagName)
            {
                _newpath = path;

                TagName = ioTagName;

                NewIoTagView = GetOpenView() as DeviceListView;

                // When no editor is open, a view is created and the window is shown only once its
                // DataContext changes, not within this call.
                if (NewIoTagView == null)
                {

                    var devManager = ServerHostManager.GetServerHost().Project.Objects["IO"] as DAQManager;
                    var iOLinkServer = devManager?.Parent as IOLinkServer;

                    NewIoTagView = new DeviceListView();
                    // Subscribed before Init so a DataContext set during Init still triggers
                    // ShowWindow; the handler stays attached, so each later DataContext change on
                    // this view calls ShowWindow again.
                    NewIoTagView.DataContextChanged += IOViewDataContextChanged;
                    NewIoTagView.Init(iOLinkServer);

                    return;
                }

                ShowWindow();
            }

            private void ShowWindow()
            {
                var devManager = ServerHostManager.GetServerHost().Project.Objects["IO"] as DAQManager;
                var IOLinkServer = devManager?.Parent as IOLinkServer;
                // The device node is found among the view tree's top-level nodes by _newpath; if
                // there is no such node, or its data isn't an IOTagListViewModel, nothing is shown
                // and FinishEdit is not raised.
                var viewModel =
                    TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(
                        (NewIoTagView.DataContext as DeviceListViewModel)?.TreeViewModel
                        .ChildViewModels, _newpath)?.DataCollection as IOTagListViewModel;

                if (viewModel != null)
                {
                    // A new list view over the project's IOLink server is bound to the found tag
                    // list, so it works on the same view models as the tree.
                    var customDataGridView = new IOTagListView((IOLinkServer)IOLinkServer);
                    customDataGridView.SetDataContext(viewModel);

                    var editView = (new EditIoTag(customDataGridView));
                    var setting = new MellariaWindowSetting
                    {
                        Title = "编辑设备通讯",
                        SizeToContent = SizeToContent.WidthAndHeight,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Content = editView
                    };

                    // The row is selected before the window is shown, so it is already marked when
                    // the window appears.
                    SelectIOTag(customDataGridView);

                    ScadaWorkbenchManager.ShowWindow(setting);

                    // Source is read from the edit view after ShowWindow returns, and FinishEdit
                    // is raised only after it is set.
                    Source = editView.Source;
                    FinishEdit?.Invoke(this, new EventArgs());
                }


            }

            private void IOViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                ShowWindow();
            }

            /// <summary>
            /// 选中现存模型变量
            /// </summary>
            /// <param name="iOTagListView"></param>
            private void SelectIOTag(IOTagListView iOTagListView)
            {
                // Without a CustomDataGridViewModel as DataContext, no row is selected.
                var viewModel = iOTagListView.DataContext as CustomDataGridViewModel;

                if (viewModel == null)
                    return;

                // The explicit cast in the loop throws if a child isn't an IOTagViewModel.
                foreach (IOTagViewModel i in viewModel.ChildViewModels)
                {

                    // The first row whose Name equals TagName exactly is selected; with no match
                    // the selection stays as it was.
                    if (i.Name != TagName)
                        continue;

                    viewModel.SelectedRow = i;

                    break;
                }
            }

            #endregion
        }
    }
}
