/*
 * Presents an HDA server's configuration as a tree and writes edits back to it. LoadModel builds a
 * root node over the server, hangs fixed nodes for the data aggregation source and the extension
 * item group beneath it when each exists, selects the aggregation node, and adds the root as this
 * collection's child. SaveModel has the root's children save themselves, copies database settings
 * from AggregationsViewModel into the aggregation source, and saves the server.
 * AggregationsViewModel is assigned from outside this class and must be set before saving whenever
 * an aggregation source exists.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.ObjectModel;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class HDAServerViewModel : BaseCollectionViewModel<BaseViewModel>
    {

        /// <summary>
        /// Server whose HDAConfig becomes the tree and is saved; it must be non-null when passed to
        /// the constructor, because LoadModel reads it at once.
        /// </summary>
        public HDAServer HDAServer
        {
            get; set;
        }

        /// <summary>
        /// Not assigned here; SaveModel reads its destination and source database settings.
        /// </summary>
        public AggregationsViewModel AggregationsViewModel { get; set; }

        public ExtionItemsViewModel ExtionItemsViewModel { get; set; }
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Root of the tree; stays unset when HDAConfig was null at load.
        /// </summary>
        public TreeNodeViewModel CustomTreeViewModel
        {
            get;
            set;
        }

        public HDAServerViewModel(HDAServer resourceServer)
        {
            HDAServer = resourceServer;

            LoadModel();

        }
        public override void LoadModel()
        {
            // Without a config nothing is built and IsModify keeps its value.
            if (HDAServer.HDAConfig == null)
            {
                Logger.Info("RootGroup is Null");
                return;
            }

            this.CustomTreeViewModel = new TreeNodeViewModel(this.HDAServer);

            if (this.HDAServer.HDAConfig.DataAggregationSource != null)
            {

                // Fixed node: it cannot be renamed, deleted, moved or given siblings or children,
                // and it shows a localized name.
                TreeNodeViewModel dataAggregationNode = new TreeNodeViewModel(this, this.HDAServer.HDAConfig.DataAggregationSource, this.HDAServer)
                {
                    AllowAddSubNode = false,
                    AllowAddSameLevelNode = false,
                    AllowReName = false,
                    AllowDelete = false,
                    EnableDisplayName = true,
                    AllowMove = false,
                    DisplayName = LanguageKeys.GetContent("DataAggregation")
                };
                this.CustomTreeViewModel.AddChild(dataAggregationNode);
                CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(dataAggregationNode, true);

            }

            if (HDAServer.HDAConfig.ExtionItemGroup != null)
            {
                TreeNodeViewModel extensionFieldNode = new TreeNodeViewModel(this, HDAServer.HDAConfig.ExtionItemGroup)
                {
                    AllowAddSubNode = false,
                    AllowAddSameLevelNode = false,
                    AllowReName = false,
                    AllowDelete = false,
                    AllowMove = false,
                    EnableDisplayName = true,
                    DisplayName = LanguageKeys.GetContent("ExtendedDomainArchive")
                };

                this.CustomTreeViewModel.AddChild(extensionFieldNode);
            }

            // The feature nodes sit under this root, so in SaveModel index 0 is the aggregation
            // node only when that source exists; with no source, index 0 is the extension node.
            this.AddChild(this.CustomTreeViewModel);

            // Cleared last so the freshly built tree starts unmodified.
            this.IsModify = false;
        }



        public override void SaveModel()
        {

            try
            {

                foreach (var item in this.CustomTreeViewModel.ChildViewModels)
                {
                    item.SaveModel();
                }
                if (this.CustomTreeViewModel.ChildViewModels.Count > 0)
                    this.CustomTreeViewModel.ChildViewModels[0].SaveModel();
                if (this.CustomTreeViewModel.ChildViewModels.Count > 1)
                    this.CustomTreeViewModel.ChildViewModels[1].SaveModel();

                //获取数据聚合页面的数据

                var taskData = this.CustomTreeViewModel.ChildViewModels.Count > 0 ? this.CustomTreeViewModel.ChildViewModels[0].Model : null;

                // Skipped when there is no aggregation source; a null AggregationsViewModel
                // throws, and the exception is logged and passed on.
                if (this.HDAServer.HDAConfig.DataAggregationSource != null)
                {
                    this.HDAServer.HDAConfig.DataAggregationSource.DestinationConfig = AggregationsViewModel.DesDatabaseConfig;
                    this.HDAServer.HDAConfig.DataAggregationSource.SourceConfig = AggregationsViewModel.DatabaseConfig;
                }
                this.HDAServer.HDAConfig.ExtionItemGroup = CustomTreeViewModel.HDAServer.HDAConfig.ExtionItemGroup;
                HDAServer?.Save();

                this.IsModify = false;

            }
            catch (Exception e)
            {
                // Failures are logged and passed on, so IsModify stays true and the caller shows
                // the error.
                Logger.Error(e.Message);
                throw;
            }


        }

        /// <summary>
        /// Rebuilds rootGroup's ExtionGroups depth first from the tree nodes: it clears the list,
        /// then saves each node, takes its Model as an ExtionItemGroup, appends it and recurses
        /// into the node's children. A null rootGroup does nothing, and a null or empty node list
        /// leaves the root empty. Each Model must be an ExtionItemGroup, or setting Name throws.
        /// Example: nodes A (child B) and C give root groups [A, C], with A holding [B] and C
        /// holding none.
        /// </summary>
        private void RecursionSaveTree(ExtionItemGroup rootGroup, ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            if (rootGroup == null)
            {
                return;
            }
            var rootTopic = rootGroup;
            //Ⅱ、构建根节点
            if (childViewModels == null || childViewModels.Count <= 0)
            {
                rootTopic.ExtionGroups.Clear();
                return;
            }
            else
            {
                rootTopic.ExtionGroups.Clear();

            }
            //Ⅲ、添加子节点（遍历）
            foreach (var item in childViewModels)
            {
                item.SaveModel();
                ExtionItemGroup group = item.Model as ExtionItemGroup;
                // The tree node's name replaces the group's stored name.
                group.Name = item.Name;
                rootTopic.ExtionGroups.Add(group);

                if (item.ChildViewModels?.Count > 0)
                {
                    this.RecursionSaveTree(group, item.ChildViewModels);
                }
                else
                {
                    // A leaf's group keeps no stale sub-groups; the null check skips a missing
                    // collection.
                    group.ExtionGroups?.Clear();
                }
            }
        }
    }


}
