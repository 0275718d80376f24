/*
 * Implements the shared view-model behaviour for one node of a WPF group tree: checkbox state,
 * rename and inline editing, icons, search highlighting, path lookup, and the context-menu
 * commands that add, delete, rename, move and reorder nodes. A node counts as a root when its
 * Parent is a tree node but that parent's own Parent is not, so every top-level group hangs under
 * one container node. Path lookup, root detection and the add and move commands all rely on that
 * shape. Each node can own a DataCollection view model, and status changes, map clearing, value
 * collection and disposal are passed on to it. Check marks flow through IsChecked into
 * NotifyChildChanged: checking goes up toward the root and unchecking goes down through the
 * children.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    /// <summary>
    /// 树形列表viewModel的基类
    /// </summary>
    public abstract class TreeNodeBaseViewModel : BaseCollectionViewModel<TreeNodeBaseViewModel>, ITreeViewModel
    {

        /// <summary>
        /// 创建新的树节点
        /// </summary>
        /// <returns></returns>
        public abstract TreeNodeBaseViewModel CreateTreeNodeViewModel();

        /// <summary>
        /// 重写基类中的IsModelMap属性
        /// </summary>
        protected override bool IsModelMap { get; set; }
        /// <summary>
        /// 当前树节点
        /// </summary>
        public ITreeViewModel SelectedTreeNode { get; set; }
        /// <summary>
        /// 删除节点事件
        /// </summary>
        public event EventHandler<EventArgs> RemoveNodeEvent;

        /// <summary>
        /// Raised by MoveTreeNode only after the node has been taken from its old parent and added
        /// to the new one. The sender is the node whose MoveTreeNode was called, which need not be
        /// the moving node.
        /// </summary>
        public event EventHandler<MoveNodeEventArgs> AfterMoveNodeEvent;
        /// <summary>
        ///  重写 全选的样式设置
        /// </summary>
        private Visibility _checkAllVisibility = Visibility.Collapsed;
        public Visibility CheckAllVisibility
        {
            get
            {
                return this._checkAllVisibility;
            }
            set
            {
                this._checkAllVisibility = value;
                this.OnPropertyChanged("CheckAllVisibility");
            }
        }
        /// <summary>
        ///  全选的方法   
        /// </summary>
        private bool? _isCheckedAll = false;
        public bool? IsCheckedAll
        {
            get
            {
                return this._isCheckedAll;
            }
            set
            {
                bool? nullable = this._isCheckedAll;
                bool? nullable2 = value;
                // Compares two nullable bools, counting null as its own state, so false to null
                // and null to false both count as changes.
                if (!((nullable.GetValueOrDefault() == nullable2.GetValueOrDefault()) & (nullable.HasValue == nullable2.HasValue)))
                {
                    this._isCheckedAll = value;
                    this.CheckAllChanged(this._isCheckedAll);
                }
                // The notification is raised even when the value did not change; only the cascade
                // to the children waits for a real change.
                this.OnPropertyChanged("IsCheckedAll");
            }
        }
        /// <summary>
        /// 设置所有父节点，子节点 选中状态
        /// </summary>
        /// <param name="isCheckedAll"></param>
        private void CheckAllChanged(bool? isCheckedAll)
        {
            // Hands the value to the direct children. IsCheckedChanged then recurses through every
            // descendant, setting IsChecked only on nodes whose checkbox is in use.
            foreach (var item in this.ChildViewModels)
            {
                item.IsCheckedChanged(isCheckedAll);
            }
        }


        /// <summary>
        /// 根据具体的路径名称  获取对应的tree node，特定树形列表 用到       2014/11/27
        /// </summary>
        /// <param name="fullPathNameToRoot"></param>
        /// <returns></returns>
        public static TreeNodeBaseViewModel GetTreeNodeWithFullPathNameToRoot(ObservableCollection<TreeNodeBaseViewModel> treeViewNodes, string fullPathNameToRoot)
        {
            // A null or empty collection, or a null, empty or whitespace-only path, returns null
            // without searching.
            if (treeViewNodes == null || treeViewNodes.Count <= 0 || string.IsNullOrEmpty(fullPathNameToRoot) || string.IsNullOrWhiteSpace(fullPathNameToRoot))
            {
                return null;
            }
            TreeNodeBaseViewModel result = null;
            try
            {
                // The dotted path is split into one name per level and matched from level 0. For
                // example, "A.B.C" becomes ["A","B","C"].
                result = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(treeViewNodes, fullPathNameToRoot.Split(new char[]
				{
					'.'
				}), 0);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }



        /// <summary>
        /// 递归查找当前的路径  具体对应的节点   绑定属性   查找用到 2014/11/27
        /// </summary>
        /// <param name="treeViewNodes"> 集合</param>
        /// <param name="arrSplitGroupName"></param>
        /// <param name="TreeLevel"></param>
        /// <returns></returns>
        public static TreeNodeBaseViewModel GetTreeNodeWithFullPathNameToRoot(ObservableCollection<TreeNodeBaseViewModel> treeViewNodes, string[] arrSplitGroupName, int treeLevel)
        {
            // An empty name array or a negative level returns null, and so does an empty child
            // collection reached partway down the path.
            if (treeViewNodes == null || treeViewNodes.Count <= 0 || arrSplitGroupName.Length == 0 || treeLevel < 0)
            {
                return null;
            }
            TreeNodeBaseViewModel result = null;
            try
            {
                foreach (TreeNodeBaseViewModel item in treeViewNodes)
                {
                    // Names are compared with GetNodeName, which is base.Name, so DisplayName
                    // plays no part in the lookup. A match on the last segment is the result.
                    if (item.GetNodeName() == arrSplitGroupName[treeLevel] && arrSplitGroupName.Length - 1 == treeLevel)
                    {
                        result = item;
                        break;
                    }
                    // A match on an inner segment goes down into that node's children at the next
                    // level. The loop then stops, so only the first sibling with that name is
                    // searched, and a miss below it gives null. Tracing "A.B.C": match A at level
                    // 0, B at level 1 under A, then C at level 2, which is returned.
                    if (item.GetNodeName() == arrSplitGroupName[treeLevel] && arrSplitGroupName.Length - 1 != treeLevel)
                    {
                        treeLevel++;
                        result = TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(item.ChildViewModels, arrSplitGroupName, treeLevel);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }



        /// <summary>
        /// 获取根节点   2014/12/4
        /// </summary>
        public TreeNodeBaseViewModel RootTreeNode
        {
            get
            {
                return GetRootNode();
            }
        }

        /// <summary>
        /// Walks up the Parent chain until IsRootNode is true. A parent that is not a tree node
        /// ends the walk with null.
        /// </summary>
        private TreeNodeBaseViewModel GetRootNode()
        {
            if (!IsRootNode())
            {
                return (Parent as TreeNodeBaseViewModel)?.GetRootNode();
            }
            return this;
        }


        /// <summary>
        /// The container test described in the overview: the parent must be a tree node and the
        /// grandparent must not. A node with no parent, or one whose parent is not a tree node, is
        /// not a root.
        /// </summary>
        public bool IsRootNode()
        {
            BaseViewModel dataCollection = Parent?.Parent;
            if (Parent is TreeNodeBaseViewModel && !(dataCollection is TreeNodeBaseViewModel))
            {
                return true;
            }
            return false;
        }


        public TreeNodeBaseViewModel ParentNode
        {
            get
            {
                return Parent as TreeNodeBaseViewModel;
            }
        }







        /// <summary>
        /// 树形列表配置的成员变量
        /// </summary>
        private int _imageWidth = 20;
        /// <summary>
        /// 图标宽度
        /// </summary>
        public virtual int ImageWidth
        {
            get
            {
                return this._imageWidth;
            }
            set
            {
                if (this._imageWidth != value)
                {
                    this._imageWidth = value;
                    this.OnPropertyChanged("ImageWidth");
                }
            }
        }

        private int _imageHeight = 20;
        /// <summary>
        /// 图标高度
        /// </summary>
        public virtual int ImageHeight
        {
            get
            {
                return this._imageHeight;
            }
            set
            {
                if (this._imageHeight != value)
                {
                    this._imageHeight = value;
                    this.OnPropertyChanged("ImageHeight");
                }
            }
        }

        /// <summary>
        /// checbox 是否显示     2014/11/19
        /// </summary>
        private bool _checkBoxIsUsed = false;
        /// <summary>
        /// Showing and enabling the checkbox are switched together through CheckBoxChanged. No
        /// change notification is raised for CheckBoxIsUsed itself.
        /// </summary>
        public bool CheckBoxIsUsed
        {
            get
            {
                return this._checkBoxIsUsed;
            }
            set
            {
                if (this._checkBoxIsUsed != value)
                {
                    this._checkBoxIsUsed = value;
                    this.CheckBoxChanged(value);
                }
            }
        }

        /// <summary>
        /// checkbox 是否可编辑  2014/11/19
        /// </summary>
        private bool _checkBoxIsEnabled = true;
        public bool CheckBoxIsEnabled
        {
            get
            {
                return this._checkBoxIsEnabled;
            }
            set
            {
                this._checkBoxIsEnabled = value; 
                // The notification is raised on every assignment, even when the value is the same.
                OnPropertyChanged("CheckBoxIsEnabled");
            }
        }

        /// <summary>
        ///  是否选中状态       2014/11/19
        /// </summary> 
        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                bool? nullable = this._isChecked;
                bool? nullable2 = value;
                // The same three-state change test as IsCheckedAll. Only a real change runs
                // NotifyChildChanged, which stops the recursion when that method assigns IsChecked
                // back to this node.
                if (!((nullable.GetValueOrDefault() == nullable2.GetValueOrDefault()) & (nullable.HasValue == nullable2.HasValue)))
                {
                    this._isChecked = value;
                    this.NotifyChildChanged(this._isChecked);
                }
                this.OnPropertyChanged("IsChecked");
            }
        }

        private Visibility _checkBoxVisibility = Visibility.Collapsed;
        /// <summary>
        /// 是否选中状态是否可见      2014/11/19
        /// </summary>        
        public Visibility CheckBoxVisibility
        {
            get
            {
                return this._checkBoxVisibility;
            }
            set
            {
                if (this._checkBoxVisibility != value)
                {
                    this._checkBoxVisibility = value;
                    this.OnPropertyChanged("CheckBoxVisibility");
                }
            }
        }

        /// <summary>
        /// Gate read by NotifyChildChanged. While it is false, check changes stay on this node and
        /// go no further.
        /// </summary>
        private bool _isNotifyWhenChecked = false;
        /// <summary>
        /// 是否将当前属性变化传递给子节点、父节点
        /// </summary>
        public bool IsNotifyWhenChecked
        {
            get
            {
                return this._isNotifyWhenChecked;
            }
            set
            {
                if (this._isNotifyWhenChecked != value)
                {
                    this._isNotifyWhenChecked = value;
                }
                this.OnPropertyChanged("IsNotifyWhenChecked");
            }
        }



        /// <summary>
        /// One flag drives both enabled and visible. Turning the checkbox off also disables it, and
        /// turning it on enables it.
        /// </summary>
        private void CheckBoxChanged(bool value)
        {
            this.CheckBoxIsEnabled = value;
            this.CheckBoxVisibility = (value ? Visibility.Visible : Visibility.Collapsed);
        }




        /// <summary>
        /// 节点名称   2014/11/21
        /// </summary> 
        public override string Name
        {
            get
            {
                // DisplayName replaces the real name for reading only when it is enabled and
                // non-empty. Highlighting, which reads Name, works on the displayed text.
                if (this.EnableDisplayName && !string.IsNullOrEmpty(this.DisplayName))
                {
                    return this.DisplayName;
                }
                return base.Name;
            }
            set
            {
                // The comparison uses base.Name, so setting a value equal to the display name
                // still counts as a rename when the stored name differs.
                if (base.Name != value)
                {
                    // An invalid name or a name that CheckDataIfExistSameGroupName reports as
                    // taken is dropped silently; the old name stays and no notification is raised.
                    if (!base.CheckNameValid(value))
                    {
                        return;
                    }
                    if (this.CheckDataIfExistSameGroupName(value))
                    {
                        return;
                    }
                    // The old name is kept so the rename hook can see both values.
                    string name = base.Name;
                    base.Name = value;
                    // If the base setter did not accept the value, the method stops before any
                    // modified flag or notification.
                    if (base.Name != value)
                    {
                        return;
                    }
                    // An empty old name means a first assignment, such as a new node getting its
                    // generated name. Only a real rename sets IsModify and calls
                    // AfterModifyNodeName.
                    if (!string.IsNullOrEmpty(name))
                    {
                        base.IsModify = true;
                        this.AfterModifyNodeName(name, value);
                    }
                    this.OnPropertyChanged("Name");
                    // The highlight TextBlock is built from Name, so it has to be rebuilt after a
                    // rename.
                    this.HightlightPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 是否使用显示名称，如果定义了DisplayName的话，控件显示的名称就是DisplayName属性，否则是Name属性，此属性主要到显示不使用Names进行查找，但用于显示的对象
        /// </summary>
        public bool EnableDisplayName { get; set; }

        private string _displayName = string.Empty;
        /// <summary>
        /// 显示名称，定义此属性后，控件显示的名称就是DisplayName属性，否则是Name属性，此属性主要到显示不使用Names进行查找，但用于显示的对象
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                if (value != this._displayName)
                {
                    this._displayName = value;
                    // A non-empty display name switches EnableDisplayName on. Clearing it leaves
                    // the flag set, but the Name getter then falls back to base.Name because it
                    // also checks for an empty string.
                    if (!string.IsNullOrEmpty(this._displayName))
                    {
                        this.EnableDisplayName = true;
                    }
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// 图标类型    2014/11/21
        /// </summary>
        private IconType _iconType;
        public IconType IconType
        {
            get
            {
                return this._iconType;
            }
            set
            {
                if (value != this._iconType)
                {
                    this._iconType = value;
                    string LogoPath;
                    // The icon path is looked up from the icon type and the out path is discarded.
                    // Assigning TreeItemIcon here also updates the png and svg visibilities.
                    this.TreeItemIcon = UICommandHelper.GetIconPathWithIconType(value, out LogoPath);
                    this.OnPropertyChanged("IconType");
                }
            }
        }

        private string _treeItemIcon;
        /// <summary>
        /// 节点图标    2014/11/21
        /// </summary> 
        public string TreeItemIcon
        {
            get
            {
                return this._treeItemIcon;
            }
            set
            {
                if (value != this._treeItemIcon)
                {
                    this._treeItemIcon = value;
                    // A null or empty path is stored, but no extension check and no notification
                    // follow.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    // Takes the text after the last dot, so ".../DevGroup.svg" gives "svg". With
                    // no dot, LastIndexOf gives -1 and the whole string is taken, which then
                    // counts as a non-svg icon.
                    string extensionName = this._treeItemIcon.Substring(value.LastIndexOf(".") + 1, value.Length - value.LastIndexOf(".") - 1);
                    // Runs the visibility switch through the WPF application dispatcher, so
                    // Application.Current must exist when this setter runs, including from the
                    // constructor.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (extensionName.ToLower() == "svg")
                        {
                            PngVisibility = System.Windows.Visibility.Collapsed;
                            SvgVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            PngVisibility = System.Windows.Visibility.Visible;
                            SvgVisibility = System.Windows.Visibility.Collapsed;
                        }
                    }));

                    this.OnPropertyChanged("TreeItemIcon");
                }
            }
        }

        /// <summary>
        /// Neither this property nor SvgVisibility raises change notifications of its own.
        /// PngVisibility starts as Visible because that is the default Visibility value.
        /// </summary>
        public Visibility PngVisibility { get; set; }

        public Visibility SvgVisibility { get; set; } = System.Windows.Visibility.Collapsed;

        public Visibility ContextMenuVisibility
        {
            get
            {
                // Worked out on every read from the context-menu list: a null or empty menu hides
                // it.
                if (this.ContextMenu == null || this.ContextMenu.Count <= 0)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }


        /// <summary>
        /// 展开状态   2014/11/21
        /// </summary>
        private bool _isExpanded;
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }
            set
            {
                if (this._isExpanded != value)
                {
                    this._isExpanded = value;
                    // The IsExpandedChanged hook runs before the notification, so an override sees
                    // the new value already stored.
                    this.IsExpandedChanged(value);
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }


        private bool _isSelected;
        /// <summary>
        /// 选中状态
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool _allowReName = true;
        /// <summary>
        /// 是否允许重命名
        /// </summary>
        public bool AllowReName
        {
            get
            {
                return this._allowReName;
            }
            set
            {
                if (this._allowReName != value)
                {
                    this._allowReName = value;
                    this.OnPropertyChanged("AllowReName");
                }
            }
        }

        private bool _isEditing;
        /// <summary>
        /// 重命名状态,当处于重命名状态时候，将TextBlockl使用TextBox进行编辑
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return this._isEditing;
            }
            set
            {
                if (value != this._isEditing)
                {
                    this._isEditing = value;
                    // Starting an edit shows the TextBox and hides the TextBlock; Hidden keeps its
                    // layout space. Ending an edit does not reverse either visibility here.
                    if (value)
                    {
                        this.TreeViewItemTextBoxVisibility = Visibility.Visible;
                        this.TreeViewItemTextBlockVisibility = Visibility.Hidden;
                    }
                    this.OnPropertyChanged("IsEditing");
                }
            }
        }

        private Visibility _treeViewItemTextBoxVisibility = Visibility.Collapsed;
        /// <summary>
        /// 树列表TreeViewItem TextBox显示状态
        /// </summary>
        public Visibility TreeViewItemTextBoxVisibility
        {
            get
            {
                return this._treeViewItemTextBoxVisibility;
            }
            set
            {
                if (this._treeViewItemTextBoxVisibility != value)
                {
                    this._treeViewItemTextBoxVisibility = value;
                    this.OnPropertyChanged("TreeViewItemTextBoxVisibility");
                }
            }
        }

        /// <summary>
        /// Starts as Visible, the default Visibility value. The highlight setter and ReName switch
        /// it.
        /// </summary>
        private Visibility _treeViewItemTextBlockVisibility;
        /// <summary>
        /// 树列表TreeViewItem TextBlock显示状态
        /// </summary>
        public Visibility TreeViewItemTextBlockVisibility
        {
            get
            {
                return this._treeViewItemTextBlockVisibility;
            }
            set
            {
                if (this._treeViewItemTextBlockVisibility != value)
                {
                    this._treeViewItemTextBlockVisibility = value;
                    this.OnPropertyChanged("TreeViewItemTextBlockVisibility");
                }
            }
        }

        /// <summary>
        /// Starts as Visible, the default Visibility value.
        /// </summary>
        private Visibility _visibility;
        /// <summary>
        /// 节点是否可以显示
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                if (value != this._visibility)
                {
                    this._visibility = value;
                    this.OnPropertyChanged("Visibility");
                }
            }
        }

        private bool _allowAddSameLevelNode = true;
        /// <summary>
        /// 是否允许添加同级节点
        /// </summary> 
        public bool AllowAddSameLevelNode
        {
            get
            {
                return this._allowAddSameLevelNode;
            }
            set
            {
                if (this._allowAddSameLevelNode != value)
                {
                    this._allowAddSameLevelNode = value;
                    this.OnPropertyChanged("AllowAddSameLevelNode");
                }
            }
        }

        private bool _allowAddSubNode = true;
        /// <summary>
        /// 是否允许添加子节点
        /// </summary> 
        public bool AllowAddSubNode
        {
            get
            {
                return this._allowAddSubNode;
            }
            set
            {
                if (this._allowAddSubNode != value)
                {
                    this._allowAddSubNode = value;
                    this.OnPropertyChanged("AllowAddSubNode");
                }
            }
        }

        private bool _allowDelete = true;
        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return this._allowDelete;
            }
            set
            {
                if (this._allowDelete != value)
                {
                    this._allowDelete = value;
                    this.OnPropertyChanged("AllowDelete");
                }
            }
        }

        private bool _AllowMove = true;
        /// <summary>
        /// 节点允许被移动
        /// </summary>
        public bool AllowMove
        {
            get
            {
                return this._AllowMove;
            }
            set
            {
                if (value != this._AllowMove)
                {
                    this._AllowMove = value;
                    this.OnPropertyChanged("AllowMove");
                }
            }
        }

        private bool _AllowMoveToThisNode = true;
        /// <summary>
        /// 允许移动到该节点       2014/11/21
        /// </summary>
        public bool AllowMoveToThisNode
        {
            get
            {
                return this._AllowMoveToThisNode;
            }
            set
            {
                if (value != this._AllowMoveToThisNode)
                {
                    this._AllowMoveToThisNode = value;
                    this.OnPropertyChanged("AllowMoveToThisNode");
                }
            }
        }


        private BaseViewModel _dataCollection;
        /// <summary>
        /// 数据集合，特定情况下用到的属性，用于树形中地数据集合,树形列表配置时，可忽略本属性    - 2014/12/2
        /// </summary>
        public BaseViewModel DataCollection
        {
            get
            {
                return this._dataCollection;
            }
            set
            {
                if (this._dataCollection != value)
                {
                    // Detaches the old collection by clearing its Parent and attaches the new one
                    // with this node as its Parent. This node then owns it for status, map
                    // clearing, values and disposal.
                    if (this._dataCollection != null)
                    {
                        this._dataCollection.Parent = null;
                    }
                    if (value != null)
                    {
                        value.Parent = this;
                    }
                    this._dataCollection = value;
                    this.OnPropertyChanged("DataCollection");
                }
            }
        }

        /// <summary>
        /// 创建新增分组的默认名称
        /// </summary>
        public string NewGroupDefaultName { get; set; } = "Group";

        public override string FullName
        {
            get
            {
                // Joins the parent's FullName and base.Name with dots. Unlike
                // GetFullPathNameToRoot, this includes whatever name the container above the roots
                // contributes.
                return base.JoinNoNullOrEmpty(".", new string[]
				{
					this.Parent?.FullName,
					base.Name
				});
            }
        }

        #region  MoveTree 移动节点
        /// <summary>
        /// These menu captions are read when the AddContext methods run. The base constructor
        /// already calls them through AddDefaultContext_All, which is before a derived constructor
        /// body can change these fields.
        /// </summary>
        public string RightContextName_AddSameLevelNode = "添加同级组";
        public string RightContextName_AddChildNode = "添加子组";
        public string RightContextName_DeleteCurrentNode = "删除组";

        #endregion


        /// <summary>
        /// 高亮显示与高亮文本相关的属性   2015/7/25
        /// </summary>

        private Visibility _hightlightTreeViewItemTextBlockVisibility = Visibility.Collapsed;
        public Visibility HightlightTreeViewItemTextBlockVisibility
        {
            get { return _hightlightTreeViewItemTextBlockVisibility; }
            set
            {
                if (value != _hightlightTreeViewItemTextBlockVisibility)
                {
                    _hightlightTreeViewItemTextBlockVisibility = value;
                    OnPropertyChanged("HightlightTreeViewItemTextBlockVisibility");
                    // The highlighted TextBlock and the plain TextBlock are shown one at a time:
                    // Visible here collapses the plain one, and any other value shows it again.
                    if (value == Visibility.Visible)
                    {
                        TreeViewItemTextBlockVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TreeViewItemTextBlockVisibility = Visibility.Visible;
                    }
                    //高亮显示的属性发生变化的话
                    HightlightPropertyChanged();
                }
            }
        }

        /// <summary>
        /// -1 means no highlight start. HightlightPropertyChanged builds nothing until a start of 0
        /// or more is set.
        /// </summary>
        private int _highlightTextStartIndex = -1;
        public int HighlightTextStartIndex
        {
            get { return _highlightTextStartIndex; }
            set
            {
                if (value != _highlightTextStartIndex)
                {
                    _highlightTextStartIndex = value;
                    OnPropertyChanged("HighlightTextStartIndex");
                    HightlightPropertyChanged();
                }
            }
        }

        private int _highlightTextLength;
        public int HighlightTextLength
        {
            get { return _highlightTextLength; }
            set
            {
                if (value != _highlightTextLength)
                {
                    _highlightTextLength = value;
                    OnPropertyChanged("HighlightTextLength");
                    HightlightPropertyChanged();
                }
            }
        }

        private TextBlock _highlightTextBolck;
        public TextBlock HighlightTextBolck
        {
            get { return _highlightTextBolck; }
            set
            {
                if (value != _highlightTextBolck)
                {
                    _highlightTextBolck = value;
                    OnPropertyChanged("HighlightTextBolck");
                }
            }
        }

        /// <summary>
        /// 在高亮属性变化之后，根据条件判断产生高亮显示的TextBlock用于界面显示
        /// </summary>
        private void HightlightPropertyChanged()
        {
            // Returns early, keeping the previous HighlightTextBolck, while highlighting is not
            // shown, the name is empty, the range is empty or negative, or the range runs past the
            // end of Name.
            if (HightlightTreeViewItemTextBlockVisibility != Visibility.Visible)
            {
                return;
            }
            if (string.IsNullOrEmpty(Name))
            {
                return;
            }
            if (HighlightTextStartIndex < 0)
            {
                return;
            }
            if (HighlightTextLength <= 0)
            {
                return;
            }
            if (HighlightTextStartIndex + HighlightTextLength > Name.Length)
            {
                return;
            }

            // Splits Name into the text before, inside and after the match. Tracing Name "Pump01",
            // start 1, length 3 gives "P", "ump" in bold green, and "01".
            string firstStr = Name.Substring(0, HighlightTextStartIndex);
            string lightString = Name.Substring(HighlightTextStartIndex, HighlightTextLength);
            string thirdStr = Name.Substring(HighlightTextStartIndex + HighlightTextLength);
            // A new TextBlock is created each time and assigned through the property, so the view
            // receives a change notification rather than an edit to an existing block.
            HighlightTextBolck = new TextBlock();
            HighlightTextBolck.Inlines.Add(firstStr);
            HighlightTextBolck.Inlines.Add(new Run(lightString) { Foreground = new SolidColorBrush(Colors.Green), FontWeight = FontWeights.Bold });
            HighlightTextBolck.Inlines.Add(thirdStr);
        }

        /// <summary>
        /// 获取当前节点下面的所有对象
        /// </summary>
        /// <returns></returns>
        public override List<IRefObject> GetValues()
        {
            // Child nodes that are IRefObject come first, followed by the values of the attached
            // DataCollection when it implements ICollectionViewModel.
            List<IRefObject> refList = ChildViewModels.OfType<IRefObject>().ToList<IRefObject>();

            if (DataCollection != null)
            {
                var collViewModel = DataCollection as ICollectionViewModel;
                if (collViewModel != null)
                {
                    refList.AddRange(collViewModel.GetValues().OfType<IRefObject>().ToList<IRefObject>());
                }
            }
            return refList;
        }

        /// <summary>
        /// 清除当前节点及子节点的modelToviwModel的映射关系
        /// </summary>
        public override void ClearMapViewModel()
        {
            // The attached collection's mappings are cleared before this node's own.
            DataCollection?.ClearMapViewModel();
            base.ClearMapViewModel();
        }

        /// <summary>
        /// 根据输入的状态，修改自身及子节点的Status属性值
        /// </summary>
        /// <param name="objectStatus"></param>
        public override void SetSelfAndChildrenState(ObjectStatus objectStatus)
        {
            // The base update runs first, then the same status is pushed into the attached
            // collection.
            base.SetSelfAndChildrenState(objectStatus);
            DataCollection?.SetSelfAndChildrenState(objectStatus);
        }

        #region 基础方法
        /// <summary>
        /// 析构回收
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Disposing the collection and then assigning null goes through the setter, which
            // clears the collection's Parent link.
            this.DataCollection?.Dispose();
            this.DataCollection = null;
        }

        #endregion

        #region 右键方法
        public TreeNodeBaseViewModel()
        {
            // Sets a default svg icon through the setter, so SvgVisibility becomes Visible and
            // PngVisibility Collapsed for every node unless changed later.
            this.TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/DevGroup.svg";
            this.AddDefaultContext_All();
        }
        /// <summary>
        /// Registers the seven default context commands in this order: add child, add sibling,
        /// rename, delete, move, move up, move down.
        /// </summary>
        public void AddDefaultContext_All()
        {
            this.AddContext_AddChildNode();
            this.AddContext_AddSameLevelNode();
            this.AddContext_ReName();
            this.AddContext_DeleteCurrentNode();	// 删除节点
            this.AddContext_MoveNode();
            this.AddContext_MoveUp();
            this.AddContext_MoveDown();
        }



        /// <summary>
        /// 增加添加同级节点右键方法
        /// </summary>
        public void AddContext_AddSameLevelNode()
        {
            // Each menu item pairs an execute method with a virtual CanExecute method, so
            // subclasses can override either side.
            base.AddContextMenu(RightContextName_AddSameLevelNode, IconType.AddEntity,
                new DelegateCommand(AddSameLevelNode), CanExecuteAddSameLevelNode);
        }

        /// <summary>
        /// 增加添加子节点右键方法
        /// </summary>
        public void AddContext_AddChildNode()
        {
            base.AddContextMenu(RightContextName_AddChildNode, IconType.Add,
                new DelegateCommand(AddChildNode), CanExecuteAddChildNode);
        }

        /// <summary>
        /// 增加重命名右键方法
        /// </summary>
        public void AddContext_ReName()
        {
            base.AddContextMenu("重命名", IconType.Edit,
                new DelegateCommand(ReName), CanExecuteReName);
        }

        /// <summary>
        /// 增加删除节点右键方法
        /// </summary>
        public void AddContext_DeleteCurrentNode()
        {
            base.AddContextMenu(RightContextName_DeleteCurrentNode, IconType.Delete,
                new DelegateCommand(DeleteCurrentNode), CanExecuteDeleteCurrentNode);
        }

        /// <summary>
        /// 增加移动节点右键方法
        /// </summary>
        public void AddContext_MoveNode()
        {
            base.AddContextMenu("移动分组", IconType.Move,
                new DelegateCommand(MoveNode), CanExecuteMoveNode);
        }

        /// <summary>
        /// 节点上移右键菜单方法
        /// </summary>
        public void AddContext_MoveUp()
        {
            base.AddContextMenu("节点上移", IconType.MoveUp,
                new DelegateCommand(MoveUp), CanExecuteMoveUp);
        }

        /// <summary>
        /// 节点下移右键菜单方法
        /// </summary>
        public void AddContext_MoveDown()
        {
            base.AddContextMenu("节点下移", IconType.MoveDown,
                new DelegateCommand(MoveDown), CanExecuteMoveDown);
        }

        /// <summary>
        /// 添加的判断方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteAddSameLevelNode()
        {
            return AllowAddSameLevelNode;
        }

        /// <summary>
        /// 添加同级节点方法
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object AddSameLevelNode(params object[] parameters)
        {
            try
            {
                // The concrete subclass decides the node type. A null result aborts without
                // changing the tree.
                var newNode = this.CreateTreeNodeViewModel();
                if (newNode == null)
                {
                    return null;
                }
                // The sibling shares this node's parent, and that parent is set before the name is
                // assigned.
                newNode.Parent = this.Parent;
                newNode.Name = GetNewGroupName(NewGroupDefaultName, 1);
                // Only a tree-node parent can take the sibling. Otherwise null is returned and the
                // new node is not added anywhere.
                if (this.Parent != null && this.Parent is TreeNodeBaseViewModel)
                {
                    (this.Parent as TreeNodeBaseViewModel).AddChild(newNode);
                }
                else
                {
                    return null;
                }

                // New nodes open in edit mode, so the generated name is shown in a TextBox ready
                // to be replaced.
                newNode.IsEditing = true;
                // Expands every ancestor of the new node and selects it.
                ChangeTreeViewSelectedItemToNewTreeNode(newNode, true);

                IsModify = true;

            }
            catch (Exception)
            {
                throw;
            }
            // Every command method here returns null. Callers should not read a result from them.
            return null;
        }


        /// <summary>
        /// 添加的判断方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteAddChildNode()
        {
            return AllowAddSubNode;
        }

        /// <summary>
        /// 添加子节点方法
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object AddChildNode(params object[] parameters)
        {
            try
            {
                var newNode = CreateTreeNodeViewModel();
                if (newNode == null)
                {
                    return null;
                }

                // Edit mode is set first, then Parent is set before Name, so the Name setter's
                // checks and GetNewGroupName run with the node already attached to this parent.
                newNode.IsEditing = true;
                newNode.Parent = this;

                // Produces names such as "Group1", "Group2" and so on, taking the first that
                // CheckNameValid accepts.
                newNode.Name = newNode.GetNewGroupName(NewGroupDefaultName, 1);

                AddChild(newNode);

                // Expands this node and its ancestors and selects the new child.
                ChangeTreeViewSelectedItemToNewTreeNode(newNode, true);

                //设置包含数据集对象的子节点状态
                DataCollection?.SetSelfAndChildrenState(ObjectStatus.Modified);

                // The node that received the child is marked as modified.
                IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }


        /// <summary>
        /// 重命名的判断方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteReName()
        {
            return AllowReName;
        }

        /// <summary>
        /// 重命名方法
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object ReName(params object[] parameters)
        {
            try
            {
                // If the node is already editing, the IsEditing setter does nothing, so the two
                // visibility assignments after it still force the TextBox into view.
                IsEditing = true;
                TreeViewItemTextBoxVisibility = Visibility.Visible;
                TreeViewItemTextBlockVisibility = Visibility.Hidden;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// 删除节点的判断方法
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteDeleteCurrentNode()
        {
            return AllowDelete;
        }

        /// <summary>
        /// 删除节点方法
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object DeleteCurrentNode(params object[] parameters)
        {
            try
            {
                // Handlers run before the node leaves the tree, while Parent and the children are
                // still in place.
                RemoveNodeEvent?.Invoke(this, new EventArgs());
                // A non-root node is removed from its parent, and then the parent is expanded and
                // selected.
                if (!this.IsRootNode())
                {
                    (this.Parent as TreeNodeBaseViewModel).RemoveChild(this, true);
                    //删除节点时重新定位选中节点
                    ChangeTreeViewSelectedItemToNewTreeNode((this.Parent as TreeNodeBaseViewModel), true);
                }
                else
                {
                    // The last remaining root under the container is never deleted; the command
                    // does nothing instead.
                    if ((this.Parent as TreeNodeBaseViewModel).ChildViewModels.Count <= 1)
                    {
                        return null;
                    }
                    // Another root is selected before this one is removed, so selection never
                    // points at the node being deleted.
                    ChangeTreeViewSelectedItemToNewTreeNode((this.Parent as TreeNodeBaseViewModel).ChildViewModels.FirstOrDefault(n => n != this), true);
                    (this.Parent as TreeNodeBaseViewModel).RemoveChild(this, true);
                }



                // The Deleted status is applied before Dispose detaches DataCollection, so the
                // status call also reaches the attached collection.
                //设置删除子节点状态
                SetSelfAndChildrenState(ObjectStatus.Deleted);
                Dispose();

                // Sets the modified flag on this node after it has been disposed.
                IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// 移动节点  CustomScadaCommand判断使用
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteMoveNode()
        {
            return AllowMove;
        }

        /// <summary>
        /// 移动节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object MoveNode(params object[] parameters)
        {
            try
            {
                // The move dialog receives the container above the roots, so every group in the
                // tree can be offered as a destination.
                var moveView = new MoveTreeView(this.RootTreeNode.ParentNode, this);
                ScadaWindowManager.ShowWindow(moveView.CreateWindowSetting("选择分组"));
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// 移动分组
        /// </summary>
        /// <param name="movingNode"></param>
        /// <param name="newParentTreeNode"></param>
        /// <returns></returns>
        public virtual bool MoveTreeNode(TreeNodeBaseViewModel movingNode, TreeNodeBaseViewModel newParentTreeNode)
        {

            // Both the node's AllowMove and the target's AllowMoveToThisNode must be true,
            // otherwise a message is shown and false is returned.
            if (movingNode == null || (!movingNode.AllowMove))
            {
                ScadaWindowManager.ShowMessage("该节点不允许移动", "提示");
                return false;
            }
            if (newParentTreeNode == null || (!newParentTreeNode.AllowMoveToThisNode))
            {
                ScadaWindowManager.ShowMessage("不能移动到该点", "提示");
                return false;
            }
            // Moving a node onto itself, or onto its current parent, returns false without a
            // message. Both comparisons use FullName.
            if (movingNode.FullName == newParentTreeNode.FullName)
            {
                return false;
            }
            if (movingNode.ParentNode.FullName == newParentTreeNode.FullName)
            {
                return false;
            }
            if (movingNode.FullName == newParentTreeNode.FullName)
            {
                return false;
            }
            // A dot is added before the prefix test, so "A.BC" is not treated as being under
            // "A.B", while "A.B.C" is rejected when moving "A.B".
            if (newParentTreeNode.FullName.StartsWith(movingNode?.FullName + "."))
            {
                ScadaWindowManager.ShowMessage("不能移动到自己的子节点下", "提示");
                return false;
            }
            // A name clash under the target asks whether to rename. Declining, or a rename dialog
            // that does not report success, cancels the move.
            if (newParentTreeNode.ContainsName(movingNode.Name))
            {
                if (!ScadaWindowManager.AskQuestion("【" + newParentTreeNode.FullName + "】下已经存在名称为【" + movingNode.Name + "】的节点，是否重命名？", "提示"))
                {
                    return false;
                }
                ReNameView Rename = new ReNameView(movingNode, newParentTreeNode);
                ScadaWindowManager.ShowWindow(Rename.CreateWindowSetting("重命名"));
                if (!Rename.IsSuccess)
                {
                    return false;
                }
            }

            // The old parent is saved before removal so the event can report it.
            TreeNodeBaseViewModel oldParent = movingNode.ParentNode;
            // The node is detached with the false flag and then added to the new parent. It is not
            // disposed or given a Deleted status as in DeleteCurrentNode.
            oldParent.RemoveChild(movingNode, false);
            newParentTreeNode.AddChild(movingNode);
            AfterMoveNodeEvent?.Invoke(this, new MoveNodeEventArgs(movingNode, oldParent, newParentTreeNode));

            return true;
        }

        /// <summary>
        /// 节点上移
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteMoveUp()
        {
            if (!AllowMove)
            {
                return false;
            }
            // The fallback returned when an exception is caught. A failed check therefore leaves
            // Move Up enabled.
            bool isExucute = true;
            try
            {
                if (this.ParentNode == null)
                {
                    return isExucute = false;
                }
                // Enabled unless the node is first among its siblings.
                return this.ParentNode?.ChildViewModels?.IndexOf(this) != 0;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return isExucute;
        }

        /// <summary>
        /// 节点上移
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object MoveUp(params object[] parameters)
        {
            try
            {
                var parentViewModels = this.ParentNode?.ChildViewModels;
                if (parentViewModels == null)
                {
                    return null;
                }
                // Reordering works on the parent's child list directly, so Parent links stay the
                // same.
                int currentIndex = parentViewModels.IndexOf(this);
                if (currentIndex == 0)
                {
                    return null;
                }
                // The node is inserted before it is removed, and the remove index allows for the
                // shift. Children [X, Y, N] with N at 2: insert at 1 gives [X, N, Y, N], and
                // removing index 3 gives [X, N, Y].
                parentViewModels.Insert(currentIndex - 1, this);
                parentViewModels.RemoveAt(currentIndex + 1);
                IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }


        /// <summary>
        /// 节点下移
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteMoveDown()
        {
            if (!AllowMove)
            {
                return false;
            }
            bool isExucute = true;
            try
            {
                if (this.ParentNode == null)
                {
                    return isExucute = false;
                }
                // Enabled unless the node is the last of its siblings.
                return this.ParentNode?.ChildViewModels?.IndexOf(this) != this.ParentNode?.ChildViewModels?.Count - 1;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return isExucute;
        }

        /// <summary>
        /// 节点下移
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual object MoveDown(params object[] parameters)
        {
            try
            {
                var parentViewModels = this.ParentNode?.ChildViewModels;
                if (parentViewModels == null)
                {
                    return null;
                }
                // The last child is left where it is.
                int currentIndex = parentViewModels.IndexOf(this);
                if (currentIndex == parentViewModels.Count - 1)
                {
                    return null;
                }
                // Insert first, then remove the original. Children [N, Y, Z] with N at 0: insert
                // at 2 gives [N, Y, N, Z], and removing index 0 gives [Y, N, Z].
                parentViewModels.Insert(currentIndex + 2, this);
                parentViewModels.RemoveAt(currentIndex);
                IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }


        /// <summary>
        /// 改写修改节点名的方法
        /// </summary>
        /// <param name="oldNodeName">旧节点名</param>
        /// <param name="newNodeName">新节点名</param>
        public virtual void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {
            // A hook for subclasses, called by the Name setter only on a real rename. The base
            // version does nothing.
            if (newNodeName == oldNodeName)
            {
                return;
            }
        }

        /// <summary>
        /// IsExpanded改变的时候触发的事件
        /// </summary>
        /// <param name="isExpanded">是否更改为展开</param>
        public virtual void IsExpandedChanged(bool isExpanded)
        {

        }

        /// <summary>
        /// 获取节点的名称        2014/11/27
        /// </summary>
        /// <returns></returns>
        public string GetNodeName()
        {
            // The stored name, never DisplayName. Path lookup depends on this.
            return base.Name;
        }

        /// <summary>
        /// Used by the check-all cascade. IsChecked changes only where the checkbox is in use, but
        /// the call still reaches every descendant, so nested checkboxes under an unused one are
        /// updated too.
        /// </summary>
        internal void IsCheckedChanged(bool? isChecked)
        {
            if (CheckBoxIsUsed)
            {
                IsChecked = isChecked;
            }

            foreach (var item in this.ChildViewModels)
            {
                item.IsCheckedChanged(isChecked);
            }
        }

        /// <summary>
        /// 更改当前节点的check状态，并对子节点和父节点的状态进行更改     2014/11/19
        /// </summary>
        /// <param name="isChecked"></param>
        public virtual void NotifyChildChanged(bool? isChecked)
        {
            // Null, the mixed state, is never passed on.
            if (isChecked == null)
            {
                return;
            }
            if (!this.IsNotifyWhenChecked)
            {
                return;
            }
            // A disabled checkbox keeps its own value but still passes the change on.
            if (this.CheckBoxIsEnabled)
            {
                this.IsChecked = isChecked;
            }
            // Checking goes upward only: each parent becomes checked, up to the node whose
            // ParentNode is null.
            if (isChecked == true)
            {
                if (this.ParentNode != null)
                {
                    this.ParentNode.NotifyChildChanged(isChecked);
                }
                return;
            }
            // Unchecking goes downward only, clearing every descendant on which notifying is
            // enabled.
            if (isChecked == false)
            {
                foreach (var item in this.ChildViewModels)
                {
                    item.NotifyChildChanged(isChecked);
                }
            }
        }

        /// <summary>
        /// 获取节点的完整路径
        /// </summary>
        /// <returns></returns>
        public virtual string GetFullPathNameToRoot()
        {
            // Builds the dotted path from the root down, leaving out the container above the
            // roots. Root "A", child "B", grandchild "C" gives "A.B.C", the format
            // GetTreeNodeWithFullPathNameToRoot expects.
            if (!IsRootNode())
            {
                return (Parent as TreeNodeBaseViewModel)?.GetFullPathNameToRoot() + "." + base.Name;
            }
            return base.Name;
        }

        /// <summary>
        /// 非常重要的更改级联修改状态  2014/12/2
        /// </summary>
        /// <param name="isModify"></param>
        public override void ChangeChildrenModifyStatus(bool isModify)
        {

            // Only clearing the modified state is passed on, and only to the attached
            // DataCollection. A true value is ignored.
            if (isModify)
            {
                return;
            }
            if (this.DataCollection != null)
            {
                this.DataCollection.IsModify = isModify;
            }
        }

        /// <summary>
        /// 获取新分组名称默认Group
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string GetNewGroupName(string strName, int num = 1)
        {
            var groupName = strName;
            // A null or blank base name falls back to NewGroupDefaultName.
            if (groupName == null || groupName.Trim() == "")
            {
                groupName = NewGroupDefaultName;
            }
            try
            {
                // The counter is added as a suffix, so "Group" with num 1 gives "Group1".
                groupName = groupName + num.ToString().Trim();
                if (!CheckNameValid(groupName))
                {
                    // A rejected name tries the next number with the original base. "Group1"
                    // rejected leads to "Group2", and so on until CheckNameValid accepts one.
                    groupName = GetNewGroupName(strName, num + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return groupName;
        }

        /// <summary>
        /// 添加的时候校验名称是否已经存在
        /// </summary>
        /// <param name="inputNodeName"></param>
        /// <returns></returns>
        public virtual bool CheckDataIfExistSameGroupName(string inputNodeName)
        {
            // The base version reports no duplicate. An override returning true makes the Name
            // setter reject the new name.
            return false;
        }

        /// <summary>
        /// 通过改写Expand属性，实现树列表的重定位
        /// </summary>
        /// <param name="newTreeNode">新的树节点树形对象(新增、编辑操作后的树对象)</param>
        /// <param name="isLastNode">当前执行节点是否是新建节点</param>
        public virtual void ChangeTreeViewSelectedItemToNewTreeNode(TreeNodeBaseViewModel newTreeNode, bool isLastNode = true)
        {
            // A null target does nothing.
            if (newTreeNode == null)
            {
                return;
            }
            // A root only expands itself. A non-root expands its parent and then repeats the step
            // for that parent.
            if (newTreeNode.IsRootNode())
            {
                // 展开此根节点
                newTreeNode.IsExpanded = true;
            }
            else
            {

                // The cast requires the parent of a non-root node to be a tree node.
                TreeNodeBaseViewModel bvm = (TreeNodeBaseViewModel)newTreeNode.Parent;
                // 展开此节点
                bvm.IsExpanded = true;

                // 重定位根节点
                ChangeTreeViewSelectedItemToNewTreeNode(bvm, false);
            }

            // 是否为最后级节点
            if (isLastNode)
            {
                // Only the node from the first call is selected. The recursive calls pass false,
                // so ancestors are expanded but not selected. Tracing C under A.B: B is expanded,
                // then A, then C is selected.
                newTreeNode.IsSelected = true;
            }
        }
        #endregion


    }
}
