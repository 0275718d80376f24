/*
 * Holds the grid of OPC UA server address items for one group. It builds each row's view model and
 * trims the columns the shared topic grid would otherwise show. The template tool button is
 * hidden, and the TemplateName and DispatchConfig columns are removed. The first remaining column
 * is told how to construct new rows. Import and export reuse the generic topic-item routines with
 * this item type and a date-stamped default file name.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class OPCUAServerAddrItemsViewModel : TopicItemsViewModel
    {
       public OPCUAServerAddrItemsViewModel(TopicTreeNodeViewModel parent, BaseDataServiceGroup mqttGroup) : base(parent, mqttGroup)
        {
            this.HiddenToolTemplateButton = true;
        }

        public override TopicItemViewModel GetItemViewModelFromItem(TopicItem topicItem)
        {
            // A null item is replaced by a blank OPCUAServerAddrItem so every row has a model.
            if(topicItem==null)
                topicItem = new OPCUAServerAddrItem();
            return new OPCUAServerAddrItemViewModel(this,topicItem as OPCUAServerAddrItem);
        }

        public override bool Import(string fileName, out string error)
        {
            return this.Import<OPCUAServerAddrItemViewModel>(fileName, out error);
        }

        public override List<ColumnInfo> GetColumnInfos()
        {
            List<ColumnInfo> columnInfos = base.GetColumnInfos();
            try
            {
                if (columnInfos != null && columnInfos.Count > 0)
                {
                    // Matching columns are gathered first and removed in a second pass, because
                    // removing from a List while a foreach enumerates it throws.
                    List<ColumnInfo> deleteColumns = new List<ColumnInfo>();
                    foreach (ColumnInfo columnInfo in columnInfos)
                    {
                        if (columnInfo.PropertyName == "TemplateName")
                        {
                            deleteColumns.Add(columnInfo);
                        }
                        else if (columnInfo.PropertyName == "DispatchConfig")
                        {
                            deleteColumns.Add(columnInfo);
                        }
                    }

                    foreach (ColumnInfo columnInfo in deleteColumns)
                    {
                        columnInfos.Remove(columnInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the list is returned trimmed only as far as it got.
                Logger.Exception(ex);
            }

            if (columnInfos?.Count > 0)
            {
                // The arguments (this collection, null item) match the
                // OPCUAServerAddrItemViewModel constructor call in GetItemViewModelFromItem.
                columnInfos[0].ModelConstructParameters = new object[] { this, null};
            }
            return columnInfos;
        }
        public override string GetDefaultExportFileName()
        {
            // The name uses only today's date in year-month-day form, so every export on the same
            // day gets the same default name.
            return "Opcua-" + DateTime.Now.Date.ToString("yyyy-MM-dd");
        }
    }
}
