/*
 * Edits a retention policy's name and its duration in whole hours: LoadModel copies from the
 * RetentionPolicy object into the properties and SaveModel writes them back, so RetentionPolicy
 * must be assigned before either is called.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class AddRpViewModelBase : BaseViewModel
    {
        private String _name;
        public RetentionPolicy RetentionPolicy { get; set; }
        [DisplayName("名称")]
        [Required]
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // A value that fails CheckNameValid is dropped silently: the old name stays and no
                // change notice is raised.
                if (_name != value&&CheckNameValid(value))
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public Boolean NameEdit { get; set; }
        private int _duration;
        /// <summary>
        /// 小时
        /// </summary>
        [DisplayName("过期时间(单位:h)")]
        [Required]
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        public AddRpViewModelBase()
        {
        }

        public override void LoadModel()
        {
            Name = RetentionPolicy.Name;
            // An empty duration string skips the conversion, leaving Duration at its current
            // value, which is 0 on a new instance.
            if (!String.IsNullOrEmpty(RetentionPolicy.Duration))
            {
                Duration = RetentionPolicy.ConvertDurationToHours(RetentionPolicy.Duration);
            }
        }

        public override void SaveModel()
        {
            RetentionPolicy.Name = Name;
            // The hour count is stored with an h suffix, e.g. Duration 24 becomes "24h".
            RetentionPolicy.Duration = $"{Duration}h";
        }
    }
}
