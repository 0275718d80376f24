/*
 * Builds the script-object browser tree. A root node lists the server host's plug-in modules, and
 * each module lists the script-visible objects and commands found on its project object by
 * reflection. Deeper levels are filled lazily when a node is expanded, or all at once by
 * LoadAllTreeNodes. ScriptObjectManager's singleton holds the shared state: TreeViewModel points
 * at the root, TreeNodes maps full names to nodes, and RefObjects and ScriptObjects resolve a path
 * to its runtime object and class metadata. Leaf nodes carry OutPath, the text a script receives,
 * and the root's ShowProperty and ShowMethod flags collapse or reveal the property and method
 * nodes registered in TreeNodes_ProMethods.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Collection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.ScriptConfig.ScriptObject
{
    /// <summary>
    /// Serves both as the root view model, through the parameterless constructor, and as every node
    /// below it, through the four-argument constructor. The registry that GroupType fills is always
    /// the one on ScriptObjectManager's TreeViewModel.
    /// </summary>
    public class ScriptObjectGroup : DisplayTreeViewModel
    {
        #region Fields

        /// <summary>
        /// Names of the accessor leaves under a property node, and also the suffixes the OutPath
        /// setter looks for when it turns a leaf path into a get or set call.
        /// </summary>
        public const string GetStr = "GetValue";
        public const string SetStr = "SetValue";
        /// <summary>
        /// Default labels for second-level nodes: ObjectStr for object members and CommandStr for
        /// command members, unless the script attribute supplies its own DisplayName.
        /// </summary>
        public const string ObjectStr = "对象";
        public const string CommandStr = "命令";

        /// <summary>
        /// Name and full name of the dummy placeholder child given to objects whose members load on
        /// expansion; LoadMethodAndProperty removes it when it is the first child.
        /// </summary>
        public const string VirtualNodeName = "VirtualMELLARIATreeNode";

        /// <summary>
        /// Makes LoadAllTreeNodes run at most once per instance.
        /// </summary>
        private bool _hasLoadAllTreeNodes;
        /// <summary>
        /// Set in the finally block of IsExpandedChanged, so only the first expansion tries to load
        /// children, even when that attempt throws.
        /// </summary>
        public bool _alreadyExpand = false;
       private bool _isExpanded;

        private string _outPath;

        private ScriptObjectGroupType _groupType;

        /// <summary>
        /// Read by the GroupType setter of each new property or method node, so nodes created after
        /// a flag is cleared start out collapsed.
        /// </summary>
        private bool _showProperty = true;
        private bool _showMethod = true;

        #endregion

        #region 属性

        /// <summary>
        /// Registry of property and method nodes keyed by OutPath, filled by the GroupType setter
        /// and walked by DisplayProperty and DisplayMethod. Only the root's constructor creates it.
        /// </summary>
        public Dictionary<string, ScriptObjectGroup> TreeNodes_ProMethods { get; set; }
        public bool ShowProperty
        {
            get { return _showProperty; }
            set
            {

                // An unchanged value returns early, so neither the walk over the registry nor the
                // change notification happens.
                if (_showProperty != value)
                {
                    _showProperty = value;
                    DisplayProperty(_showProperty);
                    OnPropertyChanged("ShowProperty");
                }
            }
        }
        public bool ShowMethod
        {
            get { return _showMethod; }
            set
            {
                if (_showMethod != value)
                {
                    _showMethod = value;
                    DisplayMethod(_showMethod);
                    
                    OnPropertyChanged("ShowMethod");
                }
            }
        }
        public override int ImageHeight { get; set; } = 15;
        public override int ImageWidth { get; set; } = 15;

        #endregion

        #region Constructor

        /// <summary>
        /// Registers itself as the manager's TreeViewModel and creates the registry before loading.
        /// Every later property or method node reaches that registry through this reference in its
        /// GroupType setter.
        /// </summary>
        public ScriptObjectGroup()
        {
            ScriptObjectManager.GetInstance().TreeViewModel = this;
            TreeNodes_ProMethods = new Dictionary<string, ScriptObjectGroup>();
            LoadTree();
        }

        /// <summary>
        /// Rebuilds the module level and the second level from scratch and replaces the manager's
        /// TreeNodes dictionary. Modules are added in ascending ModuleSysInfo.Index order.
        /// </summary>
        private void LoadTree()
        {
            ScriptObjectManager.GetInstance().TreeNodes?.Clear();
            ScriptObjectManager.GetInstance().TreeNodes = new Dictionary<string, ScriptObjectGroup>();

            // A plug-in name must match a key in both dictionaries for its module to appear.
            Dictionary<string, ModuleSysInfo> sysInfos = ServerHostManager.GetModuleSysInfos();
            ConcurrentDictionary<string, IBaseObject> objects = ServerHostManager.GetServerHost().Project.Objects;


            var objs = new List<Tuple<int, ModuleSysInfo>>();
            foreach (var plugIn in ServerHostManager.GetServerHost().Project.PlugIns.Values)
            {
                // A plug-in with no entry in the module system info is logged and left out of the
                // tree.
                if (!sysInfos.ContainsKey(plugIn.Name))
                {
                    Logger.Error($"Modules.syscfg不存在名称为 {plugIn.Name} 的模组");
                    continue;
                }
                ModuleSysInfo sysInfo = sysInfos[plugIn.Name];
                objs.Add(new Tuple<int, ModuleSysInfo>(sysInfo.Index, sysInfo));
            }

            // Example: plug-ins with indexes 3, 1 and 2 are added as modules in the order 1, 2, 3.
            // A module with no project object of the same name, or whose class has no script
            // members, gets no node.
            foreach (var item in objs.OrderBy(item => item.Item1))
            {
                ModuleSysInfo sysInfo = item.Item2;
                if (objects.ContainsKey(sysInfo.Name))
                {
                    IBaseObject baseObject = objects[sysInfo.Name];
                    var classInfo = new ClassInfo(baseObject.GetType());

                    // Reorders the members so that object members are handled before command
                    // members when the second-level nodes are built.
                    HandleObjInFrontOfCmd(classInfo);
                    if (classInfo.MemberInfoAndAttrs != null && classInfo.MemberInfoAndAttrs.Count > 0)
                    {
                        // The icon path is resolved against the directory of the running
                        // executable, not the current working directory.
                        var firstLevelObj = new ScriptObjectGroup(sysInfo.Name, string.Empty, ScriptObjectGroupType.Unknown)
                        {
                            DisplayName = sysInfo.DisplayName,
                            TreeItemIcon = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), sysInfo.ImageFileName),
                            ToolTip = sysInfo.Description
                        };

                        // Modules are keyed by their plain name in TreeNodes and are attached to
                        // the root without setting ParentNode.
                        ScriptObjectManager.GetInstance().TreeNodes.Add(firstLevelObj.Name, firstLevelObj);
                        AddChildWithoutParent(firstLevelObj);

                        foreach (KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberInfoAndAttr in classInfo.MemberInfoAndAttrs)
                        {
                            // A member becomes a second-level node only if its current value on
                            // the module object is an IBaseObject; null values and other types are
                            // skipped.
                            IBaseObject baseObj = baseObject.GetPropertyValue(memberInfoAndAttr.Key.Name) as IBaseObject;
                            if (baseObj != null)
                            {
                                ScriptObjectGroup objGroup = CreateSecondObjAndCmd(baseObj, memberInfoAndAttr);
                                // The indexer overwrites any earlier entry with the same full name
                                // instead of throwing.
                                ScriptObjectManager.GetInstance().TreeNodes[objGroup.FullName] = objGroup;

                                // Second-level nodes get this module as their ParentNode.
                                firstLevelObj.AddChildWithParent(objGroup);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将对象放在命令前面
        /// 由于smdc脚本特性需要先遍历子对象
        /// </summary>
        /// <param name="classInfo"></param>
        private void HandleObjInFrontOfCmd(ClassInfo classInfo)
        {
            // Zero or one member needs no reordering.
            if (classInfo == null || classInfo.MemberInfoAndAttrs.Count <= 1)
                return;

            Dictionary<System.Reflection.MemberInfo, List<ScriptAttribute>> orderMemberInfoAndAttrs = new Dictionary<System.Reflection.MemberInfo, List<ScriptAttribute>>();
            Dictionary<System.Reflection.MemberInfo, List<ScriptAttribute>> cmdMemberInfoAndAttrs = new Dictionary<System.Reflection.MemberInfo, List<ScriptAttribute>>();
            // Only the first attribute's ScriptType decides which bucket a member goes into.
            foreach (KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberInfoAndAttr in classInfo.MemberInfoAndAttrs)
            {
                if (memberInfoAndAttr.Value[0].ScriptType == ScriptType.Command)
                {
                    cmdMemberInfoAndAttrs.Add(memberInfoAndAttr.Key, memberInfoAndAttr.Value);
                }
                else
                {
                    orderMemberInfoAndAttrs.Add(memberInfoAndAttr.Key, memberInfoAndAttr.Value);
                }
            }
            // With no command members the original order is kept untouched.
            if (cmdMemberInfoAndAttrs.Count <= 0)
                return;

            // Example: members Cmd1, ObjA, Cmd2 and ObjB are re-added in the order ObjA, ObjB,
            // Cmd1, Cmd2.
            classInfo.MemberInfoAndAttrs.Clear();
            foreach (var orderMemAndAttr in orderMemberInfoAndAttrs)
            {
                classInfo.MemberInfoAndAttrs.Add(orderMemAndAttr.Key, orderMemAndAttr.Value);
            }
            foreach (var orderMemAndAttr in cmdMemberInfoAndAttrs)
            {
                classInfo.MemberInfoAndAttrs.Add(orderMemAndAttr.Key, orderMemAndAttr.Value);
            }
        }

        /// <summary>
        /// Builds the second-level node for one module member. Its name and full name are both the
        /// member object's Name, which later serves as the lookup key in RefObjects and
        /// ScriptObjects.
        /// </summary>
        private ScriptObjectGroup CreateSecondObjAndCmd(IBaseObject baseObject, KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberInfoAndAttr)
        {
            // The constructor's Group type sets the module icon, and the initializer then replaces
            // it with the object icon.
            var secondLevelObj = new ScriptObjectGroup(baseObject.Name, baseObject.Name, ScriptObjectGroupType.Group)
            {
                DisplayName = ObjectStr,
                IconType = IconType.对象
            };
            // Command members become Object-type nodes with a placeholder child. This gives them
            // an expander and keeps them through the pruning in LoadAllTreeNodes. Expanding one
            // whose OutPath is in ScriptObjects loads its members through IsExpandedChanged.
            if (memberInfoAndAttr.Value[0].ScriptType == ScriptType.Command)
            {
                secondLevelObj.DisplayName = CommandStr;
                secondLevelObj.IconType = IconType.命令;
                secondLevelObj.GroupType = ScriptObjectGroupType.Object;
                secondLevelObj.AddChildWithoutParent(new ScriptObjectGroup(VirtualNodeName, VirtualNodeName, ScriptObjectGroupType.Unknown, true));
            }

            // A non-empty DisplayName on the first attribute replaces either default label.
            if (!string.IsNullOrEmpty(memberInfoAndAttr.Value[0].DisplayName))
                secondLevelObj.DisplayName = memberInfoAndAttr.Value[0].DisplayName;

            return secondLevelObj;
        }

        /// <summary>
        /// Eagerly loads every collection below each module, then prunes the tree. Second-level
        /// nodes left with no children are removed first, and after that any module left with no
        /// children. Later calls return at the guard.
        /// </summary>
        public void LoadAllTreeNodes()
        { 
            if (_hasLoadAllTreeNodes)
                return;
            _hasLoadAllTreeNodes = true;
            // Uses LoadChildGroupWithPath rather than IsExpandedChanged, so this pass adds
            // collection members but no property or method nodes.
            foreach (DisplayTreeViewModel childViewModel in ChildViewModels)
            {
                RecursionLoadTree(childViewModel as ScriptObjectGroup);
            }

            foreach (DisplayTreeViewModel item in ChildViewModels)
            {
                // A node that holds only the dummy placeholder has one child and therefore stays.
                List<DisplayTreeViewModel> list = item.ChildViewModels.Where(objCMD => objCMD.ChildViewModels == null || objCMD.ChildViewModels.Count == 0).ToList();
                if (list != null && list.Count > 0)
                {
                    foreach (DisplayTreeViewModel groupCmd in list)
                    {
                        (item as ScriptObjectGroup).RemoveChild(groupCmd as ScriptObjectGroup);
                    }
                }
            }

            // Runs after the second-level pruning, so a module whose children were all removed
            // above is removed here as well.
            List<DisplayTreeViewModel> childEmptyVms = ChildViewModels.Where(moduleGroup => moduleGroup.ChildViewModels == null || moduleGroup.ChildViewModels.Count == 0).ToList();
            if (childEmptyVms != null && childEmptyVms.Count > 0)
            {
                foreach (DisplayTreeViewModel child in childEmptyVms)
                {
                    RemoveChild(child as ScriptObjectGroup);
                }
            }
        }

        /// <summary>
        /// Depth-first: the group's own children are loaded first, then each child is visited in
        /// turn.
        /// </summary>
        private void RecursionLoadTree(ScriptObjectGroup group)
        {
            group.LoadChildGroupWithPath();
            if (group.ChildViewModels.Count > 0)
            {
                foreach (DisplayTreeViewModel childGroup in group.ChildViewModels)
                {
                    RecursionLoadTree(childGroup as ScriptObjectGroup);
                }
            }
        }

        /// <summary>
        /// Shows or collapses every registered node whose current GroupType is Method. A node that
        /// was registered and then switched to another type is no longer matched.
        /// </summary>
        private void DisplayMethod(bool showMethod)
        {
            foreach (var item in TreeNodes_ProMethods)
            {
                if (item.Value.GroupType == ScriptObjectGroupType.Method)
                {
                    if (showMethod)
                    {
                        item.Value.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Value.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Same walk as DisplayMethod, applied to nodes whose current GroupType is Property.
        /// </summary>
        private void DisplayProperty(bool showProperty)
        {
            foreach (var item in TreeNodes_ProMethods)
            {
                if (item.Value.GroupType == ScriptObjectGroupType.Property)
                {
                    if (showProperty)
                    {
                        item.Value.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Value.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion



        #region Properties

        /// <summary>
        /// 当前节点是否展开
        /// </summary>
        public override bool IsExpanded
        {
            get { return _isExpanded; }
            // Any change runs IsExpandedChanged before the notification, so children are loaded on
            // the first expansion.
            set { if (_isExpanded != value) { _isExpanded = value; IsExpandedChanged(value); OnPropertyChanged("IsExpanded"); }}
        }

        /// <summary>
        /// 输出的文本
        /// </summary>
        public string OutPath
        {
            get { return _outPath; }
            set
            {
                // Setting the same text again is ignored. The comparison is against the stored
                // value, which may already have been rewritten.
                if (value == _outPath) return;

                _outPath = value;

                if (!string.IsNullOrEmpty(value))
                {
                    // A leaf path "A.B.Prop.GetValue" is rewritten to the call text
                    // mellaria.GetPropertyValue("A.B","Prop"). The second-to-last segment is the
                    // property name, and everything before it is the object path.
                    if (value.EndsWith(GetStr))
                    {
                        var arr = value.Split('.');
                        var path = String.Join(".", arr, 0, arr.Length - 2);
                        var name = arr[arr.Length - 2];
                        _outPath = $@"mellaria.GetPropertyValue(""{path}"",""{name}"")";
                    }
                    else if (value.EndsWith(SetStr))
                    {
                        // Example: "Tank.Level.SetValue" becomes
                        // mellaria.SetPropertyValue("Tank","Level",), with the last argument left
                        // empty for the value to write.
                        var arr = value.Split('.');
                        var path = String.Join(".", arr, 0, arr.Length - 2);
                        var name = arr[arr.Length - 2];
                        _outPath = $@"mellaria.SetPropertyValue(""{path}"",""{name}"",)";
                    }
                    // The tooltip lookup uses the rewritten text as the RefObjects key. If the
                    // object found has no readable Description, the exception from the dynamic
                    // call is swallowed and the tooltip is left as it was.
                    if (ScriptObjectManager.GetInstance().ScriptObjects != null && ScriptObjectManager.GetInstance().RefObjects.ContainsKey(_outPath))
                    {
                        try
                        {
                            //鼠标移动到变量或者属性上显示描述
                            var obj = ScriptObjectManager.GetInstance().RefObjects[_outPath];
                            dynamic mellaria = obj;
                            string description = mellaria.Description;
                            if (!string.IsNullOrEmpty(description))
                                ToolTip = description;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // These checks use the incoming value and run after the tooltip lookup, so
                    // they change only the stored text. "Net" alone yields empty output, and
                    // "Net.Pump1" yields "Pump1"; Replace removes every "Net." occurrence, not
                    // only the leading one.
                    if (value == "Net")
                        _outPath = string.Empty;
                    if (value.StartsWith("Net."))
                        _outPath = value.Replace("Net.", string.Empty);
                }
            }
        }

        /// <summary>
        /// 节点返回的类型 Object、方法、属性 或者空
        /// </summary>
        public ScriptObjectGroupType GroupType
        {
            // Setting Group switches to the module icon. Property and method nodes register in the
            // root's TreeNodes_ProMethods under OutPath, which is why the constructor assigns
            // OutPath before GroupType.
            get { return _groupType; }
            set
            {
                _groupType = value;
                if (value == ScriptObjectGroupType.Group)
                {
                    IconType = IconType.模组;
                }
                else if (GroupType == ScriptObjectGroupType.Property ||
                    GroupType == ScriptObjectGroupType.Method)
                {
                    // A second node with the same OutPath is not registered, so it does not follow
                    // later changes to ShowProperty or ShowMethod.
                    if (!ScriptObjectManager.GetInstance().TreeViewModel.TreeNodes_ProMethods.ContainsKey(OutPath))
                    {
                        ScriptObjectManager.GetInstance().TreeViewModel.TreeNodes_ProMethods.Add(OutPath, this);
                        // A new node takes the current root flags, so one created while
                        // ShowProperty is false starts collapsed.
                        if (GroupType == ScriptObjectGroupType.Property && !ScriptObjectManager.GetInstance().TreeViewModel.ShowProperty)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        if (GroupType == ScriptObjectGroupType.Method && !ScriptObjectManager.GetInstance().TreeViewModel.ShowMethod)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                    }
                 }
            }
        }
        #endregion

        /// <summary>
        /// Child-node constructor. IconType is set first so that a Group type can replace it with
        /// the module icon, and OutPath comes before GroupType because the registry is keyed by
        /// OutPath.
        /// </summary>
        public ScriptObjectGroup(string name, string fullName, ScriptObjectGroupType groupType, bool isdummy = false)
            : base()
        {
            IconType = IconType.对象_1;
            Name = name;
            OutPath = fullName;

            FullName = fullName;
            GroupType = groupType;

            AllowReName = false;
            // True only for the placeholder nodes created with VirtualNodeName.
            Dummy = isdummy;
        }

        /// <summary>
        /// Adds the child and points its ParentNode back to this node.
        /// </summary>
        public void AddChildWithParent(ScriptObjectGroup group)
        {
            ChildViewModels.Add(group);
            group.ParentNode = this;
        }

        /// <summary>
        /// Adds the child without setting ParentNode; used for modules under the root and for dummy
        /// placeholders.
        /// </summary>
        public void AddChildWithoutParent(ScriptObjectGroup group)
        {
            ChildViewModels.Add(group);
        }

        /// <summary>
        /// Detaches the node, removes it from this node's children and drops its full-name entry
        /// from the manager's TreeNodes; a null argument is ignored.
        /// </summary>
        public void RemoveChild(ScriptObjectGroup group)
        {
            if (group == null)
                return;
            if (group.ParentNode != null)
                group.ParentNode = null;
            ChildViewModels.Remove(group);
            var treeNodes = ScriptObjectManager.GetInstance().TreeNodes;
            if (!string.IsNullOrEmpty(group.FullName)
                && treeNodes.ContainsKey(group.FullName))
                treeNodes.Remove(group.FullName);
        }

        /// <summary>
        /// Lazy loader for the first expansion. A node whose OutPath is a script object gets its
        /// property and method children, and Object-type nodes stop there. Otherwise, when the
        /// first child has no children yet, one more level is loaded for every child so that those
        /// children show expanders.
        /// </summary>
        public void IsExpandedChanged(bool isExpanded)
        {
            try
            {
                if (!isExpanded || _alreadyExpand)
                    return;

                //KeyValuePair匹配
                if (ScriptObjectManager.GetInstance().ScriptObjects.ContainsKey(OutPath))
                {
                    LoadMethodAndProperty();
                    //KeyValuePair匹配的对象不需要向下遍历
                    if (GroupType == ScriptObjectGroupType.Object)
                        return;
                }

                //已经判断展开 就不需要再做此判断
                if (ChildViewModels?.Count <= 0)
                    return;
                // A first child that already has children means this level was loaded earlier, for
                // example by LoadAllTreeNodes, so nothing more is done.
                if (ChildViewModels[0].ChildViewModels.Count > 0)
                    return;

                foreach (var childGroup in ChildViewModels)
                {
                    (childGroup as ScriptObjectGroup)?.LoadChildGroupWithPath();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, and the finally block still marks the
                // node as expanded.
                Logger.Exception(ex);
            }
            finally
            {
                _alreadyExpand = true;
            }
        }

        /// <summary>
        /// Resolves this node's FullName in RefObjects and, for collection objects, adds one child
        /// per member: nested collections become Group nodes and the rest become Object nodes.
        /// Paths absent from RefObjects, and non-collection view models and objects, add nothing.
        /// </summary>
        public void LoadChildGroupWithPath()
        {
            var path = FullName;
            if (!ScriptObjectManager.GetInstance().RefObjects.ContainsKey(path))
                return;
            var obj = ScriptObjectManager.GetInstance().RefObjects[path];

            var isRuntimeCollectionView = obj is ICollectionViewModel;
            var isRuntimeCollection = obj is IObjCollection;
            // Example: a BaseViewModel that is also an ICollectionViewModel passes this check,
            // while an IBaseObject that is not an IObjCollection returns here.
            if ((!isRuntimeCollectionView && obj is BaseViewModel) ||
                (!isRuntimeCollection && obj is IBaseObject))//属性
                return;

            if (isRuntimeCollectionView)//RuntimeCollectionView
            {
                var children = (obj as ICollectionViewModel).GetValues();
                if (children == null || children.Count <= 0)
                    return;
                foreach (var child in children)
                {
                    ScriptObjectGroup scriptObjGroup = null;
                    // In this branch a child counts as a group if it is either kind of collection.
                    if (child is ICollectionViewModel || child is IObjCollection)
                    {
                        scriptObjGroup = new ScriptObjectGroup(child.Name, child.FullName, ScriptObjectGroupType.Group);
                    }
                    else
                    {
                        scriptObjGroup = new ScriptObjectGroup(child.Name, child.FullName, ScriptObjectGroupType.Object);
                    }
                    // A child that is itself a script object gets a dummy child so that it can be
                    // expanded into its members later.
                    if (ScriptObjectManager.GetInstance().ScriptObjects.ContainsKey(child.FullName))
                    {
                        scriptObjGroup.AddChildWithoutParent(new ScriptObjectGroup(VirtualNodeName, VirtualNodeName, ScriptObjectGroupType.Unknown, true));
                    }
                    // In this branch a child whose full name is already in TreeNodes is not added
                    // again, so a repeat call adds no duplicates.
                    if (scriptObjGroup != null && !ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(child.FullName))
                    {
                        AddChildWithParent(scriptObjGroup);
                        ScriptObjectManager.GetInstance().TreeNodes.Add(child.FullName, scriptObjGroup);
                    }
                }
            }
            else if (isRuntimeCollection)//RuntimeCollection
            {
                // The collection whose OutPath is "IO" is built as a dotted device hierarchy
                // instead of a flat member list.
                if (OutPath == "IO")
                {
                    HandleModelIOGroup();
                    return;
                }

                var children = (obj as IObjCollection).GetValues();
                if (children == null || children.Count <= 0)
                    return;
                foreach (var child in children)
                {
                    ScriptObjectGroup scriptObjGroup = null;
                    if (child is IObjCollection)
                    {
                        scriptObjGroup = new ScriptObjectGroup(child.Name, child.FullName, ScriptObjectGroupType.Group);
                    }
                    else
                    {
                        scriptObjGroup = new ScriptObjectGroup(child.Name, child.FullName, ScriptObjectGroupType.Object);
                    }
                    if (ScriptObjectManager.GetInstance().ScriptObjects.ContainsKey(child.FullName))
                    {
                        scriptObjGroup.AddChildWithoutParent(new ScriptObjectGroup(VirtualNodeName, VirtualNodeName, ScriptObjectGroupType.Unknown, true));
                    }
                    // Unlike the view-model branch, this one always adds the child and points the
                    // TreeNodes entry at the new node, replacing any earlier entry.
                    if (scriptObjGroup != null)
                    {
                        AddChildWithParent(scriptObjGroup);
                        if (ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(child.FullName))
                            ScriptObjectManager.GetInstance().TreeNodes[child.FullName] = scriptObjGroup;
                        else
                            ScriptObjectManager.GetInstance().TreeNodes.Add(child.FullName, scriptObjGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the dummy placeholder with one child per script member of the object at
        /// OutPath, in ClassInfo's member order. Properties and methods go through their own
        /// handlers, which return null to hide a member; other member kinds are ignored.
        /// </summary>
        private void LoadMethodAndProperty()
        {
            if (!ScriptObjectManager.GetInstance().ScriptObjects.ContainsKey(OutPath))
                return;
            //将虚拟子节点移除
            if (ChildViewModels.Count > 0 && ChildViewModels[0].Name == VirtualNodeName)
                RemoveChild(ChildViewModels[0] as ScriptObjectGroup);

            foreach (KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberInfoAndAttr in ScriptObjectManager.GetInstance().ScriptObjects[OutPath].ClassInfo.MemberInfoAndAttrs)
            {
                if (memberInfoAndAttr.Key.MemberType == System.Reflection.MemberTypes.Property)
                {
                    ScriptObjectGroup scriptObjGroup = HandlePropertyAttrs(OutPath, memberInfoAndAttr);
                    if (scriptObjGroup != null)
                        AddChildWithParent(scriptObjGroup);
                }
                else if (memberInfoAndAttr.Key.MemberType == System.Reflection.MemberTypes.Method)
                {
                    ScriptObjectGroup scriptObjGroup = HandleMethodAttrs(OutPath, memberInfoAndAttr);
                    if (scriptObjGroup != null)
                        AddChildWithParent(scriptObjGroup);
                }
            }
        }

        /// <summary>
        /// 处理模组IO列表
        /// </summary>
        private void HandleModelIOGroup()
        {
            // Only the node whose OutPath is exactly "IO" is handled.
            if (string.IsNullOrEmpty(OutPath) || OutPath != "IO")
                return;
            if (ChildViewModels.Count > 0)//此方法只允许递归一次
                return;
            var objCollection = ScriptObjectManager.GetInstance().RefObjects[OutPath] as IObjCollection;
            var deviceObjValues = objCollection.GetValues();

            // Each member's FullName is split into the nested group path it belongs under.
            foreach (var deviceObjVal in deviceObjValues)
            {
                GetDeviceGroup(deviceObjVal.FullName);
            }
        }

        /// <summary>
        /// Turns a dotted device name into nested Group nodes under this IO node, one node per path
        /// prefix.
        /// </summary>
        private void GetDeviceGroup(string deviceFullName)
        {
            if (string.IsNullOrEmpty(deviceFullName))
                return;

            var arr = deviceFullName.Split('.');//HY_KAF401C.Mod_AI0
            if (arr.Length == 0)
                return;

            #region 递归创建Mod_AI0的父节点HY_KAF401C
            // Each prefix is created only if it is missing, so devices that share parents reuse
            // one node. For arr={"A","B"}: i=0 makes "A" under this IO node and i=1 makes "A.B"
            // under "A".
            for (int i = 0; i < arr.Length; i++)
            {
                var child = arr[i];
                var path1 = String.Join(".", arr, 0, i + 1);//HY_KAF401C/HY_KAF401C.Mod_AI0
                var path2 = String.Join(".", arr, 0, i);//IO/HY_KAF401C
                // TreeNodes is shared by the whole tree, so a prefix registered by any earlier
                // call is reused rather than created again.
                if (!ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(path1))
                {
                    // When i is greater than 0, path2 is always in TreeNodes, because the previous
                    // iteration either found it or added it.
                    var childGroup = new ScriptObjectGroup(child, path1, ScriptObjectGroupType.Group);
                    ScriptObjectManager.GetInstance().TreeNodes.Add(path1, childGroup);
                    (i == 0 ? this : ScriptObjectManager.GetInstance().TreeNodes[path2]).AddChildWithParent(childGroup);
                }
            }
            #endregion
        }

        /// <summary>
        /// Maps the first attribute's VisibleLevel to accessor children. Normal gives both GetValue
        /// and SetValue, Get_Set gives only GetValue, and Set gives only SetValue; any other level
        /// hides the property by returning null.
        /// </summary>
        private ScriptObjectGroup HandlePropertyAttrs(string objFullName, KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberAndAttr)
        {
            var memberName = memberAndAttr.Key.Name; // PropertyOne
            var scriptAttribute = memberAndAttr.Value[0]; // 只取第一个ScriptAttribute
            switch (memberAndAttr.Value[0].VisibleLevel)
            {
                case VisibleLevel.Normal://显示
                    return GetPropertyGroup(objFullName, memberName, GetSet.Get | GetSet.Set, scriptAttribute);
                case VisibleLevel.Get_Set:
                    return GetPropertyGroup(objFullName, memberName, GetSet.Get, scriptAttribute);
                case VisibleLevel.Set:
                    return GetPropertyGroup(objFullName, memberName, GetSet.Set, scriptAttribute);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a property node at objFullName.propertyName with accessor leaves. When that path
        /// is itself a script object, it builds an expandable object node instead.
        /// </summary>
        private ScriptObjectGroup GetPropertyGroup(string objFullName, string propertyName, GetSet getSet, ScriptAttribute scriptAttribute)
        {
            var path = $@"{objFullName}.{propertyName}";//组合成GetRefObject需要的路径
            var propertyGroup = new ScriptObjectGroup(propertyName, path, ScriptObjectGroupType.Property)
            {
                IconType = IconType.属性,
                ToolTip = GetMemberDescription(scriptAttribute)
            };

            // The node was registered as a Property when it was constructed. Switching it to
            // Object and forcing Visible keeps the property filter from hiding it, since
            // DisplayProperty matches only Property nodes.
            if (ScriptObjectManager.GetInstance().ScriptObjects.ContainsKey(path))
            {
                propertyGroup.GroupType = ScriptObjectGroupType.Object;
                propertyGroup.Visibility = Visibility.Visible;
                propertyGroup.IconType = IconType.对象_1;
                propertyGroup.AddChildWithoutParent(new ScriptObjectGroup(VirtualNodeName, VirtualNodeName, ScriptObjectGroupType.Unknown, true));
                propertyGroup.LoadChildGroupWithPath();
                return propertyGroup;
            }

            // Example: property Level on object Tank gives leaves with the full names
            // "Tank.Level.GetValue" and "Tank.Level.SetValue", whose OutPath the setter rewrites
            // into the get and set calls.
            if (getSet.HasFlag(GetSet.Get))
            {
                var getPath = $@"{path}.GetValue";
                var getGroup = new ScriptObjectGroup(GetStr, getPath, ScriptObjectGroupType.Method) { IconType = IconType.方法, ToolTip = "获取值" };
                propertyGroup.AddChildWithParent(getGroup);
            }

            if (getSet.HasFlag(GetSet.Set))
            {
                var setPath = $@"{path}.SetValue";
                var setGroup = new ScriptObjectGroup(SetStr, setPath, ScriptObjectGroupType.Method) { IconType = IconType.方法, ToolTip = "设置值" };
                propertyGroup.AddChildWithParent(setGroup);
            }

            return propertyGroup;
        }

        /// <summary>
        /// Only VisibleLevel.Normal produces a method node; other levels return null. The node name
        /// appends the attribute's DisplayName to the method name, while the path keeps the bare
        /// name.
        /// </summary>
        private ScriptObjectGroup HandleMethodAttrs(string objFullName, KeyValuePair<System.Reflection.MemberInfo, List<ScriptAttribute>> memberAndAttr)
        {
            var scriptAttribute = memberAndAttr.Value[0]; // 只取第一个ScriptAttribute
            var memberName = memberAndAttr.Key.Name + scriptAttribute.DisplayName;

            bool canInvoke = false;
            switch (memberAndAttr.Value[0].VisibleLevel)
            {
                case VisibleLevel.Normal://显示
                    canInvoke = true;
                    break;
                case VisibleLevel.None:
                default:
                    break;
            }

            if (!canInvoke)
                return null;

            // Example: method Start on object Pump1 gives the path "Pump1.Start()". Overloads of
            // one name share this path and therefore one registry key.
            var path2 = $@"{objFullName}.{memberAndAttr.Key.Name}()";//组合成GetRefObject需要的路径 带括号的
            var methodGroup = new ScriptObjectGroup(memberName, path2, ScriptObjectGroupType.Method)
            {
                IconType = IconType.方法,
                ToolTip = GetMemberDescription(scriptAttribute)
            };

            // The signature is built from reflection type names, so a method bool Move(int x,
            // double y) reads "Boolean Move(Int32 x , Double y)".
            var methodinfo = memberAndAttr.Key as System.Reflection.MethodInfo;
            var parameters = methodinfo.GetParameters();
            var parametersStr = string.Empty;
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var item in parameters)
                {
                    if (string.IsNullOrEmpty(parametersStr))
                    {
                        parametersStr = $@"{item.ParameterType.Name} {item.Name}";
                    }
                    else
                    {
                        parametersStr = $@"{parametersStr} , {item.ParameterType.Name} {item.Name}";
                    }
                }
            }

            var signature = $@"{methodinfo.ReturnType.Name} {methodinfo.Name}({parametersStr})";
            if (string.IsNullOrEmpty(methodGroup.ToolTip))
            {
                methodGroup.ToolTip = signature;
            }
            else
            {
                // The signature stays on the first line, and the attribute description follows
                // after a CRLF.
                methodGroup.ToolTip = $"{signature}\r\n{methodGroup.ToolTip}";
            }
            return methodGroup;
        }

        /// <summary>
        /// Joins the attribute's non-empty description lines with CRLF; null or empty DescLines
        /// gives an empty string. Example: the lines "a", "" and "b" give "a\r\nb".
        /// </summary>
        private string GetMemberDescription(ScriptAttribute scriptAttribute)
        {
            var description = string.Empty;
            if (scriptAttribute.DescLines == null || scriptAttribute.DescLines.Count <= 0)
                return description;
            foreach (var line in scriptAttribute.DescLines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                if (string.IsNullOrEmpty(description))
                {
                    description = line;
                }
                else
                {
                    description = $"{description}\r\n{line}";
                }
            }
            return description;
        }
    }
}
