namespace APIProxy.Abstractions.Models.Recipe
{
    /// <summary>
    /// 配方记录请求对象
    /// </summary>
    public class GetRecordValues: RecipePath
    {
        /// <summary>
        /// 记录名称
        /// </summary>
        public string RecordName { get; set; }        
    }
}
