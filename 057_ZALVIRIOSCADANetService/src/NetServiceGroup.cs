/*
 * Root collection named "Net" that holds the net services NetServer loads. Lookups, keys and
 * values all go to NetServices, which is created on first access, as is a default NetServerConfig.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServiceGroup : BaseObjCollection<NetService>
    {
        private ObjectCollection<NetServiceGroup, NetService> _netServices;
        public ObjectCollection<NetServiceGroup, NetService> NetServices
        {
            get { return _netServices ?? (_netServices = new ObjectCollection<NetServiceGroup, NetService>(this)); }
            set { _netServices = value; }
        }

        private NetServiceConfig _netServerConfig;

        public NetServiceConfig NetServerConfig
        {
            get { return _netServerConfig ?? (_netServerConfig = new NetServiceConfig()); }
            set { _netServerConfig = value; }
        }

        public NetServiceGroup()
        {
            Name = "Net";
        }

        public override NetService this[string name] => NetServices[name];
        public override List<string> GetKeys()
        {
            return NetServices.Keys;
        }

        public override List<NetService> GetValues()
        {
            return NetServices.Values;
        }

        /// <summary>
        /// With a parent, that parent decides uniqueness; otherwise a name is free when no service
        /// is found under it.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return parent != null ? parent.IsUniqueName(name, null) : NetServices[name] == null;
        }
    }
}
