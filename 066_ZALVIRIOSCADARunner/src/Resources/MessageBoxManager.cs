using System.Globalization;

namespace ZALVIRIO.SCADA.Runner.Resources
{
    /// <summary>
    /// 界面文字的语言：按当前界面语言从 Resource 读取
    /// </summary>
    public static class MessageBoxManager
    {
        public static void InitLanguage()
        {
            Resource.Culture = CultureInfo.CurrentUICulture;
        }
    }
}
