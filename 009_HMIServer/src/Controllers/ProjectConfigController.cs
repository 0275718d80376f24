/*
 * Reads and writes a project's configuration as a JSON file over HTTP. Both actions check the
 * project query value with IsProjectName before asking DirectoryProvider for the settings file
 * path. GET returns the stored file's contents, or a default ProjectConfig when no file exists.
 * PUT serializes the request body and overwrites that file.
 */
using HMIServer.Models;
using HMIServer.Servers;
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ProjectConfigController : ControllerBase
    {
        private readonly DirectoryProvider _directoryProvider;

        public ProjectConfigController(DirectoryProvider directoryProvider)
        {
            _directoryProvider = directoryProvider;
        }

        [HttpGet]
        public async Task<ActionResult<ProjectConfig>> Get([FromQuery] string project)
        {
            // Blank or unacceptable names get a 400 that echoes the value received.
            if (string.IsNullOrWhiteSpace(project)
                || !IsProjectName(project))
            {
                return BadRequest(new { project });
            }

            var settingsPath = _directoryProvider.GetProjectConfigSettingsPath(project);

            ProjectConfig projectConfig;
            // A missing file is not an error: the client gets 200 with a freshly constructed
            // ProjectConfig.
            if (System.IO.File.Exists(settingsPath))
            {
                string json = await System.IO.File.ReadAllTextAsync(settingsPath);
                projectConfig = JsonSerializer.Deserialize<ProjectConfig>(json);
            }
            else
            {
                projectConfig = new ProjectConfig();
            }


            return Ok(projectConfig);
        }

        [HttpPut]
        public async Task<IActionResult> Post([FromQuery] string project, [FromBody] ProjectConfig projectConfig)
        {
            if (string.IsNullOrWhiteSpace(project)
                || !IsProjectName(project)
                || projectConfig == null)
            {
                return BadRequest(new { Proj = project, ProjConfig = projectConfig });
            }

            string settingsPath = _directoryProvider.GetProjectConfigSettingsPath(project);
            string jsonString = JsonSerializer.Serialize(projectConfig);
            await System.IO.File.WriteAllTextAsync(settingsPath, jsonString);

            // Responds 201 with a Location header built from the Get action and the same project
            // value, plus a small success body.
            return CreatedAtAction(nameof(Get), new { project }, new { Success = true });
        }

        private static bool IsProjectName(string project)
        {
            // Allows only one plain path segment. It rejects "." and "..", invalid file-name
            // characters and either separator, so "../x" or "a/b" fails. It also rejects any value
            // that Path.GetFileName would shorten.
            return project != "." && project != ".."
                && project.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && project.IndexOf(Path.DirectorySeparatorChar) < 0
                && project.IndexOf(Path.AltDirectorySeparatorChar) < 0
                && Path.GetFileName(project) == project;
        }
    }
}
