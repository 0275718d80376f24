namespace APIProxy.Abstractions.Models.Alarm
{
    using System.Collections.Generic;
    /// <summary>
    /// 报警Ack对象
    /// </summary>
    public class AckedAlarm
    {
        /// <summary>
        /// 异步Ack消息属性及参数
        /// </summary>
        public Dictionary<string, object> KeyValues { get; set; }
    }
}
