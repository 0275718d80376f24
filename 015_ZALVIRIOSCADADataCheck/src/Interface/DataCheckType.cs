namespace ZALVIRIO.SCADA.DataCheck.Interface
{
    using System;
    /// <summary>
    /// There is no digital member, so digital defaults come only through Notype.
    /// </summary>
    public enum DataCheckType
    {
        Analog = 0,
        String = 2,
        Notype = 4,
        // The editor's names of the same kinds.
        ANALOG = Analog,
        STRING = String,
        NONE = Notype
    }
}
