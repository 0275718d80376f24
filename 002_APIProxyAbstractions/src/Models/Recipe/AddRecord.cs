namespace APIProxy.Abstractions.Models.Recipe
{
    using System.Collections.Generic;
    /// <summary>
    /// 配方记录添加对象
    /// </summary>
    public class AddRecord : GetRecordValues
    {
        /// <summary>
        /// 值列表
        /// </summary>
        public ICollection<object> Values { get; set; }

        /// <summary>
        /// 记录描述
        /// </summary>
        public string Description { get; set; }
    }
}
