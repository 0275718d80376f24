/*
 * Holds the name, type and description entered for a new resource, raising change notifications
 * only when a value differs from the stored one. The constructor sets all three through their
 * setters and fills a two-entry dictionary mapping text keys to MesResourceType values.
 */
using ZALVIRIO.SCADA.Resource;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Resource.MesResource;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class AddMesResourceViewModel : UICommon.ViewModel.UIModel
    {
        private string _name;
        /// <summary>
        /// Backs the MesResourceType property.
        /// </summary>
        private MesResourceType _notificationType;
        private string _description;

        /// <summary>
        /// Plain auto-property without change notification, unlike Name, MesResourceType and
        /// Description.
        /// </summary>
        public bool IsSave { get; set; }

        public Dictionary<string, MesResourceType> MesResourceTypeDic { get; set; }
        public string Name
        {
            get => _name;
            set
            {
                // Assigning an equal value raises no PropertyChanged.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public MesResourceType MesResourceType
        {
            get => _notificationType;
            set
            {
                if (_notificationType != value)
                {
                    _notificationType = value;
                    OnPropertyChanged(nameof(MesResourceType));
                }
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// The defaults give a Url resource with an empty description. Because the setters run
        /// here, each value that differs from the field default raises PropertyChanged during
        /// construction.
        /// </summary>
        public AddMesResourceViewModel(string name, MesResourceType type = MesResourceType.Url, string des = "")
        {
            Name = name;
            MesResourceType = type;
            Description = des;

            MesResourceTypeDic = new Dictionary<string, MesResourceType>();
            MesResourceTypeDic.Add("Url", MesResourceType.Url);
            MesResourceTypeDic.Add("File", MesResourceType.File);
        }
    }
}
