/*
 * Contract for producing a transform from a type name string.
 */
namespace APIProxy.Abstractions.Interfaces
{
    public interface ITransformGenerator
    {
        ITransform CreateTransform(string type);
    }
}
