/*
 * Hosts the task scheduler as a loadable module. Load reads a DbConfig from a JSON file and SaveAs
 * writes it back. Start builds a TaskManager on that config, starts it and creates the TaskCommand
 * that scripts call; Stop stops the manager and clears the running flag. Load has to run before
 * Start for the manager to get a database, and Restart is Stop followed by Start.
 */
using System.Collections.Concurrent;

using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.TaskScheduler.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper.Utility;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// TaskSchedulerServer模组服务
    /// </summary>
    public class TaskSchedulerServer : Runner
    {
        /// <summary>
        /// Starts as a default config, and Load replaces it with the one read from file.
        /// </summary>
        DbConfig config = new DbConfig();

        /// <summary>
        /// 数据库配置
        /// </summary>
        public DbConfig Config { get => config; set => config = value; }


        private readonly IProject _project = ServerHostManager.GetServerHost().Project;

        /// <summary>
        /// 任务管理器
        /// </summary>
        public TaskManager TaskManager { get; private set; }
        /// <summary>
        /// 任务脚本方法
        /// </summary>
        [Script(ScriptType = ScriptType.Method, VisibleLevel = default(VisibleLevel))]
        public TaskCommand TaskCommand { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public override string ClassType { get => typeof(TaskSchedulerServer).FullName + "," + typeof(TaskSchedulerServer).Assembly.ManifestModule.Name; set { } }

        /// <summary>
        /// 退出
        /// </summary>
        /// <returns></returns>
        public override bool Exit()
        {
            // Exit only stops a running module, and it always reports success.
            if (IsRunning)
                this.Stop();
            return true;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public override bool Init()
        {
            return true;
        }

        /// <summary>
        /// 加载设备
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(base.FileName);
            Repository.Load(typeof(DbConfig));
            // The as-cast leaves Config null if the loaded model is not a DbConfig, and Start then
            // skips the task manager.
            Config = Repository.Model as DbConfig;
            return true;
        }

        /// <summary>
        /// 保存设备
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool SaveAs(string fileName)
        {
            // Writes the current Config to the given path, and Save passes FullFileName here.
            Repository = new JsonRepository(fileName) { Model = Config };
            Repository.Save();
            return true;
        }

        /// <summary>
        /// 启动模组
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            Logger.Info("TaskSchedulerServer 模组启动");
            // A second Start while running returns false and leaves the existing manager in place.
            if (IsRunning)
                return false;
            // Without a module file (Config null) there is no database, so no task manager.
            if (Config != null)
            {
                // Each Start builds a new TaskManager, so after a restart its remembered lots
                // start empty.
                TaskManager = new TaskManager(Config);
                TaskManager.Start();
            }
            IsRunning = true;
            // Command and TaskCommand refer to the same new instance, which is created even when
            // there is no manager.
            Command = TaskCommand = new TaskCommand(this);
            return true;
        }


        private void Task_ReceivedEvent(object sender, CacheItemArg<TaskItem> e)
        {
            var item = e.Item;
        }
        /// <summary>
        /// 停止模组
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            Logger.Info("TaskSchedulerServer 模组停止");
            // The null-conditional covers a Start that ran without a config.
            TaskManager?.Stop();
            IsRunning = false;

            return true;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        public override bool Save()
        {
            return SaveAs(FullFileName);
        }

        /// <summary>
        /// 重新启动任务
        /// </summary>
        public void Restart()
        {
            // Stop must come first because it clears IsRunning; otherwise Start would return false
            // and do nothing.
            Stop();
            Start();
        }
    }
}
