/*
 * Runs an HJ212_2017Device listening on a free loopback port and plays a monitoring station
 * against it over TCP. The test writes raw frames, reads the device's reply lines, and checks the
 * tags bound to CP field keys such as w01018-Rtd. It shows which frames set values and get a
 * reply, and which are dropped without either.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ZALVIRIO.SCADA.IO.HJ212_2017;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class HJ212DriverTests
    {
        // Frames as the standard lays them out: "##", the data segment's length, the data segment, its CRC16.
        private const string RealTime = "##0140QN=20260101120000001;ST=32;CN=2011;PW=123456;MN=010000A8900016F000169DC0;Flag=5;CP=&&DataTime=20260101120000;w01018-Rtd=12.3,w01018-Flag=N&&EB01\r\n";
        // The right CRC would be 0880.
        private const string WrongCrc = "##0169QN=20260101120030001;ST=32;CN=2011;PW=123456;MN=010000A8900016F000169DC0;Flag=5;CP=&&DataTime=20260101120030;w01018-Rtd=99.9,w01018-Flag=N;w01001-Rtd=7.5,w01001-Flag=N&&0881\r\n";
        /// <summary>
        /// Same station, password and segment length as RealTime, one minute later. It carries only
        /// a01001, so its values can be told apart from those of the rejected frame.
        /// </summary>
        private const string Later = "##0140QN=20260101120100001;ST=32;CN=2011;PW=123456;MN=010000A8900016F000169DC0;Flag=5;CP=&&DataTime=20260101120100;a01001-Rtd=25.5,a01001-Flag=N&&4040\r\n";

        [Fact]
        public void AMonitoringStationsRealTimeUploadGivesTheTagsItsValuesAndIsAnsweredAndAWrongCrcIsIgnored()
        {
            var port = DataServiceTests.FreePort();
            // The MN set here is the one every frame below carries.
            var device = new HJ212_2017Device { Name = "Station1", ProtocolConfig = new HJ212_2017Config { IP = "127.0.0.1", Port = port, MN = "010000A8900016F000169DC0" } };
            device.Channels.Add(device.CreateDefalutChannel());
            // Tag addresses are the CP keys, so Cod and CodFlag both come from the same w01018
            // pair.
            var cod = Tag<FloatIOTag>("Cod", "w01018-Rtd", DataType.Float);
            var codFlag = Tag<StringIOTag>("CodFlag", "w01018-Flag", DataType.String);
            var temp = Tag<FloatIOTag>("Temp", "a01001-Rtd", DataType.Float);
            var ph = Tag<FloatIOTag>("Ph", "w01001-Rtd", DataType.Float);
            foreach (var tag in new IIOTag[] { cod, codFlag, temp, ph })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                // The device must be listening before the station connects to its port.
                Assert.True(WaitFor(() => device.ChannelStatus == ChannelStatus.Normal));
                using var station = new TcpClient("127.0.0.1", port);
                var stream = station.GetStream();
                // A missing reply then ends in an IOException from ReadLine after 8 seconds, not a
                // hung test.
                stream.ReadTimeout = 8000;
                var replies = new StreamReader(stream);
                var writer = new StreamWriter(stream) { AutoFlush = true };

                writer.Write(RealTime);
                // The reply keeps the request's QN, MN and password, with ST=91, CN=9014, Flag=4
                // and an empty CP.
                Assert.Equal("##0087QN=20260101120000001;ST=91;CN=9014;PW=123456;MN=010000A8900016F000169DC0;Flag=4;CP=&&&&9E81", replies.ReadLine());
                Assert.Equal(12.3f, cod.Value);
                Assert.Equal("N", codFlag.Value);
                Assert.Equal((ushort)DataQuality.Good, cod.QualityStamp);

                // A packet's values are taken before it is answered. The packet with the wrong CRC gets no
                // answer and gives no values: the next answer is the later packet's.
                writer.Write(WrongCrc + Later);
                Assert.Equal("##0087QN=20260101120100001;ST=91;CN=9014;PW=123456;MN=010000A8900016F000169DC0;Flag=4;CP=&&&&5E40", replies.ReadLine());
                Assert.Equal(25.5f, temp.Value);
                // Cod keeps 12.3 although the rejected frame carried 99.9 for it. Ph appeared only
                // in that frame, so it stays null.
                Assert.Equal(12.3f, cod.Value);
                Assert.Null(ph.Value);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
