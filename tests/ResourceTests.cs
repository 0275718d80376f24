/*
 * Exercises the resource module and the database connection forms end to end. The main test writes
 * a one-module project file to a temporary folder and fills the module's contact, email, SMS,
 * database and MES groups. It then saves, closes and reloads the project and reads every item
 * back, including one found by its dotted full name and one list fetched through the module's
 * command by reflection. The other tests drive the SQLite, MySQL, SQL Server and PostgreSQL config
 * view models directly, against a database file, a listener that only accepts sockets, or a live
 * server. They also save and load an EAP database device through an IO server file. Tests that
 * touch disk work in their own temporary subdirectory and delete it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.IO.EAP.DataBase;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.SqlSugar;
using EapSqliteConfigViewModel = ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel.SqliteConfigViewModel;
using EapForms = ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel;

namespace Tests
{
    /// <summary>The resource module kept by a project, and the connection test of its database resources.</summary>
    [Collection("ServerHost")]
    public class ResourceTests
    {
        /// <summary>
        /// Builds a SQLite connection resource the way the dialog does. DbType is set before the
        /// view model is made, and the database file path goes in as ServerName. The returned
        /// resource is what the tests later hand to a fresh SqliteConfigViewModel to connect.
        /// </summary>
        private static ConnectionStrResource Sqlite(string name, string file)
        {
            // As the connection dialog saves a SQLite connection: its view model writes the config.
            var resource = new ConnectionStrResource { Name = name, DbType = "Sqlite" };
            var viewModel = new SqliteConfigViewModel(resource) { ServerName = file };
            viewModel.SaveModel();
            return resource;
        }

        [Fact]
        public void Resources_configured_in_a_project_are_saved_loaded_back_and_their_database_connects()
        {
            // CreateTempSubdirectory gives each run its own folder, so the project, module file
            // and database never collide with another run.
            var dir = Directory.CreateTempSubdirectory("resource").FullName;
            var project = Path.Combine(dir, "Demo.sproj");
            // The project declares only the resource module, given as a type name and an assembly
            // name. PlugIns therefore holds the module under the Name written here,
            // "ResourceServer".
            File.WriteAllText(project, """{ "Name": "Demo", "Modules": [ { "Name": "ResourceServer", "RunType": "ZALVIRIO.SCADA.Resource.ResourceServer,ZALVIRIO.SCADA.Resource.dll", "FileName": "Modules\\Resource.scfg" } ] }""");
            // The host is shared by the whole process, so this class sits in the "ServerHost"
            // collection, which xUnit does not run in parallel with other classes of that
            // collection.
            var host = ServerHostManager.GetServerHost();
            try
            {
                // A new module starts with its five groups, the contacts first.
                Assert.True(host.LoadProject(project));
                var server = (ResourceServer)host.Project.PlugIns["ResourceServer"];
                var groups = server.RootGroup.ResourceGroups;
                // A freshly created module already has exactly these five groups, and in this
                // order.
                Assert.Equal(new[] { "Contact", "Email", "SMS", "Database", "MESConfig" }, groups.Select(g => g.Name));
                // Start and Stop are today's 08:00 and 17:00. After the reload only Stop.Hour, 17,
                // is checked.
                var contact = new Contact { Name = "Contact1", Start = DateTime.Today.AddHours(8), Stop = DateTime.Today.AddHours(17) };
                contact.Phones.Add(new Phone { Name = "Phone1", PhoneNumber = "13800000000" });
                contact.Emails.Add(new Email { Name = "Email1", Address = "ops@example.com" });
                var team = new ContactGroup { Name = "Team" };
                team.Contacts.Add(contact);
                ((ContactGroup)groups["Contact"]).ContactGroups.Add(team);
                ((EmailResourceGroup)groups["Email"]).Emails.Add(new EmailResource { Name = "Email1", AccountNumber = "scada@example.com", Password = ResourceHelper.DesEncrypt("secret"), ServerIP = "127.0.0.1", Port = 2525 });
                var sms = new SMSResource { Name = "SMS1" };
                sms.SerialConfig.ComPort = "/dev/ttyUSB0";
                // Both the serial port and the long-SMS flag sit in nested config objects, so the
                // round trip checks that those are saved too, not only the resource's own fields.
                sms.TransferConfig.EnableLongSMS = true;
                ((SMSResourceGroup)groups["SMS"]).ShortMessages.Add(sms);
                ((ConnectionStrResourceGroup)groups["Database"]).ConnectionStrs.Add(Sqlite("Db1", Path.Combine(dir, "data.db")));
                var mes = (MesConfigGroup)groups["MESConfig"];
                // The URL resource and the file resource share the one MesConfigs list. The
                // command's list later returns them in this order.
                mes.MesConfigs.Add(new MesUrlResource { Name = "MesResource1", MesServerUrl = "http://127.0.0.1:1/", UserName = "eap" });
                mes.MesConfigs.Add(new FileResource { Name = "File1", FilePath = dir, PathType = ZALVIRIO.SCADA.Resource.MesResource.PathType.FolderPath });
                // Save writes the module and CloseProject drops it, so the second LoadProject can
                // only see what was written to disk.
                Assert.True(server.Save());
                host.CloseProject();

                Assert.True(host.LoadProject(project));
                // Only the reloaded project is initialised. The lookups by full name and through
                // the command come after Init.
                Assert.True(host.Project.Init());
                server = (ResourceServer)host.Project.PlugIns["ResourceServer"];
                groups = server.RootGroup.ResourceGroups;
                // Every level is looked up by item name: group, contact group, then contact.
                var loaded = ((ContactGroup)groups["Contact"]).ContactGroups["Team"].Contacts["Contact1"];
                Assert.Equal(("13800000000", "ops@example.com", 17), (loaded.Phones[0].PhoneNumber, loaded.Emails[0].Address, loaded.Stop.Hour));
                var email = ((EmailResourceGroup)groups["Email"]).Emails["Email1"];
                // The password was stored DES-encrypted and comes back encrypted, so decrypting it
                // must give "secret" again.
                Assert.Equal(("secret", 2525), (ResourceHelper.DesDecrypt(email.Password), email.Port));
                var loadedSms = ((SMSResourceGroup)groups["SMS"]).ShortMessages["SMS1"];
                Assert.Equal(("/dev/ttyUSB0", true), (loadedSms.SerialConfig.ComPort, loadedSms.TransferConfig.EnableLongSMS));
                Assert.IsType<FileResource>(((MesConfigGroup)groups["MESConfig"]).MesConfigs["File1"]);
                // Other modules (EAP) find the MES address by its full name in the project.
                Assert.Equal("eap", Assert.IsType<MesUrlResource>(host.Project.Objects["Resource.MESConfig.MesResource1"]).UserName);
                // The IO config's MES device picker takes the module's command by name and lists its MES resources.
                var command = host.Project.Commands["ResourceCommand"];
                // The command is taken by name and its GetMesResource method is called by
                // reflection. The List<IBaseObject> it returns holds both MES resources in
                // insertion order.
                Assert.Equal(new[] { "MesResource1", "File1" }, ((List<IBaseObject>)command.GetType().GetMethod("GetMesResource").Invoke(command, null)).Select(o => o.Name));
                // The loaded database resource opens its configuration view and connects.
                var db = ((ConnectionStrResourceGroup)groups["Database"]).ConnectionStrs["Db1"];
                Assert.Equal("Sqlite", db.DbType);
                // Result blocks until the asynchronous test finishes. True means the reloaded
                // SQLite config still points at a usable file.
                Assert.True(new SqliteConfigViewModel(db).TestConnectAsync().Result);
            }
            finally
            {
                // The project is closed even when an assert fails, so the shared host is free for
                // the next test. Only then is the folder deleted.
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Connection_test_succeeds_against_a_reachable_database_and_fails_against_a_wrong_one()
        {
            var dir = Directory.CreateTempSubdirectory("resource").FullName;
            try
            {
                // The two resources differ only in folder: one path has an existing parent
                // directory, the other a "missing" one. The first must connect and the second must
                // fail.
                Assert.True(new SqliteConfigViewModel(Sqlite("Db1", Path.Combine(dir, "data.db"))).TestConnectAsync().Result);
                Assert.False(new SqliteConfigViewModel(Sqlite("Db2", Path.Combine(dir, "missing", "data.db"))).TestConnectAsync().Result);

                // PostgreSQL as a resource names it: the ORM client over the provider's connection string.
                var helper = new DatabaseHelper();
                // ClientProviderString names the ORM client as type name and assembly, and
                // CreateDBClient builds the client from it with the given ConnectionConfig.
                var resource = new ConnectionStrResource { ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll" };
                // This local function turns TestConnect into one string: "ok" on success,
                // otherwise the failure message from its out parameter.
                string Connect(string password) => helper.TestConnect(helper.CreateDBClient(resource, new ConnectionConfig
                {
                    DbType = ZALVIRIO.SCADA.SqlSugar.DbType.PostgreSQL,
                    ConnectionString = $"Host=127.0.0.1;Database=postgres;Username=postgres;Password={password};Timeout=5"
                }), out var message) ? "ok" : message;
                Assert.Equal("ok", Connect("postgres"));
                Assert.Contains("password", Connect("wrong"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // An EAP database form whose client cannot be made.
        private class BrokenClientForm : EapForms.DatabaseConfigBase
        {
            /// <summary>
            /// The base form is given an empty resource. Nothing else is set before the connection
            /// test.
            /// </summary>
            public BrokenClientForm() : base(new ConnectionStrResource()) { }

            /// <summary>
            /// GetClient throws instead of returning a client. Further down, TestConnectAsync must
            /// turn this into false rather than let the exception out.
            /// </summary>
            protected override ZALVIRIO.SCADA.Database.Interfaces.IDBClient GetClient() => throw new InvalidOperationException("no client");
        }

        [Fact]
        public void Connection_test_after_a_stopped_one_reports_its_result_and_a_client_that_throws_fails_it()
        {
            var dir = Directory.CreateTempSubdirectory("resource").FullName;
            try
            {
                var form = new SqliteConfigViewModel(Sqlite("Db1", Path.Combine(dir, "data.db")));
                var connected = new ManualResetEventSlim();
                form.ConnectSucess += (s, e) => connected.Set();
                // Exit is called before TestConnect, and ConnectSucess must still be raised within
                // the 10 second wait.
                form.Exit();
                form.TestConnect();
                Assert.True(connected.Wait(10000));
                // The broken form's thrown exception surfaces as a false result from the
                // asynchronous test.
                Assert.False(new BrokenClientForm().TestConnectAsync().Result);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_stored_database_password_holding_an_asterisk_is_kept_when_its_form_opens()
        {
            // The config keeps the password DES-encrypted. Opening either MySQL form, the main one
            // or the EAP one, must decrypt it to "pa*ss" with the asterisk intact.
            var resource = new ConnectionStrResource { ConnectionConfig = new CustConfig { ServerName = "127.0.0.1", Password = ResourceHelper.DesEncrypt("pa*ss") } };
            Assert.Equal("pa*ss", new MySqlConfigViewModel(resource).Password);
            Assert.Equal("pa*ss", new EapForms.MySqlConfigViewModel(resource).Password);
        }

        [Fact]
        public void EAP_database_device_keeps_its_connection_and_table_in_its_protocol_config()
        {
            var dir = Directory.CreateTempSubdirectory("eapdb").FullName;
            try
            {
                var file = Path.Combine(dir, "mes.db");
                // Two tables are created straight through SqlSugarClient before any form sees the
                // file. The form's table list then has something to offer.
                new SqlSugarClient(new ConnectionConfig { DbType = ZALVIRIO.SCADA.SqlSugar.DbType.Sqlite, ConnectionString = "DataSource=" + file })
                    .Ado.ExecuteCommand("CREATE TABLE Lots (Id INTEGER); CREATE TABLE Steps (Id INTEGER)");
                var device = new DataBaseDevice { Name = "Db1", DeviceGroupName = "IO", ProtocolConfig = new DataBaseConfig() };
                // As 032's SQLite form does: the connection is tested, the table picked from the
                // tables it lists, and the form saved into the device's protocol config.
                var resource = new ConnectionStrResource();
                var form = new EapSqliteConfigViewModel(resource) { ServerName = file };
                Assert.True(form.TestConnectAsync().Result);
                // GetTables fills Tables. Index 0 is "Lots", as the loaded resource's TableName
                // confirms below.
                form.GetTables();
                form.TableName = form.Tables[0];
                form.SaveModel();
                // DbType is set on the resource after SaveModel, then the resource becomes the
                // device's protocol config.
                resource.DbType = "Sqlite";
                ((DataBaseConfig)device.ProtocolConfig).ConnectionStrResource = resource;

                var server = new IOLinkServer();
                // The device names the group "IO", and that group name is registered with the DAQ
                // manager before the device is added.
                server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO" });
                server.DAQManager.Devices.Add(device);
                var scfg = Path.Combine(dir, "Modules", "IOLink.scfg");
                // The server is saved under a Modules subfolder and read into a second, separate
                // IOLinkServer. Everything checked afterwards has gone through that file.
                Assert.True(server.SaveAs(scfg));
                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(scfg));
                var back = Assert.IsType<DataBaseConfig>(loaded.DAQManager.Devices.Values.Single().ProtocolConfig).ConnectionStrResource;
                // The type, the chosen table and the database path must all survive the save and
                // load.
                Assert.Equal(("Sqlite", "Lots", file), (back.DbType, back.TableName, back.ConnectionConfig.ServerName));
                Assert.True(new EapSqliteConfigViewModel(back).TestConnectAsync().Result);
                // The tag's table picker lists what the loaded device answers.
                Assert.Equal(new[] { "Lots", "Steps" }, ((DataBaseDevice)loaded.DAQManager.Devices.Values.Single()).GetTabeAndViewNames());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EAP_database_device_reaches_a_MySQL_or_SQL_Server_database_at_the_port_given_with_its_server()
        {
            // The same steps run once for each form type, each with its own listener and port.
            foreach (var dbType in new[] { "MySql", "SqlServer" })
            {
                // A loopback listener stands in for the database server; it counts the connections.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 lets the system choose a free port, read back from LocalEndpoint below.
                listener.Start();
                int accepted = 0;
                // The background thread accepts each connection, closes it at once and counts it
                // with Interlocked because the test thread reads the count. Stop makes
                // AcceptTcpClient throw, and the empty catch ends the loop.
                new Thread(() => { try { while (true) { listener.AcceptTcpClient().Close(); Interlocked.Increment(ref accepted); } } catch (Exception) { } }) { IsBackground = true }.Start();
                try
                {
                    var resource = new ConnectionStrResource();
                    EapForms.DatabaseConfigBase form = dbType == "MySql" ? new EapForms.MySqlConfigViewModel(resource) : new EapForms.SqlServerConfigViewModel(resource);
                    // The port is carried in ServerName after a colon. The count of accepted
                    // sockets shows whether the form really dialled that port.
                    form.ServerName = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                    (form.DbName, form.UserName, form.DisplayPassword, form.LoginMode, form.Timeout) = ("mes", "eap", "secret", LoginMode.Admin, 2);
                    // The listener closes every socket without speaking the database protocol, so
                    // the test must fail even though a connection was made.
                    Assert.False(form.TestConnectAsync().Result);
                    form.SaveModel();
                    resource.DbType = dbType;
                    // The count is snapshot after the form's attempt, so the device's attempt can
                    // be told apart from it.
                    int byForm = accepted;
                    Assert.True(byForm > 0);
                    var device = new DataBaseDevice { ProtocolConfig = new DataBaseConfig { ConnectionStrResource = resource } };
                    // A device built from the saved resource gets no table names from the silent
                    // listener but must open at least one further connection to it.
                    Assert.Empty(device.GetTabeAndViewNames());
                    Assert.True(accepted > byForm);
                }
                finally
                {
                    // Stopping the listener also ends its accept thread before the next database
                    // type gets a new listener.
                    listener.Stop();
                }
            }
        }
    }
}
