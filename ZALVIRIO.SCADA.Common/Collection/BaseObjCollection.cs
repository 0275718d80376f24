/*
 * Abstract base for objects with named children; subclasses supply lookup, keys, values and the
 * name check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Collection
{
    /// <summary>
    /// 含子对象的对象基类
    /// </summary>
    public abstract class BaseObjCollection<T> : BaseObject, IObjCollection
    {
        public abstract T this[string name] { get; }

        public abstract List<string> GetKeys();

        public abstract List<T> GetValues();

        public abstract bool IsUniqueName(string name, IObjCollection parent);

        /// <summary>
        /// OfType leaves null values and values that are not IBaseObject out of this list.
        /// </summary>
        List<IBaseObject> IObjCollection.GetValues()
        {
            return GetValues().OfType<IBaseObject>().ToList();
        }
    }
}
