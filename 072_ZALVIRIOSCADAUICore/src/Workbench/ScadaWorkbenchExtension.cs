/*
 * Finds the data object that a module view works on, and reports whether the process runs as a
 * Windows administrator. GetModuleDataObject tries these sources in order: a plug-in passed in
 * args; the current project when args holds no path string; the current project again when the
 * given path resolves to its file; otherwise a runner built from the named project's module list,
 * which loads the module file stored beside the project file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    /// <summary>
    /// 模块界面取数据对象
    /// </summary>
    public static class ScadaWorkbenchExtension
    {
        /// <summary>
        /// 模块界面的数据对象（工程中名为 moduleName 的插件）：
        /// args 中有 IPlugIn（Init 传入）时即为它；有工程路径时取该工程的模块（非当前打开的工程则从工程文件加载）；
        /// 都没有时取当前工程的模块，与其工程记录组成 Tuple&lt;object, ProjectRecord&gt;。取不到时为 null。
        /// </summary>
        public static object GetModuleDataObject(string id, string displayName, string moduleName, params object[] args)
        {
            // Only the first IPlugIn in args counts, and a null args array skips every args
            // lookup.
            var plugIn = args?.OfType<IPlugIn>().FirstOrDefault();
            if (plugIn != null)
            {
                return plugIn;
            }
            var project = ServerHostManager.GetServerHost().Project;
            var projectPath = args?.OfType<string>().FirstOrDefault();
            if (projectPath == null)
            {
                var current = project?.PlugIns[moduleName];
                // Without a path the result is a pair rather than the bare module, so callers
                // unpack Item1 and Item2.
                return current == null ? null : Tuple.Create<object, ProjectRecord>(current, new ProjectRecord { Name = project.Name, ProjectPath = project.ProjectFullPath });
            }
            // GetFullPath turns a relative path into a full one before the case-insensitive
            // comparison with the open project's full path.
            if (project != null && string.Equals(Path.GetFullPath(projectPath), project.ProjectFullPath, StringComparison.OrdinalIgnoreCase))
            {
                return project.PlugIns[moduleName];
            }
            // The module name must match exactly, including case. A missing module, or a RunType
            // that gives no instance, returns null.
            var module = Installation.GetProjectModulesInfo(projectPath).FirstOrDefault(m => m.Name == moduleName);
            var runner = module == null ? null : CreateInstanceHelper.CreateInstance<IRunner>(module.RunType);
            if (runner == null)
            {
                return null;
            }
            // The module file is taken relative to the project file's directory: project
            // dir/p.proj with FileName m.dat gives dir/m.dat.
            var fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectPath)), module.FileName);
            if (runner is Runner moduleRunner)
            {
                moduleRunner.FileName = fileName;
            }
            runner.Load(fileName);
            return runner;
        }

        /// <summary>
        /// 当前进程是否以管理员身份运行
        /// </summary>
        public static bool IsAdministrator()
        {
            // IsWindows guards the WindowsPrincipal call, so other platforms return false.
            return OperatingSystem.IsWindows() && new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
