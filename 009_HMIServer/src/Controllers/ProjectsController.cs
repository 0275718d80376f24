/*
 * Exposes HTTP endpoints that list, inspect, create, rename, delete, export and import HMI
 * projects, and that switch the current project or shut the process down. Project membership is a
 * name list read and written through ProjectService, and each project's metadata is a separate
 * ProjectInfo record keyed by name. The folder on disk under the projects root is managed directly
 * with System.IO. Most changing actions follow the same order: load the list, reject unknown or
 * duplicate names, check the name with IsProjectDirInsideRoot, change the folder, then save the
 * list and the info. Each request loads its own copy of the list and writes the whole list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using HMIServer.Dtos;
using HMIServer.Helpers;
using HMIServer.Models;
using HMIServer.Models.APIProxy;
using HMIServer.Models.DataSources;
using HMIServer.Servers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    /// <summary>
    /// Routes resolve to api/projects from the class name, and the action templates below append
    /// segments such as project or project/compress.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProjectsController : ControllerBase
    {
        /// <summary>
        /// Resolves the projects root and the subfolder and file paths of each project, and also
        /// holds the static current project path read by GetCurrentProject.
        /// </summary>
        private readonly DirectoryProvider _directoryProvider;
        /// <summary>
        /// Reads and writes the project name list and the ProjectInfo record of each project.
        /// </summary>
        private readonly ProjectService _projectService;
        /// <summary>
        /// Serializes config objects to files and packs or unpacks project folders as archives.
        /// </summary>
        private readonly FileHelper _fileHelper;

        public ProjectsController(DirectoryProvider directoryProvider, ProjectService projectService, FileHelper fileHelper)
        {
            _directoryProvider = directoryProvider;
            _projectService = projectService;
            _fileHelper = fileHelper;
        }


        /// <summary>
        /// 查询所有工程名
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<ActionResult<List<String>>> Get()
        {
            var list = await _projectService.GetProjectList();
            return Ok(list);
        }


        /// <summary>
        /// 查询所有工程详情信息
        /// </summary>
        /// <returns></returns>
        [HttpGet("u-{userName}")]
        public async Task<ActionResult<List<ProjectInfoDto>>> GetProjectInfoList(string userName)
        {
            // Output keeps the list order, and info is fetched one project at a time, so the call
            // costs one lookup per project.
            var names = await _projectService.GetProjectList();
            var dtos = new List<ProjectInfoDto>();

            // 系统管理员模式
            if (string.IsNullOrEmpty(userName) || userName == "SysAdmin")
            {
                // An empty user name or the literal SysAdmin returns every project, including ones
                // with no info record, which get MinValue times and a null user and description.
                foreach (var item in names)
                {
                    var info = await _projectService.GetProjectInfo(item);
                    dtos.Add(new ProjectInfoDto
                    {
                        Name = item,
                        CreateTime = info == null ? DateTime.MinValue : info.CreateTime,
                        ModifyTime = info == null ? DateTime.MinValue : info.ModifyTime,
                        UserName = info?.UserName,
                        Description = info?.Description,
                    });
                }
            }
            else
            {
                foreach (var item in names)
                {
                    var info = await _projectService.GetProjectInfo(item);
                    // A project with no info record is skipped here, because a null info gives a
                    // null UserName that never equals a non-empty userName.
                    if (info?.UserName == userName)
                    {
                        dtos.Add(new ProjectInfoDto
                        {
                            Name = item,
                            CreateTime = info == null ? DateTime.MinValue : info.CreateTime,
                            ModifyTime = info == null ? DateTime.MinValue : info.ModifyTime,
                            UserName = info?.UserName,
                            Description = info?.Description,
                        });
                    }
                }
            }

            return Ok(dtos);
        }

        /// <summary>
        /// 查询所有工程详情信息
        /// </summary>
        /// <returns></returns>
        [HttpGet("profile")]
        public async Task<ActionResult<List<ProjectInfoDto>>> GetProfile()
        {
            // Gives the same list as the admin branch of GetProjectInfoList, returned directly
            // instead of through Ok; both answer with a 200.
            var dtos = new List<ProjectInfoDto>();
            var list = await _projectService.GetProjectList();
            foreach (var item in list)
            {
                var info = await _projectService.GetProjectInfo(item);
                dtos.Add(new ProjectInfoDto
                {
                    Name = item,
                    CreateTime = info == null ? DateTime.MinValue : info.CreateTime,
                    ModifyTime = info == null ? DateTime.MinValue : info.ModifyTime,
                    UserName = info?.UserName,
                    Description = info?.Description,
                });
            }
            return dtos;
        }

        /// <summary>
        /// 查询指定工程
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        [HttpGet("project")]
        public async Task<ActionResult<string>> GetProject([FromQuery] string project)
        {
            var list = await _projectService.GetProjectList();
            // All returns true on an empty list, so any request made while no project exists
            // yields 404; names compare with case-sensitive string equality.
            if (list.All(item => item != project))
            {
                return NotFound();
            }

            // Existence is decided by the list, not by the info record, so a listed project
            // without info still returns 200 with MinValue times.
            var info = await _projectService.GetProjectInfo(project);
            var retDto = new ProjectInfoDto
            {
                Name = project,
                CreateTime = info == null ? DateTime.MinValue : info.CreateTime,
                ModifyTime = info == null ? DateTime.MinValue : info.ModifyTime,
                UserName = info?.UserName,
                Description = info?.Description
            };
            return Ok(retDto);
        }

        /// <summary>
        /// 修改工程信息
        /// </summary>
        /// <param name="project"></param>
        /// <param name="modifyProjectInfoDto"></param>
        /// <returns></returns>
        [HttpPost("project")]
        public async Task<ActionResult<ProjectInfoDto>> PostProject([FromQuery] string project,
            [FromBody] ModifyProjectInfoDto modifyProjectInfoDto)
        {
            var list = await _projectService.GetProjectList();

            if (list.All(item => item != project))
            {
                return NotFound();
            }

            // A rename target is checked only when present; a null, blank or whitespace Name means
            // the current name is kept.
            if (!String.IsNullOrWhiteSpace(modifyProjectInfoDto.Name) &&
                !IsProjectDirInsideRoot(modifyProjectInfoDto.Name))
            {
                return BadRequest("工程名无效" + modifyProjectInfoDto.Name);
            }

            // A missing info record is replaced with a fresh default instance, so description and
            // time changes can still be stored.
            var info = await _projectService.GetProjectInfo(project);
            if (info == null)
            {
                info = new ProjectInfo();
            }

            // A null Description keeps the old one, while an empty string overwrites it.
            if (modifyProjectInfoDto.Description != null)
            {
                info.Description = modifyProjectInfoDto.Description;
            }

            // ProjectModifyTime is a flag: true stamps the local current time, and false leaves
            // ModifyTime unchanged.
            if (modifyProjectInfoDto.ProjectModifyTime)
            {
                info.ModifyTime = DateTime.Now;
            }
            // The info is written under the old project name before the rename branch below runs.
            await _projectService.SaveProjectInfo(info, project);


            if (!String.IsNullOrWhiteSpace(modifyProjectInfoDto.Name))
            {
                // Uses the list loaded at the start, so a Name equal to the current name is also
                // rejected as a duplicate.
                if (list.Any(item => item == modifyProjectInfoDto.Name))
                {
                    return BadRequest("存在同名工程" + modifyProjectInfoDto.Name);
                }

                // Move dir
                var projectsDirPath = _directoryProvider.GetHMIProjectsRootDir();

                var oldDir = System.IO.Path.Combine(projectsDirPath, project);
                var newDir = System.IO.Path.Combine(projectsDirPath, modifyProjectInfoDto.Name);
                // A listed project whose folder is missing is still renamed in the list;
                // Directory.Move throws if newDir already exists, which ends the request before
                // the list is saved.
                if (System.IO.Directory.Exists(oldDir))
                {
                    System.IO.Directory.Move(oldDir, newDir);
                }


                // IndexOf cannot return -1 here because the name was confirmed present above, and
                // replacing the entry in place keeps the list order.
                var index = list.IndexOf(project);
                list[index] = modifyProjectInfoDto.Name;
                await _projectService.SaveProjectList(list);
            }
            
            // Name is reported as given whenever it is not null; only a null Name falls back to
            // the old project name.
            var retDto = new ProjectInfoDto
            {
                Name = (modifyProjectInfoDto.Name ?? project),
                CreateTime = info.CreateTime,
                ModifyTime = info.ModifyTime,
                UserName = info.UserName,
                Description = info.Description
            };
            return Ok(retDto);
        }

        /// <summary>
        /// 创建新工程
        /// </summary>
        /// <param name="createProjectDto"></param>
        /// <returns></returns>
        [HttpPut("project")]
        public async Task<ActionResult<bool>> CreateEmptyProject([FromBody] CreateProjectDto createProjectDto)
        {
            var list = await _projectService.GetProjectList();
            // The duplicate check runs before the path check, so an existing name always gets the
            // duplicate message.
            if (list.Any(p => p == createProjectDto.Name))
            {
                return BadRequest("已经存在同名工程");
            }

            if (!IsProjectDirInsideRoot(createProjectDto.Name))
            {
                return BadRequest("工程名无效" + createProjectDto.Name);
            }

            // 创建文件夹
            var hmiProjectDir = _directoryProvider.GetHMIProjectDir(createProjectDto.Name);
            // A leftover folder with the same name that is not in the list is wiped, so the new
            // project starts empty.
            if (System.IO.Directory.Exists(hmiProjectDir))
            {
                System.IO.Directory.Delete(hmiProjectDir, true);
            }

            // CreateDirectory also creates missing parents and does nothing for folders that
            // already exist, so the order of these subfolder calls does not matter.
            System.IO.Directory.CreateDirectory(hmiProjectDir);
            System.IO.Directory.CreateDirectory(_directoryProvider.GetProjectConfigDir(createProjectDto.Name));
            System.IO.Directory.CreateDirectory(_directoryProvider.GetProjectImagesDir(createProjectDto.Name));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(hmiProjectDir, "resource"));
            System.IO.Directory.CreateDirectory(_directoryProvider.GetProjectViewsDir(createProjectDto.Name));
            System.IO.Directory.CreateDirectory(_directoryProvider.GetProjectLayoutsDir(createProjectDto.Name));

            // Save the api proxy config file
            var proxyPath = _directoryProvider.GetProjectAPIProxyConfigPath(createProjectDto.Name);
            // The default proxy route forwards every upstream path to a local downstream with the
            // same path.
            var api = new APIProxyConfig()
            {
                RouteTableInfo = new List<RouteInfo>()
                {
                    new RouteInfo()
                    {
                        UpstreamPathTemplate = "/*",
                        DownstreamPathTemplate = "/*",
                        DownstreamAddress = "http://127.0.0.1:7666",
                        ProxyStrategy = "mellaria",
                    }
                }
            };
            // Not awaited yet: the four saves run concurrently and are joined by Task.WhenAll
            // below.
            var taskSaveProxyConfig = _fileHelper.SaveToFile(api, proxyPath);


            // Save data source config
            var dataSourceFilePath = _directoryProvider.GetProjectConfigDataSourcesPath(createProjectDto.Name);
            // The single starting data source is a static connection marked as the default.
            var dataSourceDB = new DataSourcesConfig()
            {
                DataSources = new List<DataSource>()
                {
                    new DataSource()
                    {
                        Name = "mellaria",
                        IsDefault = true,
                        Type = ConnectType.Static,
                        Url = "ws://127.0.0.1:7676",
                        ScriptFile = "mellaria"
                    }
                }
            };
            var taskSaveDataSource = _fileHelper.SaveToFile(dataSourceDB, dataSourceFilePath);

            // Save project to list
            list.Add(createProjectDto.Name);
            // The list copy loaded at the start of this request, with the new name appended,
            // replaces the stored list.
            var taskSaveList = _projectService.SaveProjectList(list);

            // Save projectInfo
            var projectInfo = new ProjectInfo()
            {
                CreateTime = DateTime.Now,
                ModifyTime = DateTime.Now,
                UserName = createProjectDto.UserName,
                Description = createProjectDto.Description,
            };
            var taskSaveProjectInfo = _projectService.SaveProjectInfo(projectInfo, createProjectDto.Name);

            // WhenAll waits for every save; if any of them fails, the exception surfaces here
            // after the folders have already been created.
            await Task.WhenAll(
                taskSaveProxyConfig,
                taskSaveDataSource,
                taskSaveList,
                taskSaveProjectInfo);

            // Responds 201 with a Location header that points at GetProject for the new name, and
            // with a body of true.
            return CreatedAtAction(nameof(GetProject), new {project = createProjectDto.Name}, true);
        }

        /// <summary>
        /// 删除工程
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        [HttpDelete("project")]
        public async Task<ActionResult> DeleteProject([FromQuery] string project)
        {
            var list = await _projectService.GetProjectList();

            // Unknown names fall through to 204, so deleting the same project twice gives the same
            // response.
            if (list.Any(p => p == project))
            {
                // The check also runs for listed names, so a stored name that resolves outside the
                // root never reaches the recursive delete.
                if (!IsProjectDirInsideRoot(project))
                {
                    return BadRequest("工程名无效" + project);
                }

                var hmiProject = _directoryProvider.GetHMIProjectDir(project);
                if (System.IO.Directory.Exists(hmiProject))
                {
                    System.IO.Directory.Delete(hmiProject, true);
                }

                // Remove drops only the first match; the create and import checks keep names
                // unique.
                list.Remove(project);
                await _projectService.SaveProjectList(list);
            }

            return NoContent();
        }

        /// <summary>
        /// 工程压缩
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        [HttpGet("project/compress")]
        public async Task<ActionResult> GetCompressProject([FromQuery] string project)
        {
            var list = await _projectService.GetProjectList();

            if (list.All(item => item != project))
            {
                return NotFound();
            }

            // The path check runs after the existence check, so an unlisted name gets 404 before
            // any path is built.
            if (!IsProjectDirInsideRoot(project))
            {
                return BadRequest("工程名无效" + project);
            }

            var projectDir = _directoryProvider.GetHMIProjectDir(project);
            // The whole folder is packed into memory, and the File result sends it for download
            // named after the project with the .hmipz extension.
            var stream = _fileHelper.DirCompressToMemoryStream(projectDir);
            return File(stream,"application/octet-stream", project + ".hmipz");
        }

        /// <summary>
        /// 工程压缩包上传
        /// </summary>
        /// <param name="filePut"></param>
        /// <returns></returns>
        [HttpPut("project/compress")]
        public async Task<ActionResult<ProjectInfoDto>> PutCompressProject([FromForm] FilePut filePut)
        {
            var list = await _projectService.GetProjectList();
            if (list.Any(item => item == filePut.Name))
            {
                return BadRequest("存在同名工程" + filePut.Name);
            }

            if (!IsProjectDirInsideRoot(filePut.Name))
            {
                return BadRequest("工程名无效" + filePut.Name);
            }

            // Any folder left under this name that is not in the list is replaced by the archive
            // contents.
            var projectDir = _directoryProvider.GetHMIProjectDir(filePut.Name);
            if (System.IO.Directory.Exists(projectDir))
            {
                System.IO.Directory.Delete(projectDir, true);
            }

            // Unpacking runs synchronously before the name is listed, so an unpack that throws
            // leaves the list untouched.
            _fileHelper.UnCompress(filePut.File, projectDir);

            list.Add(filePut.Name);
            await _projectService.SaveProjectList(list);

            // An existing info record for this name keeps its times and description, and only
            // UserName is replaced with the uploader's; without one, a default record is made.
            var info = await _projectService.GetProjectInfo(filePut.Name);
            if (info == null)
            {
                info = new ProjectInfo();
            }
            info.UserName = filePut.UserName;
            await _projectService.SaveProjectInfo(info, filePut.Name);

            // info is non-null at this point, so the returned times come from the stored or
            // default record.
            return Ok(new ProjectInfoDto
            {
                Name = filePut.Name,
                CreateTime = info == null ? DateTime.Now : info.CreateTime,
                ModifyTime = info == null ? DateTime.Now : info.ModifyTime,
                UserName = info?.UserName,
                Description = info?.Description,
            });
        }

        /// <summary>
        /// 切换项目
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        [HttpGet("pro_switch")]
        public ActionResult<bool> SwitchProject(string projectPath)
        {
            // The bool from SetCurrentProjectPath becomes the response body with a 200 status.
            return _directoryProvider.SetCurrentProjectPath(projectPath);
        }

        /// <summary>
        /// 查询当前工程
        /// </summary>
        /// <returns></returns>
        [HttpGet("current_pro")]
        public ActionResult<string> GetCurrentProject()
        {
            // Read from a static member, so the value is shared by all requests rather than held
            // per controller instance.
            var projectPath = DirectoryProvider.CurrentProjectPath;
            if (string.IsNullOrEmpty(projectPath))
            {
                return NotFound();
            }

            // GetFileName returns the last path segment, which is the project folder name; a path
            // ending in a separator gives an empty string.
            return Ok(System.IO.Path.GetFileName(projectPath));
        }

        /// <summary>
        /// 退出开发模式
        /// </summary>
        /// <returns></returns>
        [HttpPost("dev_close")]
        public ActionResult DevClose()
        {
            // 延时退出
            Task.Factory.StartNew(async () =>
            {
                // The delay lets the 200 response below go out before Environment.Exit ends the
                // whole process with code 0.
                await Task.Delay(2000);
                Environment.Exit(0);
            });
            return Ok();
        }

        /// <summary>
        /// Decides whether a name resolves to a child of the projects root after full path
        /// normalization. For example, with root /srv/p the name a gives /srv/p/a and passes, while
        /// ../x gives /srv/x and fails. An absolute name replaces the root in Path.Combine and
        /// fails too.
        /// </summary>
        private bool IsProjectDirInsideRoot(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            var rootDir = _directoryProvider.GetHMIProjectsRootDir();
            // An empty root falls back to the working directory, and trailing separators are
            // trimmed so the prefix built below has exactly one separator.
            var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(rootDir) ? "." : rootDir)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, name));
            // Requiring a separator after the root rejects the root itself, as with the name ".",
            // and also siblings that share its prefix, such as /srv/p2 for root /srv/p; the
            // comparison is ordinal, so case must match.
            return dir.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}
