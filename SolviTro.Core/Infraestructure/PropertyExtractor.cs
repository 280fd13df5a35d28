using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace SolviTro.Core.Infraestructure
{
    /// <summary>
    /// Public readable instance properties of a type, indexers left out; kept per type.
    /// </summary>
    public static class PropertyExtractor
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> cache = new ConcurrentDictionary<Type, PropertyInfo[]>();

        public static PropertyInfo[] GetProperties(Type type)
            => cache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToArray());
    }
}
