/*
 * Edits a device's protocol settings in a configuration view. LoadModel binds to the device's
 * protocol model, creating it when absent, and copies its port into the view. SaveModel writes the
 * port back into that same cached model, so LoadModel must run first. Each setter ignores
 * unchanged values and otherwise raises a change notification, and most of them also mark the view
 * modified.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.CaldaZaDownloader;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.SolvaLor
{
    public class SolvaLorViewModel : IOConfigBaseViewModel
    {

        private ZALVIRIO.SCADA.IO.CaldaZaDownloader.SolvaLor _caldazaDownLoadConfigModel;

        private CodeType _codeType;

        private StringFormat _stringFormat;

        /// <summary>
        /// The default of 60 sits at the top of the range allowed on MaxPackageLength.
        /// </summary>
        private int _maxPackageLength = 60;

        private int _ProgramPort = 8888;

        public SolvaLorViewModel(BaseDevice device) : base(device)
        {
        }

        [System.ComponentModel.DisplayName("数据格式")]
        public ZALVIRIO.SCADA.IOCore.Config.CodeType CodeType
        {
            get { return _codeType; }
            set
            {
                // Assigning the current value does nothing: IsModify keeps its state and no
                // PropertyChanged fires.
                if (value != _codeType)
                {
                    _codeType = value;
                    this.IsModify = true;
                    OnPropertyChanged("CodeType");
                }
            }
        }

        /// <summary>
        /// 字符串编码格式
        /// </summary>
        [AutoViewProperty("字符串编码", LanguageSourceKey = "StringCoding")]
        [System.ComponentModel.DisplayName("字符串编码")]
        public ZALVIRIO.SCADA.IOCore.Device.StringFormat StringFormat
        {
            get { return _stringFormat; }
            set
            {
                if (value != _stringFormat)
                {
                    _stringFormat = value;
                    this.IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }
        [System.ComponentModel.DisplayName("数据包最大长度")]
        [Range(1, 60)]
        public int MaxPackageLength
        {
            get { return _maxPackageLength; }
            set
            {
                if (value != _maxPackageLength)
                {
                    _maxPackageLength = value;
                    this.IsModify = true;
                    OnPropertyChanged("MaxPackageLength");
                }
            }
        }
        [System.ComponentModel.DisplayName("程序与固件端口")]
        [Range(0, 65535)]
        public int ProgramPort
        {
            get { return _ProgramPort; }
            set
            {
                if (value != _ProgramPort)
                {
                    _ProgramPort = value;
                    OnPropertyChanged("ProgramPort");
                }

            }
        }

        #region override

        public override void LoadModel()
        {
            // A device with no protocol configuration yet gets a fresh model attached, so later
            // saves land on the device.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.CaldaZaDownloader.SolvaLor();
                this._caldazaDownLoadConfigModel = (ZALVIRIO.SCADA.IO.CaldaZaDownloader.SolvaLor)Device.ProtocolConfig;
            }
            else
            {
                // The cast throws InvalidCastException if the device holds a protocol
                // configuration of another type.
                this._caldazaDownLoadConfigModel = (ZALVIRIO.SCADA.IO.CaldaZaDownloader.SolvaLor)Device.ProtocolConfig;
            }
            ProgramPort = _caldazaDownLoadConfigModel.ProgramPort;
            // Resetting after copying values means a just-loaded view does not report unsaved
            // changes.
            this.IsModify = false;
        }

        public override void SaveModel()
        {
            // This writes into the model cached by LoadModel; calling it without a prior load
            // dereferences a null field.
            _caldazaDownLoadConfigModel.ProgramPort = ProgramPort;
            this.IsModify = false;
        }
        #endregion

    }
}
