/*
 * Provides the RabbitMQ variant of the topic item list and its row view model. The list builds
 * RabbitMQItemViewModel rows, sends CSV import through the base generic importer with that row
 * type, and adds Durable, Exclusive and AutoDelete columns to the export layout. Each row holds
 * those three flags as change-notifying properties. LoadModel and SaveModel move the flags between
 * the row and its RabbitMQItem after the base fields, and Clone builds a separate RabbitMQItem
 * from the row's current values.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.RabbitMQ;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class RabbitMQItemsViewModel : TopicItemsViewModel
    {
        public RabbitMQItemsViewModel(TopicTreeNodeViewModel parent, BaseDataServiceGroup mqttGroup)
            : base(parent, mqttGroup)
        {
        }

        /// <summary>
        /// 返回该类的扩展视图
        /// </summary>
        /// <param name="topicItem"></param>
        /// <returns></returns>
        public override TopicItemViewModel GetItemViewModelFromItem(TopicItem topicItem)
        {
            // A null item becomes an empty RabbitMQItem, so a blank row can be created for a new
            // entry.
            if (topicItem == null)
            {
                topicItem = new RabbitMQItem();
            }
            return new RabbitMQItemViewModel(this, topicItem as RabbitMQItem);
        }

        /// <summary>
        /// 从EXCEL(CSV)文件中导入变量数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Import(string fileName, out string error)
        {
            return Import<RabbitMQItemViewModel>(fileName, out error);
        }

        /// <summary>
        /// 获取导出变量EXCEL(CSV)文件中的列数据
        /// </summary>
        /// <returns></returns>
        public override List<ColumnInfo> GetColumnInfos()
        {
            var list = base.GetColumnInfos();
            try
            {
                // BoolConvert maps cell text to bool. The three inserts either all succeed or none
                // do. If the base list has fewer than 6 columns or is null, the first Insert
                // throws, the error is logged, and the list is returned unchanged.
                list.Insert(6, new ColumnInfo("Durable", "持久化", typeof(bool))
                {
                    Rule = new NotNullRule(),
                    Converter = new BoolConvert()
                });
                list.Insert(7, new ColumnInfo("Exclusive", "独占", typeof(bool))
                {
                    Rule = new NotNullRule(),
                    Converter = new BoolConvert()
                });
                list.Insert(8, new ColumnInfo("AutoDelete", "自动删除", typeof(bool))
                {
                    Rule = new NotNullRule(),
                    Converter = new BoolConvert()
                });
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            if (list?.Count > 0)
            {
                // These values match the RabbitMQItemViewModel constructor: this list and a null
                // RabbitMQItem.
                list[0].ModelConstructParameters = new object[] { this, null };
            }
            return list;
        }

        /// <summary>
        /// 获取导出变量EXCEL(CSV)文件字段
        /// </summary>
        /// <returns></returns>
        public override string GetDefaultExportFileName()
        {
            // The name is the prefix plus today's local date as year-month-day, with no extension.
            return "RabbitMq-" + DateTime.Now.Date.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// Row view model for one RabbitMQ topic item. It adds the three queue flags, marked as check
    /// columns with orders 7 to 9, to the base item fields.
    /// </summary>
    public class RabbitMQItemViewModel : TopicItemViewModel
    {
        private bool _durable;
        private bool _exclusive;
        private bool _autoDelete;

        [CustomDatagridCol(ColumnType.Check, "持久化", nameof(Durable), Order = 7)]
        public bool Durable
        {
            get => _durable;
            set
            {
                // Because of the equality guard, assigning the same value neither raises
                // PropertyChanged nor sets IsModify.
                if (_durable != value)
                {
                    _durable = value;
                    OnPropertyChanged(nameof(Durable));
                    IsModify = true;
                }
            }
        }

        [CustomDatagridCol(ColumnType.Check, "独占", nameof(Exclusive), Order = 8)]
        public bool Exclusive
        {
            get => _exclusive;
            set
            {
                if (_exclusive != value)
                {
                    _exclusive = value;
                    OnPropertyChanged(nameof(Exclusive));
                    IsModify = true;
                }
            }
        }

        [CustomDatagridCol(ColumnType.Check, "自动删除", nameof(AutoDelete), Order = 9)]
        public bool AutoDelete
        {
            get => _autoDelete;
            set
            {
                if (_autoDelete != value)
                {
                    _autoDelete = value;
                    OnPropertyChanged(nameof(AutoDelete));
                    IsModify = true;
                }
            }
        }

        public RabbitMQItemViewModel(RabbitMQItemsViewModel mqttItems, RabbitMQItem rabbitMQItem)
            : base(mqttItems, rabbitMQItem)
        {
        }

        /// <summary>
        /// 加载对象属性到视图模型属性合数据字典
        /// </summary>
        public override void LoadModel()
        {
            // A missing model is replaced by an empty RabbitMQItem before the base load, so the
            // cast below has an object to read.
            if (Model == null)
            {
                Model = new ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQItem();
            }
            base.LoadModel();
            // Maps each read/write mode key to its display text. RWModeSelectValue must be one of
            // these three keys, or the indexer throws KeyNotFoundException.
            DicRWMode = new Dictionary<string, string>() { { "ReadOnly", "生产者" }, { "WriteOnly", "消费者" }, { "ReadWrite", "All" } };
            RWModeText = DicRWMode[RWModeSelectValue];
            var m = Model as ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQItem;
            Durable = m.Durable;
            Exclusive = m.Exclusive;
            AutoDelete = m.AutoDelete;
        }

        /// <summary>
        /// 加载视图模型属性合数据字典到对象
        /// </summary>
        public override void SaveModel()
        {
            // Creating an absent model lets SaveModel run on a row that was never loaded. The
            // flags are written after the base save.
            if (Model == null)
            {
                Model = new ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQItem();
            }
            base.SaveModel();
            var m = Model as ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQItem;
            m.Durable = Durable;
            m.Exclusive = Exclusive;
            m.AutoDelete = AutoDelete;
        }

        public override TopicItem Clone()
        {
            // The copy gets a fresh DispatcherSetting, passed to Setting.Clone, rather than the
            // row's own Setting.
            var setting = new ZALVIRIO.SCADA.Common.Diapatcher.DispatcherSetting();
            Setting.Clone(setting);
            // Values come from the row's current properties, not from Model, so edits not yet
            // saved appear in the copy. RWModel takes RWModeSelectValue.
            var mqtt = new ZALVIRIO.SCADA.DataService.RabbitMQ.RabbitMQItem()
            {
                Name = Name,
                Description = Description,
                RWModel = RWModeSelectValue,
                Durable = Durable,
                Exclusive = Exclusive,
                AutoDelete = AutoDelete,
                DispatcherConfig = setting
            };
            return mqtt;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
