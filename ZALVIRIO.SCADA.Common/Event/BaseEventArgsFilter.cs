namespace ZALVIRIO.SCADA.Common.Event
{
    /// <summary>
    /// 事件参数过滤条件基类
    /// </summary>
    public class BaseEventArgsFilter
    {
        /// <summary>
        /// 过滤条件的显示文本
        /// </summary>
        public virtual string GetFilterDisplay()
        {
            return string.Empty;
        }
    }
}
