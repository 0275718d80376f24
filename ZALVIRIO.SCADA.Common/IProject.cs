/*
 * Contract for a project: a controller with a name, file locations, a start time and the shared
 * tables of objects, plug-ins and commands, plus its event manager, references and script object.
 * The object and command tables are concurrent dictionaries, so they can be read and changed from
 * several threads.
 */
using System;
using System.Collections.Concurrent;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 工程
    /// </summary>
    public interface IProject : IController
    {
        string Name { get; }

        /// <summary>
        /// 工程文件所在目录
        /// </summary>
        string ProjectDir { get; }

        /// <summary>
        /// 工程文件（.sproj）全路径
        /// </summary>
        string ProjectFullPath { get; }

        ProjectInfo ProjectInfo { get; }

        DateTime StartTime { get; }

        /// <summary>
        /// 全局对象表，键为对象全名
        /// </summary>
        ConcurrentDictionary<string, IBaseObject> Objects { get; }

        ObjectCollection<IProject, IPlugIn> PlugIns { get; }

        /// <summary>
        /// 命令对象，键为命令名
        /// </summary>
        ConcurrentDictionary<string, IBaseCommand> Commands { get; }

        EventManager EventManager { get; }

        IReference References { get; set; }

        object ScriptObject { get; set; }

        bool Save();
    }
}
