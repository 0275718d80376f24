/*
 * Edits the serial-port settings of a serial channel: port name, baud rate, parity, data bits,
 * stop bits, handshake and the DTR/RTS flags. The constructor binds the channel's SerialConfig and
 * calls LoadModel, which pushes each stored value through the public setters. The UI then edits
 * those properties, and each real change raises PropertyChanged and sets IsModify. SaveModel
 * writes the eight values back into the same SerialConfig object and clears IsModify. In both
 * directions the base ChannelViewModel load or save runs first, so the shared channel fields are
 * handled before the serial ones.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 串口通道ViewModel
    /// </summary>
    public class ChannelSerialViewModel : ChannelViewModel
    {
        public ChannelSerialViewModel(IOCore.Channel.Serial.SerialChannel serialChannel) : base(serialChannel)
        {
            // A null channel is replaced by a new SerialChannel so the config steps below have an
            // object to work on.
            if (serialChannel == null) serialChannel = new SerialChannel();
            // A channel without a config gets a freshly constructed SerialConfig attached, so
            // LoadModel reads that object instead of failing on null.
            if (serialChannel.LocalConfig == null)
            {
                serialChannel.LocalConfig = new SerialConfig();
            }
            // The cast requires LocalConfig to be a SerialConfig; any other config type throws
            // InvalidCastException here.
            _serialConfigModel = (IOCore.Channel.Serial.SerialConfig)serialChannel.LocalConfig;
            // Must come after the assignment above, since LoadModel reads _serialConfigModel and
            // skips the serial values while it is null.
            LoadModel();
        }

        /// <summary>
        /// The SerialConfig read by LoadModel and written by SaveModel; it is the channel's
        /// LocalConfig reference itself, so SaveModel changes the channel's config directly.
        /// </summary>
        private ZALVIRIO.SCADA.IOCore.Channel.Serial.SerialConfig _serialConfigModel;

        #region Serial Comm Parameter

        /// <summary>
        /// 端口名称
        /// </summary>
        [DisplayName("端口")]
        [LimitativeAttribute("ComRefresh", CanEdit = true)]
        [Required]
        public string ComPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                // Only a real change marks the channel modified and notifies the UI, so assigning
                // the same port name again leaves IsModify untouched; the other serial setters
                // follow the same rule.
                if (_comPort != value)
                {
                    _comPort = value;
                    IsModify = true;
                    OnPropertyChanged("ComPort");
                }
            }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        [DisplayName("波特率")]
        [Limitative]
        [Required]
        public int BaudRate
        {
            get
            {
                return _baudRate;
            }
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
        [DisplayName("奇偶校验")]
        [Required]
        public Parity Parity
        {
            get
            {
                return _parity;
            }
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
        [DisplayName("数据位")]
        [Limitative]
        [Required]
        public int DataBits
        {
            get
            {
                return _DataBits;
            }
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
        /// 停止位
        /// </summary>
        [DisplayName("停止位")]
        public StopBits StopBits
        {
            get
            {
                return _stopBits;
            }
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
        /// 握手协议
        /// </summary>
        [DisplayName("握手方式")]
        public Handshake Handshake
        {
            get
            {
                return _handshake;
            }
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
        /// 数据终端
        /// </summary>
        public bool DtrEnable
        {
            get
            {
                return _dtrEnable;
            }
            set
            {
                if (_dtrEnable != value)
                {
                    _dtrEnable = value;
                    IsModify = true;
                    OnPropertyChanged("DtrEnable");
                }
            }
        }

        /// <summary>
        /// 请求发送
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                return _rtsEnable;
            }
            set
            {
                if (_rtsEnable != value)
                {
                    _rtsEnable = value;
                    IsModify = true;
                    OnPropertyChanged("RtsEnable");
                }
            }
        }

        private IUICommand _ComRefresh;
        /// <summary>
        /// The ComPort attribute carries this property's name as a string; unlike the serial
        /// settings, assigning it does not set IsModify because it is not written to the config.
        /// </summary>
        public IUICommand ComRefresh
        {
            get { return _ComRefresh; }
            set
            {
                if (value != _ComRefresh)
                {
                    _ComRefresh = value;
                    OnPropertyChanged("ComRefresh");
                }
            }
        }

        #endregion Serial Comm Parameter

        #region 原始 private
        /// <summary>
        /// 串行端口名
        /// </summary>
        private string _comPort;

        /// <summary>
        /// 波特率字典
        /// </summary>
        public int[] baudValus = new int[] { 134, 150, 300, 600, 1200, 1800, 2400, 4800, 7200,
                9600, 14400, 19200, 38400, 57600, 115200,128000 ,921600};

        /// <summary>
        /// Public list of data-bit choices (6, 7, 8); the DataBits setter accepts any int and does
        /// not consult it.
        /// </summary>
        public int[] dataByteValus = new int[] { 6, 7, 8 };

        /// <summary>
        /// 波特率
        /// </summary>
        private int _baudRate = 9600;

        /// <summary>
        /// 数据位
        /// </summary>
        private int _DataBits = 8;

        /// <summary>
        /// 奇偶校验
        /// </summary>
        private Parity _parity;

        /// <summary>
        /// 停止位
        /// </summary>
        private StopBits _stopBits = StopBits.One;

        /// <summary>
        /// 握手协议
        /// </summary>
        private Handshake _handshake;

        /// <summary>
        /// 数据终端就绪
        /// </summary>
        private bool _dtrEnable;

        /// <summary>
        /// 请求发送
        /// </summary>
        private bool _rtsEnable;

        #endregion 原始 private

        #region Methods

        /// <summary>
        ///
        /// 加载模型的各项属性值
        /// </summary>
        public override void LoadModel()
        {
            // Base fields load first; the serial values below load only when a config object is
            // bound.
            base.LoadModel();
            if (_serialConfigModel != null)
            {
                try
                {
                    // Each assignment goes through the property setter, so a stored value that
                    // differs from the field default (for example a baud rate of 19200 against the
                    // default 9600) raises PropertyChanged and sets IsModify, while a matching
                    // value stays silent.
                    ComPort = _serialConfigModel.ComPort;
                    BaudRate = _serialConfigModel.BaudRate;
                    Parity = _serialConfigModel.Parity;
                    DataBits = _serialConfigModel.DataBits;
                    StopBits = _serialConfigModel.StopBits;
                    Handshake = _serialConfigModel.Handshake;
                    DtrEnable = _serialConfigModel.DtrEnable;
                    RtsEnable = _serialConfigModel.RtsEnable;
                }
                catch (Exception ex)
                {
                    // Any setter failure is rethrown as a plain Exception carrying the original
                    // message with a load-error suffix appended; the original exception type is
                    // not kept.
                    throw new Exception(ex.Message + "加载模型出现错误");
                }
            }
        }

        /// <summary>
        ///
        /// 保存模型的各项属性值
        /// </summary>
        public override void SaveModel()
        {
            // Base fields save first, then the eight serial values are copied back in the same
            // order LoadModel reads them.
            base.SaveModel();
            if (_serialConfigModel != null)
            {
                _serialConfigModel.ComPort = ComPort;
                _serialConfigModel.BaudRate = BaudRate;
                _serialConfigModel.Parity = Parity;
                _serialConfigModel.DataBits = DataBits;
                _serialConfigModel.StopBits = StopBits;
                _serialConfigModel.Handshake = Handshake;
                _serialConfigModel.DtrEnable = DtrEnable;
                _serialConfigModel.RtsEnable = RtsEnable;
            }
            // Cleared even when no config is bound, so the view reports no pending changes after
            // any save.
            IsModify = false;
        }

        #endregion Methods
    }
}
