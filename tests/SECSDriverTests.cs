/*
 * Tests a SECS device against a fake HSMS equipment that a background task runs on a loopback
 * TcpListener. The task answers select.req, S1F13, S1F11 and S1F3 from a fixed SVID table. Before
 * its S1F4 it sends its own linktest.req. Every message it reads is logged to the shared received
 * list. The test then checks tag values and qualities, the learned status-variable names and the
 * order of the first messages.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.SECS;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class SECSDriverTests
    {
        /// <summary>
        /// Builds a U4 item: format byte 0xB1, a one-byte length of 4, then the value's bytes
        /// reversed from BitConverter's order, which gives big-endian on a little-endian host;
        /// U4(1001) gives B1 04 00 00 03 E9.
        /// </summary>
        private static byte[] U4(uint value) => new byte[] { 0xB1, 4 }.Concat(BitConverter.GetBytes(value).Reverse()).ToArray();

        /// <summary>
        /// ASCII item with a single length byte, so the text must stay under 256 bytes; A("PPX")
        /// gives 41 03 50 50 58.
        /// </summary>
        private static byte[] A(string text) => new byte[] { 0x41, (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        /// <summary>
        /// List item whose length byte is the item count, not the byte count, followed by the
        /// items' bytes joined in order; L() gives 01 00.
        /// </summary>
        private static byte[] L(params byte[][] items) => new byte[] { 0x01, (byte)items.Length }.Concat(items.SelectMany(i => i)).ToArray();

        [Fact]
        public void EquipmentStatusVariablesReachTheTagsByIdOrName()
        {
            // The equipment (passive HSMS): select, S1F13, its namelist S1F12 and S1F4 for the SVIDs asked.
            var values = new Dictionary<uint, byte[]>
            {
                { 1001, new byte[] { 0x91, 4 }.Concat(BitConverter.GetBytes(23.5f).Reverse()).ToArray() },
                { 1002, A("PPX") },
                { 1003, new byte[] { 0xB1, 0 } }
            };
            // Written by the equipment task and read by the test thread, so both sides lock it;
            // each entry holds header bytes 0-1 as the session, byte 5 as SType, byte 2 as stream
            // and byte 3 as function.
            var received = new List<(int Session, int SType, int Stream, int Function)>();
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint when the
            // channel is configured.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _ = Task.Run(async () =>
            {
                // Serves exactly one connection; once the device disconnects, ReadExactly throws
                // and the discarded task ends.
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                void Send(byte[] header, int sType, int function, byte[] body)
                {
                    // The 4-byte big-endian length counts the 10-byte header plus the body, so a
                    // 3-byte body gives length 13 in a 17-byte buffer.
                    var reply = new byte[14 + body.Length];
                    BinaryPrimitives.WriteInt32BigEndian(reply, 10 + body.Length);
                    // Copying the request header echoes its session id and system bytes, so the
                    // device can match the reply to its request.
                    header.CopyTo(reply, 4);
                    // Clears the top bit of the stream byte (the W-bit), so a request sent as
                    // stream 0x81 is answered as stream 1.
                    reply[6] &= 0x7F;
                    reply[7] = (byte)function;
                    reply[9] = (byte)sType;
                    body.CopyTo(reply, 14);
                    stream.Write(reply);
                }
                byte[] Receive()
                {
                    var length = new byte[4];
                    stream.ReadExactly(length);
                    // The length prefix excludes itself, so the buffer holds exactly one header
                    // plus body.
                    var message = new byte[BinaryPrimitives.ReadInt32BigEndian(length)];
                    stream.ReadExactly(message);
                    lock (received) received.Add((message[0] << 8 | message[1], message[5], message[2], message[3]));
                    return message;
                }
                while (true)
                {
                    var message = Receive();
                    var header = message.Take(10).ToArray();
                    if (message[5] == 1)
                    {
                        // SType 1 is select.req; the reply is SType 2 with byte 7 set to 0.
                        Send(header, 2, 0, new byte[0]);
                    }
                    else if (message[3] == 13)
                    {
                        // S1F14 body: a one-byte binary item 0 (0x21 01 00) followed by an empty
                        // list.
                        Send(header, 0, 14, L(new byte[] { 0x21, 1, 0 }, L()));
                    }
                    else if (message[3] == 11)
                    {
                        // Names every SVID "SV" plus its id, so 1002 becomes SV1002; the Recipe
                        // tag and the name check below rely on this.
                        Send(header, 0, 12, L(values.Keys.Select(id => L(U4(id), A("SV" + id), A(""))).ToArray()));
                    }
                    else if (message[3] == 3)
                    {
                        // The equipment checks the link before it answers: its linktest.req needs a linktest.rsp.
                        Send(new byte[] { 0xFF, 0xFF, 0, 0, 0, 5, 0, 0, 0, 99 }, 5, 0, new byte[0]);
                        // Receive also logs this linktest.rsp, but it comes after the three data
                        // messages checked later.
                        Assert.Equal(6, Receive()[5]);
                        // The S1F3 body is a list header at bytes 10-11 (count at 11) followed by
                        // 6-byte U4 items, so item i's value starts at 14 + i*6; two ids are read
                        // at 14 and 20. An SVID missing from values throws at the lookup below and
                        // ends the loop.
                        var ids = Enumerable.Range(0, message[11]).Select(i => BinaryPrimitives.ReadUInt32BigEndian(message.AsSpan(14 + i * 6))).ToArray();
                        Send(header, 0, 4, L(ids.Select(id => values[id]).ToArray()));
                    }
                }
            });
            // DeviceNo 7 appears as the session id of the data messages checked at the end.
            var device = new SECSDevice { Name = "Equipment", FaultConfig = new FaultConfig { RetryInterval = 1 }, ProtocolConfig = new SECSConfig { DeviceNo = 7 } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            var temperature = Tag<FloatIOTag>("Temperature", "1001", DataType.Float);
            var recipe = Tag<StringIOTag>("Recipe", "SV1002", DataType.String);
            // SVID 1003 is a U4 item with length 0, so it carries no value.
            var empty = Tag<Int32IOTag>("Empty", "1003", DataType.Int32);
            // 4711 is absent from the namelist and from values.
            var unknown = Tag<Int32IOTag>("Unknown", "4711", DataType.Int32);
            foreach (var tag in new IIOTag[] { temperature, recipe, empty, unknown }) device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => temperature.QualityStamp == (ushort)DataQuality.Good && recipe.QualityStamp == (ushort)DataQuality.Good));
                Assert.Equal(23.5f, temperature.Value);
                Assert.Equal("PPX", recipe.Value);
                Assert.Equal((ushort)DataQuality.Bad, empty.QualityStamp);
                Assert.Equal((ushort)DataQuality.Bad, unknown.QualityStamp);
                Assert.Contains("SV1002", device.GetStatusVariableName());
                lock (received)
                {
                    Assert.Equal((0xFFFF, 1), (received[0].Session, received[0].SType));
                    // Stream 0x81 is stream 1 with the W-bit set, so the device asks for replies
                    // to S1F13, S1F11 and S1F3, in that order.
                    Assert.Equal(new[] { (7, 0, 0x81, 13), (7, 0, 0x81, 11), (7, 0, 0x81, 3) }, received.Skip(1).Take(3));
                }
            }
            finally
            {
                // The device stops before the listener, so the equipment task ends on a read
                // failure rather than waiting on an open socket.
                device.Stop();
                listener.Stop();
            }
        }
    }
}
