/*
 * Decides whether a path names the installer package: its file name, compared ignoring case, must
 * carry a fixed prefix and end in .exe, and a null path yields an empty name and false.
 */
using System;
using System.IO;

namespace ZALVIRIO.SCADA.GatewayConfig.Helper
{
    /// <summary>
    /// 远程更新软件的文件判断
    /// </summary>
    public static class UpdateSoftwareHelper
    {
        /// <summary>
        /// Windows 安装程序：名为 MELLARIA*.exe（服务节点上的 AutoStartRunner 按此名查找安装程序）
        /// </summary>
        public static bool CheckIsWinsInstaller(string path)
        {
            var name = Path.GetFileName(path ?? string.Empty);
            return name.StartsWith("MELLARIA", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
        }
    }
}
