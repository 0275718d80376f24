using System.Runtime.InteropServices;

namespace HMIServer.Helpers
{
    /// <summary>
    /// 当前操作系统
    /// </summary>
    public class DetectOS
    {
        public bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
}
