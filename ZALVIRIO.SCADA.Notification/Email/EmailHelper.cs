/*
 * Sends one SMTP mail synchronously. The message is built from separator-delimited recipient, copy
 * and attachment lists, and any exception while building or sending becomes a logged error and a
 * false result.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.Notification.Email
{
    /// <summary>
    /// 邮件发送
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// Both characters split a list, so "a;b,c" gives three entries.
        /// </summary>
        private static readonly char[] Separators = { ';', ',' };

        /// <summary>
        /// Sends one mail from userName through the SMTP server host:port; mailTo and mailCc
        /// list addresses separated by ';' or ',', attachFile lists file paths. timeout is in
        /// milliseconds (the client's default when not above zero). False when sending fails.
        /// </summary>
        public static bool SendEmail(string userName, string password, string host, int port, bool enableSsl,
            string subject, string body, string mailTo, string mailCc, string attachFile, int timeout)
        {
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(host, port))
                {
                    // The login name also serves as the sender address. It must therefore parse as
                    // a mail address, or MailAddress throws and the call returns false.
                    message.From = new MailAddress(userName);
                    foreach (var to in Split(mailTo))
                    {
                        message.To.Add(to);
                    }
                    foreach (var cc in Split(mailCc))
                    {
                        message.CC.Add(cc);
                    }
                    foreach (var file in Split(attachFile))
                    {
                        // Each path must name a readable file. A missing file throws inside the
                        // try, so no mail is sent at all.
                        message.Attachments.Add(new Attachment(file));
                    }
                    message.Subject = subject;
                    message.Body = body;
                    client.EnableSsl = enableSsl;
                    client.Credentials = new NetworkCredential(userName, password);
                    if (timeout > 0)
                    {
                        client.Timeout = timeout;
                    }
                    // Blocks until the server accepts or refuses the message. The using blocks
                    // then dispose the client and the message with its attachments.
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("邮件发送失败：" + ex.Message);
                return false;
            }
        }

        private static string[] Split(string list)
        {
            // Null becomes empty, and entries are trimmed with blanks dropped, so "a; ;b" gives
            // two entries and null gives none.
            return (list ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }
    }
}
