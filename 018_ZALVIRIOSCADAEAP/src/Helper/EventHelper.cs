/*
 * Registers the Eap module's TaskDownload event with the project's event server, using Common
 * filters and BaseDevice as the only source type. RegisterEvent reads the project directly, so it
 * must run after the server host has a project.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// 注册EAP触发的事件，事件总线只转发已注册的事件
    /// </summary>
    public static class EventHelper
    {
        public const string ModuleName = "Eap";
        public const string TaskDownload = "TaskDownload";

        /// <summary>
        /// 任务下载到设备后触发（EapCommand.DownloadEquipTask），事件源为设备
        /// </summary>
        public static void RegisterEvent()
        {
            var info = new EventInfo
            {
                ModuleName = ModuleName,
                EventName = TaskDownload,
                FilterType = "Common",
                FilterDevType = "Common",
                SourceType = new List<Type> { typeof(BaseDevice) }
            };
            ServerHostManager.GetServerHost().Project.EventManager.EventServer.Register(info);
        }
    }
}
