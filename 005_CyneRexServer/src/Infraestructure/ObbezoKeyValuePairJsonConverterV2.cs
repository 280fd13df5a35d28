/*
 * Newtonsoft.Json converter that writes objects and string-keyed dictionaries as arrays of small
 * pair objects, with configurable property names for the key and the value ("k" and "v" by
 * default), and reads such arrays back as ordinary objects. WriteJson routes each value by kind.
 * Simple values and types with their own converter go to the serializer, collections become JSON
 * arrays, and everything else goes through WriteProperties, which recurses into WriteJson for
 * nested values. ReadJson loads the token, lets Transform and ObjectOrArray rewrite pair arrays
 * into JSON objects, and then has the serializer populate the target.
 */
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace CyneRex.Server.Infraestructure
{
    public class ObbezoKeyValuePairJsonConverterV2 : JsonConverter
    {
        /// <summary>
        /// Property names used for the key and the value inside every pair object, on both write
        /// and read.
        /// </summary>
        private readonly string KeyName;
        private readonly string ValueName;

        public ObbezoKeyValuePairJsonConverterV2() : this("k", "v")
        {
        }

        public ObbezoKeyValuePairJsonConverterV2(string keyName, string valueName)
        {
            // A name that NullIfEmptyOrWhitespace turns into null is rejected, because each pair
            // object needs two property names.
            KeyName = keyName.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(keyName));
            ValueName = valueName.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(valueName));
        }

        /// <summary>
        /// Claims every type, so the converter handles whatever member or type it is attached to.
        /// </summary>
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Arrays cannot be populated in place. For T[], a List<T> is filled first and then
            // copied into a new T[] at the end.
            Type? objectEnumerableElementType = objectType.IsArray ? objectType.GetElementType() : null;

            existingValue ??= Activator.CreateInstance(objectEnumerableElementType != null ? typeof(List<>).MakeGenericType(objectEnumerableElementType) : objectType);
            // Activator.CreateInstance returns null for Nullable<T>, and in that case nothing is
            // read.
            if (existingValue == null)
            {
                return null;
            }

            JToken token = JToken.Load(reader);
            if (Transform(token) is not JToken updatedToken)
            {
                return null;
            }

            // An array that is empty after transformation leaves the target as it was created or
            // passed in.
            if (updatedToken is JArray transformedArray && transformedArray.Count == 0)
            {
                return existingValue;
            }

            using JsonReader jsonReader = updatedToken.CreateReader();
            serializer.Populate(jsonReader, existingValue);
            // For int[] and the input [1,2], the List<int> ends up holding 1 and 2 and is copied
            // into a two-element int[].
            if (existingValue is IList list && objectEnumerableElementType != null)
            {
                Array enumerableArray = Array.CreateInstance(objectEnumerableElementType, list.Count);
                list.CopyTo(enumerableArray, 0);
                return enumerableArray;
            }

            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, object objectToSerialize, JsonSerializer serializer)
        {
            // Strings are IEnumerable, so the simple-type check must run before the collection
            // branches. Dictionaries are likewise checked before plain enumerables.
            if (objectToSerialize is null || IsSimple(objectToSerialize.GetType()))
            {
                serializer.Serialize(writer, objectToSerialize);
                return;
            }

            if (objectToSerialize is IDictionary dictionary)
            {
                WriteDictionary(writer, serializer, dictionary);
                return;
            }

            if (objectToSerialize is IEnumerable enumerable)
            {
                writer.WriteStartArray();
                foreach (object element in enumerable)
                {
                    WriteJson(writer, element, serializer);
                }
                writer.WriteEndArray();
                return;
            }

            // A type with its own converter attribute goes back to the serializer, so that
            // converter is used instead of the pair format.
            if (objectToSerialize.GetType().GetCustomAttributes(typeof(JsonConverterAttribute), true).Length > 0)
            {
                serializer.Serialize(writer, objectToSerialize);
                return;
            }

            // With the default names, an object with A = 1 and B = "x" is written as
            // [{"k":"A","v":1},{"k":"B","v":"x"}], in the order PropertyExtractor yields the
            // properties.
            WriteProperties(writer, serializer, PropertyExtractor.GetProperties(objectToSerialize.GetType()).Select(prop => KeyValuePair.Create(prop.Name, prop.GetValue(objectToSerialize))));
        }

        /// <summary>
        /// Returns null for JSON null, and callers use that to drop the value. Pair arrays become
        /// objects. Any other array keeps its shape while its elements are transformed one by one,
        /// with null elements dropped. Example: [{"k":"a","v":1},{"k":"b","v":[{"k":"c","v":2}]}]
        /// becomes {"a":1,"b":{"c":2}}.
        /// </summary>
        private JToken? Transform(JToken token)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            if (ObjectOrArray(token) is JObject @object)
            {
                return @object;
            }

            if (token is JArray array)
            {
                JArray transformedArray = new();

                foreach (JToken element in array)
                {
                    if (Transform(element) is JToken transformedElement)
                    {
                        transformedArray.Add(transformedElement);
                    }
                }

                return transformedArray;
            }

            return token;
        }

        /// <summary>
        /// Checks if the given token is a JSON array of key/value objects. If yes, transforms it into a JSON object with the values as properties.
        /// If the array's objects don't follow the key/value pattern, returns an array with only its object elements.
        /// Otherwise, returns the token as is.
        /// </summary>
        private JToken ObjectOrArray(JToken token)
        {
            if (token is JArray array)
            {
                JObject? keyValuesArray = null;
                JArray? setArray = null;
                for (int i = 0; i < array.Count; i++)
                {
                    // Element objects are not rewritten here. An element that is itself an array
                    // may come back as a JObject, and it then counts as an object element.
                    JToken element = ObjectOrArray(array[i]);
                    if (element is JObject @object)
                    {
                        setArray ??= new JArray();
                        setArray.Add(element);
                        // Only objects whose key property holds a string become properties. Other
                        // elements add none, and a missing value property gives a null value.
                        if (@object[KeyName] is JValue keyHolder && keyHolder.Value is string key)
                        {
                            keyValuesArray ??= new JObject();
                            // JObject.Add throws ArgumentException when two pairs share a key.
                            keyValuesArray.Add(new JProperty(key, ObjectOrArray(@object[ValueName])));
                        }
                    }
                }

                // If any element is a keyed pair, the result is an object. Objects without keys
                // give an array of just those objects. An array with no object elements is
                // returned unchanged.
                return keyValuesArray ?? /* JArray */ setArray ?? token;
            }
            else
            {
                return token;
            }
        }

        private void WriteDictionary(JsonWriter writer, JsonSerializer serializer, IDictionary dictionary)
        {
            // Entries whose key is not a string are skipped.
            WriteProperties(writer, serializer, RequireStringKeys(dictionary));

            [SuppressMessage("Design", "MA0051: Method is too long", Justification = "Requires lambdas")]
            static IEnumerable<KeyValuePair<string, object?>> RequireStringKeys(IDictionary dictionary)
            {
                foreach (object key in dictionary.Keys)
                {
                    if (key is string stringKey)
                    {
                        yield return KeyValuePair.Create(stringKey, dictionary[key]);
                    }
                }
            }
        }

        private void WriteProperties(JsonWriter writer, JsonSerializer serializer, IEnumerable<KeyValuePair<string, object?>> properties)
        {
            writer.WriteStartArray();
            foreach (KeyValuePair<string, object?> property in properties)
            {
                // Null values are omitted unless the serializer is set to include nulls. An
                // included null is written as a JSON null.
                if (property.Value == null && serializer.NullValueHandling != NullValueHandling.Include)
                {
                    continue;
                }

                writer.WriteStartObject();
                writer.WritePropertyName(KeyName);
                writer.WriteValue(property.Key);
                writer.WritePropertyName(ValueName);
                // Simple values go straight to the writer, bypassing the serializer's settings and
                // converters. Anything else recurses through WriteJson.
                if (IsSimple(property.Value?.GetType()))
                {
                    writer.WriteValue(property.Value);
                }
                else
                {
                    WriteJson(writer, property.Value, serializer);
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// A null type counts as simple, so null values are written directly. Nullable&lt;T&gt; is
        /// judged by T. Types such as DateTimeOffset or Guid are not simple.
        /// </summary>
        private static bool IsSimple(Type? type)
        {
            if (type == null)
            {
                return true;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return IsSimple(type.GetGenericArguments()[0]);
            }

            return type.IsPrimitive || type.IsEnum || type.Equals(typeof(string)) || type.Equals(typeof(decimal)) || type.Equals(typeof(DateTime));
        }
    }
}
