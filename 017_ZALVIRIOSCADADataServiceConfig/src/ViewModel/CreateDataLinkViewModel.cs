/*
 * Backs the dialog that creates a new data link. It proposes a name that the given tree does not
 * yet use (Mqtt1 at start) and picks a new default name whenever the link type changes. CanConfirm
 * stays false while the name collides with an existing node. CreateDataLink then builds a
 * GroupLink whose config matches the chosen type, enabled, named and described from the dialog
 * fields.
 */
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.Common.Object;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class CreateDataLinkViewModel : NotifyPropertyChanged
    {
        public CreateDataLinkViewModel(DataLinkTreeViewModel treeViewModel)
        {
            DataLinkTreeViewModel = treeViewModel;
            Init();
        }

        private void Init()
        {
            Name = CreateNewName("Mqtt", 1);

        }

        /// <summary>
        /// Recurses with an increasing number until the tree has no node with that name; num 0
        /// tries the bare base name first. With Mqtt1 and Mqtt2 taken, CreateNewName("Mqtt", 1)
        /// returns Mqtt3, while CreateNewName("OPCUAServer", 0) returns OPCUAServer, or
        /// OPCUAServer1 if that exists.
        /// </summary>
        private string CreateNewName(string baseName, int num)
        {
            var str = baseName;
            if (num > 0)
                str = baseName + num.ToString();

            if (DataLinkTreeViewModel.ContainsName(str))
                str = CreateNewName(baseName, num + 1);
            return str;
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    // Uniqueness is checked only when the name actually changes, and before
                    // listeners are notified.
                    CheckCanConfirm();
                    OnPropertyChanged("Name");
                }
            }
        }

        private Dictionary<string, DataLinkType> _dataTypeDic;
        public Dictionary<string, DataLinkType> DataTypeDic
        {
            // Built lazily from DataLinkTypeHelper on the first read.
            get { return _dataTypeDic ?? (_dataTypeDic = DataLinkTypeHelper.GetDataLinkTypeDic()); }
            set
            {
                _dataTypeDic = value;
                OnPropertyChanged("DataTypeDic");
            }
        }

        /// <summary>
        /// Starts at Mqtt, matching the Mqtt1 name that Init proposes.
        /// </summary>
        DataLinkType _dLSelectVaue = DataLinkType.Mqtt;

        public DataLinkType DLSelectVaue
        {
            get { return _dLSelectVaue; }
            set
            {
                _dLSelectVaue = value;
                // Types other than these three keep the current name.
                if (value == DataLinkType.Mqtt)
                    Name = CreateNewName("Mqtt", 1);
                if (value == DataLinkType.RabbitMQ)
                    Name = CreateNewName("RabbitMQ", 1);
                if (value == DataLinkType.OPCUAServer)
                    Name = CreateNewName("OPCUAServer", 0);
                OnPropertyChanged("DLSelectVaue");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private bool _canConfirm;
        public bool CanConfirm
        {
            get { return _canConfirm; }
            set
            {
                _canConfirm = value;
                OnPropertyChanged("CanConfirm");
            }
        }

        public DataLinkTreeViewModel DataLinkTreeViewModel { get; set; }

        private void CheckCanConfirm()
        {
            // Re-evaluated against the tree each time, so changing back to an unused name enables
            // confirmation again.
            CanConfirm = !DataLinkTreeViewModel.ContainsName(Name);
        }

        internal DataLink CreateDataLink()
        {
            DataLink dataLink;
            // Each of the four handled types yields a GroupLink whose LinkConfig has the matching
            // type and is enabled, with Name set on the link and Description on its config. Any
            // other type yields null.
            switch (DLSelectVaue)
            {
                case DataLinkType.Queue:
                    dataLink = new GroupLink();
                    dataLink.LinkConfig = new QueueLinkConfig();
                    dataLink.LinkConfig.Enable = true;
                    (dataLink as BaseObject).Name = Name;
                    (dataLink.LinkConfig as QueueLinkConfig).Description = Description;
                    break;
                case DataLinkType.Mqtt:
                    dataLink = new GroupLink();
                    dataLink.LinkConfig = new ZALVIRIO.SCADA.DataService.Mqtt.MqttLinkConfig();
                    dataLink.LinkConfig.Enable = true;
                    (dataLink as BaseObject).Name = Name;
                    (dataLink.LinkConfig as ZALVIRIO.SCADA.DataService.Mqtt.MqttLinkConfig).Description = Description;
                    break;
                case DataLinkType.RabbitMQ:
                    dataLink = new GroupLink();
                    dataLink.LinkConfig = new ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQLinkConfig();
                    dataLink.LinkConfig.Enable = true;
                    (dataLink as BaseObject).Name = Name;
                    (dataLink.LinkConfig as ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQLinkConfig).Description = Description;
                    break;
                case DataLinkType.OPCUAServer:
                    dataLink = new GroupLink();
                    dataLink.LinkConfig = new ZALVIRIO.SCADA.DataService.OPCUAServer.OPCUAServerLinkConfig();
                    dataLink.LinkConfig.Enable = true;
                    (dataLink as BaseObject).Name = Name;
                    (dataLink.LinkConfig as ZALVIRIO.SCADA.DataService.OPCUAServer.OPCUAServerLinkConfig).Description = Description;
                    break;
                default:
                    dataLink = null;
                    break;
            }
            return dataLink;
        }
    }
}
