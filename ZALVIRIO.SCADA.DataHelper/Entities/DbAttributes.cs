using System;

namespace ZALVIRIO.SCADA.DataHelper.Entities
{
    /// <summary>
    /// 实体对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DbTableAttribute : Attribute
    {
        public DbTableAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; set; }
    }

    /// <summary>
    /// 实体属性对应的列; a property without it is a plain column named after the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DbColumnAttribute : Attribute
    {
        /// <summary>
        /// The property is not stored.
        /// </summary>
        public bool IsIgnore { get; set; }

        /// <summary>
        /// The column is searched on (a tag in a time series database).
        /// </summary>
        public bool IsIndex { get; set; }

        public bool IsPrimaryKey { get; set; }
    }
}
