using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 工程：由工程文件列出的模块组成
    /// </summary>
    public class Project : IProject
    {
        public Project()
        {
            PlugIns = new ObjectCollection<IProject, IPlugIn>(this);
        }

        public string Name
        {
            get { return ProjectInfo?.Name; }
        }

        public string ProjectDir { get; private set; }

        public string ProjectFullPath { get; private set; }

        public ProjectInfo ProjectInfo { get; private set; }

        public DateTime StartTime { get; private set; }

        public ConcurrentDictionary<string, IBaseObject> Objects { get; } = new ConcurrentDictionary<string, IBaseObject>();

        public ObjectCollection<IProject, IPlugIn> PlugIns { get; }

        public ConcurrentDictionary<string, IBaseCommand> Commands { get; } = new ConcurrentDictionary<string, IBaseCommand>();

        public EventManager EventManager { get; } = new EventManager();

        public IReference References { get; set; }

        /// <summary>
        /// The object scripts see as "mellaria"; null until a script runtime sets it.
        /// </summary>
        public object ScriptObject { get; set; }

        public bool IsRunning { get; set; }

        public ControllerStatus Status { get; set; }

        /// <summary>
        /// Reads the project file, then creates each module from its RunType and loads its module
        /// file from the project folder. A module whose type cannot be created is logged and left
        /// out. A missing project file throws FileNotFoundException; returns false when the file
        /// does not read.
        /// </summary>
        public bool Load(string projectFile)
        {
            ProjectFullPath = Path.GetFullPath(projectFile);
            ProjectDir = Path.GetDirectoryName(ProjectFullPath);
            if (!File.Exists(ProjectFullPath))
            {
                throw new FileNotFoundException("工程文件不存在：" + ProjectFullPath, ProjectFullPath);
            }
            var repository = new JsonRepository(ProjectFullPath);
            repository.Load(typeof(ProjectInfo));
            ProjectInfo = repository.Model as ProjectInfo;
            if (ProjectInfo == null)
            {
                return false;
            }
            foreach (var module in ProjectInfo.Modules)
            {
                var runner = CreateInstanceHelper.CreateInstance<IRunner>(module.RunType);
                if (runner == null)
                {
                    Logger.Error("模块 " + module.Name + " 创建失败：" + module.RunType);
                    continue;
                }
                if (string.IsNullOrEmpty(runner.Name))
                {
                    runner.Name = module.Name;
                }
                // Module files are written with either separator ("Modules\\IOLink.scfg").
                var fileName = module.FileName?.Replace('\\', Path.DirectorySeparatorChar);
                if (runner is Runner moduleRunner)
                {
                    moduleRunner.FileName = fileName;
                }
                runner.Load(Path.Combine(ProjectDir, fileName));
                PlugIns.Add(runner);
            }
            return true;
        }

        /// <summary>
        /// The objects are registered before the modules' Init, so a module finds another's objects
        /// there, and again after it for the objects Init makes.
        /// </summary>
        public bool Init()
        {
            RegisterObjects();
            foreach (var controller in PlugIns.OfType<IController>())
            {
                controller.Init();
            }
            RegisterObjects();
            Status = ControllerStatus.Normal;
            return true;
        }

        public bool Start()
        {
            StartTime = DateTime.Now;
            foreach (var controller in PlugIns.OfType<IController>())
            {
                controller.Start();
            }
            // Modules may build their objects on start, so the table is filled again.
            RegisterObjects();
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public bool Stop()
        {
            foreach (var controller in PlugIns.OfType<IController>())
            {
                controller.Stop();
            }
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public bool Exit()
        {
            foreach (var controller in PlugIns.OfType<IController>())
            {
                controller.Exit();
            }
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        /// <summary>
        /// Writes the project file; the modules save their own files.
        /// </summary>
        public bool Save()
        {
            ProjectInfo.ModifyTime = DateTime.Now;
            new JsonRepository(ProjectFullPath, ProjectInfo, false).Save();
            return true;
        }

        /// <summary>
        /// Puts each module and the objects reachable from it into Objects under their full
        /// names, and the command objects into Commands under their names. The children of an
        /// object are its collection values and its object-typed public properties, except those
        /// left out of the saved file and not marked for scripts. Within one pass the first object
        /// found for a name keeps it.
        /// </summary>
        private void RegisterObjects()
        {
            var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var names = new HashSet<string>();
            foreach (var plugIn in PlugIns)
            {
                Register(plugIn, visited, names);
            }
        }

        private void Register(IBaseObject obj, HashSet<object> visited, HashSet<string> names)
        {
            if (obj == null || !visited.Add(obj))
            {
                return;
            }
            var fullName = obj.FullName;
            if (!string.IsNullOrEmpty(fullName) && names.Add(fullName))
            {
                Objects[fullName] = obj;
            }
            if (obj is IBaseCommand command && !string.IsNullOrEmpty(obj.Name))
            {
                Commands[obj.Name] = command;
            }
            if (obj is IObjCollection collection)
            {
                foreach (var child in collection.GetValues())
                {
                    Register(child, visited, names);
                }
            }
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.Name == nameof(IBaseObject.Parent) || property.GetIndexParameters().Length > 0
                    || !(typeof(IBaseObject).IsAssignableFrom(property.PropertyType) || typeof(IBaseCommand).IsAssignableFrom(property.PropertyType)))
                {
                    continue;
                }
                if (property.IsDefined(typeof(JsonIgnoreAttribute), true) && !property.IsDefined(typeof(ScriptAttribute), true))
                {
                    continue;
                }
                Register(property.GetValue(obj) as IBaseObject, visited, names);
            }
        }
    }
}
