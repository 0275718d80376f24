/*
 * Keeps the list of known project names in project-list.json under the global config folder, and
 * reads and writes each project's info.json. Every path is resolved through DirectoryProvider, so
 * it follows the current content root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using HMIServer.Helpers;
using HMIServer.Middlewares;
using HMIServer.Models;
using Microsoft.AspNetCore.Http;

namespace HMIServer.Servers
{
    public class ProjectService
    {
        private readonly DirectoryProvider _directoryProvider;
        private readonly FileHelper _fileHelper;

        public ProjectService(DirectoryProvider directoryProvider, FileHelper fileHelper)
        {
            this._directoryProvider = directoryProvider;
            this._fileHelper = fileHelper;
        }
        /// <summary>
        /// The path depends on the current content root, so it moves when the project path is
        /// switched.
        /// </summary>
        public string GetProjectListConfigPath()
        {
            return Path.Combine(_directoryProvider.GetGlobalConfigDir(),"project-list.json");
        }

        public async Task<List<string>> GetProjectList()
        {
            var path = GetProjectListConfigPath();

            List<string> projectList = null;
            if (File.Exists(path))
            {
                var json = await File.ReadAllTextAsync(path);
                // A missing file and a file holding JSON null both end as an empty list, so
                // callers never get null.
                projectList = JsonSerializer.Deserialize<List<string>>(json);
            }
            if (projectList == null)
            {
                projectList = new List<string>();
            }
            return projectList;

        }


        public async Task SaveProjectList(List<String> list)
        {
            // The global folder is created first because the list may be saved before any global
            // file exists; the whole list is rewritten each time.
            Directory.CreateDirectory(this._directoryProvider.GetGlobalConfigDir());
            var path = GetProjectListConfigPath();
            var json = JsonSerializer.Serialize<List<String>>(list);
            await File.WriteAllTextAsync(path, json);
        }

        /// <summary>
        /// 获取项目信息
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public async Task<ProjectInfo> GetProjectInfo(string projectName)
        {
            var projectInfoFilePath = _directoryProvider.GetProjectInfoPath(projectName);
            if (File.Exists(projectInfoFilePath))
            {
                var json = await File.ReadAllTextAsync(projectInfoFilePath);
                var info = JsonSerializer.Deserialize<ProjectInfo>(json);
                return info;
            }
            // Null means the project has no info.json; unlike the project list, no empty default
            // is made.
            return null;

        }

        /// <summary>
        /// 保存项目信息
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public async Task SaveProjectInfo(ProjectInfo projectInfo, string projectName)
        {
            var projectInfoFilePath = _directoryProvider.GetProjectInfoPath(projectName);

            // Creates the project's config folder, so saving info for a new project also creates
            // its folder.
            Directory.CreateDirectory(Path.GetDirectoryName(projectInfoFilePath));
            var json = JsonSerializer.Serialize(projectInfo);
            await File.WriteAllTextAsync(projectInfoFilePath, json);
        }
    }
}
