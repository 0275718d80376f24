/*
 * Runs the MEWTOCOL device against a loopback peer that keeps DT words and R contacts in
 * dictionaries. The peer answers each CR-terminated frame with a BCC-sealed reply and logs every
 * command it accepts. The first test presets the peer's memory and waits for the tags to show it,
 * then writes two tags and checks both the stored word and the exact command text. The second test
 * checks that an error reply for one address marks only that tag Bad. Each test stops the device
 * in finally and disposes the peer, which stops its listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.MEWTOCOL;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class MEWTOCOLDriverTests
    {
        /// <summary>
        /// XOR of every character, as two upper-case hex digits: for "AB", 0x41 ^ 0x42 = 0x03 gives
        /// "03". The peer uses it both to check requests and to seal its replies.
        /// </summary>
        private static string Bcc(string frame) => frame.Aggregate(0, (bcc, c) => bcc ^ c).ToString("X2");

        /// <summary>
        /// A PLC at station 01 on loopback: answers RDD/WDD on its DT words and RCS/WCS on its R
        /// contacts, "!40" to a frame whose BCC is wrong and "!61" to DT words from 10000 up.
        /// </summary>
        private sealed class MewtocolPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Port reads it back once Start has run, and
            /// the tests hand it to the channel.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly ConcurrentDictionary<int, ushort> Dt = new ConcurrentDictionary<int, ushort>();
            public readonly ConcurrentDictionary<string, bool> R = new ConcurrentDictionary<string, bool>();
            public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public MewtocolPeer()
            {
                _listener.Start();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Only one connection is accepted; once the client closes, ReadByte
                        // returns -1, and a failed accept or read lands in the empty catch, so the
                        // task ends either way.
                        using var client = _listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        var frame = new StringBuilder();
                        for (int b; (b = stream.ReadByte()) >= 0;)
                        {
                            if (b != '\r')
                            {
                                frame.Append((char)b);
                                continue;
                            }
                            // A frame is complete at CR, which is not kept; the reply gets the
                            // station header, its own BCC and a closing CR.
                            var reply = "%01" + Answer(frame.ToString());
                            frame.Clear();
                            stream.Write(Encoding.ASCII.GetBytes(reply + Bcc(reply) + "\r"));
                        }
                    }
                    catch (Exception) { }
                }, TaskCreationOptions.LongRunning);
            }

            private string Answer(string frame)
            {
                // The last two characters are the sender's BCC; everything before them, header
                // included, is what that BCC covers.
                var body = frame.Substring(0, frame.Length - 2);
                if (!body.StartsWith("%01#") || Bcc(body) != frame.Substring(frame.Length - 2))
                    return "!40";
                // Commands are logged without the "%01#" header, so the tests match on strings
                // such as "RDD0010000103".
                var command = body.Substring(4);
                Log.Enqueue(command);
                switch (command.Substring(0, 3))
                {
                    case "RCS":
                        // In "RCSR010F" the contact name starts at index 4, so the key is "010F";
                        // a contact never written reads as "0".
                        return "$RC" + (R.TryGetValue(command.Substring(4), out var on) && on ? "1" : "0");
                    case "WCS":
                        // In a write such as "WCSR010F0", the contact is the four characters from
                        // index 4 and the new state is the character at index 8.
                        R[command.Substring(4, 4)] = command[8] == '1';
                        return "$WC";
                    case "RDD":
                    case "WDD":
                        // Start and end words are five digits each: "RDD0010000103" covers DT100
                        // to DT103 inclusive, a four-word block.
                        int start = int.Parse(command.Substring(3, 5)), end = int.Parse(command.Substring(8, 5));
                        if (end >= 10000)
                            return "!61";
                        var data = new StringBuilder();
                        for (int i = start; i <= end; i++)
                        {
                            if (command[0] == 'W')
                                Dt[i] = Convert.ToUInt16(command.Substring(13 + (i - start) * 4 + 2, 2) + command.Substring(13 + (i - start) * 4, 2), 16);
                            else
                                data.Append((Dt.GetValueOrDefault(i) & 0xFF).ToString("X2") + (Dt.GetValueOrDefault(i) >> 8).ToString("X2"));
                        }
                        return (command[0] == 'W' ? "$WD" : "$RD") + data;
                    default:
                        return "!42";
                }
            }

            public void Dispose() => _listener.Stop();
        }

        [Fact]
        public void AMewtocolPlcsDtWordsAndRContactsAreReadInOneBlockAndWrittenBack()
        {
            using var peer = new MewtocolPeer();
            // -1234 is stored as its 16-bit two's-complement pattern; the Int16 tag must turn it
            // back into -1234.
            peer.Dt[100] = unchecked((ushort)-1234);
            peer.Dt[102] = 0x0000;                  // 12.5f: low word first
            peer.Dt[103] = 0x4148;
            // Tag address R10F is held by the peer under the four-digit contact "010F".
            peer.R["010F"] = true;
            var device = new MEWTOCOLDevice { Name = "Plc1" };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var word = Tag<Int16IOTag>("W", "DT100");
            var real = Tag<FloatIOTag>("F", "DT102", DataType.Float);
            var bit = Tag<BoolIOTag>("B", "R10F", DataType.Bool);
            foreach (var tag in new IIOTag[] { word, real, bit })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)-1234) && Equals(real.Value, 12.5f) && Equals(bit.Value, true)));
                // DT100 through DT103 come in one RDD block, which also takes in the unused DT101
                // between the word and the float.
                Assert.Contains("RDD0010000103", peer.Log);

                word.Value = 300;
                bit.Value = false;
                Assert.True(WaitFor(() => Equals(word.Value, (short)300) && Equals(bit.Value, false)));
                Assert.Equal(300, peer.Dt[100]);
                // 300 is 0x012C, sent low byte first as "2C01" in a one-word block from DT100 to
                // DT100.
                Assert.Contains("WDD00100001002C01", peer.Log);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void AnErrorReplyMakesOnlyItsTagBad()
        {
            using var peer = new MewtocolPeer();
            peer.Dt[5] = 7;
            var device = new MEWTOCOLDevice { Name = "Plc1" };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var good = Tag<Int16IOTag>("W", "DT5");
            var bad = Tag<Int16IOTag>("X", "DT20000");
            device.IoTags.Add(good);
            device.IoTags.Add(bad);
            // The tag starts Good with a value, so a Bad quality can only come from the driver
            // handling the peer's reply.
            bad.UpdateValue(1, (ushort)DataQuality.Good);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(good.Value, (short)7) && bad.QualityStamp == (ushort)DataQuality.Bad));
                // DT20000 is read in a block of its own; its end word is past 9999, so the peer
                // answers "!61".
                Assert.Contains("RDD2000020000", peer.Log);
                Assert.Equal((ushort)DataQuality.Good, good.QualityStamp);
                // The error reply stays a per-tag failure: the channel status remains Normal and
                // DT5 keeps Good quality.
                Assert.Equal(ChannelStatus.Normal, device.ChannelStatus);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
