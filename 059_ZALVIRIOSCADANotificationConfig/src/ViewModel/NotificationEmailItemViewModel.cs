/*
 * Wraps one EmailNotificationItem for editing. The constructor stores the model, tags the item
 * type and calls LoadModel. LoadModel copies the model's fields into these properties and builds a
 * NotificationRulesViewModel over its rules. SaveModel runs the reverse path: it saves the rules
 * first and then writes every property back. Setters flag IsModify so the owning grid knows there
 * are unsaved edits, and UpdataConfigDisplay condenses sender, receivers and send policy into the
 * single ConfigDisplay summary string.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Notification;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationEmailItemViewModel : NotificationBaseItemViewModel
    {
        #region 基本

        private List<string> _contents;

        /// <summary>
        /// The getter lazily creates an empty list, so callers never get null. The setter marks the
        /// item modified but, unlike Sender, raises no OnPropertyChanged.
        /// </summary>
        public List<string> Contents
        {
            get
            {
                return _contents ?? (_contents = new List<string>());
            }
            set
            {
                _contents = value;
                IsModify = true;
            }
        }


        private string _sender;

        public string Sender
        {
            get
            {
                return _sender;
            }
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
            get
            {
                return _receives ?? (_receives = new List<string>());
            }
            set
            {
                _receives = value;
                IsModify = true;
            }
        }
        #endregion

        #region 配置

        private SendOption _sendOption;

        public SendOption SendOption
        {
            get
            {
                return _sendOption;
            }
            set
            {
                if (_sendOption != value)
                {
                    _sendOption = value;
                    IsModify = true;
                    OnPropertyChanged("SendOption");
                }
            }
        }

        /// <summary>
        /// Used for sending and the summary only when SendOption is not Count; this default of 10
        /// stays when LoadModel finds a model without a name.
        /// </summary>
        private int _interval = 10;//min

        public int Interval
        {
            get { return _interval; }
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    IsModify = true;
                    OnPropertyChanged("Interval");
                }
            }
        }

        /// <summary>
        /// Message-count threshold that applies when SendOption is Count; it defaults to 10, like
        /// Interval.
        /// </summary>
        private int _total = 10;

        public int Total
        {
            get { return _total; }
            set
            {
                if (_total != value)
                {
                    _total = value;
                    IsModify = true;
                    OnPropertyChanged("Total");
                }
            }
        }

        #endregion

        public NotificationEmailItemViewModel(EmailNotificationItem item)
        {
            // A null item is replaced by a fresh EmailNotificationItem, so LoadModel and SaveModel
            // always have a model to cast.
            item = item ?? new EmailNotificationItem();
            Model = item;
            NoticeType = "邮箱";
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model == null) return;
            var model = Model as EmailNotificationItem;
            // The rules grid gets this item as its parent, so rule edits flow into this item's
            // IsModify.
            NotificationRulesViewModel = new NotificationRulesViewModel(model.Rules, this);
            // Fields are copied only when the model has a name; otherwise the defaults above stay.
            // Non-null lists are assigned by reference, so edits to Contents and Receives act on
            // the model's own lists.
            if (model.Name != null)
            {
                Name = model.Name;
                Contents = model.Contents;
                ContainTitle = model.ContainTitle;
                Sender = model.Sender;
                Receives = model.Recieves;
                SendOption = model.SendOption;
                Interval = model.Interval;
                Total = model.Total;
                Description = model.Description;
            }
            // Recomputed last so the summary reflects the loaded values.
            UpdataConfigDisplay();
        }
        public override void SaveModel()
        {
            var model = Model as EmailNotificationItem;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            try
            {
                // Rules are written back first. If any step throws, the exception is logged, and
                // the fields after that step keep their previous model values.
                NotificationRulesViewModel.SaveModel();
                model.Name = Name;
                model.Contents = Contents;
                model.ContainTitle = ContainTitle;
                model.Sender = Sender;
                model.Recieves = Receives; 
                model.SendOption = SendOption;
                model.Interval = Interval;
                model.Total = Total;
                model.Description = Description;
            }
            catch (System.Exception exception)
            {
                Common.Log.Logger.Exception(exception);
            }
        }

        /// <summary>
        /// Pieces are appended with trailing commas. Example: Sender "S", Receives ["R1","R2"],
        /// SendOption Count and Total 10 give "S,R1;R2,超过10条发送". With any other SendOption and
        /// Interval 10, the tail becomes "间隔10分钟发送". An empty Sender or an empty Receives list
        /// drops its piece.
        /// </summary>
        internal override void UpdataConfigDisplay()
        {
            string configDisplay = "";
            if (!string.IsNullOrEmpty(Sender))
            {
                configDisplay = configDisplay + Sender + ",";
            }
            if (Receives.Count > 0)
            {
                configDisplay = configDisplay + string.Join(";", Receives) + ",";
            }
            if (SendOption == SendOption.Count)
            {
                configDisplay = configDisplay + "超过" + Total.ToString() + "条发送";
            }
            else
            {
                configDisplay = configDisplay + "间隔" + Interval.ToString() + "分钟发送";
            }
            ConfigDisplay = configDisplay;
        }
    }
}
