/*
 * Tree node for the event area, built either for the EventServer itself or for one EventGroup. The
 * group form copies the group name, wraps its Items in an EventItemsViewModel that becomes
 * DataCollection, and forbids moving the node. SaveModel writes that grid back.
 * CreateTreeNodeViewModel adds empty sibling groups, and row selections are forwarded to the
 * EventServerViewModel.
 */
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 类型列表节点的ViewModel
    /// </summary>
    public class TreeNodeViewModel : TreeNodeBaseViewModel
    {
        public EventServer EventServer { get; set; }
        public EventServerViewModel EventServerViewModel { get; set; }
        public EventItemsViewModel EventItems { get; set; }
        /// <summary>
        /// 是否是同步模式
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Server node: LoadModel is not called and the model is not an EventGroup, so this class
        /// creates no grid for it.
        /// </summary>
        public TreeNodeViewModel(EventServer eventServer)
        {
            EventServer = eventServer;
            Model = eventServer;
        }

        public TreeNodeViewModel(EventServerViewModel eventServerViewModel, EventGroup group)
        {
            if (group is EventGroup)
            {
                TreeItemIcon = (@"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/EventGroup.svg");
            }
            Model = group;
            this.EventServerViewModel = eventServerViewModel;
            // LoadModel reads Model, so it must follow the assignment above.
            LoadModel();
            AllowMove = false;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void LoadModel()
        {
            if (Model is EventGroup eventGroup)
            {
                Name = eventGroup.Name;
                this.EventItems = new EventItemsViewModel(eventGroup.Items, this);
                DataCollection = EventItems;
            }
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            // Needs the grid that LoadModel creates for group nodes.
            DataCollection.SaveModel();
        }

        /// <summary>
        /// 复制控件
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TreeNodeViewModel treeNodeViewModel = null;
            try
            {
                treeNodeViewModel = new TreeNodeViewModel(this.EventServerViewModel, new EventGroup());
            }
            catch (System.Exception)
            {
                throw;
            }
            return treeNodeViewModel;
        }

        internal void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // Skipped on server nodes, where this class never sets EventServerViewModel.
            this.EventServerViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
