using System;

namespace ZALVIRIO.SCADA.UICommon.Annotations
{
    /// <summary>
    /// Specifies how an element is used (read or write) for marked entities: 
    /// a field, a property, a method, and etc.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default refers to Itself and so equals 1.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>
        /// marks all memers of a type - used with CLASS or STRUCT
        /// </summary>
        Members = 2,
        /// <summary>
        /// marks entity with all it's members- used with CLASS or STRUCT
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Specifies the constructor access type: cannot use, accessed or is obligatory!
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Access, Assign and InstantiatedWithFixedConstructorSignature
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// method, property, indexer, event: accessed somewhere
        /// </summary>
        Access = 1,

        /// <summary>
        /// field: modified
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Custom user attribute to mark some entity as used or accessed. Constructor with no parameters.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Use it to mark attribute class if it is implemented outside of resharper but should prevent
        /// it fron being flagged as unused by R#.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
