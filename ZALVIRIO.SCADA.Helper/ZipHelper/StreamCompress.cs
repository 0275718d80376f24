/*
 * Copies directory trees recursively and reads whole files into memory.
 */
using System;
using System.IO;

namespace ZALVIRIO.SCADA.Helper.ZipHelper
{
    /// <summary>
    /// 文件与目录的复制
    /// </summary>
    public static class StreamCompress
    {
        /// <summary>
        /// 把源目录整个复制到目标目录（含子目录）。exclude 以目标路径判断，返回 true 的文件或目录不复制；
        /// overwrite 时覆盖目标中已有的文件。
        /// </summary>
        public static void CopySourceDirToTargetDir(string sourceDir, string targetDir, bool overwrite, Func<string, bool> exclude = null)
        {
            // The target is created even for an empty source. A target that already exists is
            // kept, so copying into it merges the trees.
            Directory.CreateDirectory(targetDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var target = Path.Combine(targetDir, Path.GetFileName(file));
                // exclude receives the target path, not the source path. A null filter or a false
                // result copies the file.
                if (exclude?.Invoke(target) != true)
                {
                    // Without overwrite, an existing target file makes File.Copy throw, which
                    // stops the copy partway.
                    File.Copy(file, target, overwrite);
                }
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                var target = Path.Combine(targetDir, Path.GetFileName(dir));
                // An excluded directory is skipped together with everything inside it.
                if (exclude?.Invoke(target) != true)
                {
                    CopySourceDirToTargetDir(dir, target, overwrite, exclude);
                }
            }
        }

        /// <summary>
        /// 读取文件的全部内容
        /// </summary>
        public static byte[] FileToBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }
    }
}
