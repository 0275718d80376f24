/*
 * Process-wide map from id to UI object. Registering an id again overwrites the entry, and
 * removing an unknown id does nothing.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    /// <summary>
    /// 按标识登记界面实例
    /// </summary>
    public static class ViewManager
    {
        /// <summary>
        /// A null id throws ArgumentNullException in both methods.
        /// </summary>
        private static readonly Dictionary<string, object> Views = new Dictionary<string, object>();

        /// <summary>
        /// 同一标识再次登记时替换之前的实例
        /// </summary>
        public static void RegisterUI(string id, object ui)
        {
            Views[id] = ui;
        }

        public static void UnRegisterUI(string id)
        {
            Views.Remove(id);
        }
    }
}
