using ZALVIRIO.SCADA.DataCheck.Helper;

namespace ZALVIRIO.SCADA.Alarm.Helper
{
    /// <summary>
    /// Alarm limits refer to tags as the data check limits do ("IO." or "Tag." paths).
    /// </summary>
    public class AlarmRefConverter : DataCheckRefConverter
    {
    }
}
