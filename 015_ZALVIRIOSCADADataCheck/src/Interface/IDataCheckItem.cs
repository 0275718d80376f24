/*
 * Contract for a checked item: the tag being checked (left out of JSON), an obsolete rule
 * collection, and a Check over a raw value.
 */
namespace ZALVIRIO.SCADA.DataCheck.Interface
{
    using System;
    using Common.Collection;
    using Common.Object;
    using Common;
    using Newtonsoft.Json;

    public interface IDataCheckItem:IObjCollection
    {
        /// <summary>
        /// TAG路径
        /// </summary>
        [JsonIgnore]
        ITag Tag { get; set; }

        [Obsolete]
        ObjectCollection<IDataCheckItem, IDataCheckRule> DataCheckRules { get; set; }

        bool Check(object value);
    }
}
