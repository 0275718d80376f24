using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ZALVIRIO.SCADA.Helper.ZipHelper
{
    /// <summary>
    /// 目录压缩与解压
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 压缩目录。includeBaseDirectory 时条目以目录名开头；exclude 返回 true 的文件或目录（全路径）不压缩。
        /// 目标已存在且不 overwrite 时返回 false。每个目录先写文件、后写子目录。
        /// </summary>
        public static bool Compress(string sourceDir, string zipFile, bool includeBaseDirectory, bool overwrite, Func<string, bool> exclude = null)
        {
            // With overwrite, the existing archive is deleted and written again from scratch.
            if (File.Exists(zipFile))
            {
                if (!overwrite)
                {
                    return false;
                }
                File.Delete(zipFile);
            }
            var root = includeBaseDirectory ? Path.GetDirectoryName(Path.GetFullPath(sourceDir)) : Path.GetFullPath(sourceDir);
            using (var zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                AddDirectory(zip, Path.GetFullPath(sourceDir), root, exclude);
            }
            return true;
        }

        private static void AddDirectory(ZipArchive zip, string dir, string root, Func<string, bool> exclude)
        {
            // exclude receives full source paths. Only files become entries, so empty directories
            // are not stored.
            foreach (var file in Directory.GetFiles(dir).Where(f => exclude?.Invoke(f) != true))
            {
                // Entry names use '/', as zip entry names do.
                zip.CreateEntryFromFile(file, Path.GetRelativePath(root, file).Replace('\\', '/'));
            }
            foreach (var sub in Directory.GetDirectories(dir).Where(d => exclude?.Invoke(d) != true))
            {
                // An excluded subdirectory is skipped with its whole subtree.
                AddDirectory(zip, sub, root, exclude);
            }
        }

        /// <summary>
        /// 解压到目标目录；overwrite 时覆盖同名文件
        /// </summary>
        public static void UnZip(string zipFile, string targetDir, bool overwrite = true)
        {
            // Without overwrite, extraction throws on a file that already exists.
            ZipFile.ExtractToDirectory(zipFile, targetDir, overwrite);
        }

        /// <summary>
        /// 解压到目标目录（覆盖同名文件）
        /// </summary>
        public static bool Decompress(string zipFile, string targetDir)
        {
            return Decompress(zipFile, targetDir, out _);
        }

        /// <summary>
        /// 解压到目标目录（覆盖同名文件）；file 为第一个文件条目解压后的全路径
        /// </summary>
        public static bool Decompress(string zipFile, string targetDir, out string file)
        {
            file = null;
            // A missing archive gives false; other failures throw.
            if (!File.Exists(zipFile))
            {
                return false;
            }
            using (var zip = ZipFile.OpenRead(zipFile))
            {
                // Directory entries have an empty Name, so this is the first file entry.
                var first = zip.Entries.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name));
                zip.ExtractToDirectory(targetDir, true);
                if (first != null)
                {
                    // file stays null when the archive has no file entries.
                    file = Path.GetFullPath(Path.Combine(targetDir, first.FullName));
                }
            }
            return true;
        }

        /// <summary>
        /// 压缩包中条目的全名（按包中写法）；onlyFile 时不含目录条目
        /// </summary>
        public static List<string> SearchZip(string zipFile, bool onlyFile)
        {
            using (var zip = ZipFile.OpenRead(zipFile))
            {
                // Names are returned exactly as stored, including whichever separators the archive
                // used.
                return zip.Entries.Where(e => !onlyFile || !string.IsNullOrEmpty(e.Name)).Select(e => e.FullName).ToList();
            }
        }
    }
}
