// Stand-in for Unity's PlayerPrefs (UnityEngine): kept in the JSON file prefs.json under
// Application.persistentDataPath (a flat object: key -> integer or string), written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, object> values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(FilePath)))
                        values[p.Key] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.ToString();
                }
                return values;
            }
        }

        /// <summary>Forgets what was read, so the next call reads the file again (for a new boot).</summary>
        internal static void Reload()
        {
            lock (gate) values = null;
        }

        private static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        private static void Set(string key, object value)
        {
            lock (gate)
            {
                Values[key] = value;
                // Every change is written to the file at once here; Unity keeps changes in memory
                // until PlayerPrefs.Save is called or the application quits.
                Save();
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (gate) return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (gate) return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (gate) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key)) Save();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
                Save();
            }
        }
    }
}
