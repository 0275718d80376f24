/*
 * Holds the state of one node in an editable tree: icon, expand, select, edit and visibility
 * values that CustomTreeViewItem binds to by property name, plus permission flags that gate the
 * node's menu commands. Every node registers four menu commands when it is constructed. Adding a
 * sibling or child asks the abstract CreateTreeNodeViewModel for a node, gives it a unique name,
 * attaches it and puts it into edit mode; deleting removes the node and moves the selection
 * elsewhere. Selection changes walk up through Parent, expanding ancestors on the way.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    [Obsolete]
    public abstract class TreeViewModel : BaseCollectionViewModel<TreeViewModel>, IDisposable
    {
        #region 字段

        /// <summary>
        /// 节点图标类型
        /// </summary>
        private IconType _iconType;
        /// <summary>
        /// 节点图标路径
        /// </summary>
        private string _treeItemIcon;
        /// <summary>
        /// 是否展开
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// 是否选中
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// 是否可编辑
        /// </summary>
        private bool _allowReName = true;
        /// <summary>
        /// 是否处于编辑模式
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// 节点显示或隐藏
        /// </summary>
        private Visibility _visibility;

        /// <summary>
        /// 是否允许添加同级节点
        /// </summary>
        private bool _allowAddSameLevelNode = true;

        /// <summary>
        /// 是否允许添加子级节点
        /// </summary>
        private bool _allowAddSubNode = true;

        /// <summary>
        /// 是否允许删除
        /// </summary>
        private bool _allowDelete = true;

        #endregion

        #region 属性

        /// <summary>
        /// 右击菜单的默认名称
        /// </summary>
        public string NewGroupDefaultName { get; set; } = "Group";

        /// <summary>
        /// 图标类型
        /// </summary>
        public IconType IconType
        {
            get { return _iconType; }
            set
            {
                // Changing the icon type also recomputes TreeItemIcon through the helper, so its
                // change notification is raised before IconType's. The name the helper returns is
                // discarded here.
                if (value != _iconType)
                {
                    _iconType = value;
                    string name;
                    TreeItemIcon = UICommandHelper.GetIconPathWithIconType(value,out name);
                    this.OnPropertyChanged("IconType");
                }
            }
        }

        /// <summary>
        /// 图标路径
        /// </summary>
        public string TreeItemIcon
        {
            get { return _treeItemIcon; }
            set
            {
                // Each setter raises a change only when the value differs, so a TwoWay binding
                // writing back the value it just received raises nothing further.
                if (value != _treeItemIcon)
                {
                    _treeItemIcon = value;
                    this.OnPropertyChanged("TreeItemIcon");
                }
            }
        }

        /// <summary>
        /// 左键点击具体方法
        /// </summary>
        public DelegateClick MouseClickMethod { get; set; }

        /// <summary>
        /// 左键双击具体方法
        /// </summary>
        public DelegateClick MouseDoubleClickMethod { get; set; }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// 节点是否允许编辑
        /// </summary>
        public bool AllowReName
        {
            get
            {
                return _allowReName;
            }
            set
            {
                // AllowReName defaults to true. It feeds both CanExecuteReName and the bound
                // item's CanReName, which gates single-click renaming.
                if (_allowReName != value)
                {
                    _allowReName = value;
                    this.OnPropertyChanged("AllowReName");
                }
            }
        }

        /// <summary>
        /// 是否处于编辑模式,如果点击了右击菜单"重命名"则编辑属性为true，反正为false
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                // Set by ReName and by both add commands; the bound CustomTreeViewItem opens or
                // commits its edit box on each change.
                if (value != _isEditing)
                {
                    _isEditing = value;
                    this.OnPropertyChanged("IsEditing");
                }
            }
        }

        /// <summary>
        /// 显示隐藏属性
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                // The backing field starts at default(Visibility), which is Visibility.Visible, so
                // nodes are shown until told otherwise.
                if (value != _visibility)
                {
                    _visibility = value;
                    this.OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// 是否允许添加同级节点
        /// </summary>
        public bool AllowAddSameLevelNode
        {
            get
            {
                return _allowAddSameLevelNode;
            }
            set
            {
                if (_allowAddSameLevelNode != value)
                {
                    _allowAddSameLevelNode = value;
                    this.OnPropertyChanged("AllowAddSameLevelNode");
                }
            }
        }

        /// <summary>
        /// 是否允许添加子级结点
        /// </summary>
        public bool AllowAddSubNode
        {
            get
            {
                return _allowAddSubNode;
            }
            set
            {
                if (_allowAddSubNode != value)
                {
                    _allowAddSubNode = value;
                    this.OnPropertyChanged("AllowAddSubNode");
                }
            }
        }

        /// <summary>
        /// 是否允许删除结点
        /// 结点表示这个树形结构中的的"结点"
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return _allowDelete;
            }
            set
            {
                if (_allowDelete != value)
                {
                    _allowDelete = value;
                    this.OnPropertyChanged("AllowDelete");
                }
            }
        }
        #endregion

        public TreeViewModel()
        {
            // This body runs before any subclass constructor body. Every node, including each one
            // CreateTreeNodeViewModel returns, therefore starts with the four default menu
            // entries, added in the order sibling, child, rename, delete.
            AddDefaultContext_All();
        }

        /// <summary>
        /// 创建树形结构控件的根节点
        /// </summary>
        /// <returns></returns>
        public abstract TreeViewModel CreateTreeNodeViewModel();


        /// <summary>
        /// 判断是否是根节点
        /// </summary>
        /// <returns></returns>
        private bool IsRootNode()
        {
            // A root here is a top-level node: its parent is a TreeViewModel, but that parent has
            // no TreeViewModel parent of its own. Example: container R holds A, and A holds B,
            // with R.Parent null. A is a root; R is not, because its Parent is not a
            // TreeViewModel; B is not, because its grandparent R is one.
            var topParent = this.Parent?.Parent;
            if (this.Parent is TreeViewModel && !(topParent is TreeViewModel))
                return true;
            else
                return false;
        }
        #region 右击菜单方法
        /// <summary>
        /// 添加所有默认的右击菜单
        /// 默认包括添加同级结点,添加子节点,重命名,删除结点
        /// </summary>
        public void AddDefaultContext_All()
        {
            AddContext_AddSameLevelNode();
            AddContext_AddChildNode();
            AddContext_ReName();
            AddContext_DeleteCurrentNode();
        }

        /// <summary>
        /// 添加同级结点右击菜单
        /// </summary>
        public void AddContext_AddSameLevelNode()
        {
            // Each entry pairs a command with a CanExecute method that reads the matching Allow
            // flag, so clearing the flag, or overriding the method, disables the entry.
            this.AddContextMenu("添加同级组", IconType.AddEntity,
                new DelegateCommand(AddSameLevelNode), CanExecuteAddSameLevelNode);
        }

        /// <summary>
        /// 添加子结点右击菜单
        /// </summary>
        public void AddContext_AddChildNode()
        {
            this.AddContextMenu("添加子组", IconType.Add,
                new DelegateCommand(AddChildNode), CanExecuteAddChildNode);
        }

        /// <summary>
        /// 重命名结点方法右击菜单
        /// </summary>
        public void AddContext_ReName()
        {
            AddContextMenu("重命名", IconType.Edit, new DelegateCommand(ReName), CanExecuteReName);
        }

        /// <summary>
        /// 删除结点右击菜单
        /// </summary>
        public void AddContext_DeleteCurrentNode()
        {
            this.AddContextMenu("删除", IconType.Delete,
                new DelegateCommand(DeleteCurrentNode), CanExecuteDeleteCurrentNode);
        }

        /// <summary>
        /// 添加右击菜单点击事件
        /// </summary>
        /// <param name="menuItemModel">右击菜单对象</param>
        public void AddContextMenu(CustomMenuItemModel menuItemModel)
        {
            // A null model is ignored instead of being added.
            if (menuItemModel == null)
            {
                return;
            }
            this.ContextMenu.Add(menuItemModel);
        }

        /// <summary>
        /// 添加右击菜单点击事件
        /// </summary>
        /// <param name="displayName">名称</param>
        /// <param name="iconType">图片%路径</param>
        /// <param name="excuteMethod">右击后执行方法</param>
        /// <param name="canExecuteMethod">是否可执行方法</param>
        public void AddContextMenu(string displayName, IconType iconType, DelegateCommand excuteMethod
          , Func<bool> canExecuteMethod)
        {
            // Wraps the DelegateCommand, with its CanExecute function, caption and icon, in a
            // UICommand and appends it as a new menu model. Nothing here prevents the same caption
            // from being added twice.
            UICommand command = new UICommand(excuteMethod, canExecuteMethod, null, displayName) { IconType = iconType };
            CustomMenuItemModel menu = new CustomMenuItemModel() { Command = command };
            this.ContextMenu.Add(menu);
        }
        #region CanExecuteMethod

        /// <summary>
        /// 可执行方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteAddSameLevelNode()
        {
            return AllowAddSameLevelNode;
        }

        /// <summary>
        /// 可执行方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteAddChildNode()
        {
            return AllowAddSubNode;
        }

        /// <summary>
        /// 可执行方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteReName()
        {
            return AllowReName;
        }

        /// <summary>
        /// 可执行方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteDeleteCurrentNode()
        {
            return AllowDelete;
        }



        #endregion

        /// <summary>
        /// 右击菜单可重写
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object AddSameLevelNode(params object[] parameters)
        {
            try
            {
                // A null from CreateTreeNodeViewModel ends the command without any change.
                TreeViewModel newTreeViewModel = CreateTreeNodeViewModel();

                if (newTreeViewModel == null)
                {
                    return null;
                }
                // Parent is set before naming, so the check inside GetNewGroupName runs with the
                // new node already pointing at its future parent.
                newTreeViewModel.Parent = this.Parent;
                newTreeViewModel.Name = newTreeViewModel.GetNewGroupName(NewGroupDefaultName, 1);


                // Without a TreeViewModel parent there is nowhere to attach a sibling, so the
                // command returns without adding and the new node is dropped.
                if (this.Parent != null && this.Parent is TreeViewModel)
                {
                    (this.Parent as TreeViewModel).AddChild(newTreeViewModel);
                }
                else
                {
                    return null;
                }

                // Edit mode is turned on after attaching, so an item already bound to the new node
                // sees the change and opens its edit box.
                newTreeViewModel.IsEditing = true;
                //只有最后一次修改选中状态为true
                ChangeTreeViewSelectedItemToNewTreeNode(newTreeViewModel, true);
                this.IsModify = true;
            }
            catch (Exception ex)
            {
                throw;
            }


            // Returns null on every path that does not throw; the return value carries no result.
            return null;
        }

        public virtual object AddChildNode(params object[] parameters)
        {
            try
            {
                TreeViewModel newTreeViewModel = CreateTreeNodeViewModel();
                if (newTreeViewModel == null)
                {
                    return null;
                }
                // Here edit mode is set before the node has a parent or an item. The item created
                // later reads IsEditing = true when its binding attaches, and that fires its
                // editing callback.
                newTreeViewModel.IsEditing = true;
                newTreeViewModel.Parent = this;
                newTreeViewModel.Name = newTreeViewModel.GetNewGroupName(NewGroupDefaultName, 1);

                this.AddChild(newTreeViewModel);

                ChangeTreeViewSelectedItemToNewTreeNode(newTreeViewModel, true);
                this.IsModify = true;
            }
            catch (Exception ex)
            {
                throw;
            }
            return null;
        }

        public virtual object ReName(params object[] parameters)
        {
            try
            {
                // Only sets the flag. The bound item reacts by opening its edit box, and the new
                // name arrives later through the Name binding.
                this.IsEditing = true;
            }
            catch (Exception ex)
            {
                throw;
            }
            return null;
        }

        public virtual object DeleteCurrentNode(params object[] parameters)
        {
            try
            {
                //不是顶级组，直接删除
                if (!IsRootNode())
                {
                    (this.Parent as TreeViewModel).RemoveChild(this, true);
                    // After a non-root node is removed, the selection moves to its parent.
                    ChangeTreeViewSelectedItemToNewTreeNode(this.Parent as TreeViewModel, true);
                }
                else
                {
                    //判断是不是只剩下一个节点
                    if ((this.Parent as TreeViewModel).ChildViewModels.Count <= 1)
                        return null;

                    // Selection moves to the first other top-level node before removal.
                    var siblings = (this.Parent as TreeViewModel).ChildViewModels;
                    // Example: with top-level nodes [A, B, C], deleting A selects B, and deleting
                    // B or C selects A. A lone top-level node is never deleted, because the check
                    // above returns first.
                    ChangeTreeViewSelectedItemToNewTreeNode(siblings[0] == this ? siblings[1] : siblings[0], true);
                    (this.Parent as TreeViewModel).RemoveChild(this, true);
                }
                this.Dispose();
                this.IsModify = true;
            }
            catch (Exception ex)
            {
                throw;
            }

            return null;
        }

        #endregion

        #region 其他方法
        /// <summary>
        /// 修改结点名
        /// </summary>
        /// <param name="oldNodeName">旧结点名</param>
        /// <param name="newNodeName">新结点名</param>
        public virtual void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {
        }

        /// <summary>
        /// 获取允许的节点命名
        /// </summary>
        public string GetNewGroupName(string strName, int num)
        {
            // Appends num and recurses with num + 1 until CheckNameValid accepts the name. Each
            // attempt starts again from strName, so suffixes do not pile up. Example: strName
            // "Group" with Group1 and Group2 rejected tries Group1, then Group2, and returns
            // Group3. A null or blank strName uses NewGroupDefaultName as the base. Recursion
            // depth grows by one for each rejected name.
            string newName = strName;
            if (newName == null || newName.Trim() == "")
            {
                newName = NewGroupDefaultName;
            }
            try
            {
                newName = newName + num.ToString().Trim();
                if (!CheckNameValid(newName))
                {
                    newName = GetNewGroupName(strName, num + 1);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return newName;
        }

        /// <summary>
        /// 改变所有结点的选择状态，将当前选择项改为新建项.
        /// </summary>
        /// <param name="newTreeNode"></param>
        /// <param name="isLastNode"></param>
        public virtual void ChangeTreeViewSelectedItemToNewTreeNode(TreeViewModel newTreeNode, bool isLastNode)
        {
            // A null target does nothing.
            if (newTreeNode == null)
                return;
            // This checks whether newTreeNode is a root; the walk upward
            // expands every ancestor until that check holds.
            if (newTreeNode.IsRootNode())
            {
                // A top-level target is expanded itself. A deeper target is not expanded; only its
                // ancestors are.
                newTreeNode.IsExpanded = true;
            }
            else
            {
                // Example: for node C under B under top-level A, B is expanded and the call
                // repeats for B with false, which expands A and then reaches the root case for A.
                // On the way back only C gets IsSelected; the ancestors are expanded but never
                // selected by this walk.
                TreeViewModel parentNode = (TreeViewModel)newTreeNode.Parent;
                parentNode.IsExpanded = true;
                ChangeTreeViewSelectedItemToNewTreeNode(parentNode, false);
            }

            //只有最后一次修改选中状态为true
            if (isLastNode)
                newTreeNode.IsSelected = true;
        }

        #endregion

        /// <summary>
        /// Signature of the click handlers that CustomTreeViewItem copies from the model and calls
        /// with the clicked element and the MouseButtonEventArgs.
        /// </summary>
        public delegate void DelegateClick(object sender, object para);

        public void Dispose()
        {

        }
    }
}
