namespace APIProxy.Abstractions.Models.Recipe
{
    /// <summary>
    /// 导入配方对象
    /// </summary>
    public class ImportRecipe
    {
        /// <summary>
        /// 配方文件内容
        /// </summary>
        public string Content { get; set; }
    }
}
