/*
 * Tree node for the notification area, built either for the NotificationServer itself, named
 * "NotificationServer", or for one NotificationGroup. Only the group form loads data: LoadModel
 * copies the group name and wraps its Items in a NotificationItemsViewModel that becomes
 * DataCollection. SaveModel writes that grid back. CreateTreeNodeViewModel makes empty sibling
 * groups, and row selections go up to the server view model.
 */
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 类型列表节点的ViewModel
    /// </summary>
    public class TreeNodeNotificationViewModel : TreeNodeBaseViewModel
    {
        public NotificationServer NotificationServer { get; set; }
        public EventServerViewModel NotificationServerViewModel { get; set; }
        public NotificationItemsViewModel NotificationItemsViewModel { get; set; }
        /// <summary>
        /// 是否是同步模式
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Server node: LoadModel is not called, so this constructor creates no grid and leaves
        /// NotificationServerViewModel unset.
        /// </summary>
        public TreeNodeNotificationViewModel(NotificationServer notificationServer)
        {
            NotificationServer = notificationServer;
            Model = notificationServer;
            Name = "NotificationServer";
        }

        public TreeNodeNotificationViewModel(EventServerViewModel notificationServerViewModel, NotificationGroup group)
        {
            // True only for a non-null group, so a null group gets no icon; LoadModel's switch
            // likewise falls to default for null.
            if (group is NotificationGroup)
            {
                TreeItemIcon = (@"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Notice.svg");
            }
            Model = group;
            NotificationServerViewModel = notificationServerViewModel;
            LoadModel();
            AllowMove = false;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void LoadModel()
        {
            switch (Model)
            {
                case NotificationGroup notificationGroup:
                    {
                        Name = notificationGroup.Name;
                        // Each LoadModel call builds a new grid and replaces the previous
                        // DataCollection.
                        NotificationItemsViewModel = new NotificationItemsViewModel(notificationGroup.Items, this);
                        DataCollection = NotificationItemsViewModel;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            DataCollection.SaveModel();
        }

        /// <summary>
        /// 复制控件
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TreeNodeNotificationViewModel treeNodeViewModel = null;
            try
            {
                // The new node gets an empty NotificationGroup and shares this node's
                // NotificationServerViewModel; the catch only rethrows.
                treeNodeViewModel = new TreeNodeNotificationViewModel(this.NotificationServerViewModel, new NotificationGroup());
            }
            catch (System.Exception)
            {
                throw;
            }
            return treeNodeViewModel;
        }

        public void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // The call is skipped on server nodes, where NotificationServerViewModel is not set.
            NotificationServerViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
