/*
 * Progress bar styles: a circle, and waiting shown as a wave.
 */
namespace ZALVIRIO.SCADA.Controls.Controls
{
    /// <summary>
    /// 进度条样式：圆形；等待（波浪）
    /// </summary>
    public enum ProgressBarType
    {
        Circle,
        Waiting,
    }
}
