/*
 * Builds gallery listings for the web page as camelCase JSON and routes gallery commands to
 * handlers by name. A listing is a GalleryInfo of groups, each holding pictures. It is built
 * either from the entry names of a user-chosen .tk archive or by walking a gallery directory two
 * levels deep. Uri is shared state: GetAllGalleryInfo puts it in front of every picture's Src, so
 * it should be set before a listing is requested. Results go back as serialized strings, or null
 * when the user cancels or the command name is unknown.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class GalleryManager
    {
        public string Uri { get; set; }

        private string GetGalleryDir()
        {
            return "";
        }

        private bool IsGalleryDirExist(out string gallery)
        {
            gallery = GetGalleryDir();
            return Directory.Exists(gallery);
        }

        private string Serial(object data)
        {
            // The camelCase resolver makes .NET property names such as SourceZipFile come out as
            // sourceZipFile in the JSON the page reads.
            var option = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            return JsonConvert.SerializeObject(data, option);
        }

        public object Export(object data)
        {
            return null;
        }

        public object Import(object data, string sourceZipName)
        {
            return null;
        }

        /// <summary>
        /// Only entries with exactly three backslash-separated segments ending in content.svg are
        /// kept. For example, "Pumps\Valve1\content.svg" gives group Pumps with picture Valve1.
        /// "Pumps\Valve1\images\a.png" has four segments and is skipped, and a name using '/'
        /// splits into a single segment and is also skipped. Groups and pictures keep the order in
        /// which they first appear.
        /// </summary>
        private GalleryInfo ConvertListStringToGalleryInfo(IEnumerable<string> list)
        {
            var galleryInfo = new GalleryInfo();
            foreach (string one in list)
            {
                var segments = one.Split('\\');
                if (segments.Length == 3 && segments[2] == "content.svg")
                {
                    GalleryGroupInfo group = null;
                    // Name matching is an exact, case-sensitive comparison, so repeated entries
                    // merge into one group and one picture instead of adding duplicates.
                    if ((group = galleryInfo.Groups.FirstOrDefault(g => g.Name == segments[0])) == null)
                    {
                        group = new GalleryGroupInfo { Name = segments[0] };
                        galleryInfo.Groups.Add(group);
                    }

                    GalleryPicInfo pic = null;
                    if ((pic = group.Pics.FirstOrDefault(p => p.Name == segments[1])) == null)
                    {
                        pic = new GalleryPicInfo { Name = segments[1] };
                        group.Pics.Add(pic);
                    }
                }
            }
            return galleryInfo;
        }

        public object GetGalleryProfile()
        {
            var dialog = new OpenFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Filter = "图库存储文件(*.tk)|*.tk"
                };
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as "no file chosen".
            if (dialog.ShowDialog() == true)
            {
                string zipPath = dialog.FileName;
                List<string> list = ZipHelper.SearchZip(zipPath, true);
                var galleryInfo = ConvertListStringToGalleryInfo(list);
                // The archive path goes into the JSON with the listing, so the caller knows which
                // file the groups came from.
                galleryInfo.SourceZipFile = zipPath;
                return Serial(galleryInfo);
            }

            return null;
        }

        public object GetAllGalleryInfo()
        {
            var galleryInfo = new GalleryInfo();
            // A missing directory still yields a serialized empty GalleryInfo rather than null.
            if (!IsGalleryDirExist(out string gallery))
            {
                return Serial(galleryInfo);
            }

            // Each first-level subdirectory becomes a group, and each subdirectory inside it
            // becomes one picture.
            foreach (string group in Directory.EnumerateDirectories(gallery))
            {
                var galleryGroupInfo = new GalleryGroupInfo { Name = Path.GetFileName(group) };
                foreach (string one in Directory.EnumerateDirectories(Path.Combine(gallery, group)))
                {
                    // Name drops everything after the last dot, but Src uses the full folder name.
                    // A folder "Valve.v2" is named "Valve", while with Uri "base/" and group Pumps
                    // its Src is "base/gallery/Pumps/Valve.v2/content.svg".
                    var info = new GalleryPicInfo
                        {
                            Name = Path.GetFileNameWithoutExtension(one)
                        };
                    info.Src = Uri + "gallery/" + galleryGroupInfo.Name + "/" + Path.GetFileName(one) +
                               "/content.svg";

                    // An images subfolder is optional. Only bare file names are listed, and Images
                    // is left untouched when the folder is absent.
                    var imageExport = Path.Combine(one, "images");
                    if (Directory.Exists(imageExport))
                    {
                        var files = Directory.EnumerateFiles(imageExport);
                        info.Images = new List<string>(files.Select(p => Path.GetFileName(p)));
                    }

                    galleryGroupInfo.Pics.Add(info);
                }
                galleryInfo.Groups.Add(galleryGroupInfo);
            }
            return Serial(galleryInfo);
        }

        public object MoveImages(string groupName, string name)
        {
            return true;
        }

        /// <summary>
        /// 获取图片内容
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetGalleryPicContent(string groupName, string name)
        {
            return "";
        }

        /// <summary>
        /// 保存图片到图库中
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string SaveGalleryPic(object data)
        {
            try
            {
                return "";
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                return "";
            }
        }

        /// <summary>
        /// 删除图库图片
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DeleteGalleryPic(string groupName, string name)
        {
            return false;
        }

        public object RenameGalleryPic(object data)
        {
            return "";
        }

        public bool CreateGalleryPicGroup(string groupName)
        {
            return true;
        }

        public bool RenameGalleryPicGroup(string oldGroupName, string newGroupName)
        {
            return true;
        }

        public bool DeleteGalleryPicGroup(string groupName)
        {
            return true;
        }

        /// <summary>
        /// Names match case-insensitively through ToLowerInvariant, and a null methodName throws
        /// here. Convert.ToString turns a null argument into an empty string. Unknown names are
        /// logged as warnings and return null.
        /// </summary>
        public object InvokeMELLARIA(string methodName, object data0, object data1)
        {
            switch (methodName.ToLowerInvariant())
            {
                case "savegallerypic":
                    return SaveGalleryPic(data0);
                case "deletegallerypic":
                    return DeleteGalleryPic(Convert.ToString(data0), Convert.ToString(data1));
                case "creategallerypicgroup":
                    return CreateGalleryPicGroup(Convert.ToString(data0));
                case "deletegallerypicgroup":
                    return DeleteGalleryPicGroup(Convert.ToString(data0));
                case "renamegallerypic":
                    return RenameGalleryPic(data0);
                case "renamegallerypicgroup":
                    return RenameGalleryPicGroup(Convert.ToString(data0), Convert.ToString(data1));
                case "getallgalleryinfo":
                    return GetAllGalleryInfo();
                case "getgallerypiccontent":
                    return GetGalleryPicContent(Convert.ToString(data0), Convert.ToString(data1));
                case "moveimages":
                    return MoveImages(Convert.ToString(data0), Convert.ToString(data1));
                case "import":
                    return Import(data0, Convert.ToString(data1));
                case "getgalleryprofile":
                    return GetGalleryProfile();
                case "export":
                    return Export(data0);
                default:
                    Logger.Warn("HMI开发时未发现方法" + methodName);
                    break;
            }
            return null;
        }
    }
}
