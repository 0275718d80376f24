/*
 * Edits a SerialConfig for a dialog. Port, baud rate, parity, data bits, stop bits, handshake and
 * read interval are exposed as bindable properties, with display and validation attributes for the
 * generated form. The constructor copies the model's values in through LoadModel, and SaveModel
 * writes them back onto the same SerialConfig object. Each setter raises change notification and
 * sets IsModify only when the value actually changes.
 */
using System.ComponentModel;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System.Windows.Controls.Primitives;
using ZALVIRIO.SCADA.ResourceConfig.View;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 串口配置VM
    /// </summary>
    public class SerialConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// 通讯端口号
        /// </summary>
        private string _comPort;
        /// <summary>
        /// 通讯端口号
        /// </summary>
        [DisplayName("串口号:")]
        [Limitative(nameof(ComRefresh), CanEdit = true)]
        [Required]
        public string ComPort
        {
            get { return _comPort; }
            set
            {
                if (_comPort != value)
                {
                    _comPort = value;
                    // LoadModel also goes through these setters, so loading a value that differs
                    // from the field's default marks the view model modified. For example, loading
                    // a config with BaudRate 19200 sets IsModify, while one with 9600 does not.
                    IsModify = true;
                    OnPropertyChanged("ComPort");
                }
            }
        }
        /// <summary>
        /// 波特率
        /// </summary>
        public int[] baudValus = { 134, 150, 300, 600, 1200, 1800, 2400, 4800, 7200, 9600, 14400, 19200, 38400, 57600, 115200, 128000, 921600 };
        /// <summary>
        /// This default applies when the model is null or not a SerialConfig, because LoadModel
        /// then assigns nothing.
        /// </summary>
        private int _baudRate = 9600;
        /// <summary>
        /// 波特率
        /// </summary>
        [DisplayName("波特率:")]
        [Limitative]
        [Required]
        public int BaudRate
        {
            get { return _baudRate; }
            set
            {
                if (_baudRate != value)
                {
                    _baudRate = value;
                    IsModify = true;
                    OnPropertyChanged("BaudRate");
                }
            }
        }

        /// <summary>
        /// 奇偶校验
        /// </summary>
        private System.IO.Ports.Parity _parity;
        /// <summary>
        /// 奇偶校验
        /// </summary>
        [DisplayName("奇偶校验")]
        [Required]
        public System.IO.Ports.Parity Parity
        {
            get { return _parity; }
            set
            {
                if (_parity != value)
                {
                    _parity = value;
                    IsModify = true;
                    OnPropertyChanged("Parity");
                }
            }
        }
        /// <summary>
        /// 数据位
        /// </summary>
        public int[] dataByteValus = { 6, 7, 8 };
        /// <summary>
        /// Defaults to 8 under the same condition as the baud rate default. The values offered are
        /// listed in dataByteValus above.
        /// </summary>
        private int _DataBits = 8;
        /// <summary>
        /// 数据位
        /// </summary>
        [DisplayName("数据位:")]
        [Limitative]
        [Required]
        public int DataBits
        {
            get { return _DataBits; }
            set
            {
                if (value != _DataBits)
                {
                    _DataBits = value;
                    IsModify = true;
                    OnPropertyChanged("DataBits");
                }
            }
        }
        /// <summary>
        /// Defaults to StopBits.One when no SerialConfig is loaded.
        /// </summary>
        private System.IO.Ports.StopBits _stopBits = System.IO.Ports.StopBits.One;
        /// <summary>
        /// 停止位
        /// </summary>
        [DisplayName("停止位")]
        public System.IO.Ports.StopBits StopBits
        {
            get { return _stopBits; }
            set
            {
                if (_stopBits != value)
                {
                    _stopBits = value;
                    IsModify = true;
                    OnPropertyChanged("StopBits");
                }
            }
        }
        /// <summary>
        /// 握手方式
        /// </summary>
        private System.IO.Ports.Handshake _handshake;
        /// <summary>
        /// 握手方式
        /// </summary>
        [DisplayName("握手方式")]
        public System.IO.Ports.Handshake Handshake
        {
            get { return _handshake; }
            set
            {
                if (_handshake != value)
                {
                    _handshake = value;
                    IsModify = true;
                    OnPropertyChanged("Handshake");
                }
            }
        }
        /// <summary>
        /// 读取间隔
        /// </summary>
        private int _readIntervalTime;
        /// <summary>
        /// The label gives the unit as seconds. The value is copied to and from ReadInterval
        /// unchanged, with no conversion.
        /// </summary>
        [DisplayName("读取间隔(s)")]
        public int ReadIntervalTime
        {
            get { return _readIntervalTime; }
            set
            {
                if (value != _readIntervalTime)
                {
                    _readIntervalTime = value;
                    IsModify = true;
                    OnPropertyChanged("ReadIntervalTime");
                }
            }
        }

        private IUICommand _ComRefresh;
        /// <summary>
        /// The ComPort attribute names this command through nameof, so renaming the property keeps
        /// that link intact.
        /// </summary>
        public IUICommand ComRefresh
        {
            get { return _ComRefresh; }
            set
            {
                if (value != _ComRefresh)
                {
                    _ComRefresh = value;
                    OnPropertyChanged(nameof(ComRefresh));
                }
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="config"></param>
        public SerialConfigViewModel(SerialConfig config)
        {
            //模型赋值
            Model = config;
            //VM映射模型
            LoadModel();
        }

        public override void LoadModel()
        {
            SerialConfig config = Model as SerialConfig;
            // A model that is null or not a SerialConfig leaves every property at its default.
            if (config != null)
            {
                try
                {
                    ComPort = config.ComPort;
                    BaudRate = config.BaudRate;

                    Parity = config.Parity;
                    DataBits = config.DataBit;

                    StopBits = config.StopBits;
                    Handshake = config.Handshake;

                    ReadIntervalTime = config.ReadInterval;
                }
                catch (Exception e)
                {
                    // Any failure while copying is rethrown as a plain Exception whose message
                    // gets a note appended. Because LoadModel runs from the constructor, the error
                    // surfaces there.
                    throw new Exception(e.Message + "加载模型出现错误");
                }
            }
        }

        public override void SaveModel()
        {
            // Values are written onto the same SerialConfig held in Model, mapping DataBits to
            // DataBit and ReadIntervalTime to ReadInterval. SMSResItem.Serial reads this Model
            // after its dialog is confirmed.
            SerialConfig config = Model as SerialConfig;
            config.ComPort = ComPort;
            config.BaudRate = BaudRate;
            config.Parity = Parity;

            config.DataBit = DataBits;
            config.StopBits = StopBits;

            config.Handshake = Handshake;
            config.ReadInterval = ReadIntervalTime;
        }
    }
}
