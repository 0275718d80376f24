/*
 * Wraps an OPC UA client Session. ConnectServer closes any current session before creating a new
 * one. BrowseNodeReference and ReadNodeAttributes call Session directly, so they need a prior
 * successful ConnectServer.
 */
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;

namespace ZALVIRIO.SCADA.IO.OPCUA
{
    /// <summary>
    /// OPC UA 客户端：以 UserIdentity 连接服务器（UseSecurity 选用加密端点），浏览节点的引用，读取节点的属性
    /// </summary>
    public class OpcUaClient
    {
        /// <summary>
        /// 登入身份，默认匿名
        /// </summary>
        public UserIdentity UserIdentity { get; set; } = new UserIdentity(new AnonymousIdentityToken());

        /// <summary>
        /// 是否使用加密的端点
        /// </summary>
        public bool UseSecurity { get; set; }

        /// <summary>
        /// 当前会话，未连接时为null
        /// </summary>
        public Session Session { get; private set; }

        /// <summary>
        /// Set only after Session.Create returns. Because ConnectServer first calls Disconnect, a
        /// failed connect leaves it false.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// 连接服务器（如 opc.tcp://127.0.0.1:4840），失败时抛出异常
        /// </summary>
        public void ConnectServer(string serverUrl)
        {
            Disconnect();
            Session = Session.Create(serverUrl, UseSecurity, UserIdentity);
            Connected = true;
        }

        public void Disconnect()
        {
            Session?.Close();
            Session = null;
            Connected = false;
        }

        /// <summary>
        /// 节点的下级引用
        /// </summary>
        public ReferenceDescriptionCollection BrowseNodeReference(NodeId nodeId)
        {
            return Session.Browse(nodeId);
        }

        /// <summary>
        /// 依次读取每个节点的各个属性：结果按节点排列，每个节点 attributeIds.Length 个值
        /// </summary>
        public DataValue[] ReadNodeAttributes(IList<NodeId> nodeIds, params uint[] attributeIds)
        {
            // Adds one request item per node and attribute pair, node by node. For nodes A, B and
            // attributes X, Y the order is AX, AY, BX, BY, and the results come back in that same
            // order.
            var nodesToRead = new ReadValueIdCollection();
            foreach (NodeId nodeId in nodeIds)
            {
                foreach (uint attributeId in attributeIds)
                {
                    nodesToRead.Add(new ReadValueId { NodeId = nodeId, AttributeId = attributeId });
                }
            }
            return Session.Read(nodesToRead).ToArray();
        }
    }
}
