/*
 * Maintains a project's view tree. Groups are directories that hold nested groups and views, views
 * are files under the project's views directory, and DirectoryProvider reads and writes a
 * ViewGroupNode tree that mirrors them. The private Add, Move and Delete methods are generic over
 * group and view nodes. Callers pass the child list selector, a name getter and the disk action,
 * so both kinds follow one order: validate, read the tree, locate, check duplicates, act on disk,
 * edit the tree, write it back. Client paths are slash-separated group paths plus a name, and
 * GetViewPath maps them to physical paths. PostTree rebuilds the tree from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HMIServer.Helpers;
using HMIServer.Models;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    /// <summary>
    /// 画面与画面组
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ViewsController : ControllerBase
    {
        private readonly DirectoryProvider _directoryProvider;
        private readonly UriLocalHelper _uriLocalHelper;
        private readonly MimeTypes _mimeTypes;
        private readonly FileHelper _fileHelper;

        public ViewsController(DirectoryProvider directoryProvider, UriLocalHelper uriLocalHelper, MimeTypes mimeTypes, FileHelper fileHelper)
        {
            _directoryProvider = directoryProvider;
            _uriLocalHelper = uriLocalHelper;
            _mimeTypes = mimeTypes;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// 查询视图树
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<ViewGroupNode>> Get([FromQuery] string project)
        {
            if (!Directory.Exists(_directoryProvider.GetProjectViewsDir(project)))
            {
                return NotFound(project);
            }
            // This returns the stored tree, not one scanned from disk.
            return Ok(await _directoryProvider.ReadViewsTree(project));
        }

        /// <summary>
        /// 按画面目录重新生成视图树
        /// </summary>
        [HttpPost("tree")]
        public async Task<ActionResult<ViewGroupNode>> PostTree([FromQuery] string project)
        {
            var viewsDir = _directoryProvider.GetProjectViewsDir(project);
            if (!Directory.Exists(viewsDir))
            {
                return NotFound(project);
            }
            // Scanning the directory replaces the stored tree, which brings it back in line with
            // disk after outside changes.
            var tree = _directoryProvider.GenerateViewTree(viewsDir);
            await _directoryProvider.WriteViewsTree(project, tree);
            return Ok(tree);
        }

        /// <summary>
        /// 新建画面组
        /// </summary>
        [HttpPut("group")]
        public Task<ActionResult> PutGroup([FromQuery] string project, [FromBody] ViewGroupWrite viewGroupWrite)
        {
            // The ??= attaches a new list to the group the first time it gets a child, so the
            // insertion in Add reaches the tree that is written back.
            return Add(project, viewGroupWrite, g => g.ChildrenGroupNodes ??= new List<ViewGroupNode>(), n => n.Name,
                new ViewGroupNode { Name = viewGroupWrite.Name }, p => Directory.CreateDirectory(p));
        }

        /// <summary>
        /// 新建画面
        /// </summary>
        [HttpPut("view")]
        public Task<ActionResult> PutView([FromQuery] string project, [FromBody] ViewGroupWrite viewGroupWrite)
        {
            // A new view starts as an empty file.
            return Add(project, viewGroupWrite, g => g.ChildrenNodes ??= new List<ViewNode>(), n => n.Name,
                new ViewNode { Name = viewGroupWrite.Name }, p => System.IO.File.WriteAllText(p, ""));
        }

        /// <summary>
        /// 画面组重命名/移动
        /// </summary>
        [HttpPost("group")]
        public Task<ActionResult> PostGroup([FromQuery] string project, [FromBody] NodeRename nodeRename)
        {
            // Directory.Move is passed as a method group and fills the two-path move step.
            return Move(project, nodeRename, g => g.ChildrenGroupNodes ??= new List<ViewGroupNode>(), n => n.Name,
                (n, name) => n.Name = name, Directory.Move);
        }

        /// <summary>
        /// 画面重命名/移动
        /// </summary>
        [HttpPost("view")]
        public Task<ActionResult> PostView([FromQuery] string project, [FromBody] NodeRename nodeRename)
        {
            return Move(project, nodeRename, g => g.ChildrenNodes ??= new List<ViewNode>(), n => n.Name,
                (n, name) => n.Name = name, (from, to) => System.IO.File.Move(from, to));
        }

        /// <summary>
        /// 删除画面组
        /// </summary>
        [HttpDelete("group")]
        public Task<ActionResult> DeleteGroup([FromQuery] string project, [FromQuery] string path)
        {
            // No ??= here: a group whose list is null makes Delete return 404.
            return Delete(project, path, g => g.ChildrenGroupNodes, n => n.Name, p => Directory.Delete(p, true));
        }

        /// <summary>
        /// 删除画面
        /// </summary>
        [HttpDelete("view")]
        public Task<ActionResult> DeleteView([FromQuery] string project, [FromQuery] string path)
        {
            return Delete(project, path, g => g.ChildrenNodes, n => n.Name, System.IO.File.Delete);
        }

        /// <summary>
        /// 读取画面内容
        /// </summary>
        [HttpGet("file")]
        public ActionResult GetFile([FromQuery] string project, [FromQuery] string path)
        {
            var physicalPath = GetViewPath(project, path);
            if (!_uriLocalHelper.ValidatePath(path) || !System.IO.File.Exists(physicalPath))
            {
                return NotFound(path);
            }
            var name = Path.GetFileName(physicalPath);
            return _fileHelper.ReadFileStream(physicalPath, _mimeTypes.GetContentType(name), name);
        }

        /// <summary>
        /// 写入画面内容
        /// </summary>
        [HttpPost("file")]
        public async Task<ActionResult> PostFile([FromQuery] string project, [FromForm] FileWrite fileWrite)
        {
            if (!_uriLocalHelper.ValidatePath(fileWrite.Path) || fileWrite.File == null)
            {
                return BadRequest(fileWrite.Path);
            }
            // The path splits into its group path and the view name, so the tree can confirm the
            // view exists.
            var (groupPath, name) = _uriLocalHelper.SplitTwo(fileWrite.Path);
            var tree = await _directoryProvider.ReadViewsTree(project);
            // Only views already in the tree can be written. The != true test also covers a
            // missing group or a null child list.
            if (tree.FindGroupNode(groupPath)?.ChildrenNodes?.Any(n => n.Name == name) != true)
            {
                return NotFound(fileWrite.Path);
            }
            _fileHelper.OverriteFileContent(fileWrite.File, GetViewPath(project, fileWrite.Path));
            return NoContent();
        }

        /// <summary>
        /// Adds node as a child of the group at GroupPath. The item is created on disk through
        /// create before the tree changes, then inserted at InsertIndex, and the tree is written
        /// back.
        /// </summary>
        private async Task<ActionResult> Add<T>(string project, ViewGroupWrite viewGroupWrite, Func<ViewGroupNode, List<T>> children,
            Func<T, string> nameOf, T node, Action<string> create)
        {
            if (!_uriLocalHelper.ValidatePath(viewGroupWrite.Name))
            {
                return BadRequest(viewGroupWrite.Name);
            }
            if (!Directory.Exists(_directoryProvider.GetProjectViewsDir(project)))
            {
                return NotFound(project);
            }
            var tree = await _directoryProvider.ReadViewsTree(project);
            var group = tree.FindGroupNode(viewGroupWrite.GroupPath);
            if (group == null)
            {
                return NotFound(viewGroupWrite.GroupPath);
            }
            var items = children(group);
            // Duplicates are checked only among children of the same kind in that group.
            if (items.Any(n => nameOf(n) == viewGroupWrite.Name))
            {
                return BadRequest("repeat " + viewGroupWrite.Name);
            }
            create(GetViewPath(project, Join(viewGroupWrite.GroupPath, viewGroupWrite.Name)));
            _directoryProvider.Insert(items, null, node, viewGroupWrite.InsertIndex);
            await _directoryProvider.WriteViewsTree(project, tree);
            return Ok(node);
        }

        /// <summary>
        /// Moves or renames a node between groups. The node leaves the old group's list before the
        /// duplicate check, so keeping the same name in the same group passes. A "repeat" response
        /// returns before the tree is written, so the stored tree is unchanged.
        /// </summary>
        private async Task<ActionResult> Move<T>(string project, NodeRename nodeRename, Func<ViewGroupNode, List<T>> children,
            Func<T, string> nameOf, Action<T, string> rename, Action<string, string> move)
        {
            if (!_uriLocalHelper.ValidatePath(nodeRename.NewName))
            {
                return BadRequest(nodeRename.NewName);
            }
            var tree = await _directoryProvider.ReadViewsTree(project);
            var oldGroup = tree.FindGroupNode(nodeRename.OldGroupPath);
            var newGroup = tree.FindGroupNode(nodeRename.NewGroupPath);
            // node stays null when the old group is missing or has no child with OldName.
            var node = oldGroup == null ? default : children(oldGroup).FirstOrDefault(n => nameOf(n) == nodeRename.OldName);
            if (node == null || newGroup == null)
            {
                return NotFound(Join(nodeRename.OldGroupPath, nodeRename.OldName));
            }
            children(oldGroup).Remove(node);
            if (children(newGroup).Any(n => nameOf(n) == nodeRename.NewName))
            {
                return BadRequest("repeat " + nodeRename.NewName);
            }
            var oldPath = GetViewPath(project, Join(nodeRename.OldGroupPath, nodeRename.OldName));
            var newPath = GetViewPath(project, Join(nodeRename.NewGroupPath, nodeRename.NewName));
            // Equal paths, for example a reorder with an unchanged name and group, skip the disk
            // move.
            if (oldPath != newPath)
            {
                move(oldPath, newPath);
            }
            // The node is renamed after the disk move and then inserted at InsertIndex among the
            // new group's children.
            rename(node, nodeRename.NewName);
            _directoryProvider.Insert(children(newGroup), null, node, nodeRename.InsertIndex);
            await _directoryProvider.WriteViewsTree(project, tree);
            return Ok(node);
        }

        /// <summary>
        /// Removes the named child from its group in the tree, then deletes it on disk. If the disk
        /// delete throws, the tree is not written back.
        /// </summary>
        private async Task<ActionResult> Delete<T>(string project, string path, Func<ViewGroupNode, List<T>> children,
            Func<T, string> nameOf, Action<string> delete)
        {
            if (!_uriLocalHelper.ValidatePath(path))
            {
                return BadRequest(path);
            }
            var (groupPath, name) = _uriLocalHelper.SplitTwo(path);
            var tree = await _directoryProvider.ReadViewsTree(project);
            var group = tree.FindGroupNode(groupPath);
            var items = group == null ? null : children(group);
            var node = items == null ? default : items.FirstOrDefault(n => nameOf(n) == name);
            if (node == null)
            {
                return NotFound(path);
            }
            items.Remove(node);
            delete(GetViewPath(project, path));
            await _directoryProvider.WriteViewsTree(project, tree);
            return NoContent();
        }

        private string GetViewPath(string project, string path)
        {
            // A null path becomes "" before conversion. The converted relative path is combined
            // under the project's views directory.
            return Path.Combine(_directoryProvider.GetProjectViewsDir(project), _uriLocalHelper.ConverToPhysicalPath(path ?? ""));
        }

        private static string Join(string groupPath, string name)
        {
            // Example: ("a/b", "v") gives "a/b/v", while ("", "v") or (null, "v") gives "v".
            return string.IsNullOrEmpty(groupPath) ? name : groupPath + "/" + name;
        }
    }
}
