/*
 * Exposes a RemoteIOConfig's IP address, channel, reverse flag and enable flag as editable,
 * change-notifying properties. The constructor copies the config's values into these properties
 * through LoadModel. Edits stay in the view model until SaveModel writes all four back to the same
 * config object. ControlModel carries the config's IsReverse value under a different name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IO.SMT;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IO.SMTConfig
{
    public class RemoteIOConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// The config given to the constructor; it is the only source LoadModel reads and the only
        /// target SaveModel writes.
        /// </summary>
        private RemoteIOConfig _nxtCofig;
        public RemoteIOConfigViewModel(RemoteIOConfig config)
        {
            this._nxtCofig = config;
            // Runs through the setters, so each property that differs from its default raises a
            // change notification during construction.
            this.LoadModel();
        }

        private string _IpAddress;
        [DisplayName("远程IO地址")]
        [IsIPAddress]
        public string IpAddress
        {
            get
            {
                return _IpAddress;
            }

            set
            {
                // Assigning the value already held raises no notification, so rebinding an
                // unchanged value stays silent.
                if (value != this._IpAddress)
                {
                    this._IpAddress = value;
                    this.OnPropertyChanged("IpAddress");
                }
            }
        }

        private int _IOChannel;
        [DisplayName("IO通道")]
        [Range(0,7)]
        public int IOChannel
        {
            get
            {
                return _IOChannel;
            }

            set
            {
                if (value != this._IOChannel)
                {
                    this._IOChannel = value;
                    this.OnPropertyChanged("IOChannel");
                }
            }
        }

        /// <summary>
        /// Backs the config's IsReverse flag: a config with IsReverse true loads as ControlModel
        /// true.
        /// </summary>
        private bool _ControlModel;
        [DisplayName("控制模式")]
        [Limitative]
        public bool ControlModel
        {
            get
            {
                return _ControlModel;
            }

            set
            {
                if (value != this._ControlModel)
                {
                    this._ControlModel = value;
                    this.OnPropertyChanged("ControlModel");
                }
            }
        }

        private bool _IsEnable;
        [DisplayName("是否启用")]
        public bool IsEnable
        {
            get
            {
                return _IsEnable;
            }

            set
            {
                if (value != this._IsEnable)
                {
                    this._IsEnable = value;
                    this.OnPropertyChanged("IsEnable");
                }
            }
        }

        /// <summary>
        /// Replaces all four properties with the config's values, discarding any unsaved edits.
        /// </summary>
        public override void LoadModel()
        {
            this.IpAddress=_nxtCofig.IpAddress;
            this.IOChannel = _nxtCofig.IOChannel;
            this.ControlModel = _nxtCofig.IsReverse;
            this.IsEnable = _nxtCofig.IsEnable;
        }

        /// <summary>
        /// Writes the current values back as they stand, overwriting the config's earlier values.
        /// </summary>
        public override void SaveModel()
        {
            _nxtCofig.IpAddress = this.IpAddress;
            _nxtCofig.IOChannel = this.IOChannel;
            _nxtCofig.IsReverse = this.ControlModel;
            _nxtCofig.IsEnable = this.IsEnable;
        }
    }
}
