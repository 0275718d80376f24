/*
 * Keeps recipes in a database table through the inherited DB helper, keyed in practice by
 * equipment code and recipe number. Each method takes the SqlSugar client from the ORM client and
 * disposes it when done. Adding replaces a recipe by deleting and then inserting in one
 * transaction. Cancel and clear delete rows and report whether any were removed. EapCallRecipe
 * polls GetEntity until a recipe appears or the timeout passes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.DataCache;
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Recipe.CacheManager
{
    /// <summary>
    /// 配方管理器：配方缓存在 DbConfig 指向的数据库中，设备编码加配方号唯一
    /// </summary>
    public class RecipeManager : DBManager<RecipeItem>
    {
        public RecipeManager(IDbConfig dbConfig) : base(dbConfig)
        {
        }

        /// <summary>
        /// 缓存配方；同一设备同一配方号的旧配方被替换
        /// </summary>
        public void AddRecipeList(List<RecipeItem> recipeItems)
        {
            // A null or empty list stores nothing.
            if (recipeItems == null)
                return;
            foreach (var recipeItem in recipeItems)
            {
                // Each item gets its own client and transaction, so a failure on a later item
                // leaves the earlier items stored.
                using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
                {
                    // Delete and insert share one transaction, so a failed insert rolls back the
                    // delete. If the list holds two items with the same code and number, the later
                    // one stays.
                    client.Ado.UseTran(() =>
                    {
                        client.Deleteable<RecipeItem>().Where(m => m.EquipmentCode == recipeItem.EquipmentCode && m.RecipeNo == recipeItem.RecipeNo).ExecuteCommand();
                        client.Insertable(recipeItem).ExecuteCommand();
                    });
                }
            }
        }

        /// <summary>
        /// 取消（删除）设备的指定配方
        /// </summary>
        public InvokeMessage CancleRecipe(string equipmentCode, string recipeNo)
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                // Success only when at least one row was deleted.
                if (client.Deleteable<RecipeItem>().Where(m => m.EquipmentCode == equipmentCode && m.RecipeNo == recipeNo).ExecuteCommand() > 0)
                {
                    return new InvokeMessage { IsSuccess = true };
                }
            }
            return new InvokeMessage { IsSuccess = false, ErrorMsg = "配方不存在!" };
        }

        /// <summary>
        /// 清除设备的全部配方
        /// </summary>
        public InvokeMessage ClearRecipeCache(string equipmentCode)
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                // A device with no cached recipes gets a failure result, not success.
                if (client.Deleteable<RecipeItem>().Where(m => m.EquipmentCode == equipmentCode).ExecuteCommand() > 0)
                {
                    return new InvokeMessage { IsSuccess = true };
                }
            }
            return new InvokeMessage { IsSuccess = false, ErrorMsg = "配方不存在!" };
        }

        /// <summary>
        /// 请求配方：没有时每100毫秒再取一次，直到超时（毫秒），超时返回null
        /// </summary>
        public RecipeItem EapCallRecipe(string equipmentCode, string recipeNo, int timeOut = 500)
        {
            // Polls GetEntity, which is virtual, so a subclass that changes the source changes
            // what is polled here.
            var watch = Stopwatch.StartNew();
            RecipeItem item;
            // The fetch comes before the time check, so even a timeout of 0 fetches once. Example:
            // with 500 ms and no recipe, fetches run at about 0, 100, ..., 500 ms (about six),
            // then null is returned.
            while ((item = GetEntity(equipmentCode, recipeNo)) == null && watch.ElapsedMilliseconds < timeOut)
            {
                Thread.Sleep(100);
            }
            return item;
        }

        /// <summary>
        /// 缓存中的配方，没有时为null
        /// </summary>
        public RecipeItem GetRecipeItem(string equipmentCode, string recipeNo)
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return client.Queryable<RecipeItem>().Where(m => m.EquipmentCode == equipmentCode && m.RecipeNo == recipeNo).First();
            }
        }

        /// <summary>
        /// 取配方的来源，默认为缓存
        /// </summary>
        public virtual RecipeItem GetEntity(string equipmentCode, string recipeNo)
        {
            return GetRecipeItem(equipmentCode, recipeNo);
        }
    }
}
