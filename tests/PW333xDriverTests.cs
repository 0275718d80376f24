/*
 * Runs a loopback TCP server that imitates the power meters' command port, points a PW3335Device
 * and a PW3337Device at it, and checks that each device's polling parses the answers into its
 * tags. The fake server records every query line and answers each requested item from the readings
 * table, so the test can also check the combined query the single-input device sends. Both devices
 * are started before the wait and stopped with the listener in the finally block, so no polling
 * outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.PW3335;
using ZALVIRIO.SCADA.IO.PW3337;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class PW333xDriverTests
    {
        [Fact]
        public void PowerMetersAnswerMeasureQueriesIntoTheTagsTheirRegistersName()
        {
            // The meters' command port: each ":MEASure? A,B" line is answered "A value;B value".
            var readings = new Dictionary<string, string> { { "U", "+100.02E+0" }, { "P", "+1.2345E+3" }, { "TIME", "00001,02,03" }, { "U2", "+230.50E+0" }, { "U123", "+398.70E+0" } };
            var queries = new List<string>();
            // Port 0 lets the operating system choose a free port; Channel() reads it back from
            // LocalEndpoint so both devices dial this listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    // Each accepted connection gets its own loop, so the two devices can be
                    // answered at the same time.
                    _ = Task.Run(() =>
                    {
                        using var reader = new StreamReader(client.GetStream());
                        using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                        for (string line; (line = reader.ReadLine()) != null;)
                        {
                            // Connection loops run on pool threads while the final assertion reads
                            // the list, so both sides lock it.
                            lock (queries) queries.Add(line);
                            // Only the query splits on commas; items are rejoined with ';' so a
                            // value such as the TIME reading can hold commas, e.g. ":MEASure? U,P"
                            // answers "U +100.02E+0;P +1.2345E+3".
                            var items = line.Substring(":MEASure? ".Length).Split(',');
                            writer.WriteLine(string.Join(";", items.Select(i => i + " " + readings[i])));
                        }
                    });
                }
            });
            // Each device gets its own NetChannel instance, both aimed at the same listener port.
            NetChannel Channel() => new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } };
            var single = new PW3335Device { Name = "PW1", FaultConfig = new FaultConfig { RetryInterval = 1 } };
            single.Channels.Add(Channel());
            var volt = Tag<FloatIOTag>("U", "Voltag(V)", DataType.Float);
            var power = Tag<DoubleIOTag>("P", "Power(W)", DataType.Double);
            var time = Tag<StringIOTag>("T", "TIME", DataType.String);
            // No reading exists for this register's name, so this tag is expected to end with Bad
            // quality rather than a value.
            var unknown = Tag<FloatIOTag>("X", "Ohm(R)", DataType.Float);
            foreach (var tag in new IIOTag[] { volt, power, time, unknown }) single.IoTags.Add(tag);
            var three = new PW3337Device { Name = "PW2", FaultConfig = new FaultConfig { RetryInterval = 1 } };
            three.Channels.Add(Channel());
            var u2 = Tag<FloatIOTag>("U2", "Voltag2(V)", DataType.Float);
            // The final assertions expect this tag to take the U123 reading, 398.70.
            var sum = Tag<FloatIOTag>("Usum", "Usum", DataType.Float);
            three.IoTags.Add(u2);
            three.IoTags.Add(sum);
            single.Start();
            three.Start();
            try
            {
                // The unknown tag is left out of the wait because it is expected never to get a
                // value.
                Assert.True(WaitFor(() => new IIOTag[] { volt, power, time, u2, sum }.All(t => t.Value != null)));
                Assert.Equal(100.02f, volt.Value);
                // "+1.2345E+3" parses to 1234.5, stored as a double; the voltage "+100.02E+0"
                // becomes the float 100.02f.
                Assert.Equal(1234.5, power.Value);
                Assert.Equal("00001,02,03", time.Value);
                Assert.Equal((230.5f, 398.7f), ((float)u2.Value, (float)sum.Value));
                Assert.Equal((ushort)DataQuality.Bad, unknown.QualityStamp);
                // Shows that the single-input device bundles its three known registers into one
                // query, in the order of its tags.
                lock (queries) Assert.Contains(":MEASure? U,P,TIME", queries);
            }
            finally
            {
                single.Stop();
                three.Stop();
                listener.Stop();
            }
        }
    }
}
