/*
 * Channel with no transport behind it. It starts as Connected, and connect, pause and resume do
 * nothing. RouteOK always returns true, and SendBytes only adds the byte count to SendCount and
 * reports success.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SCADA.Comm
{
    /// <summary>
    /// 虚拟通道
    /// </summary>
    [DisplayName("虚拟通道")]
    public class VirtualComm : BaseSocketComm
    {
        public VirtualComm(string ipAddress, int port) : base(ipAddress, port, System.Net.Sockets.ProtocolType.Unknown)
        {
            ConnectState = ConnectStates.Connected;
        }

        internal override void BeginConnect()
        {

        }

        public override void Pause()
        {

        }

        public override void Resume()
        {

        }

        public override bool RouteOK()
        {
            return true;
        }
        public override bool SendBytes(System.Collections.Generic.IEnumerable<byte> bytes)
        {
            // Count() enumerates the sequence; for example, 8 bytes sent twice leaves SendCount 16
            // higher.
            SendCount += bytes.Count();
            return true;
        }
    }

}
