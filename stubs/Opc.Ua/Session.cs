// Stand-in for the OPC UA .NET Standard client (Opc.Ua.Client.Session): no OPC UA stack is available
// here, so creating a session fails with a ServiceResultException naming the
// endpoint, and no session ever exists. Browse and Read are cut-down forms of the stack's calls of
// the same names (the node to browse; the attributes to read).
namespace Opc.Ua.Client
{
    public class Session
    {
        private Session()
        {
        }

        /// <summary>
        /// The stack's CoreClientUtils.SelectEndpoint and Session.Create in one call: always fails here.
        /// </summary>
        public static Session Create(string endpointUrl, bool useSecurity, UserIdentity identity)
        {
            throw NoStack("cannot connect to " + endpointUrl);
        }

        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();

        public ReferenceDescriptionCollection Browse(NodeId nodeToBrowse)
        {
            throw NoStack("there is no session");
        }

        public DataValueCollection Read(ReadValueIdCollection nodesToRead)
        {
            throw NoStack("there is no session");
        }

        public void Close()
        {
        }

        private static ServiceResultException NoStack(string what)
        {
            return new ServiceResultException("No OPC UA stack is installed here: " + what + ".");
        }
    }
}
