/*
 * Maps a recipe table for SqlSugar: each row holds an equipment code, a recipe number and its
 * parameters as JSON text, keyed by an auto-numbered id.
 */
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Recipe.Models
{
    /// <summary>
    /// 配方表：每台设备每个配方号一行
    /// </summary>
    [SugarTable("RecipeModel")]
    public class RecipeModel
    {
        /// <summary>
        /// The database assigns this key on insert, so new rows leave it at zero.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        /// <summary>
        /// 设备编码
        /// </summary>
        [SugarColumn(Length = 50)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// 配方编号
        /// </summary>
        [SugarColumn(Length = 50)]
        public string RecipeNo { get; set; }

        /// <summary>
        /// 配方参数（Json）
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Paras { get; set; }
    }
}
