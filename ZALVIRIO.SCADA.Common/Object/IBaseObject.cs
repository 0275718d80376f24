/*
 * Contract for every model object: a name, description, type name and identity, a Parent link
 * forming a tree, and property lookup by name.
 */
namespace ZALVIRIO.SCADA.Common.Object
{
    /// <summary>
    /// 对象模型基础接口
    /// </summary>
    public interface IBaseObject
    {
        string Name { get; set; }

        /// <summary>
        /// 全路径名，工程对象表的键
        /// </summary>
        string FullName { get; }

        string Description { get; set; }

        string ClassType { get; set; }

        long Identity { get; set; }

        IBaseObject Parent { get; set; }

        object GetPropertyValue(string propertyName);

        /// <summary>
        /// 所在模块的根对象
        /// </summary>
        IBaseObject ModuleRoot();
    }
}
