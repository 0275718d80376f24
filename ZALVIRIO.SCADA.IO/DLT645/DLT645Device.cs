/*
 * Reads a DL/T 645 energy meter through the SCADA.Drive.DL.DLT645 driver, which polls the meter on
 * its own thread. Connect builds the driver from the channel's IComm link and the configured meter
 * address. It then starts listening on the distinct register names of the device's tags at
 * PollRate. ReadTags copies the driver's latest values into the tags, and Disconnect disposes the
 * driver.
 */
using System.Collections.Generic;
using System.Linq;
using SCADA.Comm;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.DLT645
{
    /// <summary>
    /// DL/T645-2007 电表：协议由 SCADA.Drive.DL.DLT645 完成。变量寄存器为点名（如"A相电压"），
    /// 通道为串口或网络（透传）；电表只读
    /// </summary>
    public class DLT645Device : BaseDevice
    {
        private global::SCADA.Drive.DL.DLT645 _meter;

        public DLT645Device()
        {
            ProtocolConfig = new DLT645Config();
        }

        /// <summary>
        /// 可读的点名
        /// </summary>
        public List<string> GetRegisters()
        {
            // A driver with no link is built only to list its point names.
            return new global::SCADA.Drive.DL.DLT645(null).PointNames;
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new SerialChannel
            {
                Name = "Channel1",
                LocalConfig = new SerialConfig { ComPort = "COM1", BaudRate = 2400, Parity = System.IO.Ports.Parity.Even }
            };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var comm = ChannelLink.Comm(channel);
            if (comm == null)
            {
                return false;
            }
            // Tags without a register are left out, and a register shared by several tags is
            // polled once.
            var names = IoTags.Select(t => t.Address?.Register).Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();
            // A missing configuration gives an empty meter address.
            _meter = new global::SCADA.Drive.DL.DLT645(comm, (ProtocolConfig as DLT645Config)?.MeterAddress ?? "");
            _meter.BeginListen(names, PollRate);
            return true;
        }

        protected override void Disconnect()
        {
            _meter?.Dispose();
            _meter = null;
        }

        /// <summary>
        /// 电表的扫描线程读到的值；未连上时变量为 NotConnected，电表报断开时重连
        /// </summary>
        protected override bool ReadTags()
        {
            // The state is read once, so every tag in this pass sees the same connection state.
            var connected = _meter.ConnectState == ConnectStates.Connected;
            foreach (var tag in IoTags)
            {
                var reg = tag.Address?.Register == null ? null : _meter[tag.Address.Register];
                // A register that has never been updated still has a default LastUpdateTime, so
                // its tag stays Bad until the first reply instead of showing 0.
                if (connected && reg != null && reg.LastUpdateTime != default)
                {
                    tag.UpdateValue(reg.Double, (ushort)DataQuality.Good);
                }
                else
                {
                    tag.UpdateQuality((ushort)(connected ? DataQuality.Bad : DataQuality.NotConnected));
                }
            }
            // Only the UnConnect state returns false. Any other state that is not Connected keeps
            // the device running with its tags marked NotConnected.
            return _meter.ConnectState != ConnectStates.UnConnect;
        }
    }
}
