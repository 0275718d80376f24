namespace ZALVIRIO.SCADA.Controls.Controls
{
    /// <summary>
    /// 可按百分比更新的进度条
    /// </summary>
    public interface IProgressBar
    {
        /// <summary>
        /// 更新进度
        /// </summary>
        /// <param name="percent">0到100的百分比</param>
        void UpdataValue(double percent);
    }
}
