/*
 * Tree node for the HDA server configuration. One constructor makes the root node for a server.
 * The other two wrap a data aggregation source or an extension item group, pick an icon and call
 * LoadModel. LoadModel builds the matching grid collection and assigns it to DataCollection.
 * Saving delegates to that collection, and new child nodes are aggregation source nodes that share
 * this node's server.
 */
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Server;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.HDA.ExtensionData;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class TreeNodeViewModel : TreeNodeBaseViewModel
    {
        public HDAServer HDAServer { get; set; }
        public HDAServerViewModel HDAServerViewModel { get; set; }
        public AggregationsViewModel AggregationsViewModel { get; set; }

        public ExtionItemsViewModel ExtionItemsViewModel { get; set; }
        protected override bool IsModelMap
        {
            get;
            set;
        } = true;
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public TreeNodeViewModel(HDAServer resourceServer)
        {
            // The root node keeps the server as its model and a fixed name, and does not call
            // LoadModel.
            HDAServer = resourceServer;
            this.Model = resourceServer;
            this.Name = @"HDAServer";
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TreeNodeViewModel(HDAServerViewModel resourceServerViewModel, DataAggregationSource group, HDAServer hDAServer)
        {
            // Set before LoadModel runs, because loading passes the server to the aggregation
            // collection.
            HDAServer = hDAServer;
            // A null source still makes a node, without an icon. LoadModel then finds no matching
            // model and leaves DataCollection unset.
            if (group != null)
            {
                this.TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Email.svg";
            }

            this.Model = group;
            this.HDAServerViewModel = resourceServerViewModel;

            LoadModel();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TreeNodeViewModel(HDAServerViewModel resourceServerViewModel, ExtionItemGroup group)
        {
            // This constructor takes no server, so HDAServer stays unset on extension group nodes.
            if (group != null)
            {
                this.TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/CustomEvent.svg";
            }

            this.Model = group;
            this.HDAServerViewModel = resourceServerViewModel;

            LoadModel();
        }

        #endregion 构造函数

        #region 重写父类方法
        /// <summary>
        /// 装载Model数据
        /// </summary>
        public override void LoadModel()
        {
            // The model's runtime type picks the branch. A model of neither type leaves Name and
            // DataCollection as they were.
            DataAggregationSource coll = this.Model as DataAggregationSource;
            if (coll != null)
            {
                this.Name = coll.Name;
                this.AggregationsViewModel = new AggregationsViewModel(coll, HDAServer);
                this.DataCollection = AggregationsViewModel;
            }
            else
            {
                ExtionItemGroup group = this.Model as ExtionItemGroup;
                if (group != null)
                {
                    this.Name = group.Name;
                    this.ExtionItemsViewModel = new ExtionItemsViewModel(group);
                    this.DataCollection = ExtionItemsViewModel;
                }
            }
        }

        /// <summary>
        /// 把Model数据保存到数据库
        /// </summary>
        public override void SaveModel()
        {
            // Skips saving when the collection reports no changes.
            if (!this.DataCollection.IsModify)
            {
                return;
            }

            this.DataCollection.SaveModel();
        }

        /// <summary>
        /// 创建子节点
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TreeNodeViewModel newNode = null;
            try
            {
                // The child starts from a new, empty aggregation source and shares this node's
                // server and server view model.
                newNode = new TreeNodeViewModel(HDAServerViewModel, new DataAggregationSource(), this.HDAServer);
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }

            return newNode;
        }

        #endregion 重写父类方法
    }
}
