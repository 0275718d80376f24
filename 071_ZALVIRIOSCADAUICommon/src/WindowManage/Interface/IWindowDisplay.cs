
namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    /// <summary>
    /// 窗体展示接口，若需要自定义关系请使用该接口
    /// </summary>
    public interface IWindowDisplay
    {
        /// <summary>
        ///  展示
        /// </summary>
        /// <param name="windowSetting">窗体设置</param>
        /// <returns></returns>
        bool? ShowWindow(MellariaWindowSetting windowSetting);
    }
}
