/*
 * Sends an event's text as SMS through a serial modem. Notify resolves the SMS resource named by
 * Sender and the phone numbers of the contacts in Recieves, builds the text from Contents, and
 * hands the send to a background task, so Notify returns before the modem finishes. SendSMS opens
 * the port and sets text mode, plus UCS2 when configured. For each phone it issues AT+CMGS and
 * then the text, repeated ReapeatTimes times. Command does one request and reply and throws on
 * ERROR or a read timeout; SendSMS catches this, logs it and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.Notification.Helper;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 短信通知：由短信资源的串口短信猫逐条发给联系人的电话
    /// </summary>
    public class SMSNotificationItem : BaseNotificationItem
    {
        public override NotificationType NotificationType
        {
            get { return NotificationType.SMS; }
        }

        public List<string> Contents { get; set; } = new List<string>();

        /// <summary>
        /// 短信资源全路径
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// 联系人全路径
        /// </summary>
        public List<string> Recieves { get; set; } = new List<string>();

        public override void Notify(EventRecord record)
        {
            var sender = ResourceLookup.Get<SMSResource>(Sender);
            if (sender == null)
            {
                Logger.Error("通知 " + FullName + " 的短信设备不存在：" + Sender);
                return;
            }
            // Numbers come from every listed contact, with empty ones dropped and duplicates
            // removed, so a phone shared by two contacts is sent to once per repeat.
            var phones = ResourceLookup.Contacts(Recieves).SelectMany(c => c.Phones.Select(p => p.PhoneNumber)).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            var text = ContentHelper.GetContent(record, Contents, ContainTitle);
            // Runs on a thread-pool task and its bool result is discarded, so a failure shows only
            // in the log.
            Task.Run(() => SendSMS(sender, phones, text));
        }

        /// <summary>
        /// Sends the text to each phone through the modem on the resource's serial port (AT
        /// commands, text mode); false when the port or the modem fails.
        /// </summary>
        public static bool SendSMS(SMSResource resource, List<string> phones, string text)
        {
            var serial = resource.SerialConfig;
            var transfer = resource.TransferConfig;
            try
            {
                using (var port = new SerialPort(serial.ComPort, serial.BaudRate, serial.Parity, serial.DataBit, serial.StopBits))
                {
                    port.Handshake = serial.Handshake;
                    // WaitResponse is in seconds; for example 0 or a negative value becomes 1000
                    // ms and 5 becomes 5000 ms. Each ReadChar in Command waits at most this long.
                    port.ReadTimeout = Math.Max(1, transfer.WaitResponse) * 1000;
                    port.Open();
                    var ucs2 = transfer.EncodingWay == EncodingWay.UCS2;
                    // Text mode is set before any CMGS; in UCS2 mode the character set and the
                    // CSMP data coding 8 then select 16-bit text.
                    Command(port, "AT+CMGF=1\r", "OK");
                    if (ucs2)
                    {
                        Command(port, "AT+CSCS=\"UCS2\"\r", "OK");
                        Command(port, "AT+CSMP=17,167,0,8\r", "OK");
                    }
                    foreach (var phone in phones)
                    {
                        // Every phone gets at least one send, even when ReapeatTimes is 0 or
                        // negative.
                        for (var i = 0; i < Math.Max(1, transfer.ReapeatTimes); i++)
                        {
                            // The modem answers with a '>' prompt; the body is then sent and
                            // closed with Ctrl+Z (0x1A).
                            Command(port, "AT+CMGS=\"" + (ucs2 ? Ucs2(phone) : phone) + "\"\r", ">");
                            Command(port, (ucs2 ? Ucs2(text) : text) + "\x1A", "OK");
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("短信发送失败（" + serial.ComPort + "）：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the command and reads the modem's reply until it holds the expected text; an
        /// ERROR reply or no reply within the wait time fails.
        /// </summary>
        private static void Command(SerialPort port, string command, string expected)
        {
            port.Write(command);
            var reply = new StringBuilder();
            while (!reply.ToString().Contains(expected))
            {
                // ReadChar throws TimeoutException after ReadTimeout, and that ends the whole send
                // in SendSMS's catch, including the phones still left.
                reply.Append((char)port.ReadChar());
                if (reply.ToString().Contains("ERROR"))
                {
                    throw new InvalidOperationException(command.Trim() + " → " + reply.ToString().Trim());
                }
            }
        }

        private static string Ucs2(string text)
        {
            // Each UTF-16 code unit becomes four uppercase hex digits, high byte first; for
            // example "A" gives "0041".
            return string.Concat(Encoding.BigEndianUnicode.GetBytes(text).Select(b => b.ToString("X2")));
        }
    }
}
