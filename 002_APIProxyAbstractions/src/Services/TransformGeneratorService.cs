/*
 * Maps case-insensitive names to registered types and creates a fresh instance of the mapped type
 * on every call, returning null for unknown names.
 */
using APIProxy.Abstractions.Interfaces;
using System;
using System.Collections.Concurrent;

namespace APIProxy.Abstractions.Services
{
    public class TransformGeneratorService : ITransformGenerator
    {
        private readonly ConcurrentDictionary<string, Type> _caches = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public ITransform CreateTransform(string type)
        {
            if(_caches.TryGetValue(type, out var transformType))
            {
                return (ITransform)Activator.CreateInstance(transformType);
            }
            return null;
        }

        public void AddTransform<T>(string type)
        {
            // TryAdd keeps the first registration; a later one under the same name is ignored.
            _caches.TryAdd(type, typeof(T));
        }
    }
}
