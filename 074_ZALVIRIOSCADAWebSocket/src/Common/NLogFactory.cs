/*
 * Supplies SuperSocket with a logger adapter; the name argument is ignored and every call returns
 * one shared instance.
 */
using SuperSocket.SocketBase.Logging;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.WebSocket.Common
{
    public class NLogFactory : ILogFactory
    {
        private ILog _log;

        public ILog GetLog(string name)
        {
            Interlocked.CompareExchange(ref _log, new CustomNLog(Logger.Log.GetLogger()), null);

            return _log;
        }
    }
}
