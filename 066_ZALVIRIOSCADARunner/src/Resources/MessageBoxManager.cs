using System.Globalization;

namespace ZALVIRIO.SCADA.Runner.Resources
{
    /// <summary>
    /// 消息框按钮文字：按当前界面语言从 Resource 读取
    /// </summary>
    public static class MessageBoxManager
    {
        public static string OK { get; private set; } = "OK";

        public static string Cancel { get; private set; } = "Cancel";

        public static string Yes { get; private set; } = "Yes";

        public static string No { get; private set; } = "No";

        public static void InitLanguage()
        {
            Resource.Culture = CultureInfo.CurrentUICulture;
            OK = Resource.OK;
            Cancel = Resource.Cancel;
            Yes = Resource.Yes;
            No = Resource.No;
        }
    }
}
