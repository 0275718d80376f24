/*
 * Edits the device number of a PF4000 device. LoadModel takes the device's protocol config, or
 * creates one if none exists, and copies its number into DeviceNo. Edits then mark the view model
 * as modified, and SaveModel writes the number back.
 */
using ZALVIRIO.SCADA.IO.PF4000;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.PF4000Config
{
    public class PF4000ConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Null until LoadModel runs, so SaveModel only works after LoadModel.
        /// </summary>
        private PF4000.PF4000Config _caldazaDownLoadConfigModel;
        public PF4000ConfigViewModel(BaseDevice device) : base(device)
        {
        }

        private int _deviceNo;
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址",LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                if (value != _deviceNo)
                {
                    // A negative value is dropped: the old number stays, and no change is raised.
                    if (value < 0)
                        return;
                    _deviceNo = value;
                    IsModify = true;
                    OnPropertyChanged("DeviceNo");
                }
            }
        }
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new PF4000.PF4000Config();
                _caldazaDownLoadConfigModel = (PF4000.PF4000Config)Device.ProtocolConfig;
            }
            else
                _caldazaDownLoadConfigModel = (PF4000.PF4000Config)Device.ProtocolConfig;
            DeviceNo = _caldazaDownLoadConfigModel.DeviceNo;
            // Cleared after the copy above, because setting DeviceNo to a new number marks the
            // view model as modified.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _caldazaDownLoadConfigModel.DeviceNo = DeviceNo;
            IsModify = false;
        }
    }
}
