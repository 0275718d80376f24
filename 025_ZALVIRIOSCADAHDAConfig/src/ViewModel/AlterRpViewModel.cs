/*
 * Retention-policy editor for an existing policy: the constructor assigns the policy and loads it
 * at once, and Name is redeclared over its own backing field with the ReadOnly attribute while
 * keeping the same CheckNameValid filter as the base.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.InfluxDB.Entities;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class AlterRpViewModel : AddRpViewModelBase
    {
        private  String _name;
        public AlterRpViewModel(RetentionPolicy retentionPolicy)
        {
            RetentionPolicy = retentionPolicy;
            LoadModel();
        }

        [DisplayName("名称")]
        [ReadOnly(true)]
        [Required]
        public override string Name
        {
            get => _name;
            set
            {
                if (_name != value&&CheckNameValid(value))
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }


    }
}
