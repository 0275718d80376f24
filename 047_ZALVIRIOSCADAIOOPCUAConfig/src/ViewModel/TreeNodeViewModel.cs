using System.Collections.ObjectModel;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel
{
    /// <summary>
    /// 服务器浏览树的一个节点
    /// </summary>
    public class TreeNodeViewModel
    {
        public TreeNodeViewModel(string name, TreeNodeViewModel parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; }

        public TreeNodeViewModel Parent { get; }

        public ObservableCollection<TreeNodeViewModel> Children { get; } = new ObservableCollection<TreeNodeViewModel>();

        /// <summary>
        /// 从根节点到本节点的名称，以"."连接
        /// </summary>
        public string GetFullPathNameToRoot()
        {
            return Parent == null ? Name : Parent.GetFullPathNameToRoot() + "." + Name;
        }
    }
}
