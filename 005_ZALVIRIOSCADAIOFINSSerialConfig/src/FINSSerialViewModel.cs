/*
 * Edits the string encoding in a serial device's protocol configuration. LoadModel must run first:
 * it creates the device's config if none exists, caches it, copies StringFormat into the
 * view-model and clears IsModify. SaveModel writes the value back into the cached config. The
 * setter marks the model modified and raises change notification, but only when the value actually
 * changes.
 */
using System.ComponentModel;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.FINSSerialConfig
{
    /// <summary>
    /// FINS 串口设备配置的视图模型
    /// </summary>
    public class FINSSerialViewModel : IOConfigBaseViewModel
    {
        private ZALVIRIO.SCADA.IO.FINSSerial.FINSSerialConfig _finsConfig = null;
        private StringFormat _stringFormat;

        public FINSSerialViewModel(BaseDevice device) : base(device)
        {
        }

        /// <summary>
        /// 字符串编码
        /// </summary>
        [DisplayName("字符串编码")]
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

        /// <summary>
        /// 加载设备的模型
        /// </summary>
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.FINSSerial.FINSSerialConfig();
            }
            // The cast throws InvalidCastException if the device already holds a protocol config
            // of another type.
            _finsConfig = (ZALVIRIO.SCADA.IO.FINSSerial.FINSSerialConfig)Device.ProtocolConfig;
            StringFormat = _finsConfig.StringFormat;
            // This reset is required because the assignment above goes through the setter, which
            // sets IsModify whenever the loaded value differs from the field's previous value.
            IsModify = false;
        }

        /// <summary>
        /// 保存设备的模型
        /// </summary>
        public override void SaveModel()
        {
            // This writes into the object cached by LoadModel. If LoadModel has not run,
            // _finsConfig is null and this line throws.
            _finsConfig.StringFormat = StringFormat;
            IsModify = false;
        }
    }
}
