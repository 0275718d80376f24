/*
 * Log location choices; per its comment, every member from Daily onward selects a folder.
 */
namespace ZALVIRIO.SCADA.UICommon.Controls
{
    public enum LogLocationModel
    {
        File,
        Floder,
        /// <summary>
        /// 以下均为选择文件夹：按天存放的日志、数据配置、IO、本地日志
        /// </summary>
        Daily,
        DataConfig,
        IO,
        Local,
    }

}
