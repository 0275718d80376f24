/*
 * Drives DVPDevice against loopback peers. The first test uses a Modbus peer whose registers are
 * preset at the addresses the PLC operands map to, then checks reads, writes and the requests
 * logged by the peer. The second test uses a raw TCP peer that answers one exact RTU or ASCII
 * frame for a read of D0. Tags are polled through WaitFor, and each device is stopped in finally.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.DVP;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class DVPDriverTests
    {
        [Fact]
        public void ADvpPlcIsReadAndWrittenThroughItsModbusAddressMap()
        {
            using var peer = new ModbusPeer();
            // The map as used here: D starts at 0x1000, M at 0x0800, X at 0x0400 with octal
            // numbering (X17 = 15), D4096 at 0x9000, and M1600 at offset 64 of the block at
            // 0xB000, so that block begins at M1536.
            peer.Regs[0x1000 + 100] = -7;      // D100
            peer.Regs[0x1000 + 201] = 0x4148;  // D200~D201: 12.5f, low word first
            peer.Regs[0x0800 + 10] = 1;        // M10
            peer.Regs[0x0400 + 15] = 1;        // X17, octal
            // The Int32 at D4095 takes its low word from D4095 (1) and its high word from D4096
            // (2): 2 << 16 | 1 = 0x20001.
            peer.Regs[0x1000 + 4095] = 1;      // D4095~D4096: 0x20001, D4096 the first of the second block
            peer.Regs[0x9000] = 2;
            peer.Regs[0xB000 + 64] = 1;        // M1600, in the second block of M
            var device = new DVPDevice { Name = "Plc1", ProtocolConfig = new DVPConfig { DeviceNo = 3 } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var word = Tag<Int16IOTag>("W", "D100", DataType.Int16);
            var real = Tag<FloatIOTag>("F", "D200", DataType.Float);
            var relay = Tag<BoolIOTag>("M", "M10", DataType.Bool);
            var input = Tag<BoolIOTag>("X", "X17", DataType.Bool);
            var across = Tag<Int32IOTag>("L", "D4095", DataType.Int32);
            var high = Tag<BoolIOTag>("H", "M1600", DataType.Bool);
            foreach (var tag in new IIOTag[] { word, real, relay, input, across, high })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)-7) && Equals(real.Value, 12.5f) && Equals(relay.Value, true) && Equals(input.Value, true)
                    && Equals(across.Value, 0x20001) && Equals(high.Value, true)));
                Assert.Equal((ushort)DataQuality.Good, word.QualityStamp);
                // Inputs are read with function 02; D100 and D200 lie further apart than one packet (60) reaches.
                Assert.Contains((2, 0x040F, 1), peer.Log);
                // 0x1064 is 0x1000 + 100, so D100 is read with function 03 in a request of its
                // own.
                Assert.Contains((3, 0x1064, 1), peer.Log);

                word.Value = 300;
                relay.Value = false;
                real.Value = 30.5f;
                Assert.True(WaitFor(() => Equals(word.Value, (short)300) && Equals(relay.Value, false) && Equals(real.Value, 30.5f)));
                // 0x1064 is D100, 0x080A is M10, and 0x10C8 and 0x10C9 are D200 and D201. The
                // float 30.5f is 0x41F40000, so with the low word first D200 holds 0 and D201
                // holds 0x41F4.
                Assert.Equal(new[] { 300, 0, 0, 0x41F4 }, new[] { peer.Regs[0x1064], peer.Regs[0x080A], peer.Regs[0x10C8], peer.Regs[0x10C9] });
                // The relay write to M10 goes out with function 05.
                Assert.Contains((5, 0x080A, 1), peer.Log);
                Assert.Equal(WriteValueStatus.Success, real.WriteValueStatus);
            }
            finally
            {
                device.Stop();
            }
        }

        [Theory]
        [InlineData(CommunicationModel.RTU, "01031000000180CA", "010302002A399B")]
        [InlineData(CommunicationModel.ASCII, ":010310000001EB\r\n", ":010302002AD0\r\n")]
        public void OverRtuOrAsciiTheReadOfD0CarriesItsCheck(CommunicationModel model, string request, string reply)
        {
            // RTU frames are given as hex bytes, ASCII frames as their literal characters.
            byte[] Bytes(string frame) => model == CommunicationModel.RTU ? Convert.FromHexString(frame) : Encoding.ASCII.GetBytes(frame);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The peer reads exactly one request's length at a time and answers only an exact
            // match. When the connection closes, the read throws and the task ends.
            _ = Task.Factory.StartNew(() =>
            {
                try
                {
                    using var client = listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    var received = new byte[Bytes(request).Length];
                    while (true)
                    {
                        stream.ReadExactly(received);
                        if (received.SequenceEqual(Bytes(request)))
                            stream.Write(Bytes(reply));
                    }
                }
                catch (Exception) { }
            }, TaskCreationOptions.LongRunning);
            // No device number is set, so the frames address unit 1: read function 03 at 0x1000
            // (D0), count 1. The reply carries 0x002A = 42. In ASCII mode the LRC of
            // 01+03+10+00+00+01 = 0x15 is 0xEB, and that of the reply 01+03+02+00+2A = 0x30 is
            // 0xD0.
            var device = new DVPDevice { Name = "Plc1", ProtocolConfig = new DVPConfig { CommunicationModel = model } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            var word = Tag<Int16IOTag>("W", "D0", DataType.Int16);
            device.IoTags.Add(word);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)42) && word.QualityStamp == (ushort)DataQuality.Good));
            }
            finally
            {
                device.Stop();
                listener.Stop();
            }
        }
    }
}
