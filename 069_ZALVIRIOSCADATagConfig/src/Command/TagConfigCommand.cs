/*
 * Supplies other modules with the project's tag configuration and opens an editor for a single
 * tag. GetModuleObj is the main path: it gathers tag groups into an ObjSource keyed by group full
 * name. It takes them from the view-model tree of a shown tag view, from a TagServer module loaded
 * from a project file, or straight from the TagServer model, and then UpdateCol registers column
 * layouts per row type. IsRealTag and GetTagType search that source by full tag path, and
 * GetTagType first asks TagCommand for network service tags. UpdateSource also stores its
 * dictionary in the static _source, which the nested TagEditMessage reads to decide whether
 * editing is possible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.TagConfig.View;
using ZALVIRIO.SCADA.TagConfig.ViewModel;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.Common.Object;
using System.Windows;
using System.Windows.Data;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common;
using System.IO;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;

namespace ZALVIRIO.SCADA.TagConfig.Command
{
    /// <summary>
    /// Callers reach this command only through GetInstance, because the constructor is private; the
    /// class keeps one shared instance in a static field.
    /// </summary>
    public class TagConfigCommand : IUICmd, IDevCmd, System.IDisposable
    {
        /// <summary>
        /// Lock object for the creation in GetInstance; it is public and static, so any other code
        /// that locks it also holds back instance creation.
        /// </summary>
        public static readonly object obj = new object();
        /// <summary>
        /// Shared by all instances and by TagEditMessage. It holds the last dictionary built by
        /// UpdateSource and stays null until UpdateSource runs, because the model-based path in
        /// GetModuleObj never sets it.
        /// </summary>
        private static Dictionary<string, object> _source;
        public CustomDataGridView CustomDataGridView { get; set; }
        /// <summary>
        /// Used as the view id in the SMOM branch of GetModuleObj to find the shown tag view and
        /// the project record of that view.
        /// </summary>
        private string _id = "ZALVIRIO.SCADA.TagConfig.View.TagTreeDataGridView,ZALVIRIO.SCADA.TagConfig.dll"; //定义了唯一性
        private TagConfigCommand() { }

        private static TagConfigCommand _tagConfigCommand;
        /// <summary>
        /// Returns the single shared instance and creates it on the first call; after Dispose the
        /// next call creates a fresh one.
        /// </summary>
        public static TagConfigCommand GetInstance()
        {
            if (_tagConfigCommand == null)
            {//lock和if判断可以防止创建多余的实例，提高并发效率
                lock (TagConfigCommand.obj)
                {
                    if (_tagConfigCommand == null)
                    {
                        _tagConfigCommand = new TagConfigCommand();
                    }
                }
            }
            return _tagConfigCommand;
        }
        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            // Only the static instance reference is cleared; the static _source dictionary keeps
            // its contents.
            _tagConfigCommand = null;
        }

        /// <summary>
        /// Takes the tree from the shown tag view's view model, or from a new view model built on
        /// the current project's TagServer when no view is shown. Returns null when the shown
        /// view's DataContext is not a TagTreeDataGridViewModel.
        /// </summary>
        public TreeNodeBaseViewModel GetTreeView()
        {
            var obj = GetOpenView();
            TagTreeDataGridViewModel viewModel;
            if (obj != null)
            {
               viewModel = obj.DataContext  as TagTreeDataGridViewModel;
            }
            else
            {
                viewModel = new TagTreeDataGridViewModel(ServerHostManager.GetServerHost().Project.Objects["TagServer"] as TagServer);
            }
            var nodeViewModel = viewModel?.CustomTreeViewModel;
            // Index 0 is read as the top group node of the tree; an empty ChildViewModels list
            // makes this line throw.
            return nodeViewModel?.ChildViewModels[0];
        }

        //通过ProjectPath来获取源项目下的变量
        public ObjSource GetModuleObj(string projectPath, bool isGetServiceObj = false)
        {
            // Every early return hands back this empty ObjSource, so callers get an empty Source
            // rather than null.
            var source = new ObjSource();
            var tagServer = ServerHostManager.GetServerHost().Project.Objects["TagServer"] as TagServer;//先从当前打开工程获取
            if (tagServer == null)
            {
                return source;
            }

            // Service groups go into the same dictionary before the project groups. Because
            // Dictionary.Add throws on a repeated key, no service group may share a full name with
            // a project group.
            if (isGetServiceObj)
            {
                //获取客戶端服务变量
                foreach (var netServiceGroup in tagServer.NetServiceTagGroups.Values)
                {
                    UpdateResource(source, netServiceGroup);
                }
            }

            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                TagTreeDataGridViewModel viewModel;
                // The shown view is reused only when it belongs to the requested project path. In
                // every other case the project's TagServer module is loaded again from its file,
                // including when no view is open.
                if (ScadaWorkbenchManager.HasView(_id) && ScadaWorkbenchManager.GetViewProjectRecord(_id)?.ProjectPath == projectPath)
                {
                    //获取UI中显示的工程
                    viewModel = ScadaWorkbenchManager.GetView(_id)?.DataContext as TagTreeDataGridViewModel;
                }
                else
                {
                    //加载工程的配置
                    tagServer = LoadModule(projectPath);
                    // LoadModule returns null when the project lists no TagServer module or when
                    // the created runner is not a TagServer.
                    if (tagServer == null)
                    {
                        return source;
                    }
                    viewModel = new TagTreeDataGridViewModel(tagServer);
                }


                var nodeViewModel = viewModel.CustomTreeViewModel;
                // true marks the top node so that its disabled system tags are filtered out; child
                // nodes are added without filtering.
                UpdateSource(source, nodeViewModel.ChildViewModels[0],true);
                UpdateCol(source);
                return source;
            }

            else
            {
                var obj = GetOpenView();  //在gen环境获取当前UI中显示的工程
                if (obj != null)
                {
                    var viewModel = obj.DataContext as TagTreeDataGridViewModel;

                    var nodeViewModel =viewModel?.CustomTreeViewModel;
                    // This path fills Source with lists of TagViewModel, while the model path
                    // below fills it with ITag lists; GetTagType handles both kinds through
                    // dynamic dispatch.
                    UpdateSource(source, nodeViewModel?.ChildViewModels[0], true);
                    UpdateCol(source);
                    return source;
                }
                //在gen环境没打开窗口
                UpdateSourceFromModel(source,tagServer);
                UpdateCol(source);
                return source;
            }
        }

        //在gen环境无法获取DataContext，因为窗口未打开,通过模型来保存Source
        private void UpdateSourceFromModel(ObjSource source, TagServer tagServer)
        {
            UpdateResource(source,tagServer.RootTagGroup);
        }

        /// <summary>
        /// Recursively adds the group's tags under its FullName, then adds each child group depth
        /// first. Only the group whose full name is exactly "Tag" is filtered, which drops system
        /// tags whose ExtendedDomain is "Disable"; a nested group keeps all its tags, system ones
        /// included.
        /// </summary>
        private void UpdateResource(ObjSource source, TagGroup group)
        {
            if (group.FullName == "Tag")
            {
                //去掉一些特殊的变量
                var tags = new List<ITag>();
                foreach (var tag in group.Tags)
                {

                    if (tag.IsSysTag && (tag.ExtendedDomain == "Disable"))
                    {
                        continue;
                    }

                    tags.Add(tag);
                }
                source.Source.Add(@group.FullName, tags);
            }
            else
            {
                source.Source.Add(@group.FullName, group.Tags);
            }

            foreach (var childGroup in group.TagGroups)
            {
                UpdateResource(source, childGroup);
            }
        }

        /// <summary>
        /// 通过工程路径加载变量模块，获取变量的配置
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        private TagServer LoadModule(string projectPath)
        {
            // The module's FileName is resolved relative to the folder that holds the project
            // file. For example, a project file inside folder P with module file name tag.cfg
            // resolves to P\tag.cfg.
            var projectDir = Path.GetDirectoryName(projectPath);
            var module = InstallationHelper.Installation.GetProjectModulesInfo(projectPath)
                .FirstOrDefault(m => m.Name == "TagServer");
            if (module == null)
            {
                return null;
            }

            var fileName = Path.Combine(projectDir, module.FileName);
            if (module != null)
            {
                // The runner is created from the module's RunType and loaded from that file; the
                // 'as' cast below gives null when the runner is not a TagServer.
                var plugin = CreateInstanceHelper.CreateInstance<IRunner>(module.RunType);
                plugin.Load(fileName);

                return (plugin as TagServer);
            }
            return null;

        }

        /// <summary>
        /// Walks the view-model tree the same way UpdateResource walks the model. Each node's tag
        /// rows are added under the node's full path name to the root, and then its children follow
        /// depth first.
        /// </summary>
        private void UpdateSource(ObjSource source, TreeNodeBaseViewModel node, bool isRootGroup = false)
        {
            var groupName = node.GetFullPathNameToRoot();
            var tagDataGridViewModel = node.DataCollection as TagDataGridViewModel;
            if (isRootGroup)
            {
                var viewModels = new List<BaseViewModel>();
                // The foreach casts every element to TagViewModel, so a row of any other type in
                // the top node's collection throws InvalidCastException; null rows are skipped.
                foreach (TagViewModel viewModel in tagDataGridViewModel.ChildViewModels)
                {
                    if (viewModel == null)
                    {
                        continue;
                    }

                    if (viewModel.IsSysTag && (viewModel.ExtendedDomain == "Disable"))
                    {
                        continue;
                    }

                    viewModels.Add(viewModel);
                }
                source.Source.Add(groupName, viewModels);
            }
            else
            {
                // Child groups add their ChildViewModels collection as it is, with no null or
                // system-tag filtering.
                source.Source.Add(groupName, tagDataGridViewModel.ChildViewModels);
            }

            foreach (var childNode in node.ChildViewModels)
            {
                UpdateSource(source, childNode);
            }

            // Runs on every recursive call with the same dictionary, so after the walk _source
            // refers to this ObjSource's Source. A later GetModuleObj call through the view-model
            // path replaces it.
            _source = source.Source;
        }

        //绑定变量的名称(GroupName/TagName)和类型
        private Dictionary<string, string> GetSourceType()
        {
            // Keys are the grid's column headers and values are TagViewModel property names. This
            // map serves TagViewModel rows, whose data-type column reads the DataTypeText string.
            var sourceType = new Dictionary<string, string>
            {
                {"变量名", "Name"},
                {"数据类型", "DataTypeText"},
                {"初始值", nameof(TagViewModel.InitValue)},
                {"保存初始值", nameof(TagViewModel.IsSaveInitValue)},
                {"最小值", nameof(TagViewModel.MinValue)},
                {"最大值", nameof(TagViewModel.MaxValue)},
                {"小数位", nameof(TagViewModel.Digits)},
                {"扩展域", nameof(TagViewModel.ExtendedDomain)},
                {"单位", nameof(TagViewModel.Unit)},
                {"死区", nameof(TagViewModel.Deadband)},
                {"描述", nameof(TagViewModel.Description)},
            };
            return sourceType;
        }

        private void UpdateCol(ObjSource source)
        {
            // Registers one column layout for each row type that can appear in Source:
            // TagViewModel for view-model lists, and each concrete tag class for lists taken from
            // the model. Each entry gets its own fresh dictionaries from GetSourceTypeFromIoModel
            // and TextConvert.
            source.SourceType.Add(typeof(TagViewModel), new SourceType()
            {
                FilterName ="DataTypeText",
                ColAndProperty = GetSourceType(),
                NewColAndProperty = TextConvert()
            }
            );

            // Model tag rows filter on ClassType. This is the same property that TextConvert maps
            // to TypeTextConvert and that GetSourceTypeFromIoModel puts under the data-type
            // column.
            var viewModelName = nameof(BaseTag.ClassType);
            source.SourceType.Add(typeof(BoolTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );


            source.SourceType.Add(typeof(StringTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(SByteTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(ByteTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(Int16Tag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(UInt16Tag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(Int32Tag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );

            source.SourceType.Add(typeof(UInt32Tag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(LongTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(ULongTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(FloatTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(DoubleTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            source.SourceType.Add(typeof(DateTimeTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
            // A tag class with no entry here has no layout in SourceType, so a new tag class needs
            // its own entry next to these.
            source.SourceType.Add(typeof(DynamicTag), new SourceType()
            {
                FilterName = viewModelName,
                ColAndProperty = GetSourceTypeFromIoModel(),
                NewColAndProperty = TextConvert()
            }
            );
        }

        //绑定变量的名称(GroupName/TagName)和类型
        public Dictionary<string, string> GetSourceTypeFromIoModel()
        {
            // Uses the same headers as GetSourceType, but binds them to BaseTag properties, and
            // the data-type column reads ClassType instead of a text property.
            var sourceType = new Dictionary<string, string>
            {
                {"变量名", "Name"},
                {"数据类型", nameof(BaseTag.ClassType)},
                {"初始值", nameof(BaseTag.InitValue)},
                {"保存初始值", nameof(BaseTag.IsSaveInitValue)},
                {"最小值", nameof(BaseTag.MinValue)},
                {"最大值", nameof(BaseTag.MaxValue)},
                {"小数位", nameof(BaseTag.Digits)},
                {"扩展域", nameof(BaseTag.ExtendedDomain)},
                {"单位", nameof(BaseTag.Unit)},
                {"死区", nameof(BaseTag.Deadband)},
                {"描述", nameof(BaseTag.Description)}
            };
            return sourceType;
        }

        public Dictionary<string, IValueConverter> TextConvert()
        {
            // Only the ClassType property name gets a converter, a new TypeTextConvert; no other
            // column is converted.
            var source = new Dictionary<string, IValueConverter>
            {
                {nameof(BaseTag.ClassType), new TypeTextConvert()}
            };
            return source;
        }

        /// <summary>
        /// Finds the shown tag view by the DevType registered for the TagServer module, while the
        /// SMOM branch of GetModuleObj looks it up by _id. Returns null when no such view is shown.
        /// </summary>
        private static FrameworkElement GetOpenView()
        {
            //1 试点版本用DevType判断
            var tagInfo = ServerHostManager.GetModuleSysInfos()["TagServer"];
            if (ScadaWorkbenchManager.HasView(tagInfo.DevType))
            {
                 return ScadaWorkbenchManager.GetView(tagInfo.DevType);
                
            }
            return null;
        }

        /// <summary>
        /// Returns the result of JudgeIfIOTagHasMaxMinValue for the TagViewModel whose full path
        /// equals tagPath. Returns false when no match is found or when any exception occurs; the
        /// exception is logged as a warning.
        /// </summary>
        public bool IsRealTag(string tagPath)
        {
            try
            {
                // The current project's path is passed, as in GetTagType.
                var source = GetModuleObj(ServerHostManager.GetServerHost().Project.ProjectFullPath);
                foreach (var varGroup in source.Source)
                {
                    // The Source values are group lists, so the tag is looked up inside each list
                    // by its full path "group full name" + "." + tag name.
                    var variableViewModel = (varGroup.Value as System.Collections.IEnumerable)?.OfType<TagViewModel>()
                        .FirstOrDefault(t => string.Format("{0}.{1}", varGroup.Key, t.Name) == tagPath);
                    if (variableViewModel != null)
                    {
                        return variableViewModel
                            .JudgeIfIOTagHasMaxMinValue((IOCore.Tag.DataType) variableViewModel.DataType);
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                return false;
            }
        }


        /// <summary>
        /// 根据变量全名获取变量类型
        /// 0、浮点型、整型
        /// 1、布尔型
        /// 2、字符串
        /// </summary>
        /// <param name="tagPath"></param>
        /// <param name="tagType"></param>
        /// <returns></returns>
        public bool GetTagType(string tagPath, out int tagType)
        {
            // Lookup order is network service tags through TagCommand first, then the project's
            // groups from GetModuleObj, and the first exact match wins. tagType is -1 on every
            // false return.
            try
            {
                //1 先从客戶端服务变量获取
                if (CheckIsNetServiceTag(tagPath, out tagType))
                {
                    return true;
                }
                tagType = -1;
                // The current project's path is passed, so in the SMOM branch the shown view of that
                // project is used, or the project's module is loaded from its file.
                var source = GetModuleObj(ServerHostManager.GetServerHost().Project.ProjectFullPath);
                if (source.Source.Count == 0)
                {
                    return false;
                }

                foreach (var varGroup in source.Source)
                {
                    // dynamic lets one loop handle both kinds of list in Source. variable.Name
                    // binds at run time, and GetTagDataType(variable) picks the TagViewModel or
                    // the ITag overload from each element's run-time type.
                    dynamic vars = varGroup.Value;
                    foreach (var variable in vars)
                    {
                        // Example: group key "Tag.Line1" with tag name "Speed" gives
                        // "Tag.Line1.Speed". That must equal tagPath exactly, including case.
                        var tagName = string.Format("{0}.{1}", varGroup.Key, variable.Name);
                        if (tagName == tagPath)
                        {
                            tagType = GetTagDataType(variable);
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception exception)
            {
                Logger.WarnException(exception);
                tagType = -1;
                return false;
            }
        }

        private bool CheckIsNetServiceTag(string tagPath, out int tagType)
        {
            tagType = -1;
            // If the project has no TagCommand object, the 'as' yields null and the next call
            // throws NullReferenceException. GetTagType's catch then logs it and returns false
            // with -1.
            var tagCommand = ServerHostManager.GetServerHost().Project.Objects["TagCommand"] as TagCommand;
            var itag = tagCommand.GetNetServiceTag(tagPath);
            if (itag != null)
            {
                //是客戶端服务变量
                tagType = GetTagDataType(itag);
                return true;
            }

            return false;
        }

        public IVariableEditController GetVariableEditController()
        {
            return new TagEditMessage();
        }

        /// <summary>
        /// Maps the type text by exact, case-sensitive comparison: "Boolean" or "Bool" gives 1,
        /// "String" gives 2, "Datetime" gives -1, and any other text gives 0.
        /// </summary>
        private int GetTagDataType(TagViewModel viewModel)
        {
            var typeStr = viewModel.DataTypeText;
            if (typeStr == "Boolean" || typeStr == "Bool")
            {
                return 1;
            }

            if (typeStr == "String")
            {
                return 2;
            }

            if (typeStr == "Datetime")
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Gives the same codes by run-time class: BoolTag 1, StringTag 2, DateTimeTag -1. Every
        /// other tag gives 0, including numeric tags and DynamicTag.
        /// </summary>
        private Int32 GetTagDataType(ITag tag)
        {
            if (tag is BoolTag)
            {
                return 1;
            }

            if (tag is StringTag)
            {
                return 2;
            }

            if (tag is DateTimeTag)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// This method and the three after it forward to the project's TagCommand object. Each
        /// returns an empty or false result when that object is absent.
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            var tagCommand = ServerHostManager.GetServerHost().Project.Objects["TagCommand"] as TagCommand;
            if (tagCommand == null)
                return string.Empty;
            return tagCommand.GetNetServiceModuleStr(serviceName, groups);
        }

        public bool AddServiceModuleGroup(string serviceName, string serGroup)
        {
            var tagCommand = ServerHostManager.GetServerHost().Project.Objects["TagCommand"] as TagCommand;
            if (tagCommand == null)
                return false;
            return tagCommand.AddServiceModuleGroup(serviceName, serGroup);
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            var tagCommand = ServerHostManager.GetServerHost().Project.Objects["TagCommand"] as TagCommand;
            if (tagCommand == null)
                return false;
            return tagCommand.DeleteServiceModuleGroup(serviceName, groups);
        }

        public List<string> GetNetServiceGroups(string serviceName, bool addServiceName = false)
        {
            var tagCommand = ServerHostManager.GetServerHost().Project.Objects["TagCommand"] as TagCommand;
            if (tagCommand == null)
                return new List<string>();
            return tagCommand.GetNetServiceGroups(serviceName, addServiceName);
        }

        /// <summary>
        /// Builds a checkable tree of group names for one network service, without any tag rows.
        /// The service's first child group becomes the root. It returns null when the TagServer or
        /// the service is missing, or when anything throws, for example when the service has no
        /// child groups; only the thrown case is logged.
        /// </summary>
        public TreeNodeBaseViewModel GetNetServiceTree(string serviceName)
        {
            try
            {
                var tagServer = ServerHostManager.GetServerHost().Project.Objects["TagServer"] as TagServer;
                if (tagServer == null || !tagServer.NetServiceTagGroups.ContainsKey(serviceName))
                {
                    return null;
                }

                //记录原先的变量组
                var tagGroup = tagServer.NetServiceTagGroups[serviceName].TagGroups[0];
                // Every node in this tree gets the same flags: the check box is shown, renaming is
                // disabled and a notification is raised when it is checked.
                var newRootNode = new TreeNodeNomalViewModel() { Name = tagGroup.Name };
                newRootNode.CheckBoxIsUsed = true;
                newRootNode.AllowReName = false;
                newRootNode.IsNotifyWhenChecked = true;
                UpdateTree(newRootNode, tagGroup);
                return newRootNode;
            }
            catch(Exception e)
            {
                Logger.WarnException(e);
                return null;
            }

        }

        /// <summary>
        /// Mirrors the TagGroup hierarchy depth first, creating one node for each child group and
        /// recursing into it.
        /// </summary>
        private void UpdateTree(TreeNodeBaseViewModel rootNode, TagGroup tagGroup)
        {
            foreach (var group in tagGroup.TagGroups)
            {
                var viewModel = new TreeNodeNomalViewModel() { Name = group.Name, CheckBoxIsUsed = true,AllowReName = false,IsNotifyWhenChecked = true};
                rootNode.AddChild(viewModel);
                //递归处理下一个节点
                UpdateTree(viewModel, group);
            }
        }

        #region 编辑变量

        //定义一个内部类
        public class TagEditMessage : IVariableEditController 
        {

            /// <summary>
            /// Path of the tree node that holds the tag. Edit keeps it for ShowWindow, which may
            /// run later from the DataContextChanged handler.
            /// </summary>
            private string _path;
            /// <summary>
            /// The header is the enum member name produced by ToString.
            /// </summary>
            public string Header => ModuleType.TagServer.ToString();

            public bool CanEdit
            {
                // Reads the static dictionary filled by UpdateSource. It is false before any source
                // has been built through the view-model tree.
                get { return _source != null && _source.Count != 0; }
            }

            //变量词典窗口编辑后，通过Source反馈给最初的主窗口（变量浏览窗口，需要更新数据）
            public Dictionary<string, object> Source { get; set; }
            //当前修改的变量
            public string TagName { get; set; }

            public TagTreeDataGridView NewTagView { get; set; }
            public TreeNodeBaseViewModel TreeNode { get; set; }
            /// <summary>
            /// Raised by ShowWindow after the workbench window call returns and Source has been
            /// copied from the edit window.
            /// </summary>
            public event EventHandler FinishEdit;

            /// <summary>
            /// Opens the editor for one tag. If a tag view is already shown, it is reused and the
            /// window opens at once; otherwise a new view is created, and the window opens from its
            /// DataContextChanged handler.
            /// </summary>
            public void Edit(string path, string tagName)
            {
                _path = path;
                var tagServer = ServerHostManager.GetServerHost().Project.Objects["TagServer"] as TagServer;
                TagName = tagName;
                NewTagView = GetOpenView() as TagTreeDataGridView;
                if (NewTagView == null)
                {
                    NewTagView = new TagTreeDataGridView();
                    // The handler is attached before Init, so a DataContext that Init itself sets
                    // is not missed.
                    NewTagView.DataContextChanged += NewTagView_DataContextChanged;
                    NewTagView.Init(tagServer);
                }
                else
                {
                    ShowWindow();
                }
            }

            private void ShowWindow()
            {
                var viewModel = NewTagView.DataContext as TagTreeDataGridViewModel;
                var nodeViewModel = viewModel?.CustomTreeViewModel;
                // Finds the node whose full path to the root equals _path. If there is none,
                // TreeNode is null and the ?. passes null to SetDataContext.
                TreeNode = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(nodeViewModel.ChildViewModels, _path);

                CustomDataGridView dataGridView = new CustomDataGridView();
                // The columns are created for TagViewModel before the data context is set.
                dataGridView.CreateCol<TagViewModel>();
                dataGridView.SetDataContext(TreeNode?.DataCollection as CustomDataGridViewModel);

                var window = new TagEditWindow(dataGridView, viewModel);
                var windowSetting = new MellariaWindowSetting();
                windowSetting.Title = "编辑变量词典";
                windowSetting.SizeToContent = SizeToContent.WidthAndHeight;
                windowSetting.WindowStartupLocation = WindowStartupLocation.CenterScreen; //设置窗体出现的位置。
                windowSetting.Content = window;
                //根据名称定位
                SelectTag(dataGridView);
                ScadaWorkbenchManager.ShowWindow(windowSetting);
                // Read after the workbench call returns. FinishEdit is raised in every case, even
                // when window.Source is null.
                this.Source = window?.Source;
                FinishEdit?.Invoke(this, new EventArgs());
            }

            /// <summary>
            /// Opens the edit window each time the new view's DataContext changes, not only the
            /// first time, because the handler stays attached.
            /// </summary>
            private void NewTagView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                ShowWindow();
            }

            /// <summary>
            /// Selects the first row whose Name equals TagName exactly and then stops. When no row
            /// matches, the selection is left as it was, and a grid without a
            /// CustomDataGridViewModel context is left untouched.
            /// </summary>
            private void SelectTag(CustomDataGridView tagDataGridView)
            {
                var viewModel = (tagDataGridView.DataContext as CustomDataGridViewModel);
                if (viewModel == null)
                {
                    return;
                }
                foreach (var childViewModel in viewModel.ChildViewModels)
                {
                    var tag = childViewModel as TagViewModel;
                    if (tag.Name != TagName)
                    {
                        continue;
                    }

                    viewModel.SelectedRow = tag;
                    break;
                }
            }
        }
        #endregion
    }
}
