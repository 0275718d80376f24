using System.Globalization;
using System.Resources;

namespace ZALVIRIO.SCADA.Runner.Resources
{
    /// <summary>
    /// 运行程序的界面文字（Resource.resx）
    /// </summary>
    public class Resource
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager ?? (_resourceManager = new ResourceManager("ZALVIRIO.SCADA.Runner.Resources.Resource", typeof(Resource).Assembly));
            }
        }

        /// <summary>
        /// 查找文字所用的语言；null 时为当前界面语言
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string SIESCADAManage
        {
            get { return ResourceManager.GetString("SIESCADAManage", Culture); }
        }

        public static string SIESCADAServiceStatus
        {
            get { return ResourceManager.GetString("SIESCADAServiceStatus", Culture); }
        }

        public static string Day
        {
            get { return ResourceManager.GetString("Day", Culture); }
        }

        public static string Hour
        {
            get { return ResourceManager.GetString("Hour", Culture); }
        }

        public static string Minute
        {
            get { return ResourceManager.GetString("Minute", Culture); }
        }

        public static string Second
        {
            get { return ResourceManager.GetString("Second", Culture); }
        }

        public static string DeviceStatus1
        {
            get { return ResourceManager.GetString("DeviceStatus1", Culture); }
        }

        public static string SorryForAppRunError
        {
            get { return ResourceManager.GetString("SorryForAppRunError", Culture); }
        }

        public static string ErrorMessage1
        {
            get { return ResourceManager.GetString("ErrorMessage1", Culture); }
        }

        public static string ErrorSource1
        {
            get { return ResourceManager.GetString("ErrorSource1", Culture); }
        }

        public static string ErrorStack
        {
            get { return ResourceManager.GetString("ErrorStack", Culture); }
        }

        public static string str_SCADA
        {
            get { return ResourceManager.GetString("str_SCADA", Culture); }
        }

        public static string ErrorTip
        {
            get { return ResourceManager.GetString("ErrorTip", Culture); }
        }
    }
}
