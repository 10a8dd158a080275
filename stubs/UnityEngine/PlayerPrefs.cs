// Stand-in for Unity's PlayerPrefs: a key-value store kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get { if (values == null) Load(); return values; }
        }

        // Re-reads the file (EngineHost.Reset).
        internal static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
            {
                if (p.Value.Type == JTokenType.Integer) values[p.Name] = p.Value.Value<int>();
                else if (p.Value.Type == JTokenType.Float) values[p.Name] = p.Value.Value<float>();
                else if (p.Value.Type == JTokenType.String) values[p.Name] = p.Value.Value<string>();
            }
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static bool HasKey(string key) => Values.ContainsKey(key);
    }
}
