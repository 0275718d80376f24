/*
 * Holds a process-wide cache (a selected `MesUrlResource` and device lists keyed by string) in one
 * lazily created instance. `GetInstance` uses double-checked locking. `ClearInstance` drops the
 * shared reference, so the next `GetInstance` builds a fresh, empty instance.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Resource.MesResource;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class MesResourceCollection
    {
        public MesUrlResource SeleteItem { get; set; }

        private static MesResourceCollection _instance;
        private static readonly object Lock = new object();

        /// <summary>
        /// 懒汉式单例
        /// </summary>
        /// <returns></returns>
        public static MesResourceCollection GetInstance()
        {
            if (_instance == null)
            {
                lock (Lock)
                {
                    if (_instance == null)
                    {
                        _instance = new MesResourceCollection();
                    }
                }
            }
            return _instance;
        }

        public static void ClearInstance()
        {
            // Code that already holds the old instance keeps using it.
            _instance = null;
        }

        /// <summary>
        /// 设备资源缓存
        /// </summary>
        public Dictionary<string, List<SelectMesDevice.MesDevice>> Device_Dic =
            new Dictionary<string, List<SelectMesDevice.MesDevice>>();
    }
}
