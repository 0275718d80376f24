/*
 * Contract for an object polled for a progress bar's current value, returned as a double.
 */
namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars.ProgressBar
{
    public interface IProgressBarHandle
    {
        /// <summary>
        /// UpdataProgressBarValue
        /// </summary>
        /// <returns>Value</returns>
        double UpdataProgressBarValue();
    }
}
