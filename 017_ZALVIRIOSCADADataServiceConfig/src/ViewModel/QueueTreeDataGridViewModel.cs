/*
 * Builds the queue group tree from a collection of BaseDataServiceGroup objects and writes the
 * tree back into that collection. LoadModel guarantees at least one top-level group and creates a
 * root QueueTreeNodeViewModel over the whole collection. It then hangs one node per group under
 * the root, recursing through each group's Groups. SaveModel walks the same shape in reverse: each
 * node saves itself, its model is re-added, and RecursionSaveTree rebuilds nested Groups from the
 * child nodes. Both methods end by clearing IsModify.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class QueueTreeDataGridViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// The same collection is also stored as Model, and SaveModel clears and refills it in
        /// place.
        /// </summary>
        public ObjectCollection<GroupLink, BaseDataServiceGroup> QueueGroups { get; set; }

        public DataLinkViewModel DataLinkViewModel { get; set; }

        /// <summary>
        /// Root node of the tree; its children are the top-level group nodes.
        /// </summary>
        public QueueTreeNodeViewModel CustomTreeViewModel { get; set; }
        #region 构造函数

        public QueueTreeDataGridViewModel(ObjectCollection<GroupLink, BaseDataServiceGroup> queueGroups, DataLinkViewModel dataLinkViewModel)
        {
            QueueGroups = queueGroups;
            this.Model = queueGroups;
            this.DataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }
        #endregion

        public override void LoadModel()
        {
            if (QueueGroups == null)
            {
                Logger.Trace("QueueGroups is Null");
                return;
            }
           
            // An empty collection gets a default group, so the tree always has a first node to
            // select below.
            if (QueueGroups.Count <= 0)
            {
                QueueGroups.Add(new BaseDataServiceGroup() { Name = "MQGroup1" });
            }

            CustomTreeViewModel = new QueueTreeNodeViewModel(QueueGroups);
            this.AddChild(CustomTreeViewModel);

            foreach (var queueTopicGroup in QueueGroups)
            {
                QueueTreeNodeViewModel topicTreeNode = new QueueTreeNodeViewModel(queueTopicGroup);
                RecursionCreateTree(topicTreeNode, queueTopicGroup.Groups);
                CustomTreeViewModel.AddChild(topicTreeNode);
            }
            // Selects the first top-level group; ChildViewModels[0] exists because the collection
            // cannot be empty at this point.
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(CustomTreeViewModel.ChildViewModels[0], true);
            //此时由于数据初始化，需要重置Modify为false
            IsModify = false;
        }

        public override void SaveModel()
        {
            // The collection is rebuilt in tree order, so groups deleted or reordered in the tree
            // show up that way after saving.
            QueueGroups.Clear();
            // The foreach casts every child of the root to QueueTreeNodeViewModel.
            foreach (QueueTreeNodeViewModel queueTreeNode in CustomTreeViewModel.ChildViewModels)
            {
                queueTreeNode.SaveModel();
                var model = queueTreeNode.Model as BaseDataServiceGroup;
                RecursionSaveTree(model, queueTreeNode.ChildViewModels);
                QueueGroups.Add(model);
            }
            IsModify = false;
        }

        private void RecursionCreateTree(QueueTreeNodeViewModel parentTreeNode, ObjectCollection<BaseDataServiceGroup, BaseDataServiceGroup> childQueueGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }

            if (childQueueGroups == null || childQueueGroups.Count <= 0)
            {
                return;
            }

            // Adds one node per child group and descends into each group's own Groups, so any
            // nesting depth is mirrored in the tree.
            foreach (var queueGroup in childQueueGroups)
            {
                QueueTreeNodeViewModel queueTreeNode = new QueueTreeNodeViewModel(queueGroup);
                parentTreeNode.AddChild(queueTreeNode);
                if (queueGroup.Groups?.Count > 0)
                {
                    RecursionCreateTree(queueTreeNode, queueGroup.Groups);
                }
            }
        }

        private void RecursionSaveTree(BaseDataServiceGroup parentQueueGroup, ObservableCollection<TreeNodeBaseViewModel> childTreeNodes)
        {
            if (parentQueueGroup == null)
            {
                return;
            }

            // The parent's nested groups are cleared first, so only groups still present as child
            // nodes are written back.
            parentQueueGroup.Groups?.Clear();

            if (childTreeNodes == null || childTreeNodes.Count <= 0)
            {
                return;
            }

            foreach (var topicTreeNodeViewModel in childTreeNodes)
            {
                topicTreeNodeViewModel.SaveModel();
                var item = topicTreeNodeViewModel.Model as BaseDataServiceGroup;
                if (item != null)
                    parentQueueGroup.Groups.Add(item);

                // The child's own Groups list is cleared before recursing, so a node with no child
                // nodes ends up with an empty Groups list.
                item.Groups.Clear();
                if (topicTreeNodeViewModel.ChildViewModels?.Count > 0)
                {
                    RecursionSaveTree(item, topicTreeNodeViewModel.ChildViewModels);
                }
            }
        }

    }

   
    

}
