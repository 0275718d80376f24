/*
 * MES dispatch task type used as the deserialized Result; adds nothing to TaskItem.
 */
using ZALVIRIO.SCADA.TaskScheduler;

namespace ZALVIRIO.SCADA.EAP.Mes
{
    public class EapTask : TaskItem
    {
    }
}
