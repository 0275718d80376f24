/*
 * Holds the progress and message text for an info box. Count is the total, CurrentIndex moves up
 * by one per AddCurrentIndex call, and AddMsg appends lines. ClearInfo resets all three values for
 * reuse.
 */
namespace ZALVIRIO.SCADA.GatewayConfig
{
    /// <summary>
    /// 信息框需要的信息（当前数量和总数量）
    /// </summary>
    public class GatewayUpdateInfo
    {
        public int Count { get; set; }
        public int CurrentIndex { get; set; }
        public string Msg { get; set; }
        public void AddMsg(string msg)
        {
            if(string.IsNullOrEmpty(msg))
            {
                return;
            }
            if(string.IsNullOrEmpty(Msg))
            {
                Msg = msg;
                return;
            }
            // Non-empty pieces are joined with CRLF, so adding "a" and then "b" gives "a\r\nb".
            Msg = Msg + "\r\n" + msg;
        }
        public void AddCurrentIndex()
        {
            CurrentIndex++;
        }
        //是否可以移除动画
        public bool CanHideAnimation()
        {
            // Only exact equality counts, so an index that has run past Count returns false.
            if (Count == CurrentIndex)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 清除数据
        /// </summary>
        public void ClearInfo()
        {
            Count = 0;
            CurrentIndex = 0;
            Msg = string.Empty;
        }
    }
}
