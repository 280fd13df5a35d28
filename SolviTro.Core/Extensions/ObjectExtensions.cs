using Newtonsoft.Json;
using SolviTro.Core.Infraestructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolviTro.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Passes source, null included, to map and returns its result.
        /// </summary>
        public static R Map<T, R>(this T source, Func<T, R> map) => map(source);

        /// <summary>
        /// Runs action on source and returns source.
        /// </summary>
        public static T Apply<T>(this T source, Action<T> action)
        {
            action(source);
            return source;
        }

        public static string Serialize(this object source) => JsonConvert.SerializeObject(source);

        /// <summary>
        /// Name and value of each public property of source.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetValues(this object source)
            => PropertyExtractor.GetProperties(source.GetType()).Select(p => KeyValuePair.Create(p.Name, p.GetValue(source)));

        /// <summary>
        /// Copies into target each property of source that target has under the same name with a
        /// type it accepts; returns target.
        /// </summary>
        public static T CopyFrom<T>(this T target, object source)
        {
            var targetProperties = PropertyExtractor.GetProperties(target.GetType()).Where(p => p.CanWrite).ToDictionary(p => p.Name);
            foreach (var property in PropertyExtractor.GetProperties(source.GetType()))
            {
                if (targetProperties.TryGetValue(property.Name, out var targetProperty) && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
            return target;
        }
    }
}
