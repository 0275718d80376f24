using System;
using System.Net.Http;
using System.Net.Http.Json;

namespace ZALVIRIO.SCADA.HMI.Common
{
    /// <summary>
    /// 开发时的 HMI 服务（HMIServer 网站）：画面设计页与画面接口在 http://localhost:Port 上
    /// </summary>
    public static class HMIDevService
    {
        public static int Port { get; set; } = 7683;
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
