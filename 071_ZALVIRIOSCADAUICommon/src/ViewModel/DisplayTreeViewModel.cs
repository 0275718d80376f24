/*
 * Display-only tree node, separate from the BaseViewModel hierarchy: it holds a name and optional
 * display name, an icon, visibility and expansion state, and its own list of child nodes. Most
 * setters raise PropertyChanged only when the value changes. Choosing an icon type resolves an
 * icon path, and the extension of that path decides whether the PNG or the SVG image is shown. The
 * expand and fold commands walk the child list recursively.
 */
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    /// <summary>
    /// 左侧组态的每个树节点
    /// </summary>
    public class DisplayTreeViewModel : NotifyPropertyChanged, ITreeViewModel
    {
        /// <summary>
        /// TreeNode is selected node
        /// </summary>
        public ITreeViewModel SelectedTreeNode { get; set; }

        private Visibility _CheckAllVisibility = Visibility.Collapsed;

        public Visibility CheckAllVisibility
        {
            get { return _CheckAllVisibility; }
            set
            {
                if (value != _CheckAllVisibility)
                {
                    _CheckAllVisibility = value;
                    OnPropertyChanged("CheckAllVisibility");
                }
            }
        }
        /// <summary>
        /// 展开时加载Child Nodes
        /// </summary>
        public bool Dummy { get; set; }

        /// <summary>
        /// 每个节点都是懒加载的,只有展开时才会加载子节点
        /// </summary>
        public bool IsLazyLoad { get; set; }

        /// <summary>
        /// 当前节点的父节点
        /// </summary>
        public ITreeViewModel ParentNode { get; set; }

        private string _name;
        /// <summary>
        /// 节点名称
        /// </summary>
        public virtual string Name
        {
            get
            {
                // DisplayName, when non-empty, takes precedence, so setting Name while a display
                // name is set changes the stored value but not what Name returns. The setter
                // notifies even when the value is unchanged.
                if (string.IsNullOrEmpty(DisplayName))
                {
                    return _name;
                }
                else
                {
                    return DisplayName;
                }
            }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _DisplayName;
        /// <summary>
        /// 用于显示
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Full Name or Path
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Setting the same icon type again does nothing, so TreeItemIcon is not recomputed.
        /// </summary>
        private IconType _iconType;
        /// <summary>
        /// 图标类型
        /// </summary>
        public IconType IconType
        {
            get { return _iconType; }
            set
            {
                if (value != _iconType)
                {
                    _iconType = value;
                    string iconPath;
                    // Resolves the icon for the new type and assigns it through TreeItemIcon, so
                    // the PNG/SVG switch runs too; the out path is not used here.
                    TreeItemIcon = UICommandHelper.GetIconPathWithIconType(value, out iconPath);
                    OnPropertyChanged(nameof(IconType));
                }
            }
        }

        /// <summary>
        /// Defaults to a PNG resource, matching the default visibilities: PNG visible, SVG
        /// collapsed.
        /// </summary>
        private string _treeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Object.png";
        /// <summary>
        /// 图标的路径
        /// </summary>
        public string TreeItemIcon
        {
            get { return _treeItemIcon; }
            set
            {
                if (value != _treeItemIcon)
                {
                    _treeItemIcon = value;
                    // A null or empty path is stored but returns before the visibility switch and
                    // without raising PropertyChanged.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    ///通过判断图标的扩展名判断是显示Png还是Svg图标
                    string extensionName = _treeItemIcon.Substring(value.LastIndexOf(".") + 1, value.Length - value.LastIndexOf(".") - 1);
                    //这个地方需要做特殊处理，原来直接向TreeViewModel通过UIDispatcher做异步处理，
                    //性能会有极大的BUG，当收到大批量关系时，这些异步调用会卡住TreeView的加载
                     Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The extension is the text after the last dot, lower-cased: "Tag.SVG"
                        // shows the SVG image, and a path with no dot yields the whole string and
                        // so shows the PNG. Dispatcher.Invoke runs this synchronously on the UI
                        // thread, so TreeItemIcon is only notified after both visibilities are
                        // updated.
                        if (extensionName.ToLower() == "svg")
                        {
                            PngVisibility = Visibility.Collapsed;
                            SvgVisibility = Visibility.Visible;
                        }
                        else
                        {
                            PngVisibility = Visibility.Visible;
                            SvgVisibility = Visibility.Collapsed;
                        }
                    }));
                    OnPropertyChanged(nameof(TreeItemIcon));
                }
            }
        }

        /// <summary>
        /// The default value of Visibility is Visible, so the PNG image shows until an SVG path is
        /// set.
        /// </summary>
        private Visibility _PngVisibility;
        /// <summary>
        /// Png图标是否显示
        /// </summary>
        public Visibility PngVisibility
        {
            get
            {
                return _PngVisibility;
            }
            set
            {
                if (value != _PngVisibility)
                {
                    _PngVisibility = value;
                    OnPropertyChanged("PngVisibility");
                }
            }
        }
        private Visibility _SvgVisibility = Visibility.Collapsed;
        /// <summary>
        /// Svg图标是否显示
        /// </summary>
        public Visibility SvgVisibility
        {
            get
            {
                return _SvgVisibility;
            }
            set
            {
                if (value != _SvgVisibility)
                {
                    _SvgVisibility = value;
                    OnPropertyChanged("SvgVisibility");
                }
            }
        }

        private bool _IsExpanded;
        /// <summary>
        /// 树结构是否展开
        /// </summary>
        public virtual bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        private bool _IsSelected;
        /// <summary>
        /// 当前节点是否被选中
        /// </summary>
        public virtual bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private bool _AllowReName = false;
        /// <summary>
        /// 节点是否允许重命名
        /// </summary>
        public bool AllowReName
        {
            get { return _AllowReName; }
            set
            {
                if (value != _AllowReName)
                {
                    _AllowReName = value;
                    OnPropertyChanged("AllowReName");
                }
            }
        }

        /// <summary>
        /// Defaults to Visible, the enum's default value.
        /// </summary>
        private Visibility _Visibility;
        /// <summary>
        /// 是否显示当前节点
        /// </summary>
        public Visibility Visibility
        {
            get { return _Visibility; }
            set
            {
                if (value != _Visibility)
                {
                    _Visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// 复选框是否显示
        /// </summary>
        public Visibility CheckBoxVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// 编辑状态的TextBox是否显示
        /// </summary>
        public Visibility TreeViewItemTextBoxVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// 正常显示状态的TextBlock是否显示
        /// </summary>
        public Visibility TreeViewItemTextBlockVisibility { get; set; }

        /// <summary>
        /// 查询结果的TextBlock是否显示
        /// </summary>
        public Visibility HightlightTreeViewItemTextBlockVisibility { get; set; } = Visibility.Collapsed;

        private string _toolTip;
        /// <summary>
        /// tooltip
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Falls back to Name, which may itself be the DisplayName.
                if (string.IsNullOrEmpty(_toolTip))
                {
                    return Name;
                }
                else
                {
                    return _toolTip;
                }
            }
            set
            {
                if (_toolTip != value)
                {
                    _toolTip = value;
                   this.OnPropertyChanged("ToolTip");
                }
            }
        }

        /// <summary>
        /// 节点中显示图标的宽度
        /// </summary>
        public virtual int ImageWidth { get; set; } = 20;

        /// <summary>
        /// 节点中显示图标的高度
        /// </summary>
        public virtual int ImageHeight { get; set; } = 20;

        /// <summary>
        /// 子节点集合
        /// </summary>
        public ObservableCollection<DisplayTreeViewModel> ChildViewModels { get; set; } = new ObservableCollection<DisplayTreeViewModel>();

        /// <summary>
        /// 是否可执行
        /// </summary>
        /// <returns>true:可执行 false:禁止执行 </returns>
        public virtual bool CanExecuteExpandCurrentAndChildNode()
        {
            // Always allowed here; subclasses can override it.
            return true;
        }

        /// <summary>
        /// 所有节点均展开
        /// </summary>
        /// <param name="parameters">可变数量的参数</param>
        /// <returns></returns>
        public virtual object ExecuteExpandCurrentAndChildNode(params object[] parameters)
        {
            try
            {
                // Depth-first: this node expands before its children, and each child recurses
                // through its own override. The parameters are ignored, the catch only rethrows,
                // and the result is null.
                IsExpanded = true;
                foreach (var item in this.ChildViewModels)
                {
                    item.ExecuteExpandCurrentAndChildNode();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// 是否可执行
        /// </summary>
        /// <returns>true:可执行 false:禁止执行 </returns>
        public virtual bool CanExecuteFoldCurrentAndChildNode()
        {
            return true;
        }

        /// <summary>
        /// 所有节点均折叠
        /// </summary>
        /// <param name="parameters">可变数量的参数</param>
        /// <returns></returns>
        public virtual object ExecuteFoldCurrentAndChildNode(params object[] parameters)
        {
            try
            {
                // Mirror of the expand command, collapsing this node and then every descendant.
                IsExpanded = false;
                foreach (var item in this.ChildViewModels)
                {
                    item.ExecuteFoldCurrentAndChildNode();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }
    }
}
