/*
 * Represents one MQTT topic item as a grid row, adding publish and subscribe QoS choices and a
 * retain flag to the shared topic-item fields. The MqttItem stores QoS levels as bytes, but they
 * are edited as QosLevel enum names. LoadModel casts the bytes to names, and SaveModel and Clone
 * parse the names back. The combo-box choices come from dictionaries built from the QosLevel enum,
 * and every edit sets IsModify through Modify.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class MqttItemViewModel :TopicItemViewModel
    {
        private string _publishQosLevel;
        private string _subQosLevel;
        /// <summary>
        /// The attribute declares a combo-box column whose items come from PublicQosLevelSrc. The
        /// subscribe column below also uses PublicQosLevelSrc, not SubQosLevelSrc.
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "发布服务等级","PublishQosLevel",ComboBoxItemSource = "PublicQosLevelSrc",ComboBoxTxtDataSource = "PublishQosLevel", Order = 5)]
        public string PublishQosLevel
        {
            get
            {
                return _publishQosLevel;
            }

            set
            {
                if (_publishQosLevel != value)
                {
                    // An empty-string selection is refused, but the notice is still raised so the
                    // grid shows the kept level again.
                    if (value != "")
                    {
                        _publishQosLevel = value;
                        Modify();
                    }
                    OnPropertyChanged("PublishQosLevel");
                }
            }
        }
        [CustomDatagridCol(ColumnType.ComboBox, "订阅服务等级", "SubQosLevel", ComboBoxItemSource = "PublicQosLevelSrc", ComboBoxTxtDataSource = "SubQosLevel", Order = 6)]
        public string SubQosLevel
        {
            get
            {
                return _subQosLevel;
            }

            set
            {
                if (_subQosLevel != value)
                {
                    if (value != "")
                    {
                        _subQosLevel = value;
                        Modify();
                    }

                    OnPropertyChanged("SubQosLevel");
                }
            }
        }
        private bool _retain;
        [CustomDatagridCol(ColumnType.CheckBox, "是否保留", "Retain")]         
        public bool Retain
        {
            get
            {
                return _retain;
            }
            set
            {
                if (_retain != value)
                {
                   _retain= value;
                    Modify();
                    OnPropertyChanged("Retain");
                }
            }
        }

        private Dictionary<string, string> _publicQosLevelSrc = new Dictionary<string, string>();

        public Dictionary<string, string> PublicQosLevelSrc
        {
            get
            {
                return _publicQosLevelSrc;
            }
            set
            {
                if (_publicQosLevelSrc != value)
                {
                    _publicQosLevelSrc = value;
                    OnPropertyChanged("PublicQosLevelSrc");
                }
            }
        }

        private Dictionary<string, string> _subQosLevelSrc = new Dictionary<string, string>();

        public Dictionary<string, string> SubQosLevelSrc
        {
            get
            {
                return _subQosLevelSrc;
            }
            set
            {
                if (_subQosLevelSrc != value)
                {
                    _subQosLevelSrc = value;
                    OnPropertyChanged("SubQosLevelSrc");
                }
            }
        }

        public MqttItemViewModel(MqttItemsViewModel mqttItems, MqttItem mqttItem) : base(mqttItems, mqttItem)
        {
        }

        public override void LoadModel()
        {
            // A row built without a model gets a fresh MqttItem before the shared fields and MQTT
            // fields are read.
            if (Model == null)
            {
                Model = new MqttItem();
            }

            // base.LoadModel fills the shared topic fields first, and the MQTT-specific fields
            // follow.
            base.LoadModel();
            MqttItem mqttItem = Model as MqttItem;
            Retain = mqttItem.Retain;
            // Both choice dictionaries are assigned before the selected level names below.
            PublicQosLevelSrc = EnumHelper.ConvertEnumToDictionary<QosLevel, string, string>();
            SubQosLevelSrc = EnumHelper.ConvertEnumToDictionary<QosLevel, string, string>();
            // The stored byte is cast to QosLevel and shown by name. A byte matching no member
            // shows as its digits, such as "7", and Enum.Parse later reads that back as 7.
            PublishQosLevel = ((QosLevel)mqttItem.PublishQosLevel).ToString();
            SubQosLevel = ((QosLevel) mqttItem.SubQosLevel).ToString();
        }

        public override void SaveModel()
        {
            if (Model == null)
            {
                Model = new MqttItem();
            }

            base.SaveModel();
            MqttItem mqttItem = Model as MqttItem;
            // Enum.Parse here is case-sensitive and throws on null or on a name that is neither a
            // QosLevel member nor a number.
            mqttItem.PublishQosLevel = (byte)(QosLevel)Enum.Parse(typeof(QosLevel), PublishQosLevel);
            mqttItem.SubQosLevel = (byte)(QosLevel)Enum.Parse(typeof(QosLevel), SubQosLevel);
            mqttItem.Retain = Retain;
        }

        /// <summary>
        /// Builds a detached MqttItem with its own copy of the dispatcher settings; Retain is
        /// carried into the copy as well.
        /// </summary>
        public override TopicItem Clone()
        {
            DispatcherSetting dispatchConfig = new DispatcherSetting();
            Setting.Clone(dispatchConfig);
            // RWModel takes the row's selected read/write value. Both QoS names are parsed as in
            // SaveModel, so a bad name throws here too.
            MqttItem mqttItem = new MqttItem
            {
                Name = this.Name,
                Description = this.Description,
                RWModel = RWModeSelectValue,
                PublishQosLevel = (byte)(QosLevel)Enum.Parse(typeof(QosLevel), PublishQosLevel),
                SubQosLevel = (byte)(QosLevel)Enum.Parse(typeof(QosLevel), SubQosLevel),
                Retain = Retain,
                DispatcherConfig = dispatchConfig
            };
            return mqttItem;
        }

        /// <summary>
        /// All three MQTT setters call this method, which marks only this row as modified.
        /// </summary>
        private void Modify()
        {
            IsModify = true;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
