using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZALVIRIO.SCADA.RemoteLink
{
    /// <summary>
    /// 远程终端：在新的终端窗口中以 SSH 连接服务节点
    /// </summary>
    public class RemoteLinkManager
    {
        /// <summary>
        /// 打开到 ip 的 SSH 终端；userName 为空时由 ssh 取本机用户名，密码在终端中输入。
        /// owner 为发起的界面，title 为窗口标题。
        /// </summary>
        public Process ShowWindow(string ip, string userName, string password, object owner, string title)
        {
            var target = string.IsNullOrEmpty(userName) ? ip : userName + "@" + ip;
            var startInfo = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new ProcessStartInfo("cmd.exe", $"/k title {title} & ssh {target}")
                : new ProcessStartInfo("x-terminal-emulator", $"-T \"{title}\" -e ssh {target}");
            startInfo.UseShellExecute = true;
            return Process.Start(startInfo);
        }
    }
}
