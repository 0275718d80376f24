/*
 * Recipe manager that keeps a MES URL resource next to the base RecipeManager; GetEntity simply
 * defers to the base lookup. The private GetMesTask posts a dispatch request for one equipment
 * code and returns the reply's task list. It returns an empty list when no server URL is set or
 * Success is false.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.EAP.Helper;
using ZALVIRIO.SCADA.EAP.Mes;
using ZALVIRIO.SCADA.Recipe.CacheManager;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.TaskScheduler;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.EAP.Task
{
    public class EapRecipManager : RecipeManager
    {
        private MesUrlResource _mesUrlResource;
        public EapRecipManager(DbConfig dbConfig, MesUrlResource urlResource) : base(dbConfig)
        {
            _mesUrlResource = urlResource;
        }
        public override RecipeItem GetEntity(string equipmentCode, string recipeNo)
        {

            return base.GetEntity(equipmentCode, recipeNo);
        }

        private List<EapTask> GetMesTask(string equipmentCode)
        {
            if (_mesUrlResource.MesServerUrl != null)
            {
                PcbLotDispatchRequest pcbLotDispatchRequest = new PcbLotDispatchRequest(equipmentCode);
                var ret = ApiHelper.Post<MesResponse<List<EapTask>>>(_mesUrlResource.MesServerUrl, pcbLotDispatchRequest, 30000);
                if (ret.Success)
                {
                    return ret.Result;
                }
            }
            return new List<EapTask>();
        }

    }
}
