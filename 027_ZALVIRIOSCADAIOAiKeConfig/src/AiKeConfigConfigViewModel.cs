/*
 * Edits the device number stored in an AiKe device's protocol configuration. LoadModel attaches
 * the device's AiKeConfig, creating one if absent, copies its DeviceNo into the bindable property
 * and clears IsModify. SaveModel writes the property back, so LoadModel must run first to set the
 * config reference.
 */
using ZALVIRIO.SCADA.IO.AiKe;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.AiKeConfig
{
    public class AiKeConfigConfigViewModel : IOConfigBaseViewModel
    {
        AiKe.AiKeConfig _aikeconfig;
        byte _DeviceNo;

        public AiKeConfigConfigViewModel(BaseDevice device)
            :base(device)
        {

        }

        [System.ComponentModel.DisplayName("设备地址")]
        public byte DeviceNo
        {
            get { return _DeviceNo; }
            set
            {
                // Only a changed value marks the model modified and notifies, so reassigning the
                // same number is silent.
                if (value != _DeviceNo)
                {
                    _DeviceNo = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(DeviceNo));
                }
            }
        }
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new AiKe.AiKeConfig();
                _aikeconfig = (AiKe.AiKeConfig)Device.ProtocolConfig;
            }
            else
            {
                _aikeconfig = (AiKe.AiKeConfig)Device.ProtocolConfig;
            }
            DeviceNo = _aikeconfig.DeviceNo;
            // Reset because the DeviceNo setter above flags a modification whenever the loaded
            // value differs.
            IsModify = false;
        }

        public override void SaveModel()
        {
            IsModify = false;
            _aikeconfig.DeviceNo = DeviceNo;
        }
    }
}
