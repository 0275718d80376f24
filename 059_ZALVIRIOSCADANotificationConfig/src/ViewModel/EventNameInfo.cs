/*
 * Two-level lookup behind the event dropdowns: a module name maps to that module's event names.
 * Each event name is stored as both key and value, so a repeated name stays one entry.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class EventNameInfo
    {
        public Dictionary<string, Dictionary<string, string>> NameInfos = new Dictionary<string, Dictionary<string, string>>();

        public void Add(string moduleName, string envetName)
        {
            // The first Add for a module creates its inner table; later Adds write into that
            // table.
            if (NameInfos.ContainsKey(moduleName)){
               NameInfos[moduleName][envetName] = envetName;
            }else {
                var _eventSourceDic = new Dictionary<string, string>();
                _eventSourceDic[envetName] = envetName;
                NameInfos[moduleName] = _eventSourceDic;
            }
        }
    }
}
