/*
 * Takes the OPC UA entry from the driver list and creates its device type from the entry's
 * RunType. The device is edited through the configuration view model, whose Error text must be
 * empty before SaveModel writes an OpcUAConfig into the device. The device is then saved inside an
 * IOLinkServer to a temporary IOLink.scfg and loaded into a second server. A new view model built
 * on the loaded device must show every edited field again.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IO.OPCUA;
using ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using DriveInfo = ZALVIRIO.SCADA.IOCore.Config.DriveInfo;

namespace Tests
{
    /// <summary>
    /// An OPC UA device added from the shipped driver list, edited in its configuration view model
    /// (checked as the device dialog checks it), saved to IOLink.scfg and read back.
    /// </summary>
    public class OpcUaConfigTests
    {
        [Fact]
        public void OpcUaSettingsAreCheckedSavedIntoTheDeviceAndReadBackFromIOLink()
        {
            IODriveInfo entry = IODriveInfo.GetAllDrives().First(d => d.Name == "OPCUA");
            var repository = new JsonRepository(entry.FilePath);
            // The entry's file is JSON describing the driver: DevType names the configuration type
            // and RunType the device type.
            repository.Load(typeof(DriveInfo));
            var info = (DriveInfo)repository.Model;
            Assert.StartsWith("ZALVIRIO.SCADA.IO.OPCUAConfig.OpcUaConfigInfo,", info.DevType);
            var device = CreateInstanceHelper.CreateInstance<BaseDevice>(info.RunType);
            device.DeviceType = info.Name;
            device.Name = "Ua1";
            device.Channels.Add(device.CreateDefalutChannel());

            var viewModel = new OpcUaConfigViewModel(device);
            // A new device has no server: the address is empty and the port 0, and both are refused.
            Assert.Contains("服务器地址", viewModel.Error);
            Assert.Contains("端口", viewModel.Error);
            viewModel.ServerHost = "127.0.0.1";
            // 65536 is one above the largest TCP port, so only the error tied to ServerHost
            // clears.
            viewModel.Port = 65536;
            Assert.DoesNotContain("服务器地址", viewModel.Error);
            Assert.Contains("端口", viewModel.Error);
            viewModel.Port = 4840;
            viewModel.UAServerName = "UA/Demo";
            viewModel.UpdateType = UpdateType.Push;
            // Login index 1 maps to LoginMode.Username, as the saved config checked below shows.
            viewModel.SelectedIndexLoginMode = 1;
            viewModel.UserName = "operator";
            viewModel.Password = "secret";
            Assert.True(string.IsNullOrWhiteSpace(viewModel.Error));
            viewModel.SaveModel();
            var config = (OpcUAConfig)device.ProtocolConfig;
            Assert.Equal(("opc.tcp://127.0.0.1:4840/UA/Demo", LoginMode.Username, "operator"), (config.UAUrl, config.LoginMode, config.UserName));

            var server = new IOLinkServer();
            device.Init();
            server.DAQManager.Devices.Add(device);
            string dir = Path.Combine(Path.GetTempPath(), "opcua-" + Guid.NewGuid().ToString("N"));
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));
                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(file));
                var back = new OpcUaConfigViewModel(loaded.DAQManager.Devices.Values.Single());
                // The loaded view model splits the URL back into host, port and server name, and
                // restores the credentials.
                Assert.Equal(("127.0.0.1", 4840, "UA/Demo", UpdateType.Push, 1, "operator", "secret"),
                    (back.ServerHost, back.Port, back.UAServerName, back.UpdateType, back.SelectedIndexLoginMode, back.UserName, back.Password));
            }
            finally
            {
                // The folder exists only if SaveAs got far enough to create it.
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
