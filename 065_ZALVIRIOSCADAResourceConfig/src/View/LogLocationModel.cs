/*
 * Lists where logs are stored: File is zero and Floder is one.
 */
namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// 日志存储选项
    /// </summary>
    public enum LogLocationModel
    {
        File = 0,
        Floder
    }
}
