/*
 * A view model that edits a DVP device's protocol settings. LoadModel copies values from the
 * device's DVPConfig into four bindable properties, creating a default config when the device has
 * none. Each setter raises change notification and sets IsModify only when the value actually
 * differs. SaveModel writes the values back into that same config object, so LoadModel must run
 * first to fetch it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.IO.DVP;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.DVPConfig
{
    public class DVPViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Hex is only the value before LoadModel replaces it with the config's setting.
        /// </summary>
        private StringFormat _stringFormat = StringFormat.Hex;
        /// <summary>
        /// This is the device's own ProtocolConfig instance, not a copy, so SaveModel changes the
        /// device's settings in place.
        /// </summary>
        private DVP.DVPConfig _dvpConfigModel;
        private int _maxPackageLength;
        private CommunicationModel _communicationModel;
        private int _deviceNo;

        public DVPViewModel(BaseDevice device) : base(device)
        {
        }

        [DisplayName("字符串编码")]
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        public StringFormat StringFormat
        {
            get { return _stringFormat; }
            set
            {
                if (value != _stringFormat)
                {
                    _stringFormat = value;
                    IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }
        [DisplayName("数据包最大长度")]
        [Range(1,60)]
        public int MaxPackageLength
        {
            get { return _maxPackageLength; }
            set
            {
                if (value != _maxPackageLength)
                {
                    _maxPackageLength = value;
                    IsModify = true;
                    OnPropertyChanged("MaxPackageLength");
                }
            }
        }
        [DisplayName("通信模块")]
        public CommunicationModel CommunicationModel
        {
            get { return _communicationModel; }
            set
            {
                if (value != _communicationModel)
                {
                    _communicationModel = value;
                    IsModify = true;
                    OnPropertyChanged("CommunicationModel");
                }
            }
        }
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                if (value != _deviceNo)
                {
                    // Negative addresses are dropped silently, with no notification, so a bound
                    // control keeps showing the rejected input while the field keeps its old
                    // value.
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
            // The only difference between the branches is that a missing config is replaced by a
            // default DVPConfig before its values are read.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new DVP.DVPConfig();
                _dvpConfigModel = Device.ProtocolConfig as DVP.DVPConfig;
                StringFormat = _dvpConfigModel.StringFormat;
                MaxPackageLength = _dvpConfigModel.MaxPackageLength;
                CommunicationModel = _dvpConfigModel.CommunicationModel;
                DeviceNo = _dvpConfigModel.DeviceNo;
            }
            else
            {
                _dvpConfigModel = Device.ProtocolConfig as DVP.DVPConfig;
                StringFormat = _dvpConfigModel.StringFormat;
                MaxPackageLength = _dvpConfigModel.MaxPackageLength;
                CommunicationModel = _dvpConfigModel.CommunicationModel;
                DeviceNo = _dvpConfigModel.DeviceNo;
            }
            // The property assignments above each set IsModify when a value changed, so the flag
            // is cleared to mark the freshly loaded state as unmodified.
            IsModify = false;

        }

        public override void SaveModel()
        {
            _dvpConfigModel.StringFormat = StringFormat;
            // The byte cast keeps only the low eight bits, so 300 would be stored as 44; values
            // within the declared 1 to 60 range pass unchanged.
            _dvpConfigModel.MaxPackageLength = (byte)MaxPackageLength;
            _dvpConfigModel.CommunicationModel = CommunicationModel;
            _dvpConfigModel.DeviceNo = DeviceNo;
            IsModify = false;
        }
    }
}
