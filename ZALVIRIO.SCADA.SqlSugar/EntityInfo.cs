/*
 * Reads each entity type's table name and stored columns from its Sugar attributes, once per type.
 * The result is cached for the whole process and shared by the query, insert, update, delete and
 * table-creation code. Find maps a member used in a lambda to its column, and CheckPrimaryKey
 * guards the operations that locate rows by key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// One stored property of an entity.
    /// </summary>
    internal class EntityColumn
    {
        public PropertyInfo Property;
        public string Name;
        public bool IsPrimaryKey;
        public bool IsIdentity;
        public bool IsNullable;
        public int Length;
    }

    /// <summary>
    /// Table name and stored columns of an entity type, read from its Sugar attributes.
    /// </summary>
    internal class EntityInfo
    {
        /// <summary>
        /// Entries are never removed; two threads that both ask for a new type may each build it,
        /// but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, EntityInfo> _cache = new ConcurrentDictionary<Type, EntityInfo>();

        public string TableName;
        public List<EntityColumn> Columns;

        public IEnumerable<EntityColumn> PrimaryKeys => Columns.Where(c => c.IsPrimaryKey);

        public static EntityInfo Get(Type type)
        {
            return _cache.GetOrAdd(type, t =>
            {
                var info = new EntityInfo
                {
                    TableName = t.GetCustomAttribute<SugarTableAttribute>(true)?.TableName ?? t.Name,
                    Columns = new List<EntityColumn>()
                };
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Read-only properties, write-only properties and indexers are not columns.
                    if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0)
                        continue;
                    // A property without the attribute gets the defaults: not a key, not identity,
                    // not nullable, length 0.
                    var attr = p.GetCustomAttribute<SugarColumnAttribute>(true) ?? new SugarColumnAttribute();
                    if (attr.IsIgnore)
                        continue;
                    info.Columns.Add(new EntityColumn
                    {
                        Property = p,
                        Name = p.Name,
                        IsPrimaryKey = attr.IsPrimaryKey,
                        IsIdentity = attr.IsIdentity,
                        IsNullable = attr.IsNullable,
                        Length = attr.Length
                    });
                }
                return info;
            });
        }

        public EntityColumn Find(MemberInfo member)
        {
            // Matching is by name, so a property that is ignored or not writable throws here when
            // it is used in a lambda.
            return Columns.FirstOrDefault(c => c.Name == member.Name)
                ?? throw new NotSupportedException($"{member.Name} is not a stored column of {TableName}");
        }

        public void CheckPrimaryKey()
        {
            // Update and delete by entity call this, because their WHERE clause is built from the
            // keys only.
            if (!PrimaryKeys.Any())
                throw new InvalidOperationException($"{TableName} has no primary key");
        }
    }
}
