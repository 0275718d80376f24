/*
 * Builds the variable-browser tree from dotted paths and holds the browser's shared state: the
 * chosen ConnectPath, the search text, and two events the view subscribes to for closing and
 * searching. Paths are merged so that shared prefixes share nodes. Lookup walks the same segments
 * recursively, and ChangeTreeViewSelectedItemToNewTreeNode expands a node's ancestors so that the
 * node becomes visible.
 */
namespace ZALVIRIO.SCADA.VariableBrowser.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// 变量浏览器的树：由带点的全路径（如 "Tag.A.B"）建立节点；ConnectPath 为选中的变量路径
    /// </summary>
    public class TreeViewModel
    {
        /// <summary>
        /// Holds the placeholder text at first; setting the field directly does not raise
        /// sendVariableName.
        /// </summary>
        private string _searchText = "搜索...";

        public TreeViewModel(List<string> paths)
        {
            // A null list gives an empty tree.
            foreach (var path in paths ?? new List<string>())
            {
                AddPath(path);
            }
        }

        /// <summary>
        /// 关闭浏览器（确认当前选择）
        /// </summary>
        public event Action closeMainWindow;

        /// <summary>
        /// 搜索变量名
        /// </summary>
        public event Action<string> sendVariableName;

        public ObservableCollection<TreeNodeBaseViewModel> TreeViewNodes { get; } = new ObservableCollection<TreeNodeBaseViewModel>();

        /// <summary>
        /// 选中的变量全路径
        /// </summary>
        public string ConnectPath { get; set; }

        /// <summary>
        /// 搜索框内容，改变时发出 sendVariableName
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                // Raised on every assignment, including the same value or the placeholder.
                sendVariableName?.Invoke(value);
            }
        }

        public void CloseMainWindow()
        {
            closeMainWindow?.Invoke();
        }

        private void AddPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // Walks down from the root collection and reuses an existing node of the same name at
            // each level. Adding "Tag.A.B" and then "Tag.A.C" creates Tag, A and B, then only C
            // under A.
            var nodes = TreeViewNodes;
            TreeNodeBaseViewModel parent = null;
            foreach (var name in path.Split('.'))
            {
                // Names must match exactly, including case. The first match wins, so this builder
                // never adds duplicate siblings.
                var node = nodes.FirstOrDefault(n => n.Name == name);
                if (node == null)
                {
                    node = new TreeNodeBaseViewModel(name, parent);
                    nodes.Add(node);
                }
                parent = node;
                nodes = node.ChildViewModels;
            }
        }

        /// <summary>
        /// 按路径段逐级查找节点，找不到返回 null
        /// </summary>
        public TreeNodeBaseViewModel GetTreeNodeWithFullPathNameToRoot(IEnumerable<TreeNodeBaseViewModel> nodes, string[] path, int index)
        {
            if (nodes == null || path == null || index < 0 || index >= path.Length)
            {
                return null;
            }
            var node = nodes.FirstOrDefault(n => n.Name == path[index]);
            // Stops when a segment is missing or when the last segment has matched. For path
            // {"Tag","A"} from index 0, it finds Tag and then recurses with index 1 to find A.
            if (node == null || index == path.Length - 1)
            {
                return node;
            }
            return GetTreeNodeWithFullPathNameToRoot(node.ChildViewModels, path, index + 1);
        }

        /// <summary>
        /// 展开节点的所有上级，select 为 true 时选中节点
        /// </summary>
        public void ChangeTreeViewSelectedItemToNewTreeNode(TreeNodeBaseViewModel node, bool select)
        {
            if (node == null)
            {
                return;
            }
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                // Only the ancestors are expanded; the node keeps its own expansion state, and the
                // previous selection is not cleared here.
                parent.IsExpanded = true;
            }
            if (select)
            {
                node.IsSelected = true;
            }
        }
    }
}
