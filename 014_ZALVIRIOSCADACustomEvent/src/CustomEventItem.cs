/*
 * Defines a named project object that publishes the custom event on the project's event bus when
 * triggered. The payload carries a timestamp, the item's full name and the caller's argument
 * string.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.EventBus.Interface;

namespace ZALVIRIO.SCADA.CustomEvent
{
    /// <summary>
    /// 自定义事件条目
    /// </summary>
    public class CustomEventItem : BaseObject
    {
        /// <summary>
        /// Trigger does not read this property; the payload's ObjData is taken from the args
        /// parameter.
        /// </summary>
        public string ObjData { get; set; }

        public CustomEventItem()
        {
        }

        public void Trigger(string args = null)
        {
            var prj = ServerHostManager.GetServerHost().Project;
            // Without a loaded project nothing is raised and the call returns silently.
            if (prj == null)
            {
                return;
            }
            IEventServer eventServer = prj.EventManager.EventServer;
            // This module and event pair matches the registration in
            // CustomEventHelper.RegisterEvent, so subscribers to that event receive the payload.
            var newEventInfo = new EventBus.EventInfo
            {
                ModuleName = CustomEventHelper.ModuleName,
                EventName = CustomEventHelper.EventTrigger
            };
            //触发事件，自定义ObjData参数
            var newEventData = new CustomEnventArg
            {
                TimeStamp = DateTime.Now,
                FullName = FullName,
                ObjData = args
            };
            eventServer.Trigger(newEventInfo, newEventData);
        }
    }
}
