namespace APIProxy.Abstractions.Models.Alarm
{
    /// <summary>
    /// 报警ID对象
    /// </summary>
    public class AlarmID
    {
        /// <summary>
        /// 报警标识
        /// </summary>
        public string ID { get ; set; }
    }
}
