using System.Collections.Generic;
using ZALVIRIO.SCADA.Notification;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 短信通知条目
    /// </summary>
    public class NotificationSMSItemViewModel : NotificationBaseItemViewModel
    {
        private List<string> _contents;
        public List<string> Contents
        {
            get { return _contents ?? (_contents = new List<string>()); }
            set { _contents = value; IsModify = true; }
        }

        private string _sender;
        public string Sender
        {
            get { return _sender; }
            set
            {
                if (!Equals(_sender, value))
                {
                    _sender = value;
                    IsModify = true;
                    OnPropertyChanged("Sender");
                }
            }
        }

        private List<string> _receives;
        public List<string> Receives
        {
            get { return _receives ?? (_receives = new List<string>()); }
            set { _receives = value; IsModify = true; }
        }

        public NotificationSMSItemViewModel(SMSNotificationItem item)
        {
            Model = item ?? new SMSNotificationItem();
            NoticeType = "短信";
            LoadModel();
        }

        public override void LoadModel()
        {
            var model = Model as SMSNotificationItem;
            if (model == null) return;
            NotificationRulesViewModel = new NotificationRulesViewModel(model.Rules, this);
            if (model.Name != null)
            {
                Name = model.Name;
                Contents = model.Contents;
                ContainTitle = model.ContainTitle;
                Sender = model.Sender;
                Receives = model.Recieves;
                Description = model.Description;
            }
            UpdataConfigDisplay();
        }

        public override void SaveModel()
        {
            var model = Model as SMSNotificationItem;
            if (model == null) return;
            NotificationRulesViewModel.SaveModel();
            model.Name = Name;
            model.Contents = Contents;
            model.ContainTitle = ContainTitle;
            model.Sender = Sender;
            model.Recieves = Receives;
            model.Description = Description;
        }

        internal override void UpdataConfigDisplay()
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(Sender)) parts.Add(Sender);
            if (Receives.Count > 0) parts.Add(string.Join(";", Receives));
            ConfigDisplay = string.Join(",", parts);
        }
    }
}
