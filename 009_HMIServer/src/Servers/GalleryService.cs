/*
 * Builds and serves the system gallery, where each type folder under the gallery root holds group
 * folders, and each group holds picture folders. At construction a background scan writes a
 * config.json for each type, describing its groups and pictures. GetGallery waits for that scan
 * before reading the stored config, and SaveGalleryConfig replaces it. The remaining members turn
 * stored groups into DTOs with profile URLs, build physical paths from raw folder names, and sort
 * system entries ahead of user entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using HMIServer.Dtos;
using HMIServer.Helpers;
using HMIServer.Models;

namespace HMIServer.Servers
{
    public class GalleryService
    {
        /// <summary>
        /// Markers compared against the third item of each EnumerateFiles entry when choosing a
        /// preview; CONTENT also names a picture's content subfolder in GetPicContentPath.
        /// </summary>
        public const string CONTENT = "content";
        public const string PROFILE = "profile";

        private readonly FileHelper _fileHelper;
        /// <summary>
        /// Kept so that GetGallery can await the startup scan; it is assigned only in the
        /// constructor, so configs are rebuilt once per service instance.
        /// </summary>
        private Task _refreshTask;
        private readonly DirectoryProvider _directoryProvider;

        public GalleryService(DirectoryProvider directoryProvider, FileHelper fileHelper)
        {
            this._directoryProvider = directoryProvider;
            this._fileHelper = fileHelper;

            // Started but not awaited here, so construction returns at once while the scan runs on
            // the thread pool.
            _refreshTask = RefreshGalleries();
        }



        private Task RefreshGalleries()
        {
            return Task.Run(() =>
            {
                var dir = _directoryProvider.GetSystemGalleryDir();
                Directory.CreateDirectory(dir);
                var rawProjects = _fileHelper.EnumerateTopDirectories(dir);
                foreach (var p in rawProjects)
                {
                    var filesInfo = this.ReadGalleryInfo(p.Item1);
                    var json = JsonSerializer.Serialize(filesInfo);
                    // Each top folder's name is the type, and its config.json is overwritten with
                    // the fresh scan, which discards any config previously saved for that type.
                    File.WriteAllText(this.GetTargetTypeCustomGalleryConfigPath(p.Item2), json);
                }

            });
        }

        private string GetProfileName(string dir)
        {
            var files = _fileHelper.EnumerateFiles(dir).ToList();
            // Prefers the Item2 of the entry whose Item3 is profile; if that is null, it uses the
            // Item2 of the entry whose Item3 is content.
            var f = files.FirstOrDefault(i => i.Item3 == PROFILE);
            if (f.Item2 != null)
            {
                return f.Item2;
            }

            return files.FirstOrDefault(i => i.Item3 == CONTENT).Item2;

        }

        public (bool isSystem, int index, string name) Translate(string rawName)
        {
            // E.g. g3-pumps matches: not system, index 3, name pumps; valve does not match:
            // system, index -1, name valve. Only one or two lowercase letters may come before the
            // digits, so pic3-x counts as system; with no end anchor, g3-a b yields the name a.
            var match = Regex.Match(rawName, @"^[a-z]{1,2}(\d+)-(\S+)");
            var isSystem = !match.Success;
            // A digit run too large for Int32 makes Convert.ToInt32 throw an OverflowException.
            var index = match.Success ? Convert.ToInt32(match.Groups[1].Value) : -1;
            var name = match.Success ? match.Groups[2].Value : rawName;
            return (isSystem, index, name);
        }

        private List<PicGroup> ReadGalleryInfo(string dir)
        {
            var picGroups = new List<PicGroup>();

            var rawPicGroups = _fileHelper.EnumerateTopDirectories(dir);
            foreach (var picGroup in rawPicGroups)
            {
                var picGroupFullPath = picGroup.Item1;
                var picGroupRawName = picGroup.Item2;
                var picGroupInfo = Translate(picGroupRawName);


                var picGroup1 = new PicGroup()
                {
                    Name = picGroupInfo.name,
                    IsSystem = picGroupInfo.isSystem,
                    Index = picGroupInfo.index,
                    RawName = picGroupRawName,
                };
                picGroups.Add(picGroup1);

                // Pictures are the subfolders of a group folder, and each takes its preview name
                // from the files inside it.
                var rawPics = _fileHelper.EnumerateTopDirectories(picGroupFullPath);

                foreach (var pic in rawPics)
                {
                    var picFullPath = pic.Item1;
                    var picRawName = pic.Item2;

                    var picInfo = Translate(picRawName);

                    var pic1 = new Pic()
                    {
                        Name = picInfo.name,
                        IsSystem = picInfo.isSystem,
                        Index = picInfo.index,
                        ProfileName = GetProfileName(picFullPath),
                        RawName = picRawName
                    };

                    if (picGroup1.Pics == null)
                    {
                        picGroup1.Pics = new List<Pic>();
                    }
                    picGroup1.Pics.Add(pic1);
                }





            }
            return picGroups;
        }



        public string GetTargetTypeCustomGalleryConfigPath(string type)
        {
            return Path.Combine(_directoryProvider.GetSystemGalleryDir(), type, "config.json");

        }

        public async Task<List<PicGroup>> GetGallery(string type)
        {
            // Every read waits for the startup scan, so it never sees a config the scan is still
            // rewriting; an exception from the scan surfaces here.
            await _refreshTask;

            var path = GetTargetTypeCustomGalleryConfigPath(type);

            // A type with no config yields an empty list; a file holding JSON null returns null.
            if (!File.Exists(path))
            {
                return new List<PicGroup>();
            }

            var json = await File.ReadAllTextAsync(path);

            var target = JsonSerializer.Deserialize<List<PicGroup>>(json);
            return target;

        }

        public async Task SaveGalleryConfig(string type, List<PicGroup> picGroups)
        {
            var json = JsonSerializer.Serialize(picGroups);

            var path = GetTargetTypeCustomGalleryConfigPath(type);
            // Creates the type folder, so saving for a new type works before any scan has seen it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await File.WriteAllTextAsync(path, json);

        }


        public string GetProfileUrl(PicGroup picGroup, Pic pic, string url, string type)
        {
            return url + "/system-gallery/" + type + "/" + picGroup.RawName + "/" + pic.RawName + "/" + pic.ProfileName;

        }

        public PicDto Map(PicGroup picGroup, Pic pic, string url, string type)
        {
            var target = new PicDto()
            {
                IsSystem = pic.IsSystem,
                Name = pic.Name,
                Url = GetProfileUrl(picGroup, pic, url, type),
                Index = pic.Index,
            };

            return target;
        }

        public List<PicGroupDto> Map(List<PicGroup> picGroups, string url, string type)
        {
            // Null input gives null; a group without pictures gets a DTO whose Pics stays null.
            if (picGroups == null)
            {
                return null;
            }

            var picGroupDtos = new List<PicGroupDto>();

            foreach (var picGroup in picGroups)
            {
                var picGrouopDto = new PicGroupDto()
                {
                    Name = picGroup.Name,
                    IsSystem = picGroup.IsSystem,
                    Index = picGroup.Index
                };
                if (picGroup.Pics != null)
                {
                    foreach (var p in picGroup.Pics)
                    {
                        var picDto = Map(picGroup, p, url, type);
                        if (picGrouopDto.Pics == null)
                        {
                            picGrouopDto.Pics = new List<PicDto>();
                        }
                        picGrouopDto.Pics.Add(picDto);
                    }
                }
                picGroupDtos.Add(picGrouopDto);
            }

            return picGroupDtos;
        }

        /// <summary>
        /// gallery/image/pic1-abc/
        /// </summary>
        /// <param name="picGroup"></param>
        /// <param name="pic"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetPicFullPath(PicGroup picGroup, Pic pic, string type)
        {
            var gallery = _directoryProvider.GetSystemGalleryDir();

            return Path.Combine(gallery, type, picGroup.RawName, pic.RawName);

        }
        public string GetPicContentPath(PicGroup picGroup, Pic pic, string type)
        {

            return Path.Combine(GetPicFullPath(picGroup, pic, type), GalleryService.CONTENT);


        }

        public string GetPicGroupFullPath(PicGroup picGroup, string type)
        {
            var gallery = _directoryProvider.GetSystemGalleryDir();
            return Path.Combine(gallery, type, picGroup.RawName);
        }


        /// <summary>
        /// 排序，先将系统资源排序,再将普通资源排序
        /// </summary>
        /// <param name="picGroupDtos"></param>
        /// <returns></returns>
        public List<PicGroupDto> Sort(IEnumerable<PicGroupDto> picGroupDtos)
        {
            foreach (var picGroup in picGroupDtos)
            {
                if (picGroup.Pics != null)
                {
                    // System pictures are ordered by name and user pictures by index, then joined
                    // with system ones first; OrderBy is stable, so equal keys keep their prior
                    // order.
                    var filterdSystemPics = picGroup.Pics.Where(d => d.IsSystem).OrderBy(p => p.Name).ToList();
                    var filterdUserPics = picGroup.Pics.Where(d => !d.IsSystem).OrderBy(p => p.Index).ToList();

                    filterdSystemPics.AddRange(filterdUserPics);

                    // Pics is replaced on each DTO in place, so the caller's objects change even
                    // though a new list of groups is returned.
                    picGroup.Pics = filterdSystemPics;

                }

            }
            // Groups follow the same rule: system ones ordered by name come first, then user ones
            // ordered by index.
            var filted1 = picGroupDtos.Where(d => d.IsSystem).OrderBy(d => d.Name).ToList();
            var filted2 = picGroupDtos.Where(d => !d.IsSystem).OrderBy(d => d.Index).ToList();
            filted1.AddRange(filted2);
            return filted1;
        }

    }
}
