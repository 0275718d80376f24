/*
 * Tree node for a queue group, paired with a QueueDataGridViewModel that shows the group's items.
 * One constructor wraps the whole group collection and is used for the root. The other wraps a
 * single group, loads its name and creates the grid as DataCollection. SaveModel lets the grid
 * write the items first and then copies the node name onto the group. The node also answers
 * duplicate-name and duplicate-tag-path checks by looking at grid rows.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Linq;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class QueueTreeNodeViewModel : TreeNodeBaseViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        #region 构造函数

        /// <summary>
        /// The root constructor does not call LoadModel; its Model is a collection rather than a
        /// group, so it gets no name or grid here.
        /// </summary>
        public QueueTreeNodeViewModel(ObjectCollection<GroupLink, BaseDataServiceGroup> queueGroups)
        {
            Model = queueGroups;
        }

        public QueueTreeNodeViewModel(BaseDataServiceGroup dataServiceGroup)
        {
            // MQGroup is the default name prefix for groups added under this node.
            NewGroupDefaultName = "MQGroup";

            if (dataServiceGroup == null)
                dataServiceGroup = new BaseDataServiceGroup();
            Model = dataServiceGroup;
            LoadModel();
        }
        #endregion

        public override bool CanExecuteDeleteCurrentNode()
        {
            if (!base.CanExecuteDeleteCurrentNode())
            {
                return false;
            }

            // A top-level group cannot be deleted while it is the only one under the root, so at
            // least one group always remains.
            if (IsRootNode() && (Parent as QueueTreeNodeViewModel).ChildViewModels.Count <= 1)
            {
                return false;
            }

            return true;
        }

        public override bool CheckDataIfExistSameGroupName(string inputNodeName)
        {
            bool result = false;
            if (ParentNode != null)
            {
                // Duplicate names are looked up among the rows of the parent node's grid through
                // ContainsName; a missing or empty grid means no duplicate.
                QueueDataGridViewModel queueDataGridViewModel = ParentNode.DataCollection as QueueDataGridViewModel;
                if (queueDataGridViewModel != null && queueDataGridViewModel.ChildViewModels?.Count > 0)
                {
                    if (queueDataGridViewModel.ContainsName(inputNodeName))
                        result = true;
                }
            }
            return result;
        }

        public override void LoadModel()
        {
            BaseDataServiceGroup model = Model as BaseDataServiceGroup;
            if (model == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            Name = model.Name;
            DataCollection = new QueueDataGridViewModel(this, model);
        }

        public override void SaveModel()
        {
            BaseDataServiceGroup model = Model as BaseDataServiceGroup;
            if (model == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // The grid's SaveModel refills the group's Items. Its Model is the group passed in at
            // LoadModel, and that group then takes the node name.
            DataCollection?.SaveModel();
            model = DataCollection?.Model as BaseDataServiceGroup;
            if (model != null)
                model.Name = Name;
            Model = model;
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            QueueTreeNodeViewModel queueTreeNode = null;
            try
            {
                // New child nodes start from an empty group, so they get an empty item grid.
                queueTreeNode = new QueueTreeNodeViewModel(new BaseDataServiceGroup());
            }
            catch (Exception)
            {
                throw;
            }

            return queueTreeNode;
        }

        /// <summary>
        /// 判断用户输入的路径是否与数据表格中的主题路径有相同的值
        /// </summary>
        /// <param name="tagPath"></param>
        /// <returns></returns>
        public bool ExistUseSameTagPath(string tagPath)
        {
            QueueDataGridViewModel queueDataGridViewModel = DataCollection as QueueDataGridViewModel;

            if (queueDataGridViewModel == null)
            {
                return false;
            }

            // Returns true on the first row whose FullTagPath equals tagPath under ordinal string
            // equality.
            foreach (var queueItemViewModel in queueDataGridViewModel.ChildViewModels)
            {
                QueueItemViewModel vm = queueItemViewModel as QueueItemViewModel;

                if (vm?.FullTagPath == tagPath)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
