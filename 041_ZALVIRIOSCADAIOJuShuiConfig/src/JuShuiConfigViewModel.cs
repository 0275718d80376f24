/*
 * Lets a user edit a device's JuShui protocol settings through three bindable properties that
 * raise change notifications. LoadModel must run before SaveModel. LoadModel makes sure
 * Device.ProtocolConfig exists, caches it as a JuShuiConfig, copies its values into the properties
 * and then clears IsModify. SaveModel writes the properties back into that cached object and
 * clears IsModify again.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.JuShuiConfig
{
    public class JuShuiConfigViewModel : IOConfigBaseViewModel
    {
        private ZALVIRIO.SCADA.IO.JuShui.JuShuiConfig _CaldazaDownLoadConfigModel;
        private CodeType _codeType;
        private StringFormat _stringFormat;
        /// <summary>
        /// Used only until LoadModel replaces it with the stored value; 60 is the upper bound of
        /// the Range attribute below.
        /// </summary>
        private int _maxPackageLength = 60;

        public JuShuiConfigViewModel(BaseDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// 数据格式
        /// </summary>
        [DisplayName("数据格式")]
        public CodeType CodeType
        {
            get
            {
                return this._codeType;
            }
            set
            {
                // An unchanged value returns early, so it neither marks the model modified nor
                // raises PropertyChanged.
                if (value == this._codeType)
                    return;
                this._codeType = value;
                this.IsModify = true;
                this.OnPropertyChanged("CodeType");
            }
        }

        /// <summary>
        /// 字符串编码
        /// </summary>
        [DisplayName("字符串编码")]
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        public StringFormat StringFormat
        {
            get
            {
                return this._stringFormat;
            }
            set
            {
                if (value == this._stringFormat)
                    return;
                this._stringFormat = value;
                this.IsModify = true;
                this.OnPropertyChanged("StringFormat");
            }
        }

        /// <summary>
        /// 数据包最大长度60字节
        /// </summary>
        [DisplayName("数据包最大长度")]
        [Range(1, 60)]
        public int MaxPackageLength
        {
            get
            {
                return this._maxPackageLength;
            }
            set
            {
                // The setter does not check the Range(1, 60) bounds, so any int, such as 61, is
                // stored.
                if (value == this._maxPackageLength)
                    return;
                this._maxPackageLength = value;
                this.IsModify = true;
                this.OnPropertyChanged("MaxPackageLength");
            }
        }

        /// <summary>
        /// 初始化配置模型
        /// </summary>
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                // Creates a default config when the device has none, so the cast below always has
                // an object to work on.
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.JuShui.JuShuiConfig();
            }
            // The cast throws InvalidCastException if the device already holds a different config
            // type.
            _CaldazaDownLoadConfigModel = (ZALVIRIO.SCADA.IO.JuShui.JuShuiConfig)Device.ProtocolConfig;
            CodeType = _CaldazaDownLoadConfigModel.CodeType;
            StringFormat = _CaldazaDownLoadConfigModel.StringFormat;
            MaxPackageLength = _CaldazaDownLoadConfigModel.MaxPackageLength;
            // The three assignments above go through the setters, which set IsModify on any
            // change, so it is reset here.
            IsModify = false;
        }

        public override void SaveModel()
        {
            // Writes into the object cached by LoadModel, which is the same instance held in
            // Device.ProtocolConfig.
            _CaldazaDownLoadConfigModel.CodeType = CodeType;
            _CaldazaDownLoadConfigModel.StringFormat = StringFormat;
            _CaldazaDownLoadConfigModel.MaxPackageLength = MaxPackageLength;
            IsModify = false;
        }
    }
}
