/*
 * Runs the EAP module inside the SCADA host. Load reads EapConfig from a JSON file and writes
 * defaults when nothing loads. Init passes the MES URL resource to the shared TokenManager and
 * builds the task manager, recipe manager and EapCommand, and Start and Stop drive those services.
 * Load must come before Init and Start, because both read Config without a null check. The
 * MES-backed managers are created, and later started, only when Config.SourceName names a project
 * object; otherwise they stay null and are skipped.
 */
using System;
using System.IO;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.EAP.Event;
using ZALVIRIO.SCADA.EAP.Helper;
using ZALVIRIO.SCADA.EAP.Interface;
using ZALVIRIO.SCADA.EAP.Task;
using ZALVIRIO.SCADA.Resource.MesResource;

namespace ZALVIRIO.SCADA.EAP
{
    public class EapServer : Runner
    {
        public override string ClassType
        {
            // Yields the type's full name, a comma, then the file name of the assembly's manifest
            // module; the setter discards any value.
            get { return typeof(EapServer).FullName + "," + typeof(EapServer).Assembly.ManifestModule.Name; }
            set { }
        }

        public EapConfig Config { get; set; }

        public EventHandler<EapErrorEventArgs> EapErrorEvent;
        public EventHandler<EapCmdEventArgs> EapCmdErrorEvent;

        /// <summary>
        /// 计划任务
        /// </summary>
        public EapTaskManager TaskScheduler { get; set; }

        public Recipe.CacheManager.RecipeManager RecipeManager { get; set; }

        /// <summary>
        /// EAP传统脚本
        /// </summary>
        [Script(ScriptType = ScriptType.Eap, VisibleLevel = VisibleLevel.User)]
        public EapCommand EapCommand { get; set; }

        /// <summary>
        /// Read once, when the instance is constructed, not on each use.
        /// </summary>
        private readonly IProject _project = ServerHostManager.GetServerHost().Project;

        public override bool Exit()
        {
            if (IsRunning) Stop();
            return true;
        }

        public override bool Init()
        {
            string sourceName = Config.SourceName;
            string agvSourceName = Config.AgvSourceName;
            // DBUrl becomes the server name here; Load has already set it to the project's
            // Runtime/Eap.db path.
            var dbconfig = new TaskScheduler.DbConfig
            {
                ServerName = Config.DBUrl,
                DbName = Config.DbName,
                Username = Config.Username,
                Psw = Config.Psw
            };
            if (!string.IsNullOrEmpty(sourceName) && _project.Objects.ContainsKey(sourceName))
            {
                // If the object is not a MesUrlResource, the cast yields null, and that null is
                // what TokenManager and both managers receive.
                var urlResource = _project.Objects[sourceName] as MesUrlResource;
                // TokenManager is a single shared instance, so this assignment is what lets its
                // later Start log in to this MES server.
                Mes.TokenManager.GetInstance().MesUrlResource = urlResource;
                TaskScheduler = new EapTaskManager(dbconfig, urlResource);
                RecipeManager = new Recipe.CacheManager.RecipeManager(dbconfig);
                if (!string.IsNullOrEmpty(agvSourceName) && _project.Objects.ContainsKey(agvSourceName))
                {
                    _ = _project.Objects[agvSourceName];
                }
            }

            // Created even when no MES resource matched, so EapCommand exists after every Init.
            EapCommand = new EapCommand(this, dbconfig);
            EventHelper.RegisterEvent();


            return true;
        }

        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(FileName);
            Repository.Load(typeof(EapConfig));
            Config = Repository.Model as EapConfig;
            if (Config == null)
            {
                // ConfigInit saves the defaults before DBUrl is set below, so the written file
                // holds no database path.
                ConfigInit();
            }
            // Overwrites any stored value on every load; for a project in D:\P the path becomes
            // D:\P\Runtime\Eap.db.
            Config.DBUrl = System.IO.Path.Combine(_project.ProjectDir, "Runtime", "Eap.db");
            return true;
        }

        private void ConfigInit()
        {
            Config = new EapConfig
            {
                SourceName = "Resource.MESConfig.MesResource1",
                AgvSourceName = "Resource.MESConfig.MesResource2",
                AppType = AppType.Server, //不需要设置Client
                DbName = "Eap",
                Username = "sa",
                Psw = "<db-password>",
                ServerIp = "127.0.0.1"
            };
            SaveAs(FullFileName);
        }

        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName)
            {
                Model = Config
            };
            Repository.Save();
            return true;
        }

        /// <summary>
        /// A disabled module returns false and is not running.
        /// </summary>
        public override bool Start()
        {
            Logger.Info("EapServer 模组启动");
            if (IsRunning)
            {
                return false;
            }
            string sourceName = Config.SourceName;
            var dbconfig = new TaskScheduler.DbConfig
            {
                ServerName = Config.DBUrl,
                DbName = Config.DbName,
                Username = Config.Username,
                Psw = Config.Psw
            };

            string dir = Path.Combine(_project.ProjectDir, "Runtime");
            // Checked before IsRunning is set, so the directory creation and the service starts
            // below run only for an enabled module.
            if (!Config.Enabled)
            {
                return false;
            }
            IsRunning = true;

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Same condition Init used to create the managers; the null-conditional calls cover an
            // Init that never ran or found no resource.
            if (_project.Objects.ContainsKey(sourceName))
            {
                Mes.TokenManager.GetInstance().Start();
                TaskScheduler?.Start();
                RecipeManager?.Start();
            }
            else
            {
                Logger.Trace("Eap 缺少MES资源配置！");
            }

            return true;
        }

        public override bool Stop()
        {
            Logger.Info("EapServer 模组停止");
            // There is no running check, so Stop also works on a stopped module; TokenManager.Stop
            // aborts its refresh thread and drops cached tickets.
            Mes.TokenManager.GetInstance().Stop();
            IsRunning = false;
            TaskScheduler?.Stop();
            RecipeManager?.Stop();
            return true;
        }

        public override bool Save()
        {
            return SaveAs(FullFileName);
        }

        public void Restart()
        {
            // For a disabled module Start returns false and the module stays stopped; that return
            // value is discarded.
            Stop();
            Start();
        }
    }
}
