/*
 * Builds a view model around a given retention policy: the constructor stores the policy first and
 * only then calls the inherited LoadModel.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.UICommon;


namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class AddRpViewModel : AddRpViewModelBase
    {

        #region 构造函数

        public AddRpViewModel(RetentionPolicy retentionPolicy)
        {
            RetentionPolicy = retentionPolicy;
            this.LoadModel();
        }

        #endregion

    }
}
