/*
 * Edits the basic Modbus settings of one device: packet length, device address, protocol format
 * and string encoding. The constructor makes sure the device has a Modbus.ModbusConfig, creating
 * one if ProtocolConfig is null, keeps a reference to it and loads its values into the bound
 * properties. Setters raise PropertyChanged and set IsModify only on a real change, and a
 * completed LoadModel or SaveModel leaves IsModify false. SaveModel copies the properties back
 * into the same config object and assigns it to Device.ProtocolConfig.
 */
using ZALVIRIO.SCADA.IO.Modbus;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.IO.ModbusConfig.ViewModel
{
    public class ModbusConfigViewModel : IOConfigBaseViewModel
    {
        private Modbus.ModbusConfig _modbusConfigModel;

        public ModbusConfigViewModel(BaseDevice device): base(device)
        {
            if (device.ProtocolConfig == null)
            {
                // Serial devices get RTU framing; every other device type keeps whatever
                // ProtocolFormat a new ModbusConfig starts with.
                if(device.DeviceType== "ModbusSerial")
                {
                    device.ProtocolConfig = new Modbus.ModbusConfig() { ProtocolFormat = Modbus.ProtocolFormat.RTU };
                }
                else
                {
                    device.ProtocolConfig = new Modbus.ModbusConfig();
                }
            }
            // A ProtocolConfig that is already set to another type makes this cast throw
            // InvalidCastException.
            _modbusConfigModel = (Modbus.ModbusConfig)device.ProtocolConfig;
            // Loading here clears IsModify, so a freshly opened view does not count as edited.
            LoadModel();
        }

        /// <summary>
        /// The value 60 only lasts until LoadModel in the constructor replaces it with the stored
        /// value.
        /// </summary>
        private int _maxPackageLength = 60;
        /// <summary>
        /// 最大包长度
        /// </summary> 
        [DisplayName("数据包长度")]
        [AutoViewProperty("数据包长度", LanguageSourceKey ="DataPacketMaximumLength")]
        [Range(1, 120)]
        public int MaxPackageLength
        {
            get
            {
                return _maxPackageLength;
            }
            set
            {
                if (_maxPackageLength != value)
                {
                    _maxPackageLength = value;
                    IsModify = true;
                    OnPropertyChanged("MaxPackageLength");
                }
            }
        }
        private int _deviceNo = 1;
        /// <summary>
        /// 设备地址
        /// </summary>
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        [Range(0, 255)]
        public int DeviceNo
        {
            get
            {
                return _deviceNo;
            }
            set
            { 
                if (_deviceNo != value)
                {
                    _deviceNo = value;
                    IsModify = true;

                    OnPropertyChanged("DeviceNo");
                }
            }
        }

        private ProtocolFormat _protocolFormat;
        /// <summary>
        /// Modbus协议格式
        /// </summary>
        [DisplayName("协议类型")]
        [AutoViewProperty("协议类型", LanguageSourceKey = "ProtocolType")]
        public ProtocolFormat ProtocolFormat
        {
            get
            {
                return _protocolFormat;
            }
            set
            {
                if (_protocolFormat != value)
                {
                    _protocolFormat = value;
                    IsModify = true;

                    OnPropertyChanged("ProtocolFormat");
                }
            }
        }

        private StringFormat _stringFormat;
        /// <summary>
        /// 字符串编码
        /// </summary>
        [DisplayName("字符串编码")]
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        public StringFormat StringFormat
        {
            get
            {
                return _stringFormat;
            }
            set
            {
                if (_stringFormat != value)
                {
                    _stringFormat = value;
                    IsModify = true;

                    OnPropertyChanged("StringFormat");
                }
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            if (_modbusConfigModel != null)
            {
                // An exception is logged and the remaining assignments are skipped, so the later
                // properties keep their previous values.
                try
                {
                    MaxPackageLength = _modbusConfigModel.MaxPackageLength;
                    DeviceNo = _modbusConfigModel.DeviceNo;
                    StringFormat = _modbusConfigModel.StringFormat;
                    ProtocolFormat = _modbusConfigModel.ProtocolFormat;
                }
                catch (Exception ex)
                {
                    Common.Log.Logger.Exception(ex);
                }
            }
            // This is cleared even after a logged failure, because the setters above set it for
            // every changed value.
            IsModify = false;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                if (_modbusConfigModel != null)
                {
                    // The byte casts fit the Range limits of 1 to 120 and 0 to 255; in an
                    // unchecked context an out-of-range value wraps, so 300 becomes 44.
                    _modbusConfigModel.MaxPackageLength = (byte)this.MaxPackageLength;
                    _modbusConfigModel.DeviceNo = (byte)this.DeviceNo;
                    _modbusConfigModel.ProtocolFormat = this.ProtocolFormat;
                    _modbusConfigModel.StringFormat = this.StringFormat;

                    // Puts the edited object back on the device, replacing whatever ProtocolConfig
                    // holds at this point.
                    Device.ProtocolConfig = _modbusConfigModel;
                }
                // Reached only if every write succeeds; on an exception IsModify stays true and
                // the catch rethrows it unchanged to the caller.
                IsModify = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
