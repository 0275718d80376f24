/*
 * Edits a device's Memobus protocol settings through bindable properties. LoadModel must run
 * before SaveModel: it creates the device's protocol config when absent, keeps a reference to it,
 * copies its values into the properties and clears IsModify. Each setter raises a change
 * notification and sets IsModify only when the value actually differs. SaveModel writes the
 * properties back into that same config object and clears IsModify again.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IO.Memobus;
using Device = ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.MemobusConfig
{

    public class MemobusViewModel : IOConfig.IOConfigBaseViewModel
    {
        #region 字段和属性

        private Memobus.MemobusConfig _memobusConfigModel;

        /// <summary>
        /// 字符串编码格式
        /// </summary>
        [DisplayName("字符串编码")]
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        public Device.StringFormat StringFormat
        {
            get => _stringFormat;
            set
            {
                if (value != _stringFormat)
                {
                    _stringFormat = value;
                    IsModify = true;
                    OnPropertyChanged();
                }
            }
        }
        Device.StringFormat _stringFormat = IOCore.Device.StringFormat.ASCII;

        /// <summary>
        /// 数据包最大长度
        /// </summary>
        [DisplayName("数据包最大长度")]
        [Range(1, 60)]
        public int MaxPackageLength
        {
            get => _maxPackageLength;
            set
            {
                if (value != _maxPackageLength)
                {
                    _maxPackageLength = value;
                    IsModify = true;
                    OnPropertyChanged();
                }
            }
        }
        int _maxPackageLength;

        /// <summary>
        /// 设备站号
        /// </summary>
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo
        {
            get => _deviceNo;
            set
            {
                if (value != _deviceNo)
                {
                    // A negative station number is dropped silently: the field keeps its old value
                    // and no change notification is raised.
                    if (value < 0) return;
                    _deviceNo = value;
                    IsModify = true;
                    OnPropertyChanged();
                }
            }
        }
        int _deviceNo;
        #endregion

        public MemobusViewModel(Device.BaseDevice device) : base(device)
        {
        }

        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new Memobus.MemobusConfig();
            }

            // If the device already holds a protocol config of a different type, this cast throws
            // InvalidCastException.
            _memobusConfigModel = (Memobus.MemobusConfig) Device.ProtocolConfig;

            DeviceNo = _memobusConfigModel.DeviceNo;
            StringFormat = _memobusConfigModel.StringFormat;
            MaxPackageLength = _memobusConfigModel.MaxPackageLength;
            // Assigning the properties above sets IsModify, so the flag is reset here so that the
            // freshly loaded state counts as unchanged.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _memobusConfigModel.DeviceNo = DeviceNo;
            _memobusConfigModel.StringFormat = StringFormat;
            // The value is narrowed to a byte: values in the declared range 1 to 60 fit unchanged,
            // while 300 would become 44 in an unchecked context.
            _memobusConfigModel.MaxPackageLength = (byte) MaxPackageLength;
            IsModify = false;
        }
    }
}
