/*
 * Collects one text per matching event and mails the texts together as one body. In Count mode the
 * mail goes as soon as Total texts are pending. In Interval mode it goes on the first one-second
 * tick at least Interval minutes after the last send. Events and timer ticks arrive on different
 * threads, so both paths lock the pending list. The sender mailbox and recipients are resolved by
 * full name only at send time, and the SMTP call runs on a background task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.Notification.Email;
using ZALVIRIO.SCADA.Notification.Helper;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 邮件通知：发送设备为邮箱资源，收件人为联系人（或联系人分组），内容攒够条数或到间隔时间一起发送
    /// </summary>
    public class EmailNotificationItem : BaseNotificationItem
    {
        public override NotificationType NotificationType
        {
            get { return NotificationType.Email; }
        }

        public List<string> Contents { get; set; } = new List<string>();

        /// <summary>
        /// 邮箱资源全路径
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// 联系人全路径
        /// </summary>
        public List<string> Recieves { get; set; } = new List<string>();

        public SendOption SendOption { get; set; }

        /// <summary>
        /// 间隔分钟
        /// </summary>
        public int Interval { get; set; } = 10;

        /// <summary>
        /// 发送条数
        /// </summary>
        public int Total { get; set; } = 10;

        /// <summary>
        /// Doubles as the lock object and holds the texts not yet sent.
        /// </summary>
        private readonly List<string> _pending = new List<string>();

        /// <summary>
        /// Starts at construction, so the first Interval-mode send waits Interval minutes from when
        /// the item was created or loaded.
        /// </summary>
        private DateTime _lastSend = DateTime.Now;

        public override void Notify(EventRecord record)
        {
            lock (_pending)
            {
                _pending.Add(ContentHelper.GetContent(record, Contents, ContainTitle));
                // With Total 10, the tenth pending text triggers the send. In Interval mode texts
                // only accumulate here.
                if (SendOption == SendOption.Count && _pending.Count >= Total)
                {
                    SendPending();
                }
            }
        }

        public override void OnTimer(DateTime now)
        {
            lock (_pending)
            {
                // For example, with Interval 10 and texts pending, ticks fewer than 10 minutes
                // after the last send do nothing. Nothing is sent while the list is empty.
                if (SendOption == SendOption.Interval && _pending.Count > 0 && (now - _lastSend).TotalMinutes >= Interval)
                {
                    SendPending();
                }
            }
        }

        private void SendPending()
        {
            var body = string.Join(Environment.NewLine, _pending);
            // The list is cleared and the time reset before the lookups. If the mailbox or all
            // recipient addresses are missing, the collected texts are dropped rather than kept
            // for a retry.
            _pending.Clear();
            _lastSend = DateTime.Now;
            var sender = ResourceLookup.Get<EmailResource>(Sender);
            if (sender == null)
            {
                Logger.Error("通知 " + FullName + " 的发送邮箱不存在：" + Sender);
                return;
            }
            // Contacts named directly or through nested groups are expanded here. Empty addresses
            // are removed, and Distinct makes a contact reached twice receive one copy.
            var addresses = ResourceLookup.Contacts(Recieves).SelectMany(c => c.Emails.Select(e => e.Address)).Where(a => !string.IsNullOrEmpty(a)).Distinct().ToList();
            if (addresses.Count == 0)
            {
                Logger.Error("通知 " + FullName + " 没有收件邮箱");
                return;
            }
            // The mail is sent without waiting, so the lock is not held during SMTP and a failure
            // is only logged by EmailHelper. The item's Name becomes the subject, and the stored
            // password is passed through ResourceHelper.DesDecrypt first.
            Task.Run(() => EmailHelper.SendEmail(sender.AccountNumber, ResourceHelper.DesDecrypt(sender.Password), sender.ServerIP, sender.Port,
                sender.EnableSSL, Name, body, string.Join(";", addresses), "", "", sender.Timeout));
        }
    }
}
