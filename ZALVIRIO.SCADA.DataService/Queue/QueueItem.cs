namespace ZALVIRIO.SCADA.DataService.Queue
{
    /// <summary>
    /// 队列项
    /// </summary>
    public class QueueItem : TopicItem
    {
    }
}
