/*
 * Runs the task scheduler module inside a project and checks its task cache and history records.
 * It then checks the SqlSugar ORM against a SQLite file: how where-clauses are translated, and how
 * writes and transactions behave. The first test creates its project through the shared server
 * host, so the class sits in the "ServerHost" collection and closes the project in finally. The
 * ORM tests open their own database file through Client and create the tables they need with
 * CodeFirst first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.DataCache.Helper;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.TaskScheduler;
using Xunit;

namespace Tests
{
    [Collection("ServerHost")]
    public class TaskSchedulerTests
    {
        private static SqlSugarClient Client(string dbFile)
        {
            // Builds a SQLite DBHelper on the given file and takes the SqlSugarClient it wraps, so
            // the tests can query and write through the ORM directly.
            return (new DBHelper(DbType.Sqlite, new DbConfig { ServerName = dbFile }).Client as MellariaOrmClient).SqlSugarClient;
        }

        private static TaskItem Task(string machine, string lot, int status, DateTime? dispatchTime = null)
        {
            // Only the fields the tests match on are set; DispatchTime stays null unless given.
            return new TaskItem { EquipmentCode = machine, LotCode = lot, DispatchStatus = status, DispatchTime = dispatchTime };
        }

        [Fact]
        public void AProjectRunsTheModuleWhoseTaskManagerCachesAndRecordsTasksInTheConfiguredDatabase()
        {
            var dir = Directory.CreateTempSubdirectory("taskscheduler").FullName;
            var dbFile = Path.Combine(dir, "Task.db");
            // Backslashes in the path are doubled so the JSON string holds the path as written;
            // the module reads its ServerName from this file.
            File.WriteAllText(Path.Combine(dir, "TaskScheduler.json"), "{ \"ServerName\": \"" + dbFile.Replace("\\", "\\\\") + "\" }");
            const string runType = "ZALVIRIO.SCADA.TaskScheduler.TaskSchedulerServer,ZALVIRIO.SCADA.TaskScheduler.dll";
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.CreateProject("P", "", Path.Combine(dir, "P.sproj"), new List<ModuleInfo>
            {
                new ModuleInfo { Name = "Unsaved", FileName = "Unsaved.json", RunType = runType }, // no module file yet, as the module editor adds it
                new ModuleInfo { Name = "TaskScheduler", FileName = "TaskScheduler.json", RunType = runType }
            }));
            var project = host.Project;
            try
            {
                var server = (TaskSchedulerServer)project.PlugIns["TaskScheduler"];
                Assert.Equal(runType, server.ClassType);
                // The configuration is already read when the project is created, before Init.
                Assert.Equal(dbFile, server.Config.ServerName);
                project.Init();
                Assert.True(project.Start());
                // The module whose file does not exist yet still starts with the project.
                Assert.True(((TaskSchedulerServer)project.PlugIns["Unsaved"]).IsRunning);
                // Starting registers the module's command in the project under TaskCommand as the
                // very same instance.
                Assert.Same(server.Command, project.Commands["TaskCommand"]);

                var start = DateTime.Now;
                var first = Task("M1", "L1", (int)TaskStatus.WorkAssigned, start);
                first.PnlList = new List<string> { "P1", "P2" };
                // Both tasks are cached per machine, and each one is written as a record.
                server.TaskManager.AddTaskList(new List<TaskItem> { first, Task("M2", "L9", (int)TaskStatus.WorkAssigned, start) });
                // The same machine and lot again replaces the cached order and adds a second record.
                var again = Task("M1", "L1", (int)TaskStatus.InProduction, start.AddSeconds(1));
                again.PnlList = new List<string> { "P3" };
                server.TaskManager.AddTaskList(new List<TaskItem> { again });

                // M1 holds one entry after the second AddTaskList, and it is the replacement with
                // status InProduction.
                var cached = Assert.Single(server.TaskManager.GetEquipCacheList("M1"));
                Assert.Equal((int)TaskStatus.InProduction, cached.DispatchStatus);
                // Barcodes are looked up in the cached task's panel list. P3 belongs to the
                // replacement, while P1 went with the replaced order, so P1 finds nothing.
                Assert.Equal("L1", server.TaskManager.GetTaskItembyBarcode("M1", "P3").LotCode);
                Assert.Null(server.TaskManager.GetTaskItembyBarcode("M1", "P1"));
                using (var client = Client(dbFile))
                {
                    var records = client.Queryable<TaskItem_Record>().Where(m => m.EquipmentCode == "M1").OrderBy(m => m.DispatchTime, OrderByType.Asc).ToList();
                    // Records are never replaced. M1 has two, and in dispatch-time order they are
                    // the first assignment and the one a second later, with 20 and 30 as their
                    // statuses.
                    Assert.Equal(new int?[] { 20, 30 }, records.Select(r => r.DispatchStatus));
                }
                // Clearing returns true and removes M2's only task from the cache.
                Assert.True(server.TaskManager.ClearEquipCache("M2", "L9"));
                Assert.Empty(server.TaskManager.GetEquipCacheList("M2"));

                project.Stop();
                // Deleting the configuration file shows that Save writes it anew, with the
                // database path in it.
                File.Delete(Path.Combine(dir, "TaskScheduler.json"));
                Assert.True(server.Save());
                Assert.Contains("Task.db", File.ReadAllText(Path.Combine(dir, "TaskScheduler.json")));
            }
            finally
            {
                // Closing releases the project from the shared host even when an assertion has
                // failed.
                host.CloseProject();
            }
        }

        [Fact]
        public void WhereClausesCarryEveryValueAsAParameter()
        {
            var dbFile = Path.Combine(Directory.CreateTempSubdirectory("orm").FullName, "q.db");
            using var client = Client(dbFile);
            // Each ORM test starts from a fresh file holding only the tables it creates.
            client.CodeFirst.InitTables<TaskItem_Record>();
            var start = new DateTime(2024, 5, 1, 8, 0, 0);
            string quoted = "L'1\" OR 1=1 --";
            // The lot code holds both quote kinds and SQL keywords; reading it back unchanged
            // below shows it was passed as a value.
            client.Insertable(new TaskItem_Record { EquipmentCode = "M1", LotCode = quoted, DispatchStatus = 20, DispatchTime = start }).ExecuteCommand();
            client.Insertable(new TaskItem_Record { EquipmentCode = "M1", LotCode = "L2", DispatchStatus = 30, DispatchTime = start.AddHours(1), PnlCodes = "[\"P\"]" }).ExecuteCommand();
            client.Insertable(new TaskItem_Record { EquipmentCode = "M2", LotCode = "L3", DispatchStatus = null, DispatchTime = null }).ExecuteCommand();

            Assert.Equal(quoted, client.Queryable<TaskItem_Record>().Where(m => m.LotCode == quoted).First().LotCode);
            // A string that would widen the condition if pasted into SQL text matches no row.
            Assert.Null(client.Queryable<TaskItem_Record>().Where(m => m.LotCode == "x' OR '1'='1").First());
            int? none = null;
            // A null variable compared with == finds the row whose status is null, so it becomes a
            // null test rather than an equality with null.
            Assert.Equal("L3", client.Queryable<TaskItem_Record>().Where(m => m.DispatchStatus == none).First().LotCode);
            // && binds tighter than ||, and a bracketed || stays one condition.
            int wait = 20, busy = 30;
            Assert.Equal(2, client.Queryable<TaskItem_Record>().Where(m => m.EquipmentCode == "M1" && (m.DispatchStatus == wait || m.DispatchStatus == busy)).ToList().Count);
            // Read as (M1 and 20) or not M1, this matches the quoted L1 row and M2's L3 row, 2
            // rows. The bracketed form above matches M1's two rows instead.
            Assert.Equal(2, client.Queryable<TaskItem_Record>().Where(m => m.EquipmentCode == "M1" && m.DispatchStatus == wait || m.EquipmentCode != "M1").ToList().Count);
            // Only L2 has panel codes, and its status 30 is not ProductionCompleted.
            Assert.Equal("L2", Assert.Single(client.Queryable<TaskItem_Record>().Where(m => !string.IsNullOrEmpty(m.PnlCodes) && m.DispatchStatus != (int)TaskStatus.ProductionCompleted).ToList()).LotCode);
            // Take before OrderBy still sorts first, then limits.
            var latest = client.Queryable<TaskItem_Record>().Where(o => o.DispatchTime.HasValue && o.DispatchTime.Value >= start)
                .Take(1).OrderBy(o => o.DispatchTime, OrderByType.Desc).ToList();
            // Rows from start on are the quoted lot at 8:00 and L2 at 9:00. Sorted newest first
            // and limited to one, only L2 remains.
            Assert.Equal("L2", Assert.Single(latest).LotCode);
        }

        [Fact]
        public void WritesGoByPrimaryKeyAndATransactionRollsBackWhole()
        {
            var dbFile = Path.Combine(Directory.CreateTempSubdirectory("orm").FullName, "w.db");
            using var client = Client(dbFile);
            client.CodeFirst.InitTables<TaskItem>();
            client.Insertable(Task("M1", "L1", 20)).ExecuteCommand();
            client.Insertable(Task("M1", "L2", 20)).ExecuteCommand();
            // EquipmentCode has no IsNullable, so its column is NOT NULL.
            Assert.ThrowsAny<Exception>(() => client.Insertable(Task(null, "L3", 20)).ExecuteCommand());

            var l1 = client.Queryable<TaskItem>().Where(m => m.LotCode == "L1").First();
            l1.DispatchStatus = 40;
            // Exactly one row changes, and L2 on the same machine keeps status 20, so the update
            // matched the key and not the machine.
            Assert.Equal(1, client.Updateable(l1).ExecuteCommand());
            Assert.Equal(20, client.Queryable<TaskItem>().Where(m => m.LotCode == "L2").First().DispatchStatus);

            // UseTran rethrows the exception raised inside it, so Assert.Throws sees it after the
            // rollback.
            var error = Assert.Throws<InvalidOperationException>(() => client.Ado.UseTran(() =>
            {
                client.Deleteable(l1).ExecuteCommand();
                client.Insertable(Task("M9", "L9", 20)).ExecuteCommand();
                throw new InvalidOperationException("stop");
            }));
            // Both the delete and the insert are undone: the table still holds L1 and L2 and no M9
            // row.
            Assert.Equal(2, client.Queryable<TaskItem>().ToList().Count);

            // l1 is still in the table after the rollback, so deleting it by key removes one row.
            Assert.Equal(1, client.Deleteable(l1).ExecuteCommand());
            // The where-delete on M1 now finds only L2.
            Assert.Equal(1, client.Deleteable<TaskItem>().Where(m => m.EquipmentCode == "M1").ExecuteCommand());
            Assert.Empty(client.Queryable<TaskItem>().ToList());
        }
    }
}
