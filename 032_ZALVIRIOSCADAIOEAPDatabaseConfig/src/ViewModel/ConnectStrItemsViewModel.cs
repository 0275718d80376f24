/*
 * Holds the grid of connection-string rows and hides the insert, batch-add, output and input
 * toolbar buttons. LoadModel and SaveModel are empty here. Add reports success without adding a
 * row.
 */
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel
{
    /// <summary>
    /// 连接字符串项的集合
    /// </summary>
    public class ConnectStrItemsViewModel : CustomDataGridViewModel
    {
        public ConnectStrItemsViewModel()
        {
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }
        public override void LoadModel()
        {
            
        }
        public override void SaveModel()
        {
            
        }
        public override bool Add()
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // A null selection returns false; any other selection returns true without this
                // method removing anything.
                if (selectedBaseViewModel is null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
