/*
 * Tree of HMI page folders and files whose paths are built on each read: a folder's FullPath
 * climbs the Parent chain to a root under the current project directory, and a file joins its
 * folder's path with name and extension. Nothing links Parent with the Sub lists, so callers set
 * both.
 */
using System.Collections.Generic;
using System.IO;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.HMI
{
    /// <summary>
    /// 画面目录：顶层目录在当前工程目录下
    /// </summary>
    public class HMIFolder
    {
        public HMIFolder(string folderName)
        {
            FolderName = folderName;
        }

        public string FolderName { get; set; }

        public HMIFolder Parent { get; set; }

        public List<HMIFolder> SubFolders { get; } = new List<HMIFolder>();

        public List<HMIFile> SubFiles { get; } = new List<HMIFile>();

        public string FullPath
        {
            get
            {
                // With no project loaded the base is empty, so Path.Combine returns a path
                // relative to the working directory.
                return Parent == null
                    ? Path.Combine(ServerHostManager.GetServerHost().Project?.ProjectDir ?? "", FolderName)
                    : Path.Combine(Parent.FullPath, FolderName);
            }
        }
    }

    /// <summary>
    /// 画面文件：名称不含扩展名
    /// </summary>
    public class HMIFile
    {
        public HMIFile(string fileName, string extension)
        {
            FileName = fileName;
            Extension = extension;
        }

        public string FileName { get; set; }

        public string Extension { get; set; }

        public HMIFolder Parent { get; set; }

        public string FullPath
        {
            // Parent must be set before this is read; Extension is appended as given, so it must
            // carry its own leading dot.
            get { return Path.Combine(Parent.FullPath, FileName + Extension); }
        }
    }
}
