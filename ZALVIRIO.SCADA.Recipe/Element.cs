using System;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方成分：每条配方记录在成分的位置上存一个值，加载时写入关联变量
    /// </summary>
    public class Element : BaseObject
    {
        /// <summary>
        /// 数据类型（配置界面按类型显示，默认 Double）
        /// </summary>
        public Type DataType { get; set; } = typeof(double);

        /// <summary>
        /// 关联变量全名
        /// </summary>
        [Reference("关联变量", false)]
        public string LinkTagFullName { get; set; }
    }
}
