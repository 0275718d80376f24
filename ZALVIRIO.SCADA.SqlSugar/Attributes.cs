using System;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 实体对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class SugarTableAttribute : Attribute
    {
        public SugarTableAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; set; }
    }

    /// <summary>
    /// 实体属性对应的列; a property without it is a NOT NULL column named after the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SugarColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// The database assigns the value; inserts and updates leave the column out.
        /// </summary>
        public bool IsIdentity { get; set; }

        public bool IsNullable { get; set; }

        /// <summary>
        /// Text length; 0 means unlimited. Ignored for non-text columns.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// The property is not stored.
        /// </summary>
        public bool IsIgnore { get; set; }
    }
}
