/*
 * Converts objects to and from Json.NET JSON in which each string pair or object property is a
 * small object holding a key and a value under configurable names, "k" and "v" by default.
 * WriteJson writes scalars as they are and everything else as arrays of such pair objects,
 * recursing into nested values. ReadJson sends object and object[] targets to parse, which infers
 * the shape from the JSON, and every other target to parse2, which follows the requested type.
 */
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyneRex.Server.Infraestructure
{
    public class ObbezoKeyValuePairJsonConverter : JsonConverter
    {
        /// <summary>
        /// Property names for the key and value of each pair object, used when writing and matched
        /// ignoring case when reading.
        /// </summary>
        private readonly string KeyName;
        private readonly string ValueName;

        public ObbezoKeyValuePairJsonConverter() : this("k", "v")
        {

        }

        /// <summary>
        /// If NullIfEmptyOrWhitespace turns either argument into null, the constructor throws
        /// ArgumentNullException, so both names are always set.
        /// </summary>
        public ObbezoKeyValuePairJsonConverter(string keyName, string valueName) : base()
        {
            KeyName = keyName.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(keyName));
            ValueName = valueName.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(valueName));
        }

        public override bool CanConvert(Type objectType)
        {
            // Passes only for types a string pair or an IEnumerable of string pairs can be
            // assigned to, such as the pair itself, IEnumerable or object; concrete collections
            // such as Dictionary<string,string> fail both tests.
            return objectType.IsAssignableFrom(typeof(KeyValuePair<string, string>)) || objectType.IsAssignableFrom(typeof(IEnumerable<KeyValuePair<string, string>>));
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return objectType == typeof(object) || objectType == typeof(object[]) ? parse(token, objectType) : parse2(token, objectType);
        }

        public override void WriteJson(JsonWriter writer, object? objectToSerialize, JsonSerializer serializer)
        {
            // Values of these types are written directly as JSON scalars; Nullable<T> is unwrapped
            // recursively, so int? counts as simple.
            static bool IsSimple(Type type)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // nullable type, check if the nested type is simple.
                    return IsSimple(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive
                  || type.IsEnum
                  || type.Equals(typeof(string))
                  || type.Equals(typeof(decimal))
                  || type.Equals(typeof(DateTime));
            }

            // Strings are caught here before the IEnumerable test below, so they are never split
            // into characters.
            if (objectToSerialize == null || IsSimple(objectToSerialize.GetType()))
            {
                serializer.Serialize(writer, objectToSerialize);
                return;
            }

            // A string pair, such as a string dictionary's entry, is one {key, value} object, as
            // parse2 reads it back.
            if (objectToSerialize is KeyValuePair<string, string> pair)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(KeyName);
                writer.WriteValue(pair.Key);
                writer.WritePropertyName(ValueName);
                writer.WriteValue(pair.Value);
                writer.WriteEndObject();
                return;
            }

            // Every remaining value becomes an array: a sequence gives one recursively written
            // entry per element, so a Dictionary<string,string> becomes an array of pair objects,
            // and any other object gives one pair object per property.
            writer.WriteStartArray();

            if(objectToSerialize is IEnumerable enumerable)
            {
                foreach (var o in enumerable)
                {
                    WriteJson(writer, o, serializer);
                }
            }
            else
            {
                var properties = PropertyExtractor.GetProperties(objectToSerialize.GetType());

                foreach (var property in properties)
                {
                    var propertyValue = property.GetValue(objectToSerialize);

                    if (propertyValue != null || serializer.NullValueHandling == NullValueHandling.Include)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(KeyName);
                        writer.WriteValue(property.Name);

                        writer.WritePropertyName(ValueName);

                        // Example: an int property Age holding 5 gives {"k":"Age","v":5}, while a
                        // nested object property gets an array of its own pairs as its value.
                        if (IsSimple(property.PropertyType))
                            writer.WriteValue(propertyValue);
                        else
                            WriteJson(writer, propertyValue, serializer);

                        writer.WriteEndObject();
                    }
                }
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Returns null for a null token, a JSON null, or a token whose kind does not suit
        /// objectType; the checks run in order, so an
        /// IEnumerable&lt;KeyValuePair&lt;string,string&gt;&gt; target reads an array as a
        /// Dictionary&lt;string,string&gt;.
        /// </summary>
        private object? parse2(JToken token, Type objectType)
        {
            if (token == null || objectType == null)
                return null;

            if (token.Type == JTokenType.Null)
                return null;

            if (objectType.IsAssignableFrom(typeof(KeyValuePair<string, string>)) && token.Type == JTokenType.Object)
                return parseKeyValuePair(token);
            if (objectType.IsAssignableFrom(typeof(Dictionary<string, string>)) && token.Type == JTokenType.Array)
                return token.Children().Select(t => parseKeyValuePair(t)).Where(o => o != null).Select(o => o.Value).ToDictionary();
            if (objectType.IsArray && token.Type == JTokenType.Array)
            {
                var elementType = objectType.GetElementType();
                // For element types other than string pairs, each child is read again through
                // parse2 and null results are left out.
                if(elementType.IsAssignableFrom(typeof(KeyValuePair<string, string>)))
                    return token.Children().Select(t => parseKeyValuePair(t)).Where(o => o !=null).Select(o => o.Value).TypedArray<KeyValuePair<string, string>>();
                else
                    return token.Children().Select(t => parse2(t, elementType)).Where(o => o != null).TypedArray<object>(elementType);
            }
            if (typeof(IEnumerable).IsAssignableFrom(objectType))
            {
                // GenericTypeArguments is empty for a non-generic sequence, so elementType is
                // null, parse2 returns null for every child, and the result is empty.
                var elementType = objectType.GenericTypeArguments?.FirstOrDefault();
                return token.Children().Select(t => parse2(t, elementType)).Where(o => o != null).TypedArray<object>();
            }

            return null;
        }

        private KeyValuePair<string, string>? parseKeyValuePair(JToken token)
        {
            // Only a JSON object whose key property passes IsNotNullOrWhitespace yields a pair;
            // names match ignoring case, so "K" works as well as "k".
            if (token.Type == JTokenType.Object)
            {
                var k = token.Children().Select(i => (JProperty)i).FirstOrDefault(p => string.Equals(p.Name, KeyName, StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
                if (k.IsNotNullOrWhitespace())
                {
                    // The value is taken only from a scalar, so a missing value, a JSON null, or a
                    // nested object or array leaves the pair's value null.
                    var v = token.Children().Select(i => (JProperty)i).FirstOrDefault(p => string.Equals(p.Name, ValueName, StringComparison.OrdinalIgnoreCase))?.Value as JValue;
                    return new KeyValuePair<string, string>(k, v?.Value?.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Objects become string pairs and arrays are read element by element, while scalars and
        /// objects without a usable key give null, so [1, 2] reads as an empty object[].
        /// </summary>
        private object? parse(JToken token, Type objectType)
        {
            if (token.Type == JTokenType.Array)
            {
                var list = token.Children().Select(t => parse(t, objectType)).Where(o => o != null).Cast<object>().ToArray();

                // The first element fixes the result type and every element is cast to it, so
                // nesting adds a level: [[{"k":"a","v":"1"}]] gives a
                // KeyValuePair<string,string>[] inside a KeyValuePair<string,string>[][]. A later
                // element of another shape fails the cast.
                var first = list.FirstOrDefault();
                if (first is KeyValuePair<string, string>)
                {
                    var dataList = list.Select(o => (KeyValuePair<string, string>)o);
                    if (typeof(IDictionary<string, string>).IsAssignableFrom(objectType))
                        return dataList.ToDictionary();
                    else
                        return dataList.ToArray();
                }
                if (first is IDictionary<string, string>)
                    return list.Select(o => (IDictionary<string, string>)o).ToArray();
                if (first is KeyValuePair<string, string>[])
                    return list.Select(o => (KeyValuePair<string, string>[])o).ToArray();
                if (first is KeyValuePair<string, string>[][])
                    return list.Select(o => (KeyValuePair<string, string>[][])o).ToArray();

                // An empty list, or a first element of no listed shape, leaves the plain object[]
                // of non-null results.
                return list;
            }

            if (token.Type == JTokenType.Object)
            {
                var k = token.Children().Select(i => (JProperty)i).FirstOrDefault(p => string.Equals(p.Name, KeyName, StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
                if (k.IsNotNullOrWhitespace())
                {
                    var v = token.Children().Select(i => (JProperty)i).FirstOrDefault(p => string.Equals(p.Name, ValueName, StringComparison.OrdinalIgnoreCase))?.Value as JValue;
                    return new KeyValuePair<string, string>(k, v?.Value?.ToString());
                }
            }

            return null;
        }
    }
}
