/*
 * A WPF user control around a TreeView of ITreeViewModel nodes that handles selection, inline
 * renaming, drag-and-drop moves and name search. The constructor sets the data context from the
 * supplied model and, when asked, wires the drag handlers. A left press records the start point, a
 * mouse move past the system drag threshold starts a drag of the selected non-root node, and Drop
 * hands the dragged and target nodes to the root model's MoveTreeNode. Renaming swaps each node's
 * TextBlock and TextBox visibilities: double-click opens the box, and Enter, Escape, focus loss,
 * another selection or a mouse press can close it. Selection changes are pushed into
 * CustomTreeViewModel.SelectedTreeNode and forwarded to TreeViewSelectedItemChangeHandler, and
 * search walks the generated item containers, expanding them as it goes.
 */
namespace ZALVIRIO.SCADA.UICommon.View
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ZALVIRIO.SCADA.Common.Log;
    using ZALVIRIO.SCADA.UICommon.Interfaces;
    using ZALVIRIO.SCADA.UICommon.ViewModel;
    using ZALVIRIO.SCADA.UICommon.WindowManage;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    
    public partial class CustomTreeView : UserControl
    {
        /// <summary>
        /// Static routed commands shared by every instance of the control, created without names or
        /// input gestures.
        /// </summary>
        public static RoutedUICommand AddSameLevelGroupCommand = new RoutedUICommand();

        public static RoutedUICommand AddSubGroupCommand = new RoutedUICommand();

        public static RoutedUICommand ReNameGroupCommand = new RoutedUICommand();

        /// <summary>
        ///     DeleteGroupCommand is the command to delete a group
        /// </summary>
        public static RoutedUICommand DeleteGroupCommand = new RoutedUICommand();

        /// <summary>
        ///     MoveGroupCommand is the command to move a group
        /// </summary>
        public static RoutedUICommand MoveGroupCommand = new RoutedUICommand();

        public static RoutedUICommand MoveNodeUpCommand = new RoutedUICommand();
        public static RoutedUICommand MoveNodeDownCommand = new RoutedUICommand();

        /// <summary>
        /// Root model of the tree, set only through SetDataContext with a non-null value and also
        /// used as the DataContext; Drop and SelectedItemChanged both go through it.
        /// </summary>
        public ITreeViewModel CustomTreeViewModel;

        /// <summary>
        /// Set once by the constructor; when true the drag-and-drop handlers are attached.
        /// </summary>
        private bool _isDrop;

        /// <summary>
        /// Gate for starting a drag: while true, the next queued mouse-move check clears it and
        /// does nothing else, so a drag can begin only on a later move. Mouse presses, right-button
        /// release and focus loss set it back to true.
        /// </summary>
        private bool _isFirstTimeDrop = true;

        /// <summary>
        /// Node currently selected in the tree; null when nothing is selected or the selected item
        /// is not an ITreeViewModel.
        /// </summary>
        private ITreeViewModel _treeViewSelectedItem;

        /// <summary>
        /// Window-relative position of the last left press on the tree, compared with the current
        /// pointer position to measure drag distance.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// Node being dragged; drop targets equal to it are refused.
        /// </summary>
        private TreeNodeBaseViewModel _draggedItem;

        /// <summary>
        /// Runtime type of the dragged node, used as the data format the drag handlers look for;
        /// null until the first drag starts.
        /// </summary>
        private Type _nodeType;

        /// <summary>
        /// Called with the new selection after it is stored, only when that selection is non-null.
        /// </summary>
        public Handler TreeViewSelectedItemChangeHandler;

        /// <summary>
        /// Called with the DataContext of a node's panel when the mouse enters it.
        /// </summary>
        public Handler TreeViewItemMouseEnterHandler;

        private ITreeViewModel _lastSelectedTreeViewItem;

        private bool _isTreeViewLoadOver;

        public TreeView TreeView { get; set; }

        /// <summary>
        /// isHiddenMenu removes the context menu defined in markup; isDrop enables drag-and-drop
        /// moves. The model is assigned before InitializeComponent, so the DataContext is already
        /// set when the markup loads; a null model leaves it unset.
        /// </summary>
        public CustomTreeView(ITreeViewModel customTreeViewModel, bool isHiddenMenu = false, bool isDrop = false)
        {
            this._isDrop = isDrop;

            this.SetDataContext(customTreeViewModel);

            this.InitializeComponent();

            if (isHiddenMenu)
            {
                TreeViewDeviceGroups.ContextMenu = null;
            }

            this.TreeView = this.TreeViewDeviceGroups;

            // Listens for mouse presses anywhere in the control to reset the drag gate and close
            // an open rename.
            AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(this.LostModifyClicked));

            if (this._isDrop)
            {
                this.LoadDragEnvent();
            }
        }

        /// <summary>
        /// Null is ignored, so an earlier model stays in place instead of being cleared.
        /// </summary>
        public void SetDataContext(ITreeViewModel customTreeViewModel)
        {
            if (customTreeViewModel == null)
            {
                return;
            }

            this.CustomTreeViewModel = customTreeViewModel;
            this.DataContext = this.CustomTreeViewModel;
        }

        /// <summary>
        /// Shows the check-all control through the model's CheckAllVisibility; does nothing before
        /// a model is set.
        /// </summary>
        public void IntiSelectAll()
        {
            if (this.CustomTreeViewModel != null)
            {
                this.CustomTreeViewModel.CheckAllVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called only from the constructor when isDrop is true, so each drag handler is attached
        /// once.
        /// </summary>
        private void LoadDragEnvent()
        {
            TreeViewDeviceGroups.PreviewMouseLeftButtonDown += this.MoveTrees_PreviewMouseLeftButtonDown;
            TreeViewDeviceGroups.MouseMove += this.TreeViewDeviceGroups_MouseMove;
            TreeViewDeviceGroups.Drop += this.TreeViewDeviceGroups_Drop;
            TreeViewDeviceGroups.DragEnter += this.TreeViewDeviceGroups_DragEnter;
            TreeViewDeviceGroups.DragOver += this.TreeViewDeviceGroups_DragOver;
            TreeViewDeviceGroups.MouseRightButtonUp += this.TreeViewDeviceGroups_MouseRightButtonUp;
            TreeViewDeviceGroups.LostFocus += this.TreeViewLostFocus;
        }

        private void TreeViewDeviceGroups_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resets the drag gate, so the first mouse move after a right click is swallowed.
            _isFirstTimeDrop = true;
        }

        private void TreeViewLostFocus(object sender, RoutedEventArgs e)
        {
            _isFirstTimeDrop = true;
        }

        /// <summary>
        /// Marks a drag over the dragged node itself as not droppable; foreign data or hovering
        /// over any other node leaves the effects as they are.
        /// </summary>
        private void TreeViewDeviceGroups_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(this._nodeType))
            {
                return;
            }

            TreeViewItem item = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (item != null)
            {
                TreeNodeBaseViewModel target = item.Header as TreeNodeBaseViewModel;
                if (target != null)
                {
                    if (target.Equals(this._draggedItem))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 拖拽移动节点时的判断节点不可放置的原因为
        /// 1.放置的节点为根节点,已处理.
        /// 2.不给根节点设置的变量树的代码还是相当于一个虚拟根节点,此虚拟节点不支持移动.
        /// 3.切换设备组和切换变量树相同功能,移动节点到没有选中的变量组不可实现.
        /// 4.和原目标节点名称相同,在DropToTarget内部已处理,不给放置.
        /// </summary>
        private void TreeViewDeviceGroups_DragEnter(object sender, DragEventArgs e)
        {
            // Refuses the drag when the data is not a node of the dragged type or the event did
            // not come from the element the handler is attached to.
            if (!e.Data.GetDataPresent(this._nodeType) || sender != e.Source)
            {
                e.Effects = DragDropEffects.None;
            }

            if (!e.Data.GetDataPresent(this._nodeType))
            {
                return;
            }

            // Same self-target check as DragOver, applied when the drag first enters an element.
            TreeViewItem item = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (item != null)
            {
                TreeNodeBaseViewModel target = item.Header as TreeNodeBaseViewModel;
                if (target != null)
                {
                    if (target.Equals(this._draggedItem))
                    {
                        e.Effects = DragDropEffects.None;
                        e.Handled = false;
                        return;
                    }
                }
            }
        }

        private void TreeViewDeviceGroups_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(this._nodeType))
            {
                return;
            }

            // The dragged node comes from the drag data, which for drags started in this control
            // wraps _draggedItem.
            TreeNodeBaseViewModel draggedItem = e.Data.GetData(this._nodeType) as TreeNodeBaseViewModel;

            // The target is the header of the nearest TreeViewItem under the pointer; dropping on
            // empty space gives a null target.
            TreeViewItem item = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            var target = item?.Header as TreeNodeBaseViewModel;

            if (target != null)
            {
                if (target.Equals(this._draggedItem))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = false;
                    return;
                }
            }

            // Without both a target node and a dragged node nothing is moved.
            if (target == null || draggedItem == null)
            {
                return;
            }

            // Refuses moving a node into its own subtree by comparing dotted full names: dragging
            // A.B onto A.B.C matches the prefix "A.B." and returns, while a target A.BC does not,
            // because the prefix includes the dot. The move itself is delegated to the root
            // model's MoveTreeNode, and nothing happens if the root model is not a
            // TreeNodeBaseViewModel.
            if (target.FullName.StartsWith((draggedItem != null ? draggedItem.FullName : null) + "."))
            {
                return;
            }

            (this.CustomTreeViewModel as TreeNodeBaseViewModel)?.MoveTreeNode(draggedItem, target);
        }

        /// <summary>
        /// Not called anywhere in this file; the Drop handler delegates to MoveTreeNode on the view
        /// model instead. The flag below is true when no child of the target has the same name.
        /// </summary>
        private void DropToTarget(TreeNodeBaseViewModel dropTarget, TreeNodeBaseViewModel movingNode)
        {
            bool nameIsFree = true;

            if (dropTarget == null || movingNode == null)
            {
                return;
            }

            // Names are compared exactly and only against the target's direct children, so a
            // same-named node deeper down does not block the move.
            foreach (TreeNodeBaseViewModel node in dropTarget.ChildViewModels)
            {
                if (movingNode.Name == node.Name)
                {
                    nameIsFree = false;
                    break;
                }
            }

            if (nameIsFree)
            {
                /* 目标组中名称不重复 */
                TreeNodeBaseViewModel parent = movingNode.ParentNode;
                if (parent == null)
                {
                }
                else
                {
                    // The node is detached from its old parent before AddChild so it sits in one
                    // child list only; a node without a parent is just added.
                    parent.RemoveChild(movingNode, false);
                }

                dropTarget.AddChild(movingNode);
                // Expands the target so the moved node shows, then marks both nodes modified.
                dropTarget.IsExpanded = true;

                dropTarget.IsModify = true;
                movingNode.IsModify = true;

            }
            else
            {
                /* 目标组中名称重复-移动节点在同级,移动到首条记录 
                   移动节点和目标节点相同的情况在TreeViewDeviceGroups_DragEnter内部处理 */
                if (movingNode.ParentNode == dropTarget && movingNode.ParentNode.Name == dropTarget.Name)
                {
                    // Reached only when the target is the node's own parent, where the name clash
                    // is expected: the node is moved to the first position instead, and nothing is
                    // done if it is already first.
                    TreeNodeBaseViewModel treeNodeBaseViewModel = movingNode.ParentNode;
                    if (treeNodeBaseViewModel != null && treeNodeBaseViewModel.ChildViewModels.IndexOf(movingNode) == 0)
                    {
                        return;
                    }

                    TreeNodeBaseViewModel treeNodeBaseViewModel1 = movingNode.ParentNode;
                    if (treeNodeBaseViewModel1 == null)
                    {
                    }
                    else
                    {
                        // Removal comes before insertion so the node appears in the list once, at
                        // index 0.
                        treeNodeBaseViewModel1.ChildViewModels.Remove(movingNode);
                    }

                    TreeNodeBaseViewModel childViewModels = movingNode.ParentNode;
                    if (childViewModels == null)
                    {
                    }
                    else
                    {
                        childViewModels.ChildViewModels.Insert(0, movingNode);
                    }

                    dropTarget.IsModify = true;
                    movingNode.IsModify = true;
                }
                else
                {
                    // A name clash under a different parent leaves the tree unchanged and shows a
                    // message.
                    ScadaWindowManager.ShowMessage("目标组的子节点中已存在相同名称,请先重命名移动的节点!", null);
                }
            }
            
            // The drag reference is cleared on every path except the early returns above.
            _draggedItem = null;
        }

        private void TreeViewDeviceGroups_MouseMove(object sender, MouseEventArgs e)
        {
            // The check is queued on the dispatcher, so it runs after the current mouse-move event
            // finishes and reads the captured event arguments then.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The first queued move after a reset only clears the gate.
                if (_isFirstTimeDrop)
                {
                    _isFirstTimeDrop = !_isFirstTimeDrop;
                    return;
                }

                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                // Both this point and _startPoint are relative to the window, so their difference
                // is the pointer travel since the press. With both thresholds at 4, a travel of
                // (3, -2) returns here while (5, 0) goes on to start a drag.
                Point position = e.GetPosition(null);
                Vector diff = this._startPoint - position;
                if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }

                // A drag starts only when the pointer is over a TreeViewItem of the tree that
                // raised the event.
                TreeView treeView = sender as TreeView;
                TreeViewItem treeViewItem = FindAnchestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                if (treeView == null || treeViewItem == null)
                {
                    return;
                }

                /* 拖拽 */
                this._draggedItem = treeView.SelectedItem as TreeNodeBaseViewModel;

                // The dragged node is the tree's selected item, not necessarily the item under the
                // pointer; root nodes without a parent and non-node items are never dragged.
                if (this._draggedItem?.ParentNode == null)
                {
                    return;
                }

                this._nodeType = this._draggedItem?.GetType();

                // DataObject stores the node under its runtime type, which is why the drop
                // handlers look it up with _nodeType; DoDragDrop blocks until the drag ends.
                DataObject dragData = new DataObject(this._draggedItem);
                DragDrop.DoDragDrop(treeViewItem, dragData, DragDropEffects.Move);
            }));
        }

        /// <summary>
        /// Walks up the visual tree from the element under the pointer and returns the first
        /// element of type T, itself included and subclasses matching, or null at the top.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        private void MoveTrees_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press position for the drag-distance check; as a preview handler it runs
            // before the tree item handles the press.
            this._startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Any mouse press in the control resets the drag gate and closes an open rename on the
        /// selected node by showing its TextBlock and hiding its TextBox, unless the node's
        /// highlight TextBlock is visible.
        /// </summary>
        private void LostModifyClicked(object sender, RoutedEventArgs e)
        {
            this._isFirstTimeDrop = true;

            TreeNodeBaseViewModel viewModel = this.TreeViewDeviceGroups.SelectedItem as TreeNodeBaseViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (viewModel.HightlightTreeViewItemTextBlockVisibility != Visibility.Visible)
            {
                viewModel.TreeViewItemTextBlockVisibility = Visibility.Visible;
                viewModel.TreeViewItemTextBoxVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Appends an item to the tree's context menu, creating a menu first when none exists, for
        /// example after isHiddenMenu removed the one from markup; null items are ignored.
        /// </summary>
        public void AddContextMenu(MenuItem menuItem)
        {
            if (menuItem == null)
            {
                return;
            }

            if (this.TreeViewDeviceGroups.ContextMenu == null)
            {
                this.TreeViewDeviceGroups.ContextMenu = new ContextMenu();
            }

            this.TreeViewDeviceGroups.ContextMenu.Items.Add(menuItem);
        }

        public event EventHandler DoubleClick;

        /// <summary>
        /// Signature of the selection and mouse-enter callbacks; the node or data context is passed
        /// as object.
        /// </summary>
        public delegate void Handler(object obj);

        /// <summary>
        /// Raises DoubleClick with the selected node as sender, then, if that node allows renaming,
        /// swaps its TextBlock for the TextBox, whose visibility change then selects its text and
        /// focuses it. Nothing happens when nothing is selected.
        /// </summary>
        private void TreeViewDeviceGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this._treeViewSelectedItem == null)
            {
                return;
            }

            this.DoubleClick?.Invoke(this._treeViewSelectedItem, e);

            if (!this._treeViewSelectedItem.AllowReName)
            {
                return;
            }

            this._treeViewSelectedItem.TreeViewItemTextBoxVisibility = Visibility.Visible;
            this._treeViewSelectedItem.TreeViewItemTextBlockVisibility = Visibility.Collapsed;

            this._lastSelectedTreeViewItem = this._treeViewSelectedItem;
        }

        /// <summary>
        /// Leaving the rename box ends editing by swapping the visibilities back; the text is left
        /// as typed.
        /// </summary>
        private void TreeViewItemTextBoxRename_LostFous(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var instance = textBox.DataContext as TreeNodeBaseViewModel;
            if (instance == null)
            {
                return;
            }

            instance.TreeViewItemTextBlockVisibility = Visibility.Visible;
            instance.TreeViewItemTextBoxVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Selects all text and focuses the box whenever it becomes visible, so typing replaces the
        /// old name.
        /// </summary>
        private void TreeViewItemTextBoxRename_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as TextBox;
            if (item != null && item.Visibility == Visibility.Visible)
            {
                item.SelectAll();
                item.Focus();
            }
        }

        /// <summary>
        /// Focuses the TreeViewItem under a right press, which in WPF also selects it, and marks
        /// the event handled; a press outside any item is left alone.
        /// </summary>
        private void TreeViewDeviceGroups_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes a rename left open on the previous selection unless its highlight TextBlock is
        /// visible, stores the new selection, pushes it into the root model's SelectedTreeNode even
        /// when null, and then notifies TreeViewSelectedItemChangeHandler for a non-null selection.
        /// </summary>
        private void TreeViewDeviceGroups_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this._treeViewSelectedItem != null)
            {
                if (this._treeViewSelectedItem.HightlightTreeViewItemTextBlockVisibility != Visibility.Visible)
                {
                    this._treeViewSelectedItem.TreeViewItemTextBlockVisibility = Visibility.Visible;
                    this._treeViewSelectedItem.TreeViewItemTextBoxVisibility = Visibility.Collapsed;
                }
            }

            this._treeViewSelectedItem = this.TreeViewDeviceGroups.SelectedItem as ITreeViewModel;

            this.CustomTreeViewModel.SelectedTreeNode = this._treeViewSelectedItem;

            if (this._treeViewSelectedItem != null && this.TreeViewSelectedItemChangeHandler != null)
            {
                this.TreeViewSelectedItemChangeHandler(this._treeViewSelectedItem);
            }
        }

        /// <summary>
        /// Like FindAnchestor, but matches the exact type only, not subclasses, and returns null at
        /// once for sources that are not visuals, such as text content elements.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            if (!(source is Visual) && !(source is Visual3D))
            {
                return null;
            }

            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source;
        }

        /// <summary>
        /// Enter ends editing and keeps the typed text; Escape first puts the node's Name back into
        /// the box and then ends editing. Other keys do nothing here.
        /// </summary>
        private void TreeViewItemTextBoxRename_KeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var instance = textBox.DataContext as TreeNodeBaseViewModel;
            if (instance == null)
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                instance.TreeViewItemTextBlockVisibility = Visibility.Visible;
                instance.TreeViewItemTextBoxVisibility = Visibility.Collapsed;
            }
            else if (e.Key == Key.Escape)
            {
                textBox.Text = instance.Name;
                instance.TreeViewItemTextBlockVisibility = Visibility.Visible;
                instance.TreeViewItemTextBoxVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     stackPanel Loaded event
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">the event data</param>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._isTreeViewLoadOver)
            {
                return;
            }

            var curStackPanel = sender as StackPanel;
            if (curStackPanel == null)
            {
                return;
            }

            // Relies on the item template layout: the panel's child at index 1 must be a Grid
            // whose child at index 1 is the rename TextBox; fewer children make the indexer throw.
            var curGrid = curStackPanel.Children[1] as Grid;
            if (curGrid == null)
            {
                return;
            }

            var textBox = curGrid.Children[1] as TextBox;
            textBox?.Focus();

            if (textBox == null)
            {
                return;
            }

            textBox.SelectAll();
        }

        /// <summary>
        /// Finds the container for data below item, expanding ancestors along the way, and scrolls
        /// it into view; does nothing if no container is found.
        /// </summary>
        public virtual void BringIntoViw(ItemsControl item, object data)
        {
            TreeViewItem findItem = FindTreeViewItem(item, data);
            if (findItem != null)
            {
                findItem.BringIntoView();
                return;
            }
        }

        /// <summary>
        /// Depth-first search over generated containers, matching items by reference. Collapsed
        /// TreeViewItems are expanded and laid out first so their child containers exist; if the
        /// subtree holds no match, the item's previous expanded state is restored, so only the path
        /// to the match stays open. Children whose container has not been generated are skipped.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(ItemsControl item, object data)
        {
            TreeViewItem result = null;

            bool isExpand = false;
            if (item is TreeViewItem)
            {
                var model = item as TreeViewItem;
                isExpand = model.IsExpanded;
                if (!model.IsExpanded)
                {
                    model.SetValue(TreeViewItem.IsExpandedProperty, true);
                    model.UpdateLayout();
                }
            }

            for (int i = 0; i < item.Items.Count; i++)
            {
                var temp = (TreeViewItem)item.ItemContainerGenerator.ContainerFromIndex(i);
                if (temp != null)
                {
                    if (item.Items[i] == data)
                    {
                        result = temp;
                        break;
                    }
                    else if (temp.Items.Count > 0)
                    {
                        result = FindTreeViewItem(temp, data);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (result == null)
            {
                (item as TreeViewItem)?.SetValue(TreeViewItem.IsExpandedProperty, isExpand);
                (item as TreeViewItem)?.UpdateLayout();
            }

            return result;
        }

        /// <summary>
        /// Same walk as the overload above, but an item matches when its header's Name contains the
        /// search text, case-sensitively: searching "Pump" would match both "Pump1" and "MainPump",
        /// and the first in depth-first order wins. The header is read through dynamic, so a header
        /// without a string Name throws at run time.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(ItemsControl item, string findItemName)
        {
            TreeViewItem result = null;

            bool isExpand = false;
            if (item is TreeViewItem)
            {
                var model = item as TreeViewItem;
                isExpand = model.IsExpanded;
                if (!model.IsExpanded)
                {
                    model.SetValue(TreeViewItem.IsExpandedProperty, true);
                    model.UpdateLayout();
                }
            }

            for (int i = 0; i < item.Items.Count; i++)
            {
                var temp = (TreeViewItem)item.ItemContainerGenerator.ContainerFromIndex(i);
                if (temp != null)
                {
                    if (((string)((dynamic)temp.Header).Name).Contains(findItemName))
                    {
                        result = temp;
                        break;
                    }
                    else if (temp.Items.Count > 0)
                    {
                        result = FindTreeViewItem(temp, findItemName);
                        if (result != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (result == null)
            {
                (item as TreeViewItem)?.SetValue(TreeViewItem.IsExpandedProperty, isExpand);
                (item as TreeViewItem)?.UpdateLayout();
            }

            return result;
        }

        /// <summary>
        /// Forwards the hovered node's data context to TreeViewItemMouseEnterHandler when both are
        /// present.
        /// </summary>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            var item = sender as StackPanel;

            if (item?.DataContext != null)
            {
                this.TreeViewItemMouseEnterHandler?.Invoke(item.DataContext);
            }
        }

        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the search box runs the same search as the search button.
            if(e.Key == Key.Enter)
            {
                this.SearchTreeItem();
            }
        }

        private void SearchTreeItem()
        {
            try
            {
                string searchText = this.txtSearch.Text.Trim();
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // Search starts at the container of the first top-level item and compares only
                    // its descendants, not that item's own name or other top-level items. A match
                    // is scrolled into view and selected, which also raises SelectedItemChanged.
                    // Exceptions, for example from the dynamic Name lookup or a missing first
                    // container, are logged and swallowed.
                    var item = CustomTreeView.FindTreeViewItem((TreeViewItem)this.TreeViewDeviceGroups.ItemContainerGenerator.ContainerFromIndex(0), searchText);
                    if (item != null)
                    {
                        item.BringIntoView();
                        item.IsSelected = true;
                    }                 
                }
            }
            catch (Exception ex){ Logger.Exception(ex); }
        }

        private void btn_SearchClick(object sender, RoutedEventArgs e)
        {
            this.SearchTreeItem();
        }

    }
}
