// Stand-in for the OPC UA .NET Standard stack (Opc.Ua): the value types the OPC UA client code uses
// (node ids, data values, status codes, browse results, user identities). They hold and format
// their values as the stack does; nothing here talks to a server.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    /// <summary>
    /// Kind of a node id's identifier.
    /// </summary>
    public enum IdType
    {
        Numeric,
        String
    }

    /// <summary>
    /// A node id: namespace index and identifier, written as "ns=2;s=Tag1" or "i=85".
    /// </summary>
    public class NodeId : IEquatable<NodeId>
    {
        public NodeId(uint value, ushort namespaceIndex = 0) : this(IdType.Numeric, value, namespaceIndex) { }

        public NodeId(string value, ushort namespaceIndex) : this(IdType.String, value, namespaceIndex) { }

        private NodeId(IdType idType, object identifier, ushort namespaceIndex)
        {
            IdType = idType;
            Identifier = identifier;
            NamespaceIndex = namespaceIndex;
        }

        public ushort NamespaceIndex { get; }

        public IdType IdType { get; }

        public object Identifier { get; }

        public override string ToString()
        {
            string prefix = NamespaceIndex == 0 ? string.Empty : "ns=" + NamespaceIndex + ";";
            return prefix + (IdType == IdType.Numeric ? "i=" : "s=") + Identifier;
        }

        public bool Equals(NodeId other)
        {
            return other is not null && ToString() == other.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeId);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// A node id that may name its namespace by URI (as browse results give it).
    /// </summary>
    public class ExpandedNodeId
    {
        public ExpandedNodeId(NodeId nodeId, string namespaceUri = null)
        {
            InnerNodeId = nodeId;
            NamespaceUri = namespaceUri;
        }

        public NodeId InnerNodeId { get; }

        public string NamespaceUri { get; }

        /// <summary>
        /// The node id with the namespace URI turned into its index in the table; null when the
        /// table does not hold the URI.
        /// </summary>
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            if (nodeId?.InnerNodeId == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(nodeId.NamespaceUri))
            {
                return nodeId.InnerNodeId;
            }
            int index = namespaceTable?.GetIndex(nodeId.NamespaceUri) ?? -1;
            if (index < 0)
            {
                return null;
            }
            NodeId inner = nodeId.InnerNodeId;
            return inner.IdType == IdType.Numeric ? new NodeId((uint)inner.Identifier, (ushort)index) : new NodeId((string)inner.Identifier, (ushort)index);
        }
    }

    /// <summary>
    /// A server's namespace URIs by index; index 0 is the OPC UA namespace.
    /// </summary>
    public class NamespaceTable
    {
        private readonly List<string> _uris = new List<string> { "http://opcfoundation.org/UA/" };

        public int GetIndex(string uri)
        {
            return _uris.IndexOf(uri);
        }
    }

    /// <summary>
    /// Text with its locale.
    /// </summary>
    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    public struct StatusCode
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        /// <summary>
        /// The two top bits 10 mark a bad status.
        /// </summary>
        public static bool IsBad(StatusCode code)
        {
            return (code.Code & 0xC0000000) == 0x80000000;
        }
    }

    /// <summary>
    /// A value read from a node with its status and timestamps.
    /// </summary>
    public class DataValue
    {
        public object Value { get; set; }

        public StatusCode StatusCode { get; set; }
    }

    public class DataValueCollection : List<DataValue> { }

    /// <summary>
    /// One attribute of one node to read.
    /// </summary>
    public class ReadValueId
    {
        public NodeId NodeId { get; set; }

        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId> { }

    /// <summary>
    /// Attribute ids of the OPC UA address space.
    /// </summary>
    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint DisplayName = 4;
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint AccessLevel = 17;
    }

    /// <summary>
    /// Bits of the AccessLevel attribute.
    /// </summary>
    public static class AccessLevels
    {
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85);
    }

    /// <summary>
    /// A reference found by browsing a node.
    /// </summary>
    public class ReferenceDescription
    {
        public ExpandedNodeId NodeId { get; set; }

        public LocalizedText DisplayName { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription> { }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(string message) : base(message)
        {
        }
    }

    public class AnonymousIdentityToken { }

    /// <summary>
    /// Who a session logs in as: anonymous, a user name and password, or an X.509 certificate.
    /// </summary>
    public class UserIdentity
    {
        public UserIdentity(AnonymousIdentityToken token) { }

        public UserIdentity(string username, string password) { }

        public UserIdentity(X509Certificate2 certificate) { }
    }
}
