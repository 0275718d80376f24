using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZALVIRIO.SCADA.Helper.ScadaEnvironment
{
    /// <summary>
    /// 本机进程操作：查找、启动、重启程序
    /// </summary>
    public static class OSCommand
    {
        /// <summary>
        /// 本程序的临时目录（系统临时目录下的 MELLARIA），不存在时创建
        /// </summary>
        public static string GetSystemTmpDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MELLARIA")).FullName;
        }

        /// <summary>
        /// The running processes of that name (without ".exe"); empty when there is none.
        /// </summary>
        public static List<Process> GetProcesses(string processName)
        {
            return Process.GetProcessesByName(processName).ToList();
        }

        /// <summary>
        /// Starts the program from its own folder; false when the file is missing.
        /// </summary>
        public static bool ProcessManagerStartProcess(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }
            var startInfo = new ProcessStartInfo(fileName)
            {
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName)),
                UseShellExecute = true
            };
            return Process.Start(startInfo) != null;
        }

        /// <summary>
        /// Ends the running copies of the program (found by its file name), then starts it again.
        /// </summary>
        public static bool ProcessManagerReStartProcess(string fileName)
        {
            foreach (var process in GetProcesses(Path.GetFileNameWithoutExtension(fileName)))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(3000);
                }
                catch (System.Exception)
                {
                }
            }
            return ProcessManagerStartProcess(fileName);
        }
    }
}
