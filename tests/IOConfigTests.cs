using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using DriveInfo = ZALVIRIO.SCADA.IOCore.Config.DriveInfo;

namespace Tests
{
    /// <summary>
    /// The IO configuration's non-WPF path: a device is created from the installed driver's
    /// description (RunType), placed in a group as the device list saves it, written to
    /// IOLink.scfg and read back.
    /// </summary>
    public class IOConfigTests
    {
        // As the device picker does: IODrives.syscfg entry by name -> description file -> RunType.
        private static (BaseDevice Device, DriveInfo Info) CreateDevice(string driverName)
        {
            IODriveInfo entry = IODriveInfo.GetAllDrives().First(d => d.Name == driverName);
            var repository = new JsonRepository(entry.FilePath);
            repository.Load(typeof(DriveInfo));
            var info = (DriveInfo)repository.Model;
            var device = CreateInstanceHelper.CreateInstance<BaseDevice>(info.RunType);
            device.DeviceType = info.Name;
            device.DeviceModels = info.Models;
            device.Channels.Add(device.CreateDefalutChannel());
            return (device, info);
        }

        [Fact]
        public void DeviceAddedFromItsDriverDescriptionIsSavedToIOLinkAndReadBack()
        {
            var (device, info) = CreateDevice("Simulator");
            Assert.StartsWith("ZALVIRIO.SCADA.IO.SimulatorConfig.SimulatorConfigInfo,", info.DevType);
            device.Name = "Sim1";
            device.IoTags.Add(new Int32IOTag { Name = "T1", Address = new IOAddress { DataType = DataType.Int32, Register = "Ramp" } });

            var server = new IOLinkServer();
            server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO" });
            server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO.Line1", isSelected = true });
            device.Init();
            device.DeviceGroupName = "IO.Line1";
            device.Parent = null;
            server.DAQManager.Devices.Add(device);

            string dir = Path.Combine(Path.GetTempPath(), "iocfg-" + Guid.NewGuid().ToString("N"));
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));

                // 054 reads the file as plain JSON.
                JObject json = JObject.Parse(File.ReadAllText(file));
                Assert.Equal("IO.Line1", (string)json["Devices"][0]["DeviceGroupName"]);
                Assert.Contains("IO.Line1", json["DeviceGroupNames"].Select(g => (string)g["Name"]));

                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(file));
                BaseDevice back = loaded.DAQManager.Devices.Values.Single();
                Assert.Equal(device.GetType(), back.GetType());
                Assert.Equal("Simulator", back.DeviceType);
                Assert.Equal("IO.Line1.Sim1", back.FullName);
                Assert.IsType<VirtualChannel>(back.Channels.Single());
                Assert.Equal(device.ProtocolConfig.GetType(), back.ProtocolConfig.GetType());
                var tag = Assert.IsType<Int32IOTag>(back.IoTags["T1"]);
                Assert.Equal("Ramp", tag.Address.Register);
            }
            finally
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void EveryShippedDriverCreatesItsDeviceWithADefaultChannel()
        {
            var drives = IODriveInfo.GetAllDrives();
            Assert.NotEmpty(drives);
            foreach (IODriveInfo entry in drives)
            {
                var (device, _) = CreateDevice(entry.Name);
                Assert.NotNull(device.Channels.Single());
            }
            Assert.IsType<NetChannel>(CreateDevice("ModbusTCP").Device.Channels.Single());
        }
    }
}
