/*
 * Reads a substation over TCP through a SYTERIA_104 station object. Connect builds the station and
 * hands it the register names to listen for, and each ReadTags cycle then copies the station's
 * latest values into the tags. Disconnect disposes the station, so the next Connect starts with a
 * fresh one.
 */
using System.Linq;
using SCADA.Comm;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.SYTERIA104
{
    /// <summary>
    /// IEC 104 子站：协议由 SCADA.Drive.DL.SYTERIA_104 完成（总召唤后由子站推送）。
    /// 变量寄存器如 "遥测16385"、"遥脉24577"；地址取 SYTERIA104Config
    /// </summary>
    public class SYTERIA104Device : BaseDevice
    {
        private global::SCADA.Drive.DL.SYTERIA_104 _station;

        public SYTERIA104Device()
        {
            ProtocolConfig = new SYTERIA104Config();
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 2404 } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var config = ProtocolConfig as SYTERIA104Config ?? new SYTERIA104Config();
            var remote = channel?.RemoteConfig as NetConfig;
            // The device's own IpAddress wins over the channel's remote address; with neither set,
            // Connect fails without creating a station.
            var ip = string.IsNullOrEmpty(config.IpAddress) ? remote?.Ip : config.IpAddress;
            if (string.IsNullOrEmpty(ip))
            {
                return false;
            }
            // Port also prefers the device config when it is positive, then the channel's port;
            // 2404 is used only when the channel has no NetConfig.
            _station = new global::SCADA.Drive.DL.SYTERIA_104(new TcpComm(ip, config.Port > 0 ? config.Port : remote?.Port ?? 2404));
            // Each register is subscribed once, and tags with no register add nothing.
            _station.BeginListen(IoTags.Select(t => t.Address?.Register).Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList(), PollRate);
            return true;
        }

        protected override void Disconnect()
        {
            _station?.Dispose();
            _station = null;
        }

        protected override bool ReadTags()
        {
            var connected = _station.ConnectState == ConnectStates.Connected;
            foreach (var tag in IoTags)
            {
                var reg = tag.Address?.Register == null ? null : _station[tag.Address.Register];
                // A default LastUpdateTime means the station has not yet received that register,
                // so the tag gets no value.
                if (connected && reg != null && reg.LastUpdateTime != default)
                {
                    tag.UpdateValue(tag.Address.Register.StartsWith("遥测") ? reg.Float : reg.Double, (ushort)DataQuality.Good);
                }
                else
                {
                    tag.UpdateQuality((ushort)(connected ? DataQuality.Bad : DataQuality.NotConnected));
                }
            }
            // Returns false only in the UnConnect state; any other state counts as alive.
            return _station.ConnectState != ConnectStates.UnConnect;
        }
    }
}
