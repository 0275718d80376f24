namespace APIProxy.Abstractions.Models.Recipe
{
    /// <summary>
    /// 配方请求对象
    /// </summary>
    public class RecipePath
    {
        /// <summary>
        /// 配方查询
        /// </summary>
        public string RecipeFullName { get; set; }
    }
}
