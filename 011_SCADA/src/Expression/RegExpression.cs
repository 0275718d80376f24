namespace SCADA.Expression
{
    /// <summary>
    /// A register expression; BaseDevice keeps them in a cache keyed by the expression text.
    /// </summary>
    public class RegExpression
    {
    }
}
