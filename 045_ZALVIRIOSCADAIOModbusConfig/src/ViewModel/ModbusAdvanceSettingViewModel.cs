/*
 * Holds the advanced Modbus settings of one device: the CRC order and six swap orders, each named
 * by a data type. LoadModel reads them into the bound properties from the device's ProtocolConfig,
 * which must be a Modbus.ModbusConfig, and SaveModel writes them back to that same object. Each
 * setter raises PropertyChanged and marks the view model modified only when the value actually
 * changes. The constructor loads nothing, so LoadModel has to run before SaveModel for any value
 * to reach the device.
 */
using ZALVIRIO.SCADA.IO.Modbus;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.ModbusConfig.ViewModel
{
    public class ModbusAdvanceSettingViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Once LoadModel has run, this is the same object as Device.ProtocolConfig, so SaveModel
        /// edits the device's configuration in place; it is null before that.
        /// </summary>
        private Modbus.ModbusConfig _modbusConfigModel;
        /// <summary>
        /// Backing fields for the seven settings; they keep their type defaults until LoadModel
        /// copies the stored values in.
        /// </summary>
        private CRCFormat _cRCFormat;
        private WordSwap _stringSwap;
        private WordSwap _int16Swap;
        private DWordSwap _int32Swap;
        private DWordSwap _real32Swap;
        private LongSwap _int64Swap;
        private LongSwap _real64Swap;

        /// <summary>
        /// Only passes the device to the base class; no field is filled from the device here.
        /// </summary>
        public ModbusAdvanceSettingViewModel(BaseDevice device) : base(device)
        {

        }

        /// <summary>
        /// CRC 顺序 
        /// </summary>
        [DisplayName("CRC顺序")]
        public CRCFormat CRCFormat
        {
            get { return _cRCFormat; }
            set
            {
                // Assigning an equal value is ignored, so it neither sets IsModify nor raises
                // PropertyChanged; the other six setters follow the same rule.
                if (_cRCFormat != value)
                {
                    _cRCFormat = value;
                    IsModify = true;

                    OnPropertyChanged("CRCFormat");
                }
            }
        }

        /// <summary>
        /// String顺序
        /// </summary>
        [DisplayName("String顺序")]
        public WordSwap StringSwap
        {
            get { return _stringSwap; }
            set
            {
                if (_stringSwap != value)
                {
                    _stringSwap = value;
                    IsModify = true;

                    OnPropertyChanged("StringSwap");
                }
            }
        }

        /// <summary>
        /// Word顺序
        /// </summary>
        [DisplayName("Word顺序")]
        public WordSwap Int16Swap
        {
            get { return _int16Swap; }
            set
            {
                if (_int16Swap != value)
                {
                    _int16Swap = value;
                    IsModify = true;

                    OnPropertyChanged("Int16Swap");
                }
            }
        }

        /// <summary>
        /// Int顺序
        /// </summary>
        [DisplayName("Int顺序")]
        public DWordSwap Int32Swap
        {
            get { return _int32Swap; }
            set
            {
                if (_int32Swap != value)
                {
                    _int32Swap = value;
                    IsModify = true;

                    OnPropertyChanged("Int32Swap");
                }
            }
        }

        /// <summary>
        /// Float顺序
        /// </summary>
        [DisplayName("Float顺序")]
        public DWordSwap Real32Swap
        {
            get { return _real32Swap; }
            set
            {
                if (_real32Swap != value)
                {
                    _real32Swap = value;
                    IsModify = true;

                    OnPropertyChanged("Real32Swap");
                }
            }
        }

        /// <summary>
        /// Long顺序
        /// </summary>
        [DisplayName("Long顺序")]
        public LongSwap Int64Swap
        {
            get { return _int64Swap; }
            set
            {
                if (_int64Swap != value)
                {
                    _int64Swap = value;
                    IsModify = true;

                    OnPropertyChanged("Int64Swap");
                }
            }
        }

        /// <summary>
        /// Double顺序
        /// </summary>
        [DisplayName("Double顺序")]
        public LongSwap Real64Swap
        {
            get { return _real64Swap; }
            set
            {
                if (_real64Swap != value)
                {
                    _real64Swap = value;
                    IsModify = true;

                    OnPropertyChanged("Real64Swap");
                }
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            // A null ProtocolConfig makes the next line throw NullReferenceException, and any type
            // other than Modbus.ModbusConfig makes this cast throw InvalidCastException.
            _modbusConfigModel = (Modbus.ModbusConfig)this.Device.ProtocolConfig;
            // Going through the setters refreshes the bound view; each value that differs from the
            // current field also sets IsModify, which this method does not clear afterwards.
            CRCFormat = _modbusConfigModel.CRCFormat;
            StringSwap = _modbusConfigModel.StringSwap;
            Int16Swap = _modbusConfigModel.Int16Swap;
            Int32Swap = _modbusConfigModel.Int32Swap;
            Real32Swap = _modbusConfigModel.Real32Swap;
            Int64Swap = _modbusConfigModel.Int64Swap;
            Real64Swap = _modbusConfigModel.Real64Swap;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            // When LoadModel never ran, nothing is written here, yet IsModify is still cleared
            // below.
            if (_modbusConfigModel != null)
            {
                _modbusConfigModel.CRCFormat = CRCFormat;
                _modbusConfigModel.StringSwap = StringSwap;
                _modbusConfigModel.Int16Swap = Int16Swap;
                _modbusConfigModel.Int32Swap = Int32Swap;
                _modbusConfigModel.Real32Swap = Real32Swap;
                _modbusConfigModel.Int64Swap = Int64Swap;
                _modbusConfigModel.Real64Swap = Real64Swap;
            }
            IsModify = false;
        }
    }
}
