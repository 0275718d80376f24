using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// Part of common event arguments  
    /// </summary>
    public class SearchBoxEventArgs : System.EventArgs
    {
        /// <summary>
        /// Filter criteria from SearchBox
        /// </summary>
        public string FilterStr { get; set; }
    }

    /// <summary>
    /// Custum Tree view control
    /// </summary>
    public class CustomTreeView : TreeView
    {
        /// <summary>
        /// Dependency property to bind the View Model as a whole to Treeview
        /// </summary>
        public static readonly DependencyProperty TreeViewModelProperty = DependencyProperty.Register("TreeViewModel", typeof(TreeViewModel), typeof(CustomTreeView), new PropertyMetadata(default(TreeViewModel), TreeViewModelPropertyChanged));

        /// <summary>
        /// Dependency property to bind the observable collection of Tree view models
        /// </summary>
        public static readonly DependencyProperty TreeNodesProperty = DependencyProperty.Register("TreeNodes", typeof(ObservableCollection<TreeViewModel>), typeof(CustomTreeView), new PropertyMetadata(default(ObservableCollection<TreeViewModel>), TreeNodesPropertyChanged));

        /// <summary>
        /// Stores the last selected tree node 
        /// </summary>
        private TreeViewModel _lastSelectedTreeNode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTreeView"/> class.
        /// </summary>
        public CustomTreeView()
        {
            this.SelectedItemChanged += this.SelectedItemChangedMethod;
            // RoutedEventHandler is accepted for any routed event, so one method serves both
            // selection changes and mouse presses. This handler is not registered for handled
            // events, so presses already marked handled by a child do not reach it.
            this.AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(this.SelectedItemChangedMethod));
        }
        /// <summary>
        /// Actions to be perfromed on Mouse Down or selected event
        /// </summary>
        /// <param name="sender">mouse event object</param>
        /// <param name="e">event arguments</param>
        private void SelectedItemChangedMethod(object sender, RoutedEventArgs e)
        {
            // Items are added directly as CustomTreeViewItem containers, so SelectedItem is the
            // container and the view model comes from its DataContext. The value is null when
            // nothing is selected.
            TreeViewModel viewModelObj = (this.SelectedItem as CustomTreeViewItem)?.DataContext as TreeViewModel;
            if (this._lastSelectedTreeNode != null)
            {
                // Editing ends on the previously recorded node before the new one is stored. A
                // press on the node already recorded therefore also ends its editing.
                this._lastSelectedTreeNode.IsEditing = false;
            }

            this._lastSelectedTreeNode = viewModelObj;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTreeView"/> class.
        /// </summary>
        /// <param name="treeViewModel">The tree view model</param>
        public CustomTreeView(TreeViewModel treeViewModel)
            : this()
        {
            this.TreeViewModel = treeViewModel;
        }

        /// <summary>
        /// Gets or sets the tree view model.
        /// </summary>
        /// <value>
        /// The tree view model.
        /// </value>
        public TreeViewModel TreeViewModel
        {
            get { return (TreeViewModel)this.GetValue(TreeViewModelProperty); }
            set { this.SetValue(TreeViewModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tree nodes.
        /// </summary>
        /// <value>
        /// The tree nodes.
        /// </value>
        public ObservableCollection<TreeViewModel> TreeNodes
        {
            get { return (ObservableCollection<TreeViewModel>)this.GetValue(TreeNodesProperty); }
            set { this.SetValue(TreeNodesProperty, value); }
        }

        /// <summary>
        /// Processes the <see cref="P:TreeViewModel"/>property when changed
        /// </summary>
        /// <param name="d">A dependency object</param>
        /// <param name="e">A property change event argument</param>
        private static void TreeViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeView tree = (CustomTreeView)d;
            if (e.Property == TreeViewModelProperty)
            {
                TreeViewModel viewModel = e.NewValue as TreeViewModel;
                // A null root leaves the current nodes, items and DataContext unchanged.
                if (viewModel != null)
                {
                    // Assigning TreeNodes runs TreeNodesPropertyChanged, which builds the items
                    // before the change handler below is attached.
                    tree.TreeNodes = viewModel.ChildViewModels;
                    // Only the top-level collection is watched; adds or removes in nested
                    // ChildViewModels do not trigger a rebuild.
                    tree.TreeNodes.CollectionChanged += tree.CollectionChanged;
                    tree.DataContext = viewModel;
                }
            }
        }

        /// <summary>
        /// Handler to process <see cref="System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged"/> event when a view model changes 
        /// </summary>
        /// <param name="sender">The observable collection</param>
        /// <param name="e">An event arguments</param>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CustomTreeView tree = this;
            // Any change rebuilds the whole tree instead of applying the delta in e. All
            // containers are replaced, along with any state they held.
            CustomTreeViewItem.DetachChildItems(tree);
            tree.Items?.Clear();

            if ((TreeNodes)?.Count > 0)
            {
                GenerateTreeViewItems(tree, TreeNodes);
            }
        }

        /// <summary>
        /// Processes the <see cref="P:TreeNodes"/>property when changed
        /// </summary>
        /// <param name="d">A dependency object</param>
        /// <param name="e">A property change event </param>
        private static void TreeNodesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeView tree = (CustomTreeView)d;
            if (e.Property == TreeNodesProperty)
            {
                ObservableCollection<TreeViewModel> treeViewNodes = e.NewValue as ObservableCollection<TreeViewModel>;
                // A null collection leaves the existing items in place.
                if (treeViewNodes != null)
                {
                    CustomTreeViewItem.DetachChildItems(tree);
                    tree.Items?.Clear();

                    if ((treeViewNodes)?.Count > 0)
                    {
                        GenerateTreeViewItems(tree, treeViewNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Generates the tree view items.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="treeViewNodes">The tree view nodes.</param>
        private static void GenerateTreeViewItems(ItemsControl control, ObservableCollection<TreeViewModel> treeViewNodes)
        {
            // Recursion depth equals the depth of the view model hierarchy. A null entry still
            // gets an item, because the null checks only guard the child lookup.
            foreach (TreeViewModel node in treeViewNodes)
            {
                CustomTreeViewItem item = new CustomTreeViewItem(node);
                control.Items.Add(item);
                if (node?.ChildViewModels?.Count > 0)
                {
                    GenerateTreeViewItems(item, node.ChildViewModels);
                }
            }
        }
    }
}
