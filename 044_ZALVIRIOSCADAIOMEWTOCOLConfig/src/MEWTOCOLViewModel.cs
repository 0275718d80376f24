using ZALVIRIO.SCADA.UICommon.AutoUI;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
namespace ZALVIRIO.SCADA.IO.MEWTOCOLConfig
{
    public class MEWTOCOLViewModel : ZALVIRIO.SCADA.IOConfig.IOConfigBaseViewModel
    {
        /// <summary>
        /// Assigned only in LoadModel. It refers to the object held by Device.ProtocolConfig, so
        /// SaveModel updates the device's config in place.
        /// </summary>
        ZALVIRIO.SCADA.IO.MEWTOCOL.MEWTOCOLConfig config;
        public MEWTOCOLViewModel(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device) : base(device)
        {
        }
        private int _deviceNo;

        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                if (value != _deviceNo)
                {
                    // Negative values are dropped without any effect: the field, IsModify and the
                    // notification all stay unchanged. For example, -1 leaves a DeviceNo of 3 at
                    // 3.
                    if (value < 0)
                        return;
                    _deviceNo = value;
                    IsModify = true;
                    OnPropertyChanged("DeviceNo");
                }

            }
        }

        private ZALVIRIO.SCADA.IOCore.Device.StringFormat _stringFormat;

        [DisplayName("字符串编码")]
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        public ZALVIRIO.SCADA.IOCore.Device.StringFormat StringFormat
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


        private int _maxPackageLength;
        [DisplayName("数据包最大长度")]
        [Range(1, 60)]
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

        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            { Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.MEWTOCOL.MEWTOCOLConfig(); }
            config = Device.ProtocolConfig as ZALVIRIO.SCADA.IO.MEWTOCOL.MEWTOCOLConfig;

            DeviceNo = config.DeviceNo;
            StringFormat = config.StringFormat;
            MaxPackageLength = config.MaxPackageLength;

            // Copying the values through the setters set IsModify, so it is reset here and a
            // freshly loaded model counts as unchanged.
            IsModify = false;
        }

        public override void SaveModel()
        {
            config.DeviceNo = DeviceNo;
            config.StringFormat = StringFormat;
            // The byte cast keeps only the low 8 bits, so 300 would become 44; values in 1..60
            // pass through unchanged.
            config.MaxPackageLength = (byte)MaxPackageLength;
            IsModify = false;
        }
    }
}
