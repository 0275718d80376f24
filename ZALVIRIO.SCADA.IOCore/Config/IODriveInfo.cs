/*
 * Keeps the registry of installed drivers as a JSON list in IODrives.syscfg beside the program.
 * Every call reads the file afresh, and each change writes the whole list back, so nothing is held
 * between calls except ShadedDllNames. That list is recomputed after each register or uninstall,
 * and stays empty until one of these or an explicit RefreshShadedDllNames call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOCore.Config
{
    /// <summary>
    /// 已安装的驱动：程序目录下 IODrives.syscfg 的一项，FilePath 指向驱动描述文件（DriveInfo）
    /// </summary>
    public class IODriveInfo
    {
        public const string DrivesFileName = "IODrives.syscfg";

        public string Name { get; set; }

        public string Category { get; set; }

        public string Manufacture { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// 驱动引用的程序集文件
        /// </summary>
        public List<string> RefFiles { get; set; } = new List<string>();

        /// <summary>
        /// 与其他驱动共用、卸载时不能删除的程序集
        /// </summary>
        public static List<string> ShadedDllNames { get; private set; } = new List<string>();

        private static string DrivesFile
        {
            // Resolved against the application base directory rather than the working directory,
            // so the file location does not depend on how the program is launched.
            get { return Path.Combine(AppContext.BaseDirectory, DrivesFileName); }
        }

        /// <summary>
        /// 全部已安装驱动；没有安装文件时为空
        /// </summary>
        public static List<IODriveInfo> GetAllDrives()
        {
            if (!File.Exists(DrivesFile))
            {
                return new List<IODriveInfo>();
            }
            // A file that deserializes to null also yields an empty list.
            return JsonHelper.JsonDeserializeFromFile(DrivesFile, typeof(List<IODriveInfo>)) as List<IODriveInfo> ?? new List<IODriveInfo>();
        }

        /// <summary>
        /// 登记驱动（同名的替换）
        /// </summary>
        public static bool RegisterDrive(string name, string filePath, string manufacture, string category, string description, List<string> refFiles)
        {
            var drives = GetAllDrives();
            // Names compare case-sensitively, so a name that differs only in case is added as a
            // second entry.
            drives.RemoveAll(d => d.Name == name);
            drives.Add(new IODriveInfo { Name = name, FilePath = filePath, Manufacture = manufacture, Category = category, Description = description, RefFiles = refFiles ?? new List<string>() });
            Save(drives);
            RefreshShadedDllNames();
            return true;
        }

        /// <summary>
        /// 删除驱动的登记；没有该驱动时为false
        /// </summary>
        public static bool UnInstallDrive(string name)
        {
            var drives = GetAllDrives();
            // Nothing is written when no entry matched.
            if (drives.RemoveAll(d => d.Name == name) == 0)
            {
                return false;
            }
            Save(drives);
            RefreshShadedDllNames();
            return true;
        }

        /// <summary>
        /// 重新统计被两个以上驱动引用的程序集
        /// </summary>
        public static void RefreshShadedDllNames()
        {
            // Each driver counts an assembly at most once, and names are grouped ignoring case: if
            // one driver references a.dll and b.dll and another references B.dll, only b.dll (the
            // first spelling seen) counts as shared.
            ShadedDllNames = GetAllDrives().SelectMany(d => (d.RefFiles ?? new List<string>()).Distinct())
                .GroupBy(f => f, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        }

        private static void Save(List<IODriveInfo> drives)
        {
            JsonHelper.JsonSerializeToFile(drives, DrivesFile, Encoding.UTF8);
        }
    }

    /// <summary>
    /// 驱动描述文件：RunType 为设备类，DevType 为设备配置信息类（"类型全名,程序集.dll"）
    /// </summary>
    public class DriveInfo
    {
        public string Name { get; set; }

        public string Category { get; set; }

        public string Manufacture { get; set; }

        public string Description { get; set; }

        public string Models { get; set; }

        public string RunType { get; set; }

        public string DevType { get; set; }
    }

    /// <summary>
    /// 字符编码
    /// </summary>
    public enum CodeType
    {
        ASCII,
        Unicode,
        UTF8,
        GB2312
    }
}
