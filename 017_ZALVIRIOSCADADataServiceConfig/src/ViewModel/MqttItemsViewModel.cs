/*
 * Supplies the MQTT flavour of the topic item list. It turns stored items into MqttItemViewModel
 * rows and sends CSV import through the base generic importer with that row type. It also extends
 * the base export column list with two QoS columns and names export files from the current date.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public sealed class MqttItemsViewModel : TopicItemsViewModel
    {
        public MqttItemsViewModel(TopicTreeNodeViewModel parent, BaseDataServiceGroup mqttGroup)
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
            // A null item is replaced by an empty MqttItem, so a row can be made for a new, blank
            // entry.
            if (topicItem == null)
            {
                topicItem = new MqttItem();
            }
            return new MqttItemViewModel(this, topicItem as MqttItem);
        }

        /// <summary>
        /// 从EXCEL(CSV)文件中导入变量数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Import(string fileName, out string error)
        {
            return Import<MqttItemViewModel>(fileName, out error);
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
                // Inserting at positions 5 and 6 needs at least 5 base columns. A shorter or null
                // list throws here, the error is logged, and the list comes back without the QoS
                // columns.
                list.Insert(5, new ColumnInfo("PublishQosLevel", "发布服务等级", typeof(string))
                {
                    Rule = new NotNullRule(),
                });
                list.Insert(6, new ColumnInfo("SubQosLevel", "订阅服务等级", typeof(string))
                {
                    Rule = new NotNullRule(),
                });
            }
            catch (Exception e)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Exception(e);
            }
            if (list?.Count > 0)
            {
                // The first column stores the two values used to build a row: this list and a null
                // item.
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
            // The name is the prefix plus the current local date as year-month-day, with no file
            // extension.
            return "Mqtt-" + DateTime.Now.Date.ToString("yyyy-MM-dd");
        }
    }
}
