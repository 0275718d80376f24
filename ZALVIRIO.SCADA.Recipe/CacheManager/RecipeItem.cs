using ZALVIRIO.SCADA.Recipe.Models;

namespace ZALVIRIO.SCADA.Recipe.CacheManager
{
    /// <summary>
    /// 配方缓存项，存于配方表
    /// </summary>
    public class RecipeItem : RecipeModel
    {
    }
}
