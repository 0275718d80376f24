using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    /// <summary>
    /// One mapping between an execution-system device and the MELLARIA device ID in the project.
    /// </summary>
    public class ElectornDevice: BaseObject
    {
        public string MesDeviceId { get; set; }
        public string MELLARIADeviceId { get; set; }
        public string AssetEncoding { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceModelDesc { get; set; }
        public string DeviceName { get; set; }
    }
}
