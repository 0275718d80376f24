/*
 * Groups the email accounts used to send mail. Each account holds a sender address, an encrypted
 * password, an SMTP server and port, a timeout and an SSL flag.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 邮箱资源组：发送邮件用的邮箱账号
    /// </summary>
    public class EmailResourceGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<EmailResourceGroup, EmailResource> _emails;

        public ObjectCollection<EmailResourceGroup, EmailResource> Emails
        {
            // Created on first read with the group as owner.
            get => _emails ?? (_emails = new ObjectCollection<EmailResourceGroup, EmailResource>(this));
            set => _emails = value;
        }

        public List<IBaseObject> GetValues()
        {
            return Emails.Cast<IBaseObject>().ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            // The parent argument is ignored; only account names in this group count.
            return Emails[name] == null;
        }
    }

    /// <summary>
    /// 邮箱账号：SMTP服务器、端口、账号和（DES加密保存的）密码
    /// </summary>
    public class EmailResource : BaseResource
    {
        /// <summary>
        /// 邮箱账号（发件地址）
        /// </summary>
        public string AccountNumber { get; set; }

        /// <summary>
        /// 密码，ResourceHelper.DesEncrypt 加密后保存
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// SMTP服务器地址
        /// </summary>
        public string ServerIP { get; set; }

        /// <summary>
        /// Defaults to 25, the standard SMTP port.
        /// </summary>
        public int Port { get; set; } = 25;

        /// <summary>
        /// 超时(ms)
        /// </summary>
        public int Timeout { get; set; } = 10000;

        public bool EnableSSL { get; set; }
    }
}
