/*
 * Tests the permission module as a running project sees it. RunProject builds a group, users and
 * two permissions the way the view models save them, writes them into a temporary project, and
 * starts that project through the shared server host. It then returns the command that all logins
 * go through. The tests log in, verify and revoke tokens, and check that the system administrator
 * holds every permission. They also check that writing the stored hash back as a password keeps
 * the old password working. Each test closes the project in finally because the host is shared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Constant;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.Server;

namespace Tests
{
    /// <summary>The permission module saved as the configuration view saves it, run by a project; logins against it.</summary>
    [Collection("ServerHost")]
    public class PermissionTests
    {
        /// <summary>
        /// Fills the module as the view models' SaveModel do (typed password, group tree, a permission's
        /// user list), saves it into a project folder and loads that project through the server host.
        /// </summary>
        private static PermissionCommand RunProject(ServerHost host)
        {
            var dir = Directory.CreateTempSubdirectory("permission").FullName;
            var server = new PermissionServer();
            var manager = server.PermissionManager;
            var line1 = new UserGroup { Name = "Line1" };
            manager.RootUserGroup.UserGroups.Add(line1);
            // AutoLogOffInterval 5 is expected back in the login result.
            var op = new User("op1") { Password = "pw1", AutoLogOffInterval = 5 };
            line1.Users.Add(op);
            manager.RootUserGroup.Users.Add(new User("SysAdmin") { Password = "root", UserLevel = Level.sysadmin });
            // Write names op1 through its UserNames text, the way the view saves a permission's
            // user list.
            manager.Permissions.Add(new Permission("Write") { UserNames = "op1" });
            // Stop is granted to op1 and then revoked by name, so it holds nobody when saved; the
            // failed Write-and-Stop check depends on this.
            var stop = new Permission("Stop");
            stop.Grant(op);
            stop.UnGrant("op1");
            manager.Permissions.Add(stop);
            server.SaveAs(Path.Combine(dir, "Modules", "Permission.scfg"));
            // The plain password must not appear in the saved file; only its stored form is kept,
            // and logins are checked against that.
            Assert.DoesNotContain("pw1", File.ReadAllText(Path.Combine(dir, "Modules", "Permission.scfg")));
            // The module file is named with a backslash separator, and LoadProject must still
            // resolve it.
            File.WriteAllText(Path.Combine(dir, "Demo.sproj"),
                """{ "Name": "Demo", "Modules": [ { "Name": "PermissionServer", "RunType": "ZALVIRIO.SCADA.Permission.PermissionServer,ZALVIRIO.SCADA.Permission.dll", "FileName": "Modules\\Permission.scfg" } ] }""");
            Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
            Assert.True(host.Project.Init());
            Assert.True(host.Project.Start());
            return (PermissionCommand)host.Project.Commands["PermissionCommand"];
        }

        [Fact]
        public void LoginChecksUsersAndPermissionsOfTheSavedModule()
        {
            var host = ServerHostManager.GetServerHost();
            try
            {
                var command = RunProject(host);
                // A wrong password and an unknown user both yield null rather than an exception.
                Assert.Null(command.Login("op1", "wrong"));
                Assert.Null(command.Login("nobody", "pw1"));
                var login = command.Login("op1", "pw1");
                Assert.Equal(5, login.AutoLogOffInterval);
                Assert.Equal(new List<string> { "Write" }, login.Permissions);
                Assert.True(command.VerifyPermissions(new List<string> { "Write" }, login.Token));
                // Verification needs every listed permission, and since nobody holds Stop, the
                // pair fails.
                Assert.False(command.VerifyPermissions(new List<string> { "Write", "Stop" }, login.Token));
                Assert.True(command.Logout(login.Token));
                // After Logout the token no longer verifies anything.
                Assert.False(command.VerifyPermissions(new List<string> { "Write" }, login.Token));
                // Permission names come back in the order they were added.
                Assert.Equal(new[] { "Write", "Stop" }, command.GetAllPermissionNames());
            }
            finally
            {
                host.CloseProject();
            }
        }

        /// <summary>
        /// The super user holds every permission without being listed; a password the view writes
        /// back unchanged (the stored hash) still logs in.
        /// </summary>
        [Fact]
        public void SysAdminHoldsAllAndAnUnchangedPasswordKeepsWorking()
        {
            var host = ServerHostManager.GetServerHost();
            try
            {
                var command = RunProject(host);
                Assert.Equal(new List<string> { "Write", "Stop" }, command.Login("SysAdmin", "root").Permissions);
                var op = ((PermissionServer)host.Project.PlugIns["PermissionServer"]).PermissionManager.RootUserGroup.UserGroups["Line1"].Users["op1"];
                // Setting the password to what GetPassword returns, the stored form, must not
                // transform it a second time, so pw1 still logs in.
                op.Password = op.GetPassword();
                Assert.NotNull(command.Login("op1", "pw1"));
            }
            finally
            {
                host.CloseProject();
            }
        }
    }
}
