using System;
using UIAnnotations=ZALVIRIO.SCADA.UICommon.Annotations;

namespace  ZALVIRIO.SCADA.UICommon.Annotations
{
    /// <summary>
    /// Specifies the access rights to the collection.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// No access.
        /// </summary>
        None = 0,

        /// <summary>
        /// The objects remains intact.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Objects in the collection are modified, but the collection itself remains the same.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// The collection is actually updated.
        /// </summary>
        UpdatedContent = 4 | ModifyExistingContent
    }

    /// <summary>
    /// Specifies conditon type of an assertion.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Condition parameter is state.true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Condition parameter is state.false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Condition parameter is state.null
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Condition parameter is not null
        /// </summary>
        IS_NOT_NULL = 3,
    }
}
