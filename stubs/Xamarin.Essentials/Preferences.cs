// Stands in for Xamarin.Essentials.Preferences: values kept as text in preferences.json in
// FileSystem.AppDataDirectory, written on each change so a restart keeps them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps every value as text in one dictionary, which is loaded from preferences.json on first
    /// use and rewritten whole through a temporary file on each Set and on each Remove that finds
    /// its key, where Xamarin.Essentials uses the platform's own settings store.
    /// </summary>
    public static class Preferences
    {
        private static readonly object sync = new object();
        private static Dictionary<string, string> values;

        private static string FileName => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FileName)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (sync) return Values.ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (sync) return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (sync) return Values.TryGetValue(key, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// As on the device, a null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (sync)
            {
                if (value == null) Values.Remove(key);
                else Values[key] = value;
                Save();
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Remove(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key)) Save();
            }
        }

        private static void Save()
        {
            var temporary = FileName + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(values));
            File.Move(temporary, FileName, overwrite: true);
        }
    }
}
