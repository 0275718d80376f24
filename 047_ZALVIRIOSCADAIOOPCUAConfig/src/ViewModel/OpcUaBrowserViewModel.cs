/*
 * Browses an OPC UA server once, at construction, depth-first from the Objects folder, building
 * TreeNodes and the path-to-NodeId map together. The other members serve callers: browsing one
 * node's references and reading five attributes per node. They also hold the chosen node's NodeId,
 * access level and data type until IsClose asks the window to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Opc.Ua;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IO.OPCUA;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel
{
    /// <summary>
    /// OPC UA 服务器浏览：建立时从 Objects 节点起浏览整个服务器，得到节点树和 路径→NodeId 表；
    /// 记录所选节点的 NodeId、读写权限和数据类型
    /// </summary>
    public class OpcUaBrowserViewModel
    {
        private readonly OpcUaClient _client;
        private bool _isClose;

        /// <summary>
        /// 请求关闭浏览窗口
        /// </summary>
        public event Action closeMainWindow;

        public OpcUaBrowserViewModel(OpcUaClient client)
        {
            _client = client;
            try
            {
                // One visited set serves the whole walk, so a node reachable by several paths
                // appears only under the first path reached; a failure part-way keeps the nodes
                // added before it.
                Browse(ObjectIds.ObjectsFolder, null, TreeNodes, new HashSet<NodeId>());
            }
            catch (Exception exception)
            {
                // 浏览失败时树为空（调用方按 NodeAndAdress 为空处理）
                Logger.Warn("OPC UA 服务器浏览失败：" + exception.Message);
            }
        }

        /// <summary>
        /// 节点路径（TreeNodeViewModel.GetFullPathNameToRoot）对应的 NodeId
        /// </summary>
        public Dictionary<string, NodeId> NodeAndAdress { get; } = new Dictionary<string, NodeId>();

        public ObservableCollection<TreeNodeViewModel> TreeNodes { get; } = new ObservableCollection<TreeNodeViewModel>();

        /// <summary>
        /// 所选节点的 NodeId（寄存器地址）
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// 所选节点的读写权限：ReadOnly、WriteOnly、ReadWrite
        /// </summary>
        public string AccessLeveL { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// 置为 true 时请求关闭窗口
        /// </summary>
        public bool IsClose
        {
            get => _isClose;
            set
            {
                _isClose = value;
                // Setting false only stores the flag; each set to true raises closeMainWindow
                // again.
                if (value)
                {
                    closeMainWindow?.Invoke();
                }
            }
        }

        public ReferenceDescriptionCollection GetReferenceDescriptionCollection(NodeId nodeId)
        {
            // Pass-through that Browse also uses for every node it expands.
            return _client.BrowseNodeReference(nodeId);
        }

        /// <summary>
        /// 每个节点读五个属性：NodeId、DisplayName、Value、DataType、AccessLevel
        /// </summary>
        public DataValue[] ReadOneNodeFiveAttributes(List<NodeId> nodeIds)
        {
            // The attribute order here is the order NodeAttributeViewModel.LoadModel reads within
            // each group of five, so changing one means changing the other.
            return _client.ReadNodeAttributes(nodeIds, Attributes.NodeId, Attributes.DisplayName, Attributes.Value, Attributes.DataType, Attributes.AccessLevel);
        }

        private void Browse(NodeId nodeId, TreeNodeViewModel parent, ICollection<TreeNodeViewModel> children, HashSet<NodeId> visited)
        {
            foreach (ReferenceDescription reference in _client.BrowseNodeReference(nodeId))
            {
                // Resolves the expanded id against the session's namespace table; a null result is
                // skipped below.
                NodeId childId = ExpandedNodeId.ToNodeId(reference.NodeId, _client.Session.NamespaceUris);
                // 已浏览过的节点不再展开，以免引用成环
                if (childId == null || !visited.Add(childId))
                {
                    continue;
                }
                // Falls back to the id text when the reference has no display name.
                var node = new TreeNodeViewModel(reference.DisplayName?.Text ?? childId.ToString(), parent);
                children.Add(node);
                // If two nodes yield the same path, the later NodeId overwrites the earlier in the
                // map.
                NodeAndAdress[node.GetFullPathNameToRoot()] = childId;
                Browse(childId, node, node.Children, visited);
            }
        }
    }
}
