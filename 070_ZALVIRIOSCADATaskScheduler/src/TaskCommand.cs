/*
 * Exposes the scheduler to the command layer under the name "TaskCommand", keeping the server it
 * was built with. Its one API method builds and returns a new, empty dictionary on every call.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper.Utility;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    public class TaskCommand : BaseObject, IBaseCommand
    {
        private readonly TaskSchedulerServer _server;

        public TaskCommand(TaskSchedulerServer eap)
        {
            Name = "TaskCommand";
            _server = eap;
        }

        [APIAttribute("获取任务缓存", "缓存结果")]
        public Dictionary<string, CollectionCache<TaskItem>> GetCache()
        {
            return new Dictionary<string, CollectionCache<TaskItem>>();
        }
    }
}
