/*
 * Serves an image gallery per type over HTTP. A gallery holds ordered picture groups, and each
 * picture is a directory holding a content file and optionally a profile file. Every mutating
 * action loads the group list through GalleryService, changes it in memory and on disk, then calls
 * Save. Save renumbers groups and pictures so their directory names follow {prefix}{index}-{name},
 * persists the config, and returns the mapped, sorted list that Get also returns. Renumber is what
 * creates and renames directories, so any action that adds or reorders items relies on it before
 * files are written or the config is saved. The compress endpoints export a type directory as a
 * zip and import chosen groups and pictures from one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HMIServer.Dtos;
using HMIServer.Helpers;
using HMIServer.Interfaces;
using HMIServer.Models;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;

namespace HMIServer.Controllers
{
    /// <summary>
    /// 图库：图片组与图片
    /// </summary>
    [Route("api/[controller]/{type}")]
    [ApiController]
    public class GalleryController : ControllerBase
    {
        private readonly DirectoryProvider _directoryProvider;
        private readonly GalleryService _galleryService;
        private readonly UriLocalHelper _uriLocalHelper;
        private readonly FileHelper _fileHelper;

        public GalleryController(DirectoryProvider directoryProvider, GalleryService galleryService, UriLocalHelper uriLocalHelper, FileHelper fileHelper)
        {
            _directoryProvider = directoryProvider;
            _galleryService = galleryService;
            _uriLocalHelper = uriLocalHelper;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// 查询图库
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<List<PicGroupDto>>> Get(string type)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var url = $"{Request.Scheme}://{Request.Host}";
            return Ok(_galleryService.Sort(_galleryService.Map(picGroups, url, type)));
        }

        /// <summary>
        /// 新建图片组
        /// </summary>
        [HttpPut("group")]
        public async Task<ActionResult> PutGroup(string type, [FromBody] PicGroupPutDto picGroupPutDto)
        {
            var picGroups = await _galleryService.GetGallery(type);
            // An invalid name and a duplicate name both get the same "repeat" response.
            if (!_uriLocalHelper.ValidatePath(picGroupPutDto.GroupName) || picGroups.Any(g => g.Name == picGroupPutDto.GroupName))
            {
                return BadRequest("repeat " + picGroupPutDto.GroupName);
            }
            // The new group has no RawName yet, so Renumber inside Save creates its directory.
            picGroups.Add(new PicGroup { Name = picGroupPutDto.GroupName });
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 图片组重命名
        /// </summary>
        [HttpPost("group")]
        public Task<ActionResult> PostGroup(string type, [FromBody] GroupRenameDto groupRenameDto)
        {
            // An Index of -1 means rename only, because MoveGroup reorders only when Index is zero
            // or greater.
            return MoveGroup(type, new PicGroupMove { OldName = groupRenameDto.OldName, NewName = groupRenameDto.NewName, Index = -1 });
        }

        /// <summary>
        /// 图片组移动到指定位置（可同时重命名）
        /// </summary>
        [HttpPost("group/move")]
        public async Task<ActionResult> MoveGroup(string type, [FromBody] PicGroupMove picGroupMove)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var picGroup = picGroups.Find(g => g.Name == picGroupMove.OldName);
            if (picGroup == null)
            {
                return NotFound(picGroupMove.OldName);
            }
            // A null NewName keeps the current name, so a pure move can omit it.
            var newName = picGroupMove.NewName ?? picGroup.Name;
            // The group itself is excluded from the check, so "renaming" to its own name passes.
            if (!_uriLocalHelper.ValidatePath(newName) || picGroups.Any(g => g != picGroup && g.Name == newName))
            {
                return BadRequest("repeat " + newName);
            }
            // Only the model changes here. Save's Renumber later moves the directory, because the
            // computed directory name no longer matches RawName.
            picGroup.Name = newName;
            if (picGroupMove.Index >= 0)
            {
                picGroups.Remove(picGroup);
                // The target position is resolved by DirectoryProvider.Insert, using the predicate
                // that picks out non-system groups.
                _directoryProvider.Insert(picGroups, g => !g.IsSystem, picGroup, picGroupMove.Index);
            }
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 删除图片组
        /// </summary>
        [HttpDelete("group")]
        public async Task<ActionResult> DeleteGroup(string type, [FromQuery] string name)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var picGroup = picGroups.Find(g => g.Name == name);
            if (picGroup == null)
            {
                return NotFound(name);
            }
            // The directory tree is deleted recursively before the group leaves the list. Save
            // then renumbers the remaining groups, which can rename their directories.
            Directory.Delete(_galleryService.GetPicGroupFullPath(picGroup, type), true);
            picGroups.Remove(picGroup);
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 读取图片内容
        /// </summary>
        [HttpGet("pic")]
        public async Task<ActionResult> GetPic(string type, [FromQuery] string group, [FromQuery] string name)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var picGroup = picGroups.Find(g => g.Name == group);
            // The null-conditional chain turns a missing group, a null picture list or an unknown
            // picture into a 404.
            var pic = picGroup?.Pics?.Find(p => p.Name == name);
            var path = pic == null ? null : _galleryService.GetPicContentPath(picGroup, pic, type);
            if (path == null || !System.IO.File.Exists(path))
            {
                return NotFound(name);
            }
            // Pictures are always served as a download of type application/octet-stream, named
            // after the picture.
            return _fileHelper.ReadFileStream(path, "application/octet-stream", pic.Name);
        }

        /// <summary>
        /// 写入图片（不存在则新建）
        /// </summary>
        [HttpPut("pic")]
        public async Task<ActionResult> PutPic(string type, [FromForm] PicWriteDto picWriteDto)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var picGroup = picGroups.Find(g => g.Name == picWriteDto.GroupName);
            if (picGroup == null)
            {
                return NotFound(picWriteDto.GroupName);
            }
            if (!_uriLocalHelper.ValidatePath(picWriteDto.Name))
            {
                return BadRequest(picWriteDto.Name);
            }
            // A group that never had pictures has a null list.
            picGroup.Pics ??= new List<Pic>();
            var pic = picGroup.Pics.Find(p => p.Name == picWriteDto.Name);
            if (pic == null)
            {
                // Setting ProfileName to the content marker means there is no separate profile
                // file yet.
                pic = new Pic { Name = picWriteDto.Name, ProfileName = GalleryService.CONTENT };
                picGroup.Pics.Add(pic);
                // Renumbering now creates the new picture's directory and sets its RawName before
                // any file is written into it.
                Renumber(picGroup.Pics, "p", _galleryService.GetPicGroupFullPath(picGroup, type));
            }
            if (picWriteDto.Content != null)
            {
                _fileHelper.OverriteFileContent(picWriteDto.Content, _galleryService.GetPicContentPath(picGroup, pic, type));
            }
            if (picWriteDto.Profile != null)
            {
                var picDir = _galleryService.GetPicFullPath(picGroup, pic, type);
                // The old profile file exists only when ProfileName differs from the content
                // marker. Example: ProfileName is PROFILE + ".png" and an .svg is uploaded; the
                // .png is deleted and ProfileName becomes PROFILE + ".svg".
                if (pic.ProfileName != GalleryService.CONTENT)
                {
                    System.IO.File.Delete(Path.Combine(picDir, pic.ProfileName));
                }
                // The extension comes from the explicit ProfileName if given, otherwise from the
                // uploaded file's name.
                pic.ProfileName = GalleryService.PROFILE + Path.GetExtension(picWriteDto.ProfileName ?? picWriteDto.Profile.FileName);
                _fileHelper.OverriteFileContent(picWriteDto.Profile, Path.Combine(picDir, pic.ProfileName));
            }
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 图片重命名
        /// </summary>
        [HttpPost("pic")]
        public Task<ActionResult> PostPic(string type, [FromBody] GroupItemRenameDto groupItemRenameDto)
        {
            // The same group on both sides and an Index of -1 make this a rename in place.
            return MovePic(type, new PicMove
            {
                OldGroupName = groupItemRenameDto.GroupName,
                OldName = groupItemRenameDto.OldName,
                NewGroupName = groupItemRenameDto.GroupName,
                NewName = groupItemRenameDto.NewName,
                Index = -1
            });
        }

        /// <summary>
        /// 图片移动到指定组的指定位置（可同时重命名）
        /// </summary>
        [HttpPost("pic/move")]
        public async Task<ActionResult> MovePic(string type, [FromBody] PicMove picMove)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var oldGroup = picGroups.Find(g => g.Name == picMove.OldGroupName);
            // A null NewGroupName targets the picture's current group.
            var newGroup = picGroups.Find(g => g.Name == (picMove.NewGroupName ?? picMove.OldGroupName));
            var pic = oldGroup?.Pics?.Find(p => p.Name == picMove.OldName);
            if (pic == null || newGroup == null)
            {
                return NotFound(picMove.OldName);
            }
            var newName = picMove.NewName ?? pic.Name;
            newGroup.Pics ??= new List<Pic>();
            // Duplicates are checked in the target group, excluding the picture itself.
            if (!_uriLocalHelper.ValidatePath(newName) || newGroup.Pics.Any(p => p != pic && p.Name == newName))
            {
                return BadRequest("repeat " + newName);
            }
            if (oldGroup != newGroup)
            {
                // The directory moves under the target group with its current directory name. The
                // old group is renumbered to close the gap, and Save later gives the picture its
                // new index in the target group.
                Directory.Move(_galleryService.GetPicFullPath(oldGroup, pic, type), _galleryService.GetPicFullPath(newGroup, pic, type));
                oldGroup.Pics.Remove(pic);
                newGroup.Pics.Add(pic);
                Renumber(oldGroup.Pics, "p", _galleryService.GetPicGroupFullPath(oldGroup, type));
            }
            pic.Name = newName;
            if (picMove.Index >= 0)
            {
                newGroup.Pics.Remove(pic);
                _directoryProvider.Insert(newGroup.Pics, p => !p.IsSystem, pic, picMove.Index);
            }
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        [HttpDelete("pic")]
        public async Task<ActionResult> DeletePic(string type, [FromQuery] string group, [FromQuery] string name)
        {
            var picGroups = await _galleryService.GetGallery(type);
            var picGroup = picGroups.Find(g => g.Name == group);
            var pic = picGroup?.Pics?.Find(p => p.Name == name);
            if (pic == null)
            {
                return NotFound(name);
            }
            // The picture's directory is removed recursively. Save renumbers the remaining
            // siblings.
            Directory.Delete(_galleryService.GetPicFullPath(picGroup, pic, type), true);
            picGroup.Pics.Remove(pic);
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 图库压缩导出
        /// </summary>
        [HttpGet("compress")]
        public ActionResult GetCompress(string type)
        {
            // Export zips everything under the type directory into memory and offers it as
            // {type}.zip.
            var dir = Path.Combine(_directoryProvider.GetSystemGalleryDir(), type);
            if (!Directory.Exists(dir))
            {
                return NotFound(type);
            }
            return File(_fileHelper.DirCompressToMemoryStream(dir), "application/octet-stream", type + ".zip");
        }

        /// <summary>
        /// 图库压缩包导入，只导入选中的图片组与图片
        /// </summary>
        [HttpPut("compress")]
        public async Task<ActionResult> PutCompress(string type, [FromForm] PutGalleryCompressDto putGalleryCompressDto)
        {
            if (putGalleryCompressDto.File == null)
            {
                return BadRequest();
            }
            var picGroups = await _galleryService.GetGallery(type);
            // Each import gets its own temp directory. The finally block deletes it even when
            // extraction or copying throws.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                _fileHelper.UnCompress(putGalleryCompressDto.File, tempDir);
                foreach (var selector in putGalleryCompressDto.GallerySelectors ?? new List<GallerySelectorDto>())
                {
                    // Top-level archive directories are matched by their name after
                    // GalleryService.Translate. A selector with no matching directory is skipped.
                    var source = _fileHelper.EnumerateTopDirectories(tempDir).FirstOrDefault(d => _galleryService.Translate(d.name).name == selector.Name);
                    if (source.path == null)
                    {
                        continue;
                    }
                    var picGroup = picGroups.Find(g => g.Name == selector.Name);
                    if (picGroup == null)
                    {
                        picGroup = new PicGroup { Name = selector.Name };
                        picGroups.Add(picGroup);
                        // Renumbering right away creates the new group's directory, so the picture
                        // directories below it can be created.
                        Renumber(picGroups, "g", Path.Combine(_directoryProvider.GetSystemGalleryDir(), type));
                    }
                    picGroup.Pics ??= new List<Pic>();
                    foreach (var sourcePic in _fileHelper.EnumerateTopDirectories(source.path))
                    {
                        var name = _galleryService.Translate(sourcePic.name).name;
                        // A picture is imported only if it is listed in the selector and the group
                        // has no picture of that name. A null Pics list imports nothing, and
                        // existing pictures are never overwritten.
                        if (selector.Pics?.Contains(name) != true || picGroup.Pics.Any(p => p.Name == name))
                        {
                            continue;
                        }
                        var pic = new Pic { Name = name };
                        picGroup.Pics.Add(pic);
                        // This creates the picture's directory before files are copied into it.
                        Renumber(picGroup.Pics, "p", _galleryService.GetPicGroupFullPath(picGroup, type));
                        foreach (var file in _fileHelper.EnumerateFiles(sourcePic.path))
                        {
                            System.IO.File.Copy(file.filePah, Path.Combine(_galleryService.GetPicFullPath(picGroup, pic, type), file.fileName), true);
                        }
                        // The profile is the first file whose name without extension equals
                        // PROFILE. If there is none, the content marker is used.
                        pic.ProfileName = _fileHelper.EnumerateFiles(sourcePic.path).Select(f => f.fileName)
                            .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == GalleryService.PROFILE) ?? GalleryService.CONTENT;
                    }
                }
            }
            finally
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            // The final Save renumbers everything again and persists the merged list.
            return await Save(type, picGroups);
        }

        /// <summary>
        /// 按顺序重排非系统项的索引，目录名随之改为 {prefix}{index}-{name}，新项建目录
        /// </summary>
        private static void Renumber<T>(List<T> items, string prefix, string dir) where T : INode
        {
            var index = 0;
            foreach (var item in items)
            {
                if (!item.IsSystem)
                {
                    item.Index = ++index;
                }
                var rawName = item.IsSystem ? item.Name : $"{prefix}{item.Index}-{item.Name}";
                // A null RawName marks an item that is not on disk yet. Directory.Move throws if
                // the target name is already taken.
                if (item.RawName == null)
                {
                    Directory.CreateDirectory(Path.Combine(dir, rawName));
                }
                else if (item.RawName != rawName)
                {
                    Directory.Move(Path.Combine(dir, item.RawName), Path.Combine(dir, rawName));
                }
                item.RawName = rawName;
            }
        }

        /// <summary>
        /// Groups are renumbered first, so group directories have their final names before picture
        /// paths are computed inside them. The config is saved only after all directories match the
        /// model.
        /// </summary>
        private async Task<ActionResult> Save(string type, List<PicGroup> picGroups)
        {
            var typeDir = Path.Combine(_directoryProvider.GetSystemGalleryDir(), type);
            Renumber(picGroups, "g", typeDir);
            foreach (var picGroup in picGroups.Where(g => g.Pics != null))
            {
                Renumber(picGroup.Pics, "p", _galleryService.GetPicGroupFullPath(picGroup, type));
            }
            await _galleryService.SaveGalleryConfig(type, picGroups);
            var url = $"{Request.Scheme}://{Request.Host}";
            return Ok(_galleryService.Sort(_galleryService.Map(picGroups, url, type)));
        }
    }
}
