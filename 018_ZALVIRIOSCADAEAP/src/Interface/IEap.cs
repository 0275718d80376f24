/*
 * Defines the operations each EAP machine provides: checking values against arguments, raising an
 * alarm, downloading a recipe and downloading a task.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.EAP.Interface
{
    /// <summary>
    /// EAP机台：比较标签值、报警、下载配方和任务
    /// </summary>
    public interface IEap
    {
        bool Compare(IDictionary<string, object> args);

        void Alarm();

        bool? DownRecipe(string fullName, string record);

        void DownloadTask(IDictionary<string, object> taskdetails);
    }
}
