/*
 * Copies a folder under a target root into a new folder with a unique name, leaving out the paths
 * listed for exclusion.
 */
using System;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Helper.ZipHelper;

namespace ZALVIRIO.SCADA.Helper
{
    /// <summary>
    /// 文件夹与文件操作
    /// </summary>
    public static class FolderAndFileHelper
    {
        /// <summary>
        /// 把源文件夹复制到目标目录下一个以源文件夹命名、名字唯一的新文件夹，返回它的路径。
        /// excludePaths 以分号分隔：源文件夹内的全路径或相对路径，这些文件或目录不复制。
        /// </summary>
        public static string CopyFolder(string sourceDir, string targetRoot, string excludePaths)
        {
            // Trailing separators are trimmed so Path.GetFileName returns the folder's name rather
            // than an empty string.
            var source = Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Entries are trimmed, and relative entries are resolved against the source folder, so
            // both forms compare as full paths.
            var excludes = (excludePaths ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => Path.GetFullPath(Path.IsPathRooted(p.Trim()) ? p.Trim() : Path.Combine(source, p.Trim())))
                .ToList();
            // The new folder is named after the source folder, plus an underscore and a 32-digit
            // hex GUID, so repeated copies do not clash.
            var target = Path.Combine(targetRoot, Path.GetFileName(source) + "_" + Guid.NewGuid().ToString("N"));
            // The copy helper passes target paths. Each one is mapped back to its source path
            // through its path relative to target, then compared with the excluded paths, ignoring
            // case.
            StreamCompress.CopySourceDirToTargetDir(source, target, true,
                t => excludes.Any(e => string.Equals(e, Path.Combine(source, Path.GetRelativePath(target, t)), StringComparison.OrdinalIgnoreCase)));
            return target;
        }
    }
}
