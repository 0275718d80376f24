/*
 * Simulates a moulding machine on a temporary share folder. The Machine task polls for
 * SESS0000.REQ. When no SESS0000.RSP exists yet, it hands the job file to the test, writes
 * REPORT0000.DAT and publishes the response the test supplies. Device builds a device on that
 * folder with a one-unit cycle and retry interval. The finally blocks stop the devices, cancel the
 * machine, wait for it to end and only then delete the folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.EUROMAP63;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class EUROMAP63DriverTests
    {
        /// <summary>
        /// The machine on the share folder: each session request is answered with the report and then
        /// the session response the test gives; the last job file is kept.
        /// </summary>
        private static Task Machine(string folder, Func<string> response, Action<string> job, CancellationToken token) => Task.Run(() =>
        {
            var request = Path.Combine(folder, "SESS0000.REQ");
            var answer = Path.Combine(folder, "SESS0000.RSP");
            while (!token.IsCancellationRequested)
            {
                // A request is answered only while no response exists, so each session gets one
                // answer until the response file is removed.
                if (File.Exists(request) && !File.Exists(answer))
                {
                    // The job file is read before the data and response are written, so it must
                    // already exist when the request appears.
                    job(File.ReadAllText(Path.Combine(folder, "REPORT0000.JOB")));
                    // DATE and TIME come first, then one column per parameter, here 1234 and 25.3.
                    File.WriteAllText(Path.Combine(folder, "REPORT0000.DAT"), "DATE,TIME,@ActCntCyc,@ActTimCyc\r\n20261214,10:30:00,1234,25.3\r\n");
                    // Writing to .tmp and then moving the file means the device never sees a
                    // half-written response.
                    File.WriteAllText(answer + ".tmp", response());
                    File.Move(answer + ".tmp", answer);
                }
                Thread.Sleep(20);
            }
        });

        private static EUROMAP63Device Device(string folder, params IIOTag[] tags)
        {
            var device = new EUROMAP63Device { Name = "Em1", ProtocolConfig = new EUROMAP63Config { ShareFolder = folder, CycleTime = 1 }, FaultConfig = new FaultConfig { RetryInterval = 1 } };
            foreach (var tag in tags) device.IoTags.Add(tag);
            return device;
        }

        [Fact]
        public void AMouldingMachineReportsTheTagsParametersThroughTheShareFolder()
        {
            var folder = Directory.CreateTempSubdirectory("em63").FullName;
            string job = null;
            using var cts = new CancellationTokenSource();
            var machine = Machine(folder, () => "00000001 PROCESSED \"EXECUTE \"REPORT0000.JOB\"\";\r\n", j => job = j, cts.Token);
            var cycles = Tag<Int32IOTag>("Cycles", "@ActCntCyc", DataType.Int32);
            var cycleTime = Tag<FloatIOTag>("CycleTime", "@ActTimCyc", DataType.Float);
            var device = Device(folder, cycles, cycleTime);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(cycles.Value, 1234) && Equals(cycleTime.Value, 25.3f)));
                Assert.Equal((ushort)DataQuality.Good, cycleTime.QualityStamp);
                // The job must rewrite REPORT0000.dat and list the tags' registers as parameters,
                // in tag order.
                Assert.Contains("REPORT REPORT0000 REWRITE \"REPORT0000.dat\"", job);
                Assert.Contains("PARAMETERS @ActCntCyc, @ActTimCyc;", job);
                Assert.Contains("@ActTimCyc", device.GetSystemPara());
            }
            finally
            {
                device.Stop();
                cts.Cancel();
                machine.Wait();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AnErrorResponseMakesTheTagsBadAndAMissingShareFolderLeavesThemNotConnected()
        {
            var folder = Directory.CreateTempSubdirectory("em63").FullName;
            // The machine lambda reads this variable on every answer, so reassigning it later
            // changes the responses that follow.
            var response = "00000001 PROCESSED \"EXECUTE \"REPORT0000.JOB\"\";\r\n";
            using var cts = new CancellationTokenSource();
            var machine = Machine(folder, () => response, j => { }, cts.Token);
            var cycles = Tag<Int32IOTag>("Cycles", "@ActCntCyc", DataType.Int32);
            // @ActCntPrt is not a column of the data file, so that tag turns Bad.
            var unreported = Tag<Int32IOTag>("Parts", "@ActCntPrt", DataType.Int32);
            var device = Device(folder, cycles, unreported);
            var lost = Tag<Int32IOTag>("Cycles", "@ActCntCyc", DataType.Int32);
            // This device points at a folder that does not exist.
            var absent = Device(Path.Combine(folder, "missing"), lost);
            device.Start();
            absent.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(cycles.Value, 1234) && cycles.QualityStamp == (ushort)DataQuality.Good));
                Assert.Equal((ushort)DataQuality.Bad, unreported.QualityStamp);
                response = "00000001 ERROR 1 \"EXECUTE \"REPORT0000.JOB\"\";\r\n";
                // An ERROR response turns the tags Bad, but the channel stays Normal.
                Assert.True(WaitFor(() => cycles.QualityStamp == (ushort)DataQuality.Bad));
                Assert.Equal(ChannelStatus.Normal, device.ChannelStatus);
                // A missing share folder makes the tag NotConnected and takes the channel out of
                // Normal.
                Assert.True(WaitFor(() => lost.QualityStamp == (ushort)DataQuality.NotConnected));
                Assert.NotEqual(ChannelStatus.Normal, absent.ChannelStatus);
            }
            finally
            {
                device.Stop();
                absent.Stop();
                cts.Cancel();
                machine.Wait();
                Directory.Delete(folder, true);
            }
        }
    }
}
