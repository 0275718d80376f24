using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.HMI.Common
{
    /// <summary>
    /// 开发时的 HMI 服务（HMIServer 网站）：画面设计页与画面接口在 http://localhost:Port 上
    /// </summary>
    public static class HMIDevService
    {
        public static int Port { get; set; } = 7683;

        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Starts the HMI service of the program folder (HMIServer, its first argument the port);
        /// logged and left alone when the program is not there.
        /// </summary>
        public static void Load()
        {
            var file = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "HMIServer.exe" : "HMIServer");
            if (!File.Exists(file))
            {
                Logger.Warn("HMI 服务程序不存在：" + file);
                return;
            }
            Process.Start(new ProcessStartInfo(file, Port.ToString()) { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = AppContext.BaseDirectory });
        }

        /// <summary>
        /// Makes the service edit the HMI pages of that project folder (its HMI subfolder); false
        /// when the service cannot be reached.
        /// </summary>
        public static bool SwitchProject(string projectDir)
        {
            try
            {
                using (var response = Http.GetAsync($"http://localhost:{Port}/api/projects/pro_switch?projectPath={Uri.EscapeDataString(projectDir)}").Result)
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("HMI 服务切换工程失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the service to leave development mode: it exits two seconds later.
        /// </summary>
        public static void Stop()
        {
            try
            {
                Http.PostAsync($"http://localhost:{Port}/api/projects/dev_close", null).Result.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Warn("HMI 服务退出失败：" + ex.Message);
            }
        }
    }

    /// <summary>
    /// HMI 工程
    /// </summary>
    public static class ProjectHelper
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Creates the HMI project of that name on the HMI service; false when the service refuses
        /// (a project of that name exists, or the name is not valid) or cannot be reached.
        /// </summary>
        public static bool AddProject(string projectName)
        {
            try
            {
                using (var response = Http.PutAsync($"http://localhost:{HMIDevService.Port}/api/projects/project", JsonContent.Create(new { name = projectName })).Result)
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
