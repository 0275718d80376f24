/*
 * Shared state of a module server: the module it serves, the channel whose client it talks
 * through, and the remote subscription id, which starts at -1 to mean none.
 */
using System.Runtime.CompilerServices;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.NetService.Helper;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    public abstract class BaseModuleServer
    {
        protected bool IsInit
        {
            get;
            set;
        }

        protected BaseServiceModule Module
        {
            get;
            set;
        }

        protected NetServiceChannel NetServiceChannel { get; set; }

        /// <summary>
        /// Read through the channel on each access, so it follows the channel's current client and
        /// is null after the channel stops.
        /// </summary>
        protected IApiClient RemoteClient => this.NetServiceChannel != null ? this.NetServiceChannel.Client : null;

        protected string NetServiceName
        {
            get;
            set;
        }

        protected bool IsStarted
        {
            get;
            set;
        }

        protected int RemoteSubID
        {
            get;
            set;
        } = -1;

        public abstract void Start();
        

        public abstract void Stop();

        protected virtual void InitDataWhenStart()
        {
        }
        
       
    }
}
