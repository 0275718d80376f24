/*
 * Looks up devices and their tags in the running project by asset code or MES model. Every lookup
 * starts from Devices, which reads the "IO" entry of the project's object table. It returns an
 * empty list when there is no project, no such entry, or the entry is not a DAQManager, so until a
 * project is loaded every lookup finds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// 按设备编码（AssetsCode）在工程的IO设备（对象表中的"IO"）中找设备和变量
    /// </summary>
    public static class DeviceHelper
    {
        private static List<BaseDevice> Devices()
        {
            var project = ServerHostManager.GetServerHost().Project;
            if (project != null && project.Objects.TryGetValue("IO", out var io) && io is DAQManager daqManager)
            {
                return daqManager.Devices.Values;
            }
            return new List<BaseDevice>();
        }

        public static bool CheckEquipmentExist(string equipmentCode)
        {
            return GetDevice(equipmentCode) != null;
        }

        /// <summary>
        /// 设备编码相同的第一台设备，没有时为null
        /// </summary>
        public static BaseDevice GetDevice(string equipmentCode)
        {
            // When several devices share a code, the first one in the list is returned; a null
            // code matches devices whose AssetsCode is null.
            return Devices().FirstOrDefault(d => d.AssetsCode == equipmentCode);
        }

        /// <summary>
        /// MES设备型号相同的全部设备
        /// </summary>
        public static List<BaseDevice> GetDevices(string mesModel)
        {
            // Returns a new list on each call, and an empty one when no device has the model.
            return Devices().Where(d => d.MesModel == mesModel).ToList();
        }

        /// <summary>
        /// 设备的指定名称的变量，设备或变量不存在时为null
        /// </summary>
        public static IIOTag GetTag(string equipmentCode, string tagName)
        {
            // A missing device gives null; what a missing tag name gives depends on the IoTags
            // indexer.
            return GetDevice(equipmentCode)?.IoTags[tagName];
        }

        public static object GetTagValue(string equipmentCode, string tagName)
        {
            return GetTag(equipmentCode, tagName)?.Value;
        }
    }
}
