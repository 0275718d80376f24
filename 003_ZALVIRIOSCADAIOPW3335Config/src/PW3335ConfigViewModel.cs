/*
 * Shows a device's protocol settings (code type, string format, maximum package length) as
 * editable properties. LoadModel must run first: it takes the device's PW3335Config, creating one
 * if absent, keeps a reference, copies its values in and clears IsModify. Each setter sets
 * IsModify and raises a change notification only when the value actually changes. SaveModel writes
 * the properties back into that same config object and clears the flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.PW3335;

namespace ZALVIRIO.SCADA.IO.PW3335Config
{
    /// <summary>
    /// 实现编码类型以及包的最大长度
    /// </summary>
    public class PW3335ConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Set only by LoadModel and written through by SaveModel, so LoadModel has to run before
        /// any save.
        /// </summary>
        private ZALVIRIO.SCADA.IO.PW3335.PW3335Config _caldazaDownLoadConfigModel = null;
        private CodeType _codeType;
        private StringFormat _stringFormat;
        /// <summary>
        /// The default of 60 equals the upper bound of the Range attribute below; LoadModel
        /// overwrites it.
        /// </summary>
        private int _maxPackageLength = 60;

        public PW3335ConfigViewModel(BaseDevice device) : base(device)
        {

        }

        #region ==  设备属性  ==

        /// <summary>
        /// 编码类型
        /// </summary>
        [DisplayName("数据格式")]
        public CodeType CodeType
        {
            get
            {
                return _codeType;
            }
            set
            {
                // Assigning an equal value does nothing, so it neither marks the model modified
                // nor raises a notification.
                if (value != _codeType)
                {
                    _codeType = value;
                    IsModify = true;
                    OnPropertyChanged("CodeType");
                }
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
                return _stringFormat;
            }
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
        /// 最大包的长度
        /// </summary>
        [DisplayName("数据包最大长度")]
        [System.ComponentModel.DataAnnotations.Range(1, 60)]
        public int MaxPackageLength
        {
            get
            {
                return _maxPackageLength;
            }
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
        #endregion



        #region == 继承方法 ==

        /// <summary>
        /// 加载设备的模型
        /// </summary>
        public override void LoadModel()
        {
            // A device with no protocol config gets a new PW3335Config attached, so later saves
            // land on the device itself.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.PW3335.PW3335Config();
                _caldazaDownLoadConfigModel = (ZALVIRIO.SCADA.IO.PW3335.PW3335Config)Device.ProtocolConfig;
            }
            else
            {
                // The cast throws InvalidCastException if ProtocolConfig holds some other type.
                _caldazaDownLoadConfigModel = (ZALVIRIO.SCADA.IO.PW3335.PW3335Config)Device.ProtocolConfig;
            }
            CodeType = _caldazaDownLoadConfigModel.CodeType;
            StringFormat = _caldazaDownLoadConfigModel.StringFormat;
            MaxPackageLength = _caldazaDownLoadConfigModel.MaxPackageLength;
            // The setters above flag a change; loading, including creating the default, does not
            // count as a user edit.
            IsModify = false;
        }


        /// <summary>
        /// 保存设备的模型
        /// </summary>
        public override void SaveModel()
        {
            // The values go into the object that Device.ProtocolConfig also references, so no
            // reassignment is needed.
            _caldazaDownLoadConfigModel.CodeType = CodeType;
            _caldazaDownLoadConfigModel.StringFormat = StringFormat;
            _caldazaDownLoadConfigModel.MaxPackageLength = MaxPackageLength;
            IsModify = false;
        }
        #endregion
    }
}
