/*
 * Tree node for the custom event area, built either for the CustomEventServer itself or for one
 * CustomEventGroup. Only the group form loads data: LoadModel copies the group name and wraps its
 * Items in a CustomEventItemsViewModel that becomes DataCollection. SaveModel writes that grid
 * back, and row selections from the grid go on to the EventServerViewModel.
 */
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent
{
    /// <summary>
    /// 类型列表节点的ViewModel
    /// </summary>
    public class CustomEventTreeNodeViewModel : TreeNodeBaseViewModel
    {
        /// <summary>
        /// 是否是同步模式
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        public CustomEventServer EventServer { get; set; }

        public EventServerViewModel EventServerViewModel { get; set; }
        /// <summary>
        /// Server node: only the model is stored and LoadModel is not called, so this constructor
        /// creates no grid and leaves EventServerViewModel unset.
        /// </summary>
        public CustomEventTreeNodeViewModel(CustomEventServer eventServer)
        {
            EventServer = eventServer;
            Model = eventServer;
        }

        public CustomEventTreeNodeViewModel(EventServerViewModel eventServerViewModel, CustomEventGroup group)
        {
            // With a null group the icon, name and grid are all left unset, since LoadModel acts
            // only on a CustomEventGroup.
            if (group != null)
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/CustomEvent.svg";

            Model = group;
            EventServerViewModel = eventServerViewModel;
            LoadModel();
            AllowMove = false;
        }
        public CustomEventItemsViewModel EventItems { get; set; }
        public override void LoadModel()
        {
            CustomEventGroup group = Model as CustomEventGroup;
            if (group != null)
            {
                this.Name = group.Name;
                EventItems = new CustomEventItemsViewModel(group.Items, this);
                DataCollection = EventItems;
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            // Depends on LoadModel having set DataCollection, which this class does only for group
            // nodes.
            DataCollection.SaveModel();
        }

        /// <summary>
        /// 复制控件
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            CustomEventTreeNodeViewModel treeNodeViewModel = null;
            try
            {
                // The new child is a custom event group node that shares this node's
                // EventServerViewModel, so saving it back yields a CustomEventGroup.
                treeNodeViewModel = new CustomEventTreeNodeViewModel(this.EventServerViewModel, new CustomEventGroup());
            }
            catch (System.Exception)
            {
                throw;
            }
            return treeNodeViewModel;
        }

        internal void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // Skipped on nodes built with the server constructor, which never sets
            // EventServerViewModel.
            EventServerViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
