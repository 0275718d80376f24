/*
 * Base for a project module. The project creates a subclass from the module's RunType, gives it
 * the relative module file name and calls Load with the full path. Save resolves that name against
 * the currently loaded project's folder. Save<T> writes any model as JSON and keeps the repository
 * it used.
 */
using System.IO;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 运行时模块服务基类：工程按 RunType 创建，加载模块文件，再初始化、启动、停止、保存
    /// </summary>
    public abstract class Runner : BaseObject, IRunner
    {
        public bool IsRunning { get; set; }

        public ControllerStatus Status { get; set; }

        /// <summary>
        /// 模块文件
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// FileName itself when rooted; otherwise under the current project's folder.
        /// </summary>
        public string FullFileName
        {
            get
            {
                // An empty or absolute name is returned as it is.
                if (string.IsNullOrEmpty(FileName) || Path.IsPathRooted(FileName))
                {
                    return FileName;
                }
                var projectDir = ServerHostManager.GetServerHost().Project?.ProjectDir;
                // With no project loaded, the name resolves against the working directory.
                // Otherwise, folder /proj and Modules/IO.scfg give /proj/Modules/IO.scfg.
                return projectDir == null ? Path.GetFullPath(FileName) : Path.Combine(projectDir, FileName);
            }
        }

        public JsonRepository Repository { get; set; }

        public virtual IBaseCommand Command { get; set; }

        public abstract bool Init();

        public abstract bool Load(string fileName);

        public abstract bool SaveAs(string fileName);

        public abstract bool Start();

        public abstract bool Stop();

        public abstract bool Exit();

        public virtual bool Save()
        {
            // Writes to the resolved module file path, so a relative FileName follows whichever
            // project is loaded.
            return SaveAs(FullFileName);
        }

        public bool Save<T>(string fileName, T model)
        {
            // Null properties are left out of the file, because this constructor form defaults
            // isIgnoreEmptyVal to true.
            Repository = new JsonRepository(fileName, model);
            Repository.Save();
            return true;
        }
    }
}
