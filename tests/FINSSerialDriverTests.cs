/*
 * HostLinkPeer acts as Host Link unit 00 over TCP. It gathers characters up to '\r', checks the
 * frame's header, terminator and FCS, decodes the embedded FINS command and answers from Memory.
 * The tests point FINSSerialDevice at it to check word and bit reads and a word write. They also
 * check that a refused area or a corrupted reply makes only that tag Bad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.FINSSerial;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class FINSSerialDriverTests
    {
        /// <summary>
        /// The FCS is the XOR of every character, shown as two uppercase hex digits. For example,
        /// "AB" gives 0x41 ^ 0x42 = 0x03, shown as "03".
        /// </summary>
        private static string Fcs(string text) => text.Aggregate(0, (x, c) => x ^ c).ToString("X2");

        /// <summary>
        /// A Host Link unit 00 on a TCP transparent link: answers FINS 0101/0102 on its word memory
        /// (keyed by the word area code) only for frames whose FCS is right; the W area, which it lacks, answers end code
        /// 1101 and the H area a reply with a wrong FCS.
        /// </summary>
        private sealed class HostLinkPeer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The tests reach these as DM/D (0x82), CIO (0xB0) and H (0xB2), with 200 words each.
            /// W has no entry.
            /// </summary>
            public readonly Dictionary<int, ushort[]> Memory = new Dictionary<int, ushort[]> { [0x82] = new ushort[200], [0xB0] = new ushort[200], [0xB2] = new ushort[200] };

            public HostLinkPeer()
            {
                _listener.Start();
                // Only one client is accepted, and frames are served until it disconnects.
                Task.Factory.StartNew(Serve, TaskCreationOptions.LongRunning);
            }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            private void Serve()
            {
                try
                {
                    using var client = _listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    var request = new StringBuilder();
                    for (int b; (b = stream.ReadByte()) >= 0;)
                    {
                        request.Append((char)b);
                        if (b != '\r')
                            continue;
                        var text = request.ToString();
                        request.Clear();
                        // The header is 14 characters. A frame ends with two FCS digits and "*\r",
                        // and its FCS covers everything before them. Frames that fail any check
                        // get no reply at all.
                        if (!text.StartsWith("@00FA000000000") || !text.EndsWith("*\r") || Fcs(text[..^4]) != text[^4..^2])
                            continue;
                        // text[14..^4] is the FINS text: command (4), area (2), word (4), bit (2),
                        // count (4) and then any write data.
                        var reply = Answer(text[14..^4]);
                        reply += Fcs(reply) + "*\r";
                        // text[18..20] is the area code. 0x32 | 0x80 = 0xB2, so bit or word access
                        // to that area both get the FCS replaced with ZZ.
                        if (text[18..20] == "32" || text[18..20] == "B2")
                            reply = reply[..^4] + "ZZ*\r";
                        stream.Write(Encoding.ASCII.GetBytes(reply));
                    }
                }
                catch (Exception) { }
            }

            private string Answer(string fins)
            {
                int Hex(int at, int length) => Convert.ToInt32(fins.Substring(at, length), 16);
                int area = Hex(4, 2), word = Hex(6, 4), bit = Hex(10, 2), count = Hex(12, 4);
                // The reply header differs from the request header and echoes the command code.
                var head = "@00FA0040000000" + fins[..4];
                // OR-ing in 0x80 maps a bit area onto its word area, so 0x30 uses the 0xB0 words.
                // An area without words answers end code 1101.
                if (!Memory.TryGetValue(area | 0x80, out var words))
                    return head + "1101";
                // Bit access reads or writes single bits of one word, using two hex digits per
                // bit. Word access uses four hex digits per word.
                var bitAccess = (area & 0x80) == 0;
                var data = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    // + binds tighter than >>, which binds tighter than &, so this is (word >>
                    // (bit + i)) & 1. For CIO10.05 that is (32 >> 5) & 1 = 1.
                    if (fins[..4] == "0101")
                        data.Append(bitAccess ? (words[word] >> bit + i & 1).ToString("X2") : words[word + i].ToString("X4"));
                    else if (bitAccess)
                        words[word] = (ushort)(Hex(16 + 2 * i, 2) == 1 ? words[word] | 1 << bit + i : words[word] & ~(1 << bit + i));
                    else
                        words[word + i] = (ushort)Hex(16 + 4 * i, 4);
                }
                // End code 0000 means success. Serve appends the FCS and terminator.
                return head + "0000" + data;
            }

            public void Dispose() => _listener.Stop();
        }

        [Fact]
        public void AnOmronPlcIsReadAndWrittenOverHostLinkFins()
        {
            using var peer = new HostLinkPeer();
            peer.Memory[0x82][100] = 1234;
            // 1 << 5 sets bit 05 of CIO word 10.
            peer.Memory[0xB0][10] = 1 << 5;
            var device = new FINSSerialDevice { Name = "Plc1" };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var word = Tag<Int16IOTag>("D100", "DM100");
            var bit = Tag<BoolIOTag>("Run", "CIO10.05", DataType.Bool);
            var setpoint = Tag<Int16IOTag>("Sp", "D101");
            foreach (var tag in new IIOTag[] { word, bit, setpoint })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)1234) && Equals(bit.Value, true) && setpoint.QualityStamp == (ushort)DataQuality.Good));

                setpoint.Value = 300;
                Assert.True(WaitFor(() => Equals(setpoint.Value, (short)300) && setpoint.WriteValueStatus == WriteValueStatus.Success));
                // The write lands in the D words at index 101.
                Assert.Equal(300, peer.Memory[0x82][101]);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void AnErrorEndCodeOrAWrongFcsGivesBadQualityAndTheOtherTagsStayGood()
        {
            using var peer = new HostLinkPeer();
            peer.Memory[0x82][0] = 7;
            var device = new FINSSerialDevice { Name = "Plc1" };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var good = Tag<Int16IOTag>("D0", "D0");
            var refused = Tag<Int16IOTag>("W0", "W0");
            var corrupt = Tag<Int16IOTag>("H0", "H0");
            // The failing tags come first, so the test also shows that their errors do not stop D0
            // from being read afterwards.
            foreach (var tag in new IIOTag[] { refused, corrupt, good })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(good.Value, (short)7) && good.QualityStamp == (ushort)DataQuality.Good));
                Assert.Equal((ushort)DataQuality.Bad, refused.QualityStamp);
                Assert.Equal((ushort)DataQuality.Bad, corrupt.QualityStamp);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
