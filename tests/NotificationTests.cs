/*
 * Drives notification end to end. A temporary project is written with custom-event, history,
 * resource, event and notification modules. A custom event is triggered through the running
 * project, and a one-mail SMTP peer on loopback captures the result. The test checks the login,
 * the recipient, the subject and the base64 body, plus the rows the record item stores in SQLite.
 * StartSmtpPeer must run before the configuration is saved, because the email resource takes its
 * port. The other two tests cover rule matching, args filters and content text directly, and show
 * that mail and SMS return false when no server or modem answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.Notification.Email;
using ZALVIRIO.SCADA.Notification.Helper;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.SqlSugar;

namespace Tests
{
    /// <summary>An event of a running project mailed through a loopback SMTP peer; then the notification rules.</summary>
    [Collection("ServerHost")]
    public class NotificationTests
    {
        /// <summary>A one-mail SMTP peer with AUTH LOGIN; the result is the credentials and the DATA text.</summary>
        private static (int port, Task<string> mail) StartSmtpPeer()
        {
            // Port 0 lets the OS choose a free port; the chosen one is read back from
            // LocalEndpoint at the end so the email resource can point at it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The whole SMTP conversation runs on a pool task that finishes only after QUIT or
            // when the client closes the stream, so waiting on it with a timeout tells the test
            // whether a mail has been sent.
            var mail = Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                // Stopping the listener right after the first accept makes this a one-mail peer: a
                // second connection attempt is refused rather than served.
                listener.Stop();
                using var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush pushes each reply out at once so the
                // client never waits on a buffered response.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var received = new StringBuilder();
                // The client waits for this greeting before it sends EHLO.
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first word picks the reply, and uppercasing it accepts lower-case
                    // verbs as well.
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "EHLO") { writer.WriteLine("250-localhost"); writer.WriteLine("250 AUTH LOGIN"); }
                    else if (verb == "AUTH")
                    {
                        var parts = line.Split(' '); // the client may send the user name with the command
                        // When the client sends only the command, the peer prompts and reads the
                        // user name from the next line; when the name comes as a third word, no
                        // prompt is sent.
                        if (parts.Length < 3) writer.WriteLine("334 VXNlcm5hbWU6");
                        // In both cases the user name arrives base64-encoded and is decoded here
                        // as UTF-8 text.
                        var user = Encoding.UTF8.GetString(Convert.FromBase64String(parts.Length > 2 ? parts[2] : reader.ReadLine()));
                        writer.WriteLine("334 UGFzc3dvcmQ6");
                        // The password follows as its own base64 line, and the user and password
                        // are recorded as one "AUTH user password" line, which the first test
                        // searches for.
                        received.AppendLine("AUTH " + user + " " + Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadLine())));
                        writer.WriteLine("235 ok");
                    }
                    else if (verb == "DATA")
                    {
                        // After the 354 go-ahead, every line up to the lone dot is kept verbatim,
                        // headers and body alike.
                        writer.WriteLine("354 go");
                        while ((line = reader.ReadLine()) != ".") received.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else { received.AppendLine(line); writer.WriteLine("250 ok"); }
                }
                // The result holds the AUTH line, every other command such as MAIL FROM and RCPT
                // TO, and the DATA text, in the order they arrived.
                return received.ToString();
            });
            return (((IPEndPoint)listener.LocalEndpoint).Port, mail);
        }

        [Fact]
        public void Custom_event_of_a_running_project_is_mailed_to_the_contact_by_its_notification_rule()
        {
            // The peer starts first because its port goes into the email resource that is saved
            // below.
            var (port, mail) = StartSmtpPeer();
            var dir = Directory.CreateTempSubdirectory("notify").FullName;
            var modules = Path.Combine(dir, "Modules");
            Directory.CreateDirectory(modules);
            // The custom-event module declares Door and Other, but only Door is in the event
            // filter below, so triggering Other must lead to no mail.
            File.WriteAllText(Path.Combine(modules, "CustomEvent.scfg"), """{ "Name": "CustomEvent", "Items": [ { "Name": "Door" }, { "Name": "Other" } ] }""");
            // The configuration as the notification view models save it.
            var resources = new ResourceServer();
            // No resource file exists yet at this point; the module's groups are then indexed by
            // name, as the view models do before saving.
            resources.Load(Path.Combine(modules, "Resource.scfg"));
            var contacts = new ContactGroup { Name = "Shift" };
            var contact = new Contact { Name = "Li" };
            // This address is the mail's only recipient; the RCPT TO assertion below expects it.
            contact.Emails.Add(new ZALVIRIO.SCADA.Resource.Email { Name = "Email1", Address = "li@plant.test" });
            contacts.Contacts.Add(contact);
            ((ContactGroup)resources.RootGroup.ResourceGroups["Contact"]).ContactGroups.Add(contacts);
            ((EmailResourceGroup)resources.RootGroup.ResourceGroups["Email"]).Emails.Add(new EmailResource
            { Name = "Mail1", AccountNumber = "scada@plant.test", Password = ResourceHelper.DesEncrypt("pw1"), ServerIP = "127.0.0.1", Port = port });
            // The password is stored DES-encrypted, the way the resource keeps it, yet the peer
            // must record plain pw1, so the notification server decrypts it before logging in.
            Assert.True(resources.SaveAs(Path.Combine(modules, "Resource.scfg")));
            var events = new EventServer();
            // DoorOpen is raised for the custom-event trigger only when the argument is
            // CustomEvent.Door, and its Serious level is what the rules below accept.
            events.RootGroup.Items.Add(new EventItem { Name = "DoorOpen", ModuleName = CustomEventHelper.ModuleName, EventName = CustomEventHelper.EventTrigger,
                Level = AlarmLevel.Serious, Description = "door open", EventFilter = new EventArgsFilter { Args = { "CustomEvent.Door" } } });
            Assert.True(events.SaveAs(Path.Combine(modules, "Event.scfg")));
            var notifications = new NotificationServer();
            // Sender and Recieves are full resource names: the Mail1 account and every contact of
            // the Shift group. With SendOption.Count and Total 2, messages wait until two are
            // pending and then go out in one mail. ContainTitle puts the item name in the subject.
            var item = new EmailNotificationItem { Name = "DoorMail", Sender = "Resource.Email.Mail1", Recieves = { "Resource.Contact.Shift" },
                SendOption = SendOption.Count, Total = 2, ContainTitle = true, Contents = { "EventName", "Name", "Level", "Source", "Data" } };
            // The rule passes custom-event records of Serious or Fatal level; an item without
            // rules would notify nothing.
            item.Rules.Add(new NotificationRule { Name = "Rule1", Modules = { CustomEventHelper.ModuleName }, Levels = { AlarmLevel.Serious, AlarmLevel.Fatal } });
            notifications.NotificationGroup.Groups[0].Items.Add(item);
            // The built-in record item also needs a rule before it stores anything; Serious
            // matches DoorOpen, which gives the two rows checked at the end.
            notifications.NotificationGroup.Items[NotificationServer.RecordName].Rules.Add(new NotificationRule { Levels = { AlarmLevel.Serious } });
            var hda = new HDAServer(); // the record item's database, as the configuration view registers it
            hda.Load(Path.Combine(modules, "HDA.scfg"));
            var database = Path.Combine(dir, "events.db");
            // The data source is registered for the NotificationServer subscription and points at
            // events.db in the temp folder; the final query reads the NotificationServer table in
            // that file.
            HDAConfigHelper.AddDataSource(HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("NotificationServer", new DatabaseConfig { Config = new CustConfig { ServerName = database } }), hda, false);
            Assert.True(hda.SaveAs(Path.Combine(modules, "HDA.scfg")));
            Assert.True(notifications.SaveAs(Path.Combine(modules, "Notification.scfg")));
            // The module file paths are relative to the project folder, where Modules was created
            // above.
            File.WriteAllText(Path.Combine(dir, "P.sproj"), """
                { "Name": "P", "Modules": [
                  { "Name": "CustomEvent", "RunType": "ZALVIRIO.SCADA.CustomEvent.CustomEventServer,ZALVIRIO.SCADA.CustomEvent.dll", "FileName": "Modules/CustomEvent.scfg" },
                  { "Name": "HDA", "RunType": "ZALVIRIO.SCADA.HDA.HDAServer,ZALVIRIO.SCADA.HDA.dll", "FileName": "Modules/HDA.scfg" },
                  { "Name": "ResourceServer", "RunType": "ZALVIRIO.SCADA.Resource.ResourceServer,ZALVIRIO.SCADA.Resource.dll", "FileName": "Modules/Resource.scfg" },
                  { "Name": "EventServer", "RunType": "ZALVIRIO.SCADA.Event.EventServer,ZALVIRIO.SCADA.Event.dll", "FileName": "Modules/Event.scfg" },
                  { "Name": "NotificationServer", "RunType": "ZALVIRIO.SCADA.Notification.NotificationServer,ZALVIRIO.SCADA.Notification.dll", "FileName": "Modules/Notification.scfg" } ] }
                """);
            // The host is shared by the ServerHost collection, so the finally block must close the
            // project before the next test can load one.
            var host = ServerHostManager.GetServerHost();
            try
            {
                Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
                Assert.True(host.Project.Init());
                Assert.True(host.Project.Start());
                var command = (CustEventCommand)host.Project.Commands["CustEventCommand"];
                // Other is outside the event's filter, so it raises no event and adds nothing to
                // the pending count.
                Assert.True(command.CustomEventTrigger("CustomEvent.Other", "{}")); // not in the event's filter
                Assert.True(command.CustomEventTrigger("CustomEvent.Door", "{\"open\":1}"));
                // After one matching event the Count option still holds the message, so after 300
                // ms no SMTP session may have ended.
                Assert.False(mail.Wait(300)); // sent once two messages wait
                Assert.True(command.CustomEventTrigger("CustomEvent.Door", "{\"open\":2}"));
                // The second match reaches the total of two, and the mail with both messages is
                // sent.
                Assert.True(mail.Wait(10000));
                var text = mail.Result;
                Assert.Contains("AUTH scada@plant.test pw1", text);
                Assert.Contains("RCPT TO:<li@plant.test>", text);
                Assert.Contains("Subject: DoorMail", text);
                // The body has one line per event in trigger order, each made of the five chosen
                // contents with their labels and joined by ", ".
                Assert.Equal(new[] { "事件名：EventTrigger, 名称：DoorOpen, 级别：Serious, 触发对象：CustomEvent.Door, 参数：{\"open\":1}",
                    "事件名：EventTrigger, 名称：DoorOpen, 级别：Serious, 触发对象：CustomEvent.Door, 参数：{\"open\":2}" }, DecodeBody(text).Split(Environment.NewLine));
                // The record item wrote both events into the SQLite file: TagName is the event's
                // full name, and Text holds a JSON form of the record.
                var stored = new SqlSugarClient(new ConnectionConfig { DbType = ZALVIRIO.SCADA.SqlSugar.DbType.Sqlite, ConnectionString = "Data Source=" + database })
                    .Ado.GetDataTable("SELECT TagName, Text FROM NotificationServer").Rows;
                Assert.Equal(2, stored.Count);
                Assert.Equal("Event.DoorOpen", stored[0][0]);
                Assert.Contains("\"Source\":\"CustomEvent.Door\"", (string)stored[0][1]);
            }
            finally
            {
                host.CloseProject();
                // Deleting the folder recursively also removes the module files and events.db.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>The mail body (the client sends non-ASCII text as base64).</summary>
        private static string DecodeBody(string data)
        {
            // Normalising CRLF to LF lets a single search find the blank line between the headers
            // and the body.
            data = data.Replace("\r\n", "\n");
            // Everything after that blank line is the base64 body; its line breaks are removed
            // before it is decoded as UTF-8. For example, headers, then a blank line, then two
            // base64 lines are joined into one string and decoded.
            return Encoding.UTF8.GetString(Convert.FromBase64String(data.Substring(data.IndexOf("\n\n", StringComparison.Ordinal) + 2).Replace("\n", "")));
        }

        [Fact]
        public void Rules_filter_events_by_module_and_level_and_the_text_follows_the_chosen_fields()
        {
            var record = new EventRecord { Name = "E1", ModuleName = "Net", Level = AlarmLevel.Caution, Source = "Net.S1" };
            // A rule with no modules and no levels puts no limit on either.
            Assert.True(new NotificationRule().IsMatch(record)); // nothing chosen: any module and level
            Assert.True(new NotificationRule { Modules = { "Net" } }.IsMatch(record));
            Assert.False(new NotificationRule { Modules = { "CustomEvent" } }.IsMatch(record));
            // Module and level must both match: Net passes, but Caution is not Fatal.
            Assert.False(new NotificationRule { Modules = { "Net" }, Levels = { AlarmLevel.Fatal } }.IsMatch(record));
            Assert.False(new EmailNotificationItem().IsMatch(record)); // an item without rules notifies nothing

            var filter = new EventArgsFilter { Args = { "CustomEvent.G1" } };
            // A filter entry matches itself and any name below it after a dot, so G1.Door passes
            // while G10, which shares only the text prefix, does not.
            Assert.True(filter.IsMatch("CustomEvent.G1.Door")); // a chosen group takes its members
            Assert.False(filter.IsMatch("CustomEvent.G10"));
            // A filter with no entries matches any name.
            Assert.True(new EventArgsFilter().IsMatch("Any"));
            Assert.Equal("CustomEvent.G1", filter.GetFilterDisplay());

            // With the flag false, a field's value appears alone, without its label.
            Assert.Equal("E1", ContentHelper.GetContent(record, new List<string> { "Name" }, false));
            // With the flag true, each field gets its label before its value and the entries are
            // joined by ", "; Alarm! names no field, so it is copied as it is.
            Assert.Equal("Alarm!, 级别：Caution", ContentHelper.GetContent(record, new List<string> { "Alarm!", "Level" }, true)); // a key that names no field is text
        }

        [Fact]
        public void Mail_and_SMS_fail_plainly_without_a_server_or_modem()
        {
            // A free port with nothing listening refuses the connection, and SendEmail returns
            // false instead of throwing.
            var closedPort = DataServiceTests.FreePort();
            Assert.False(EmailHelper.SendEmail("a@plant.test", "pw", "127.0.0.1", closedPort, false, "s", "b", "b@plant.test", "", "", 2000));
            // A serial port path with no device behind it makes SendSMS return false.
            var sms = new SMSResource { SerialConfig = { ComPort = "/dev/ttyNOMODEM" } };
            Assert.False(SMSNotificationItem.SendSMS(sms, new List<string> { "13800000000" }, "text"));
        }
    }
}
