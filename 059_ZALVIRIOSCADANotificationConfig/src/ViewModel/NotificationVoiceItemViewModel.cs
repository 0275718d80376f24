using System.Collections.Generic;
using ZALVIRIO.SCADA.Notification;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 语音通知条目
    /// </summary>
    public class NotificationVoiceItemViewModel : NotificationBaseItemViewModel
    {
        private List<string> _contents;
        public List<string> Contents
        {
            get { return _contents ?? (_contents = new List<string>()); }
            set { _contents = value; IsModify = true; }
        }

        private bool _isLoop;
        public bool IsLoop
        {
            get { return _isLoop; }
            set { if (_isLoop != value) { _isLoop = value; IsModify = true; OnPropertyChanged("IsLoop"); } }
        }

        private VoiceType _voiceType;
        public VoiceType VoiceType
        {
            get { return _voiceType; }
            set { if (_voiceType != value) { _voiceType = value; IsModify = true; OnPropertyChanged("VoiceType"); } }
        }

        private string _voiceFile;
        public string VoiceFile
        {
            get { return _voiceFile; }
            set { if (_voiceFile != value) { _voiceFile = value; IsModify = true; OnPropertyChanged("VoiceFile"); } }
        }

        public NotificationVoiceItemViewModel(VoiceNotificationItem item)
        {
            Model = item ?? new VoiceNotificationItem();
            NoticeType = "语音";
            LoadModel();
        }

        public override void LoadModel()
        {
            var model = Model as VoiceNotificationItem;
            if (model == null) return;
            NotificationRulesViewModel = new NotificationRulesViewModel(model.Rules, this);
            if (model.Name != null)
            {
                Name = model.Name;
                Contents = model.Contents;
                ContainTitle = model.ContainTitle;
                IsLoop = model.IsLoop;
                VoiceType = model.VoiceType;
                VoiceFile = model.VoiceFile;
                Description = model.Description;
            }
            UpdataConfigDisplay();
        }

        public override void SaveModel()
        {
            var model = Model as VoiceNotificationItem;
            if (model == null) return;
            NotificationRulesViewModel.SaveModel();
            model.Name = Name;
            model.Contents = Contents;
            model.ContainTitle = ContainTitle;
            model.IsLoop = IsLoop;
            model.VoiceType = VoiceType;
            model.VoiceFile = VoiceFile;
            model.Description = Description;
        }

        internal override void UpdataConfigDisplay()
        {
            ConfigDisplay = (VoiceType == VoiceType.File ? VoiceFile : string.Join(",", Contents)) + (IsLoop ? ",循环播放" : "");
        }
    }
}
