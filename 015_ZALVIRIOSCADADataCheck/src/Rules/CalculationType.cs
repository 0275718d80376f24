/*
 * Comparison kinds set on analog calculator items, such as Morethan.
 */
namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    public enum CalculationType
    {
        Equal = 1,
        Morethan = 2,
        Lessthan = 4,
        Between = 8
    }
}
