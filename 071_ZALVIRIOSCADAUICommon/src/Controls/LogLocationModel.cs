namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// Chooses whether the log location is a single file or a folder.
    /// </summary>
    public enum LogLocationModel
    {
        File,
        Floder,
    }

}
