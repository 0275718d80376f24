/*
 * Process-wide host that keeps at most one open project. LoadProject closes the current project,
 * publishes a new Project before loading it, and clears it again if loading fails. CreateProject
 * writes a project file and then goes through LoadProject. Every change to Project raises
 * PropertyChanged, and failures are logged and reported through Error or NotifyMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Server
{
    /// <summary>
    /// 服务宿主：加载、创建、关闭工程
    /// </summary>
    public class ServerHost : IServer
    {
        /// <summary>
        /// This lock makes concurrent first calls share a single host.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static ServerHost _instance;
        private IProject _project;

        private ServerHost()
        {
        }

        internal static ServerHost Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    return _instance ?? (_instance = new ServerHost());
                }
            }
        }

        public static ServerHost GetInstance(bool isDesignMode = true)
        {
            var host = Instance;
            // Every call resets RunMode, so the last caller's flag wins, and the default is
            // Design.
            host.RunMode = isDesignMode ? RunMode.Design : RunMode.Run;
            return host;
        }

        /// <summary>
        /// Closes the open project of the process.
        /// </summary>
        public static void Exit()
        {
            // Does nothing when no host has been created yet, and does not create one.
            _instance?.CloseProject();
        }

        public event EventHandler<ExceptionArgs> Error;

        public event EventHandler<MsgEventArgs> NotifyMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public RunMode RunMode { get; private set; }

        public IProject Project
        {
            get { return _project; }
            private set
            {
                _project = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Project)));
            }
        }

        public void SetRunMode(RunMode runMode)
        {
            RunMode = runMode;
        }

        /// <summary>
        /// The new project is the host's Project while its modules are created and loaded. When
        /// loading fails, Project is null afterwards and an exception is raised through Error.
        /// </summary>
        public bool LoadProject(string projectFile)
        {
            CloseProject();
            var project = new Project();
            // The new project is published before Load so that Runner.FullFileName, which reads
            // the host's Project, resolves module files against this project's folder.
            Project = project;
            try
            {
                // False means the file did not read as a project, whereas a missing file throws
                // and is handled in the catch.
                if (project.Load(projectFile))
                {
                    return true;
                }
                Logger.Error("工程加载失败：" + projectFile);
                NotifyMessage?.Invoke(this, new MsgEventArgs("工程加载失败：" + projectFile));
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Error?.Invoke(this, new ExceptionArgs(ex));
            }
            // Both failure paths reach this point, and any modules the project had already added
            // are dropped along with it.
            Project = null;
            return false;
        }

        /// <summary>
        /// Writes a new project file with the given modules and loads it.
        /// </summary>
        public bool CreateProject(string name, string description, string projectFile, List<ModuleInfo> modules)
        {
            var projectInfo = new ProjectInfo
            {
                Name = name,
                Description = description,
                ModifyTime = DateTime.Now,
                Modules = modules ?? new List<ModuleInfo>()
            };
            // Null values are written out, as in Project.Save, and a file already at that path is
            // replaced.
            new JsonRepository(projectFile, projectInfo, false).Save();
            return LoadProject(projectFile);
        }

        public void CloseProject()
        {
            (Project as IController)?.Exit();
            Project = null;
        }
    }
}
