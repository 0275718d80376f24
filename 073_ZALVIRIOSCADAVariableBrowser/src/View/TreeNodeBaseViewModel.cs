/*
 * Node of the variable-browser tree that holds one path segment, a parent link and its child
 * nodes. IsSelected and IsExpanded notify bindings on every set, even when the value is unchanged,
 * so code can drive the tree view through them.
 */
namespace ZALVIRIO.SCADA.VariableBrowser.View
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// 变量浏览器树节点：一个路径段
    /// </summary>
    public class TreeNodeBaseViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isExpanded;

        public TreeNodeBaseViewModel(string name, TreeNodeBaseViewModel parent)
        {
            Name = name;
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        /// <summary>
        /// Set only in the constructor, so a node cannot move to another parent.
        /// </summary>
        public TreeNodeBaseViewModel Parent { get; private set; }

        public ObservableCollection<TreeNodeBaseViewModel> ChildViewModels { get; } = new ObservableCollection<TreeNodeBaseViewModel>();

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        /// <summary>
        /// 从根节点到本节点的路径，如 "Tag.A.B"
        /// </summary>
        public string GetFullPathNameToRoot()
        {
            // Recursive walk up the Parent chain: B under A under Tag gives "Tag" + ".A" + ".B".
            return Parent == null ? Name : Parent.GetFullPathNameToRoot() + "." + Name;
        }
    }
}
