/*
 * Renders one node of a tree as a WPF TreeViewItem driven by a TreeViewModel. Assigning the view
 * model binds the item's name, tooltip, icon, expansion, selection, rename permission, editing
 * flag, visibility and menu entries to the model's properties, and makes the model the
 * DataContext. Child items are built recursively from the model's ChildViewModels, and any change
 * to that collection tears down and rebuilds this item's whole subtree. Mouse handling tells
 * single clicks from double clicks with a counter field and a 300 ms timer. A single click on a
 * selected, renamable node swaps the label for an edit box, whose text is written back to NodeName
 * when editing ends.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// CustomTreeViewItem.xaml 的交互逻辑
    /// </summary>
    public partial class CustomTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Leaves the item unbound: no bindings, DataContext or child subscription exist until
        /// TreeNodeViewModel is assigned.
        /// </summary>
        public CustomTreeViewItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Assigning TreeNodeViewModel runs TreeNodeViewModelPropertyChanged, which sets up every
        /// binding and the ChildItems subscription. The item's own Items are not filled here;
        /// GenerateTreeViewItems does that. Passing null changes nothing, because null is the
        /// property's default and so no change callback fires.
        /// </summary>
        public CustomTreeViewItem(TreeViewModel treeNodeViewModel)
        {
            this.InitializeComponent();
            TreeNodeViewModel = treeNodeViewModel;
        }

        #region 属性

        /// <summary>
        /// 左键点击具体方法
        /// </summary>
        public TreeViewModel.DelegateClick MouseClickMethod { get; set; }

        /// <summary>
        /// 左键双击具体方法
        /// </summary>
        public TreeViewModel.DelegateClick MouseDoubleClickMethod { get; set; }

        /// <summary>
        /// 该结点的ViewModel,会将TreeView的子级结点绑定到TreeNodeViewModel的ChildViewModels属性
        /// </summary>
        public TreeViewModel TreeNodeViewModel
        {
            get { return (TreeViewModel)GetValue(TreeNodeViewModelProperty); }
            set { SetValue(TreeNodeViewModelProperty, value); }
        }

        /// <summary>
        /// Its change callback is where all the wiring happens. Replacing the model with null
        /// leaves the earlier bindings and DataContext in place.
        /// </summary>
        public static readonly DependencyProperty TreeNodeViewModelProperty =
            DependencyProperty.Register("TreeNodeViewModel", typeof(TreeViewModel), typeof(CustomTreeViewItem),
              new PropertyMetadata(null, TreeNodeViewModelPropertyChanged));
        
        /// <summary>
        /// 结点名称
        /// </summary>
        public string NodeName
        {
            get { return (string)GetValue(NodeNameProperty); }
            set
            {
                SetValue(NodeNameProperty, value);
            }
        }

        /// <summary>
        /// Bound TwoWay to the model's Name, so writing NodeName, as ExitEdittingMode does, renames
        /// the model. Each change also refreshes the label and the edit box.
        /// </summary>
        public static readonly DependencyProperty NodeNameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(CustomTreeViewItem),
              new PropertyMetadata(string.Empty, NodeNamePropertyChanged));

        
    /// <summary>
    /// tooltip
    /// </summary>
    public string ToolTip
        {
            get { return (string)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        /// <summary>
        /// Shares NodeNamePropertyChanged with the name; that callback tells the two apart by
        /// e.Property and copies the tooltip string into Text_Tool.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(string), typeof(CustomTreeViewItem),
                new PropertyMetadata(string.Empty, NodeNamePropertyChanged));

        /// <summary>
        /// 是否能编辑
        /// </summary>
        public bool CanReName
        {
            get { return (bool)GetValue(CanReNameProperty); }
            set { SetValue(CanReNameProperty, value); }
        }

        /// <summary>
        /// Bound to the model's AllowReName. Grid_MouseDown reads it to decide whether a click on a
        /// selected node opens the edit box.
        /// </summary>
        public static readonly DependencyProperty CanReNameProperty =
            DependencyProperty.Register("CanReName", typeof(bool), typeof(CustomTreeViewItem),
                new PropertyMetadata(false, NodeNamePropertyChanged));

        /// <summary>
        /// 是否处于编辑状态
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// Bound TwoWay to the model's IsEditing. This lets the model's ReName command open the
        /// edit box, and lets TextBoxRename_LostFocus clear the flag back in the model.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(CustomTreeViewItem),
                new PropertyMetadata(false, IsEditingPropertyChanged));


        /// <summary>
        /// 名称图标类型，设置之后会根据类型更改名称图标
        /// 如果图标路径不为空，则以图标路径为准
        /// </summary>
        public IconType IconType
        {
            get { return (IconType)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        /// <summary>
        /// Defaults to IconType.Custom. A change looks up an icon path and, when the node has no
        /// name yet, a default name as well.
        /// </summary>
        public static readonly DependencyProperty IconTypeProperty =
            DependencyProperty.Register(nameof(IconType), typeof(IconType), typeof(CustomTreeViewItem),
                new PropertyMetadata(IconType.Custom, IconTypePropertyChanged));

        /// <summary>
        /// 名称图标路径
        /// 如果路径不为空，则以路径为主
        /// </summary>
        public string IconPath
        {
            get { return (string)GetValue(IconPathProperty); }
            set { SetValue(IconPathProperty, value); }
        }

        /// <summary>
        /// A path ending in .svg is shown through svgView; any other path is loaded into img as a
        /// bitmap.
        /// </summary>
        public static readonly DependencyProperty IconPathProperty =
            DependencyProperty.Register("IconPath", typeof(string), typeof(CustomTreeViewItem),
                new PropertyMetadata(string.Empty, IconPathPropertyChanged));

        /// <summary>
        /// 子元素
        /// </summary>
        public ObservableCollection<TreeViewModel> ChildItems
        {
            get { return (ObservableCollection<TreeViewModel>)GetValue(ChildItemsProperty); }
            set { SetValue(ChildItemsProperty, value); }
        }

        /// <summary>
        /// Holds the same collection instance as the model's ChildViewModels; the item subscribes
        /// to its CollectionChanged to rebuild its children.
        /// </summary>
        public static readonly DependencyProperty ChildItemsProperty =
            DependencyProperty.Register("ChildItems", typeof(ObservableCollection<TreeViewModel>), typeof(CustomTreeViewItem),
                new PropertyMetadata());

        /// <summary>
        /// 右击菜单item
        /// </summary>
        public ObservableCollection<CustomMenuItemModel> CustomMenuItems
        {
            get { return (ObservableCollection<CustomMenuItemModel>)GetValue(CustomMenuItemsProperty); }
            set { SetValue(CustomMenuItemsProperty, value); }
        }

        /// <summary>
        /// Bound to the model's ContextMenu collection; each newly assigned collection rebuilds the
        /// item's ContextMenu.
        /// </summary>
        public static readonly DependencyProperty CustomMenuItemsProperty =
            DependencyProperty.Register("CustomMenuItems", typeof(ObservableCollection<CustomMenuItemModel>), typeof(CustomTreeViewItem),
                new PropertyMetadata(null, CustomMenuItemsPropertyChanged));

        #endregion

        #region 依赖属性方法

        /// <summary>
        /// TreeViewModel属性发生改变事件触发方法
        /// 将xaml中需要绑定的值和viewmodel中的属性进行绑定
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void TreeNodeViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem customTreeViewItem = (CustomTreeViewItem)d;

            if (e.Property == TreeNodeViewModelProperty)
            {
                TreeViewModel treeNodeViewModel = e.NewValue as TreeViewModel;

                if (treeNodeViewModel != null)
                {
                    // Each binding has only a path, so it resolves against DataContext. The
                    // bindings are attached first and resolve once DataContext is assigned below.
                    // All are TwoWay with PropertyChanged triggers, so control-side changes, such
                    // as IsExpanded from the expander or NodeName from renaming, reach the model
                    // at once.
                    Binding nameBinding = new Binding("Name")
                    { 
                        Mode = BindingMode.TwoWay, 
                        UpdateSourceTrigger=UpdateSourceTrigger.PropertyChanged
                    };

                    Binding tooltipBinding = new Binding("ToolTip")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding iconTypeBinding = new Binding("IconType")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    // The model's TreeItemIcon feeds IconPath, so the model decides which picture
                    // is shown.
                    Binding iconPathBinding = new Binding("TreeItemIcon")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding isExpandedBinding = new Binding("IsExpanded")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding isSelectedBinding = new Binding("IsSelected")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding reNameBinding = new Binding("AllowReName")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding isEditingBinding = new Binding("IsEditing")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    Binding visibilityBinding = new Binding("Visibility")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    // The model's ContextMenu property is a collection of menu models; it is bound
                    // to CustomMenuItems, not to the control's own ContextMenu.
                    Binding contextMenuBinding = new Binding("ContextMenu")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    customTreeViewItem.SetBinding(NodeNameProperty, nameBinding);
                    customTreeViewItem.SetBinding(ToolTipProperty, tooltipBinding);

                    customTreeViewItem.SetBinding(IconTypeProperty, iconTypeBinding);
                    customTreeViewItem.SetBinding(IconPathProperty, iconPathBinding);

                    // Binding these base TreeViewItem properties keeps expand and select state in
                    // the model, which is what ChangeTreeViewSelectedItemToNewTreeNode relies on
                    // to reveal and select a node.
                    customTreeViewItem.SetBinding(TreeViewItem.IsExpandedProperty, isExpandedBinding);
                    customTreeViewItem.SetBinding(TreeViewItem.IsSelectedProperty, isSelectedBinding);
                    customTreeViewItem.SetBinding(CanReNameProperty, reNameBinding);
                    customTreeViewItem.SetBinding(IsEditingProperty, isEditingBinding);
                    customTreeViewItem.SetBinding(VisibilityProperty, visibilityBinding);
                    customTreeViewItem.SetBinding(CustomMenuItemsProperty, contextMenuBinding);

                    //设置DataContext
                    customTreeViewItem.DataContext = treeNodeViewModel;

                    //添加事件,将基类对应的方法值赋值到TreeViewItem的相应的方法中
                    customTreeViewItem.MouseClickMethod = treeNodeViewModel.MouseClickMethod;
                    // Both delegates are copied when the model is assigned; replacing the model's
                    // MouseClickMethod or MouseDoubleClickMethod afterwards does not reach this
                    // item.
                    customTreeViewItem.MouseDoubleClickMethod = treeNodeViewModel.MouseDoubleClickMethod;

                    //获取该结点的ChildViewModels,与xaml中的ChildItems进行绑定
                    customTreeViewItem.ChildItems = treeNodeViewModel.ChildViewModels;
                    // Because the item shares the model's collection instance, adds and removes on
                    // ChildViewModels raise CollectionChanged here, which rebuilds the subtree.
                    customTreeViewItem.ChildItems.CollectionChanged += customTreeViewItem.CollectionChanged;
                }
            }
        }

        private static void NodeNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Serves NodeName, ToolTip and CanReName changes and picks a branch by e.Property; a
            // CanReName change matches none of the branches. Null values are skipped, so the label
            // keeps its last text.
            CustomTreeViewItem customTreeViewItem = (CustomTreeViewItem)d;

            if (e.Property == NodeNameProperty)
            {
                string nodeName = e.NewValue as string;

                if (nodeName != null)
                {
                    // Both the label and the edit box receive the name, so the editor always opens
                    // on the current name.
                    customTreeViewItem.Textblock.Text = nodeName;
                    customTreeViewItem.TextBoxRename.Text = nodeName;
                }
            }
            if (e.Property == ToolTipProperty)
            {
                string nodeName = e.NewValue as string;

                if (nodeName != null)
                {
                    customTreeViewItem.Text_Tool.Text = nodeName;
                }
            }
            if (e.Property == IconPathProperty)
            {
                string path = e.NewValue as string;

                if (path != null)
                {
                    customTreeViewItem.IconPath = path;
                }
            }
        }

        private static void IsEditingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem customTreeViewItem = (CustomTreeViewItem)d;

            if (e.Property == IsEditingProperty)
            {
                object newValue = e.NewValue;

                // True shows the edit box in place of the label, with its text selected and
                // focused. False commits the box's text through ExitEdittingMode.
                if (newValue is bool)
                {
                    bool IsEditing = (bool)newValue;

                    if (IsEditing)
                    {
                        customTreeViewItem.Textblock.Visibility = Visibility.Hidden;
                        customTreeViewItem.TextBoxRename.Visibility = Visibility.Visible;
                        customTreeViewItem.TextBoxRename.SelectAll();
                        customTreeViewItem.TextBoxRename.Focus();
                    }
                    else
                    {
                        customTreeViewItem.ExitEdittingMode();
                    }
                }
            }
        }


        private static void IconTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem treeViewItem = (CustomTreeViewItem)d;

            if (e.Property == IconTypeProperty)
            {
                object newValue = e.NewValue;
                if (newValue is IconType)
                {
                    var iconType = (IconType)newValue;
                    string name;
                    // The helper also returns a name through out. It is used only to fill an empty
                    // NodeName; a node that already has a name keeps it.
                    treeViewItem.IconPath = UICommandHelper.GetIconPathWithIconType(iconType, out name);
                    if (string.IsNullOrEmpty(treeViewItem.NodeName))
                    {
                        treeViewItem.NodeName = name;
                    }
                }
            }
        }

        private static void IconPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem treeViewItem = (CustomTreeViewItem)d;

            if (e.Property == IconPathProperty)
            {
                string path = e.NewValue as string;
                if (path != null && !String.IsNullOrEmpty(path))
                {
                    Image img = new Image();
                    SharpVectors.Converters.SvgViewbox svg = new SharpVectors.Converters.SvgViewbox();
                    // Takes the text after the last dot, lower-cased: "Icons/Tag.SVG" gives "svg"
                    // and uses svgView, while "Icons/tag.png" gives "png" and loads a BitmapImage.
                    // With no dot, LastIndexOf returns -1 and the whole path is compared. Null or
                    // empty paths change nothing, so the previous picture stays.
                    if (path.Substring(path.LastIndexOf(".") + 1, path.Length - path.LastIndexOf(".") - 1).ToLower() == "svg")
                    {
                        // Only one of the two image hosts is visible at a time.
                        treeViewItem.img.Visibility = Visibility.Collapsed;
                        treeViewItem.svgView.Visibility = Visibility.Visible;
                        treeViewItem.svgView.Source = new Uri(path, UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        treeViewItem.svgView.Visibility = Visibility.Collapsed;
                        treeViewItem.img.Visibility = Visibility.Visible;
                        treeViewItem.img.Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
                    }
                }
            }
        }

        private static void ChildItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem customTreeViewItem = (CustomTreeViewItem)d;

            if (e.Property == ChildItemsProperty)
            {
                ObservableCollection<TreeViewModel> TreeViewModels = e.NewValue as ObservableCollection<TreeViewModel>;

                if (TreeViewModels != null)
                {
                    //修正Item重复,导致程序反映过慢的问题
                    customTreeViewItem.Items?.Clear();
                    if (TreeViewModels?.Count > 0)
                    {
                        GenerateTreeViewItems(customTreeViewItem, TreeViewModels);
                    }
                }
            }
        }
        private static void CustomMenuItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem customTreeViewItem = (CustomTreeViewItem)d;

            if (e.Property == CustomMenuItemsProperty)
            {
                ObservableCollection<CustomMenuItemModel> customMenuItemModels = e.NewValue as ObservableCollection<CustomMenuItemModel>;

                if (customMenuItemModels != null)
                {
                    var parent = customTreeViewItem.Parent;

                    //将原来的右击清空
                    if (customTreeViewItem.ContextMenu != null)
                    {
                        customTreeViewItem.ContextMenu.Items.Clear();
                    }


                    // A non-empty collection gets a new CustomContextMenu and an empty one removes
                    // the menu. A null collection never gets this far, so the current menu stays
                    // untouched.
                    if (customMenuItemModels?.Count > 0)
                    {
                        customTreeViewItem.ContextMenu = new CustomContextMenu() { CustomMenuItems = customMenuItemModels };
                    }
                    else
                    {
                        customTreeViewItem.ContextMenu = null;
                    }
                }
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 结点集合发生变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the entire subtree for any kind of change, even a single add. The
            // descendants' subscriptions are removed first so the discarded items stop rebuilding
            // themselves; then Items is cleared and regenerated from ChildItems. Expansion and
            // selection carry over because the new items read them back from the models through
            // their bindings.
            var customTreeViewItem = this;

            DetachChildItems(customTreeViewItem);
            customTreeViewItem.Items?.Clear();
            if (this.ChildItems?.Count > 0)
            {
                GenerateTreeViewItems(customTreeViewItem, this.ChildItems);
            }
        }

        /// <summary>
        /// 解除子结点对其集合变化事件的订阅
        /// </summary>
        /// <param name="control"></param>
        internal static void DetachChildItems(ItemsControl control)
        {
            // Walks depth first through every CustomTreeViewItem below the control. It takes any
            // ItemsControl, so it can start at a TreeView as well as at an item. Entries that are
            // not CustomTreeViewItem are skipped, together with their children.
            foreach (var item in control.Items.OfType<CustomTreeViewItem>())
            {
                if (item.ChildItems != null)
                {
                    item.ChildItems.CollectionChanged -= item.CollectionChanged;
                }
                DetachChildItems(item);
            }
        }

        /// <summary>
        /// 根据属性中对应的集合生成TreeViewItem
        /// </summary>
        /// <param name="control"></param>
        /// <param name="treeViewNodes"></param>
        private static void GenerateTreeViewItems(ItemsControl control, ObservableCollection<TreeViewModel> treeViewNodes)
        {
            // Each constructor call binds the new item to its model and subscribes to the model's
            // children, but fills no Items, so this recursion builds the deeper levels. Example:
            // models A and C, where A has child B and B has child D, yield items A→{B→{D}}, C in
            // collection order.
            foreach (var treeViewNode in treeViewNodes)
            {
                CustomTreeViewItem customTreeViewItem = new CustomTreeViewItem(treeViewNode);

                control.Items.Add(customTreeViewItem);

                if (treeViewNode?.ChildViewModels?.Count > 0)
                {
                    GenerateTreeViewItems(customTreeViewItem, treeViewNode.ChildViewModels);
                }
            }
        }

        #region 重命名相关

        /// <summary>
        /// 命名为计数器
        /// </summary>
        private int i = 0;

        /// <summary>
        /// 鼠标点击方法
        /// 支持单击和双击两种
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // i counts clicks, and each click starts its own 300 ms timer whose first tick resets
            // i to 0 and stops that timer. Example: a click at 0 ms makes i = 1 (odd, single-click
            // path); a second click at 200 ms makes i = 2 (even, double-click method); the first
            // timer ticks at 300 ms and resets the count. A double click therefore also runs the
            // single-click path on its first press. Two clicks more than 300 ms apart both count
            // as single clicks.
            i++;

            //创建计时器
            DispatcherTimer timer = new DispatcherTimer();
            //设置时间间隔
            timer.Interval = new TimeSpan(0, 0, 0, 0, 300);

            timer.Tick += (s, e1) =>
            {
                timer.IsEnabled = false;
                i = 0;
            };
            //设置开始计时
            timer.IsEnabled = true;

            if ((i % 2) == 0)
            {
                MouseDoubleClickMethod?.Invoke(sender, e);
                return;
            }
            else
            {
                //只能在选中的情况下可编辑
                if (IsSelected && CanReName)
                {
                    // Opens the editor locally without setting IsEditing, so the model is not told
                    // that an edit began.
                    Textblock.Visibility = Visibility.Hidden;
                    TextBoxRename.Visibility = Visibility.Visible;
                    TextBoxRename.SelectAll();
                    TextBoxRename.Focus();
                }
                else
                {
                    MouseClickMethod?.Invoke(sender, e);
                }
            }
        }

        /// <summary>
        /// 只是为了在修改完名称的第一次显示后编辑框不会消失
        /// </summary>
        private bool _firstTime = true;

        /// <summary>
        /// 编辑框失去焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxRename_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_firstTime)
            {
                // The first focus loss after the editor opens is undone. Focus is handed back at
                // Render priority, after the current input handling finishes, and _firstTime flips
                // so the next loss commits. Example: open the editor and focus leaves once, so the
                // box is refocused; focus leaves again, so the name is written, the label shown
                // and the flag reset to true for the next edit.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    this.TextBoxRename.Focus();
                    _firstTime = false;
                }));
            }
            else
            {
                // Writing NodeName pushes the text into the model's Name through the TwoWay
                // binding.
                this.NodeName = this.TextBoxRename.Text;
                this.Textblock.Text = this.NodeName;
                Textblock.Visibility = Visibility.Visible;
                TextBoxRename.Visibility = Visibility.Hidden;
                _firstTime = true;

                // Cleared when editing ends, so the model's IsEditing can be
                // set to true again later to restart editing.
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// 编辑框按键事件
        /// 用于按ESC或回车键后编辑框消失
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxRename_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits. Escape restores both texts from NodeName before hiding the box, so
            // the IsVisibleChanged commit that follows writes back the unchanged name. All other
            // keys are ignored.
            if (!(sender is TextBox))
                return;

            if (e.Key == Key.Enter)
            {
                // Hiding the box inside ExitEdittingMode also raises IsVisibleChanged, which runs
                // ExitEdittingMode once more with the same text.
                ExitEdittingMode();
                return;
            }
            else if (e.Key == Key.Escape)
            {
                Textblock.Text = NodeName;
                TextBoxRename.Text = NodeName;
                Textblock.Visibility = Visibility.Visible;
                TextBoxRename.Visibility = Visibility.Hidden;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// 鼠标右击事件
        /// 将右击菜单关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no menu entries, an empty, collapsed ContextMenu is attached, so right-clicking
            // such a node shows no menu.
            if (CustomMenuItems == null || CustomMenuItems.Count <= 0)
            {
                this.ContextMenu = new ContextMenu();
                this.ContextMenu.Visibility = Visibility.Collapsed;
            }
        }

        private void TextBoxRename_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks the box's own Visibility rather than IsVisible. Hiding the box by Escape,
            // Enter or LostFocus therefore commits, while a box that only stops being visible
            // because an ancestor collapsed does not.
            if (this.TextBoxRename.Visibility != Visibility.Visible)
            {
                this.ExitEdittingMode();
            }
        }
        #endregion

        public void ExitEdittingMode()
        {
            // Commits the edit box text as the node name, through the binding into the model, and
            // shows the label again; IsEditing and _firstTime are left as they are.
            this.NodeName = this.TextBoxRename.Text;
            this.Textblock.Text = this.NodeName;
            this.TextBoxRename.Text = this.NodeName;
            Textblock.Visibility = Visibility.Visible;
            TextBoxRename.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
