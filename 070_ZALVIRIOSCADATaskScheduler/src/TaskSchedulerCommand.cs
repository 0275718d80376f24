/*
 * An internal task scheduler command class with only an empty parameterless constructor, so it
 * holds no state or behavior.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.TaskScheduler.Models;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    //TSC-Task Scheduler Command
    class TaskSchedulerCommand
    {
        public TaskSchedulerCommand()
        {
        }
    }
}
