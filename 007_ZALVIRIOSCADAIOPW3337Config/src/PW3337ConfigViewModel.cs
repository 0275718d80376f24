/*
 * Binds a device's protocol configuration for editing without exposing any properties of its own.
 * LoadModel creates the config when it is missing and caches it. SaveModel puts the cached object
 * back on the device. Both clear IsModify.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.PW3337Config
{
    /// <summary>
    /// PW3337 设备配置的视图模型
    /// </summary>
    public class PW3337ConfigViewModel : IOConfigBaseViewModel
    {
        private ZALVIRIO.SCADA.IO.PW3337.PW3337Config _pw3337ConfigModel = null;

        public PW3337ConfigViewModel(BaseDevice device) : base(device)
        {

        }

        /// <summary>
        /// 加载设备的模型
        /// </summary>
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.PW3337.PW3337Config();
            }
            // The cast throws if the device holds a protocol config of another type.
            _pw3337ConfigModel = (ZALVIRIO.SCADA.IO.PW3337.PW3337Config)Device.ProtocolConfig;
            IsModify = false;
        }

        /// <summary>
        /// 保存设备的模型
        /// </summary>
        public override void SaveModel()
        {
            // This assigns whatever LoadModel cached, which is null if LoadModel never ran.
            Device.ProtocolConfig = _pw3337ConfigModel;
            IsModify = false;
        }
    }
}
