/*
 * Manages a project's layout files. Each layout is a file in the project's layouts directory,
 * recorded by name and layers in an ordered LayoutInfo list kept in a config file. Each write
 * reads that list, changes the file on disk, edits the list, and saves it back, with positions
 * resolved by DirectoryProvider.Insert without a filter. Every response returns the affected
 * LayoutInfo, or NoContent for delete.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HMIServer.Dtos;
using HMIServer.Helpers;
using HMIServer.Models;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    /// <summary>
    /// 布局
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class LayoutsController : ControllerBase
    {
        private readonly DirectoryProvider _directoryProvider;
        private readonly UriLocalHelper _uriLocalHelper;
        private readonly MimeTypes _mimeTypes;
        private readonly FileHelper _fileHelper;

        public LayoutsController(DirectoryProvider directoryProvider, UriLocalHelper uriLocalHelper, MimeTypes mimeTypes, FileHelper fileHelper)
        {
            _directoryProvider = directoryProvider;
            _uriLocalHelper = uriLocalHelper;
            _mimeTypes = mimeTypes;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// 查询布局列表
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<List<LayoutInfo>>> Get([FromQuery] string project)
        {
            // This returns the list exactly as stored in the config file.
            return Ok(await _fileHelper.ReadListFromFile<List<LayoutInfo>>(_directoryProvider.GetProjectLayoutsConfigPath(project)));
        }

        /// <summary>
        /// 读取布局文件
        /// </summary>
        [HttpGet("file")]
        public ActionResult GetFile([FromQuery] string project, [FromQuery] string name)
        {
            // The null guard stops Path.Combine from throwing on a missing name, and ValidatePath
            // then rejects it with a 404.
            var path = Path.Combine(_directoryProvider.GetProjectLayoutsDir(project), name ?? "");
            if (!_uriLocalHelper.ValidatePath(name) || !System.IO.File.Exists(path))
            {
                return NotFound(name);
            }
            // The content type is looked up from the file name through MimeTypes.
            return _fileHelper.ReadFileStream(path, _mimeTypes.GetContentType(name), name);
        }

        /// <summary>
        /// 写入布局文件并插入到指定位置
        /// </summary>
        [HttpPut]
        public async Task<ActionResult<LayoutInfo>> Put([FromQuery] string project, [FromForm] LayoutFileInsert layoutFileInsert)
        {
            var dir = _directoryProvider.GetProjectLayoutsDir(project);
            // The name is checked before the project, so a bad name gives 400 even for an unknown
            // project.
            if (!_uriLocalHelper.ValidatePath(layoutFileInsert.Name) || layoutFileInsert.File == null)
            {
                return BadRequest(layoutFileInsert.Name);
            }
            if (!Directory.Exists(dir))
            {
                return NotFound(project);
            }
            var configPath = _directoryProvider.GetProjectLayoutsConfigPath(project);
            var layouts = await _fileHelper.ReadListFromFile<List<LayoutInfo>>(configPath);
            // The file is written before the config. An existing entry of the same name is dropped
            // and then reinserted at Index, so re-uploading "a.json" replaces it and can also move
            // it.
            _fileHelper.OverriteFileContent(layoutFileInsert.File, Path.Combine(dir, layoutFileInsert.Name));
            layouts.RemoveAll(l => l.Name == layoutFileInsert.Name);
            var layout = new LayoutInfo { Name = layoutFileInsert.Name, Layers = layoutFileInsert.Layers };
            _directoryProvider.Insert(layouts, null, layout, layoutFileInsert.Index);
            await _fileHelper.SaveToFile(layouts, configPath);
            return Ok(layout);
        }

        /// <summary>
        /// 布局重命名/移动
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<LayoutInfo>> Post([FromQuery] string project, [FromBody] LayoutFileMove layoutFileMove)
        {
            if (!_uriLocalHelper.ValidatePath(layoutFileMove.NewName))
            {
                return BadRequest(layoutFileMove.NewName);
            }
            var configPath = _directoryProvider.GetProjectLayoutsConfigPath(project);
            var layouts = await _fileHelper.ReadListFromFile<List<LayoutInfo>>(configPath);
            var layout = layouts.Find(l => l.Name == layoutFileMove.OldName);
            if (layout == null)
            {
                return NotFound(layoutFileMove.OldName);
            }
            // The entry is taken out before the duplicate check. On "repeat" nothing has been
            // saved, so the stored list stays unchanged.
            layouts.Remove(layout);
            // Equal names skip the file move and only reposition the entry.
            if (layoutFileMove.NewName != layoutFileMove.OldName)
            {
                if (layouts.Exists(l => l.Name == layoutFileMove.NewName))
                {
                    return BadRequest("repeat " + layoutFileMove.NewName);
                }
                var dir = _directoryProvider.GetProjectLayoutsDir(project);
                // File.Move throws if the target file exists or the source is missing.
                System.IO.File.Move(Path.Combine(dir, layoutFileMove.OldName), Path.Combine(dir, layoutFileMove.NewName));
                layout.Name = layoutFileMove.NewName;
            }
            _directoryProvider.Insert(layouts, null, layout, layoutFileMove.Index);
            await _fileHelper.SaveToFile(layouts, configPath);
            return Ok(layout);
        }

        /// <summary>
        /// 删除布局
        /// </summary>
        [HttpDelete]
        public async Task<ActionResult> Delete([FromQuery] string project, [FromQuery] string name)
        {
            var configPath = _directoryProvider.GetProjectLayoutsConfigPath(project);
            var layouts = await _fileHelper.ReadListFromFile<List<LayoutInfo>>(configPath);
            // The file is deleted only when the name was listed. An unlisted name returns 404
            // without touching the disk.
            if (layouts.RemoveAll(l => l.Name == name) == 0)
            {
                return NotFound(name);
            }
            System.IO.File.Delete(Path.Combine(_directoryProvider.GetProjectLayoutsDir(project), name));
            await _fileHelper.SaveToFile(layouts, configPath);
            return NoContent();
        }
    }
}
