/*
 * Exercises the non-WPF logic behind the workbench and the variable browser. It covers environment
 * registration and the parent tree of open views, and the recent-project list creating projects
 * through the shared server host. It also covers editing the module list inside a project file,
 * the database dialog's view models, and the browser's merge of module sources into a searchable
 * tree. Each test instance gets its own temporary directory, and Dispose closes whatever project
 * the host holds and deletes that directory, so tests in the "ServerHost" collection start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Style;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser.View;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

namespace Tests
{
    // UICore (072) and the variable browser (073): only their non-WPF logic is run here.
    [Collection("ServerHost")]
    public class UICoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh GUID-named directory;
        /// only the tests that need it create it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "uicore-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            ServerHostManager.GetServerHost().CloseProject();
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>
        /// A minimal IView whose Save counts its calls, so the test can see which views were saved.
        /// </summary>
        private class View : IView
        {
            public string Id { get; set; }
            public int Saved;
            public event EventHandler NotifySave;
            public void Save() { Saved++; }
        }

        [Fact]
        public void Workbench_ServicesRegisterThroughTheManager_AndViewsFormAParentTree()
        {
            // Registering an environment for the SMOM host process makes the workbench report an
            // SMOM environment. A second registration for HMI under the same type replaces it.
            ScadaWorkbenchManager.Register(new MellariaEnvironment(HostProcess.SMOM), typeof(MellariaEnvironment));
            Assert.True(ScadaWorkbenchManager.IsSMOMEnvironment());
            ScadaWorkbenchManager.Register(new MellariaEnvironment(HostProcess.HMI), typeof(MellariaEnvironment));
            Assert.False(ScadaWorkbenchManager.IsSMOMEnvironment());
            // After the type is unregistered the check stays false.
            ScadaWindowManager.UnRegister(typeof(MellariaEnvironment));
            Assert.False(ScadaWorkbenchManager.IsSMOMEnvironment());

            // The tab tree the workbench closes children and saves parents by: "c" under "b" under "a".
            View a = new View { Id = "a" }, b = new View { Id = "b" }, c = new View { Id = "c" }, d = new View { Id = "d" };
            // Each view maps to its parent's Id, or to null for a root; GetTree links the views by
            // those Ids.
            var tree = new Dictionary<IView, string> { { a, null }, { b, "a" }, { c, "b" }, { d, null } }.GetTree();
            var children = new List<IView>();
            // Children are collected recursively: a yields b and then b's child c, but not the
            // separate root d.
            tree.GetChildren("a", children);
            Assert.Equal(new IView[] { b, c }, children);
            // The chain starts at the view itself and climbs to the root.
            var chain = tree.GetParentsAndSelf("c");
            Assert.Equal(new IView[] { c, b, a }, chain);
            foreach (var view in chain)
            {
                // Save is called by name on each view in the chain.
                view.Invoke("Save");
            }
            // Each view in c's chain is saved once, and d, which is outside it, not at all.
            Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { a.Saved, b.Saved, c.Saved, d.Saved });
            // An Id that belongs to no view gives an empty chain rather than an error.
            Assert.Empty(tree.GetParentsAndSelf("x"));
        }

        [Fact]
        public void ProjectList_CreatesProjectsThroughServerHost_AndListsThem()
        {
            var host = ServerHostManager.GetServerHost();
            // The list is shared, so the handler added here is removed in finally to keep it from
            // creating projects in other tests.
            var list = ProjectRecordList.CurrentProjectRecordList;
            // The development environment's handler of the list's "new project" operation.
            OperateProjectEventHandler handler = (sender, e) =>
            {
                if (e.Operate == Operate.New)
                {
                    // With null modules, the project is created with no module list.
                    host.CreateProject(e.NewName, e.ProjectDescription, e.ProjectPath, null);
                }
            };
            list.OperateProjectEvent += handler;
            var file = Path.Combine(_dir, "Demo", "Demo.sproj");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            try
            {
                // CreateProject raises the list's operation event with Operate.New. The handler
                // turns it into a project named after the file, Demo.
                list.CreateProject(file, "demo project");
                Assert.Equal("Demo", host.Project?.Name);
                var record = list.ProjectRecords.Single(r => r.ProjectPath == file);
                Assert.Equal("demo project", record.Description);
                // The record is also saved to the default file, so loading that file lists it
                // again.
                Assert.Contains(ProjectRecordList.Load(ProjectRecordList.DefaultSavePath).ProjectRecords, r => r.ProjectPath == file);
                // Adding a listed project again only reselects it.
                Assert.Same(record, list.AddProjectRecord(file));
                // A path with no file behind it is not added.
                Assert.Null(list.AddProjectRecord(Path.Combine(_dir, "missing.sproj")));

                // A project file added from disk is listed with the name and description it holds.
                list.ProjectRecords.Remove(record);
                var added = list.AddProjectRecord(file);
                // Name and description are read from the project file, as the create step wrote
                // them.
                Assert.Equal(new[] { "Demo", "demo project" }, new[] { added.Name, added.Description });
                list.ProjectRecords.Remove(added);
                // The record is removed and the list saved again, so the default file no longer
                // holds this test's project.
                list.Save(ProjectRecordList.DefaultSavePath);
            }
            finally
            {
                list.OperateProjectEvent -= handler;
            }
        }

        [Fact]
        public void ProjectModules_AreEditedInTheProjectFile_KeepingItsOtherKeys()
        {
            var file = Path.Combine(_dir, "P.sproj");
            Directory.CreateDirectory(_dir);
            // Creator is a key that module editing must leave untouched.
            File.WriteAllText(file, "{\"Name\":\"P\",\"Creator\":\"me\",\"Modules\":[{\"Name\":\"A\",\"RunType\":\"X,X.dll\",\"FileName\":\"Modules\\\\A.scfg\"}]}");
            Assert.Equal("A", Installation.GetProjectModulesInfo(file).Single().Name);
            // Deleting a module the file does not hold reports false and changes nothing.
            Assert.False(Installation.DelecteProjectModules(file, "B"));
            // A module that Modules.syscfg does not list cannot be added.
            Assert.False(Installation.AddProModule(file, new Dictionary<int, string> { { 1, "NoSuchModule" } }));
            // Removing A leaves an empty module list, and the check below shows the file keeps its
            // Creator value.
            Assert.True(Installation.DelecteProjectModules(file, "A"));
            Assert.Empty(Installation.GetProjectModulesInfo(file));
            Assert.Equal("me", (string)JObject.Parse(File.ReadAllText(file))["Creator"]);
            // A missing project file gives an empty list rather than an error.
            Assert.Empty(Installation.GetProjectModulesInfo(Path.Combine(_dir, "missing.sproj")));
        }

        [Fact]
        public void DatabaseDialog_OnANewInfluxConfig_SavesItsStorageStrategy()
        {
            var host = ServerHostManager.GetServerHost();
            var file = Path.Combine(_dir, "P", "P.sproj");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Assert.True(host.CreateProject("P", null, file, null));
            // A project whose HDA module has no database for the tags yet: the tag and IO views
            // take a new InfluxDB configuration and open the database dialog on it.
            var config = DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
            // The second argument, "Tag", becomes the retention policy name the strategy is saved
            // under.
            var dialog = new DatabaseConfigViewModel(config, "Tag");
            dialog.DatabaseStrategyViewModel.ExpirationTime = 30;
            // SaveModel copies the dialog's strategy values into the configuration it was opened
            // on.
            dialog.SaveModel();
            Assert.Equal(("Tag", 30), (config.DatabaseStrategies.RpName, config.DatabaseStrategies.ExpirationTime));
        }

        [Fact]
        public void DatabaseDialog_DeletingAMaskedCharacter_ShortensThePassword()
        {
            var connect = new DatabaseConnectConfigViewModel { DisplayPassword = "abc" };
            // The box shows "***"; the last character is deleted.
            connect.DisplayPassword = "**";
            // Each asterisk stands for one character of the stored password, so two asterisks keep
            // the first two characters.
            Assert.Equal("ab", connect.Password);
        }

        [Fact]
        public void VariableBrowser_MergesTheSameDeviceFromTwoModules_KeepingTheFirst()
        {
            var source = new ObjSource();
            // When merged, the prefix before Dev1 is rewritten to IO.
            source.MergeSource(new ObjSource { Source = { { "设备集合.Dev1", new object[0] } } });
            source.MergeSource(new ObjSource { Source = { { "设备集合.Dev1", new object[] { 1 } }, { "Tag", new object[0] } } });
            Assert.Equal(new[] { "IO.Dev1", "Tag" }, source.Source.Keys);
            // The first merged value for IO.Dev1 is kept and the later one holding a 1 is ignored,
            // while the new key Tag is added after it.
            Assert.Empty((object[])source.Source["IO.Dev1"]);
        }

        [Fact]
        public void VariableBrowser_BuildsTheTreeOfTheModulesSources_AndFindsTheStartNode()
        {
            // Two modules' sources merged as the browser command does; the device key is put under IO.
            var source = new ObjSource();
            source.MergeSource(new ObjSource { Source = { { "Tag", new object[0] }, { "Tag.A.B", new object[0] }, { "Tag.A", new object[0] } } });
            source.MergeSource(new ObjSource { Source = { { "设备集合.Dev1", new object[0] }, { "Tag", new object[] { 1 } } } });
            // Keys keep the order in which they were first merged, and Tag keeps its first, empty
            // value.
            Assert.Equal(new[] { "Tag", "Tag.A.B", "Tag.A", "IO.Dev1" }, source.Source.Keys);
            Assert.Empty((object[])source.Source["Tag"]);

            var tree = new TreeViewModel(source.Source.Keys.ToList());
            // Only the first segment of each key makes a root, giving Tag and IO.
            Assert.Equal(new[] { "Tag", "IO" }, tree.TreeViewNodes.Select(n => n.Name));
            // The path is followed one segment at a time, starting at index 0 among the roots.
            var b = tree.GetTreeNodeWithFullPathNameToRoot(tree.TreeViewNodes, "Tag.A.B".Split('.'), 0);
            Assert.Equal("Tag.A.B", b.GetFullPathNameToRoot());
            Assert.Null(tree.GetTreeNodeWithFullPathNameToRoot(tree.TreeViewNodes, "Tag.X".Split('.'), 0));
            // An empty segment matches no node.
            Assert.Null(tree.GetTreeNodeWithFullPathNameToRoot(tree.TreeViewNodes, new[] { "" }, 0));

            tree.ChangeTreeViewSelectedItemToNewTreeNode(b, true);
            // Selecting b with true expands its parent and grandparent so it can be seen, but does
            // not expand b itself.
            Assert.True(b.IsSelected && b.Parent.IsExpanded && b.Parent.Parent.IsExpanded && !b.IsExpanded);

            // The search box text reaches the grid's filter through the tree's sendVariableName.
            var grid = new VariableGridViewModel("Tag.A.B.T1", "Tag.A.B") { FilterProper = "DataTypeText" };
            string searched = null;
            // The grid's filter delegate is replaced to capture the search text it would filter
            // by.
            grid.filter = (name, values, search) => searched = search;
            // This subscription links the tree's search to the grid, as the browser does.
            tree.sendVariableName += text => grid.SearchName = text;
            tree.SearchText = "T1";
            // Setting SearchText passes "T1" through sendVariableName into SearchName and on to
            // the filter.
            Assert.Equal("T1", searched);
        }
    }
}
