/*
 * Script command object bound to a NetServer, which it keeps both as its parent and as its private
 * reference, under a default name.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServerCommand : BaseObject, IBaseCommand
    {
        private readonly NetServer _netServer;

        public NetServerCommand(NetServer server, string name = "NetServiceCommand")
        {
            Parent = server;
            _netServer = server;
            Name = name;
        }
    }
}
