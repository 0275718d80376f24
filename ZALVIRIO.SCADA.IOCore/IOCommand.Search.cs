/*
 * Lets callers browse IO by name: entities are device full names, and properties are the tag full
 * names under one device or device group, paged by position.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOCore
{
    public partial class IOCommand
    {
        /// <summary>
        /// IO的实体：全部设备的全名
        /// </summary>
        public List<string> SearchEntities()
        {
            return (_daqManager?.Devices.Values ?? new List<BaseDevice>()).Select(d => d.FullName).ToList();
        }

        /// <summary>
        /// 实体（设备或设备组，按全名）下的变量全名，从startPosition起最多maxSize个
        /// </summary>
        public List<string> SearchProperties(string entityName, int startPosition, int maxSize)
        {
            // The added "." keeps "IO.Dev1" from matching "IO.Dev10"; with no device manager, both
            // searches return an empty list.
            return (_daqManager?.Devices.Values ?? new List<BaseDevice>())
                .Where(d => d.FullName == entityName || d.FullName.StartsWith(entityName + "."))
                .SelectMany(d => d.IoTags).Select(t => t.FullName)
                .Skip(startPosition).Take(maxSize).ToList();
        }
    }
}
