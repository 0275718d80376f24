using ZALVIRIO.SCADA.Notification;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 新建通知条目：名称、类型、描述；确定后 IsSave 为真
    /// </summary>
    public class AddNotificationViewModel
    {
        public AddNotificationViewModel(string name, NotificationType notificationType, string description)
        {
            Name = name;
            NotificationType = notificationType;
            Description = description;
        }

        public string Name { get; set; }

        public NotificationType NotificationType { get; set; }

        public string Description { get; set; }

        public bool IsSave { get; set; }
    }
}
