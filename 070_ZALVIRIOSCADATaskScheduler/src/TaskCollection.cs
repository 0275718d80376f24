using ZALVIRIO.SCADA.Helper.Utility;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// 任务集
    /// </summary>
    public class TaskCollection:CollectionCache<TaskItem>
    {
    }
}
