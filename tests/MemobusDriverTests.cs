/*
 * Tests the Memobus device against an inline loopback PLC that keeps MW words in an array and
 * decodes each binary request. The PLC logs the function code, CPU byte, address and count of
 * every request. It answers word reads, bit reads and word writes, and refuses any other function
 * with an exception reply, which turns the IW tag Bad. The test waits for the read values, checks
 * the logged requests for block size and addressing, then writes one word and checks the array.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.Memobus;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class MemobusDriverTests
    {
        [Fact]
        public void AYaskawaPlcIsReadAndWrittenOverExtendedMemobus()
        {
            // The PLC: MW words, MB bits inside them (MBnnnnnb is bit b of MWnnnnn); IW is refused.
            var mw = new ushort[1000];
            mw[10] = unchecked((ushort)-5);
            mw[12] = 0x0000;                       // 12.5f, low word first
            mw[13] = 0x4148;
            // Bit 10 of MW100 is set, which MB00100A names with its hex bit digit A.
            mw[100] = 1 << 10;
            var requests = new ConcurrentQueue<(int Sfc, int Cpu, int Address, int Count)>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _ = Task.Factory.StartNew(() =>
            {
                try
                {
                    using var client = listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    var head = new byte[12];
                    while (true)
                    {
                        stream.ReadExactly(head);
                        // Header bytes 6 and 7 give the whole message length, little-endian; the
                        // body is what follows the 12-byte header.
                        var body = new byte[(head[6] | head[7] << 8) - 12];
                        stream.ReadExactly(body);
                        // In the body, byte 3 is the function code and byte 4 the CPU byte; bytes
                        // 6 to 9 hold the start address and count, both little-endian.
                        int sfc = body[3], address = body[6] | body[7] << 8, count = body[8] | body[9] << 8;
                        requests.Enqueue((sfc, body[4], address, count));
                        var reply = new System.Collections.Generic.List<byte> { 0x20, (byte)sfc, body[4], 0 };
                        switch (sfc)
                        {
                            case 0x09:
                                reply.AddRange(new[] { (byte)count, (byte)(count >> 8) });
                                // Word read: the count, then each word low byte first, so MW12 and
                                // MW13 of the float go out as 00 00 48 41.
                                reply.AddRange(Enumerable.Range(address, count).SelectMany(i => new[] { (byte)mw[i], (byte)(mw[i] >> 8) }));
                                break;
                            case 0x01:
                                reply.AddRange(new[] { (byte)count, (byte)(count >> 8) });
                                // Bit read: coil n is bit n % 16 of word n / 16, packed eight to a
                                // byte from bit 0; coil 1610 is bit 10 of MW100, so the single
                                // byte is 0x01.
                                reply.AddRange(Enumerable.Range(0, (count + 7) / 8).Select(b => (byte)Enumerable.Range(0, 8)
                                    .Where(i => b * 8 + i < count && (mw[(address + b * 8 + i) / 16] >> (address + b * 8 + i) % 16 & 1) == 1).Sum(i => 1 << i)));
                                break;
                            case 0x0B:
                                // Word write: the values start at body byte 10, low byte first;
                                // the reply echoes the address and count.
                                for (int i = 0; i < count; i++)
                                    mw[address + i] = (ushort)(body[10 + 2 * i] | body[11 + 2 * i] << 8);
                                reply.AddRange(body.Skip(6).Take(4));
                                break;
                            default:
                                // Any other function gets the high bit set on its code, plus error
                                // code 1.
                                reply[1] |= 0x80;
                                reply.Add(0x01);
                                break;
                        }
                        // 14 is the 12-byte header plus the 2-byte length that precedes the reply
                        // data.
                        var total = 14 + reply.Count;
                        // Byte 1 of the request header is echoed back unchanged.
                        stream.Write(new byte[] { 0x19, head[1], 0, 0, 0, 0, (byte)total, (byte)(total >> 8), 0, 0, 0, 0, (byte)reply.Count, (byte)(reply.Count >> 8) }.Concat(reply).ToArray());
                    }
                }
                catch (Exception) { }
            }, TaskCreationOptions.LongRunning);
            var device = new MemobusDevice { Name = "Mp1" };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            var word = Tag<Int16IOTag>("W", "MW00010");
            var real = Tag<FloatIOTag>("F", "MW00012", DataType.Float);
            var bit = Tag<BoolIOTag>("B", "MB00100A", DataType.Bool);
            var input = Tag<Int16IOTag>("I", "IW0010");
            foreach (var tag in new IIOTag[] { word, real, bit, input })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)-5) && Equals(real.Value, 12.5f) && Equals(bit.Value, true)));
                // The refused IW read marks only that tag Bad; the channel stays Normal.
                Assert.True(WaitFor(() => input.QualityStamp == (ushort)DataQuality.Bad));
                Assert.Equal(ChannelStatus.Normal, device.ChannelStatus);
                // Neighbouring words come in one request, addressed to CPU 1; the bit by its coil number.
                Assert.Contains((0x09, 0x10, 10, 4), requests);
                // Coil number 100 * 16 + 10 = 1610, count 1.
                Assert.Contains((0x01, 0x10, 100 * 16 + 10, 1), requests);

                word.Value = 300;
                Assert.True(WaitFor(() => word.WriteValueStatus == WriteValueStatus.Success && Equals(word.Value, (short)300)));
                Assert.Equal(300, mw[10]);
                Assert.Contains((0x0B, 0x10, 10, 1), requests);
            }
            finally
            {
                device.Stop();
                listener.Stop();
            }
        }
    }
}
