/*
 * Static helper whose one method returns a boolean and hands a file path back through an out
 * parameter.
 */
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    class Helper
    {
        public static bool CheckIfIndexFileExists(out string indexFile)
        {
            indexFile = null;
            return true;
        }
    }
}
