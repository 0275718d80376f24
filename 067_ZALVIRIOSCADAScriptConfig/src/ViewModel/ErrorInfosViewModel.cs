/*
 * Backs the error grid. Each ShowError call clears the previous rows, then adds one
 * ErrorInfoViewModel row per message in list order. A null or empty list just leaves the grid
 * empty.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ScriptConfig.ViewModel
{
    public class ErrorInfosViewModel : CustomDataGridViewModel
    {
        public ErrorInfosViewModel()
        {
            HiddenToolPanel = true;
        }

        public void ShowError(List<string> errors)
        {
            Clear();
            if (errors != null && errors.Count > 0)
            {
                foreach (string e in errors)
                {
                    ErrorInfoViewModel errorInfo = new ErrorInfoViewModel(e);
                    AddChild(errorInfo);
                }
            }
        }
    }
}
