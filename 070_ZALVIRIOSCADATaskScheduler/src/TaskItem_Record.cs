using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// 任务调度派发记录表
    /// </summary>
    [SqlSugar.SugarTable("TaskDispatch_Record")]
    public class TaskItem_Record : TaskItem
    {
    }
}
