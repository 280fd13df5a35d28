using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SolviTro.Core.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The value under key, or default when the key is absent.
        /// </summary>
        public static V TryGetValue<K, V>(this IDictionary<K, V> dictionary, K key)
            => dictionary.TryGetValue(key, out var value) ? value : default;

        /// <summary>
        /// The value under key; when absent it is built from the key, stored and returned.
        /// </summary>
        public static V TryGetOrBuild<K, V>(this IDictionary<K, V> dictionary, K key, Func<K, V> builder)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = builder(key);
                dictionary[key] = value;
            }
            return value;
        }

        /// <summary>
        /// Looks the key up in a dictionary or a sequence of pairs; other sequences are searched
        /// element by element, so nested pair lists are found too. Default when nothing matches.
        /// </summary>
        public static V Find<K, V>(this object source, K key)
        {
            switch (source)
            {
                case IDictionary<K, V> dictionary:
                    return dictionary.TryGetValue(key);
                case IEnumerable<KeyValuePair<K, V>> pairs:
                    return pairs.FirstOrDefault(p => EqualityComparer<K>.Default.Equals(p.Key, key)).Value;
                case KeyValuePair<K, V> pair when EqualityComparer<K>.Default.Equals(pair.Key, key):
                    return pair.Value;
                case IEnumerable items when !(source is string):
                    foreach (var item in items)
                    {
                        var value = item.Find<K, V>(key);
                        if (value != null) return value;
                    }
                    break;
            }
            return default;
        }

        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source) where T : class => source.Where(item => item != null);

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static T[] TypedArray<T>(this IEnumerable<T> source) => source.ToArray();

        /// <summary>
        /// An array whose element type is elementType, holding the items of source.
        /// </summary>
        public static Array TypedArray<T>(this IEnumerable<T> source, Type elementType)
        {
            var items = source.ToArray();
            var result = Array.CreateInstance(elementType, items.Length);
            Array.Copy(items, result, items.Length);
            return result;
        }
    }
}
