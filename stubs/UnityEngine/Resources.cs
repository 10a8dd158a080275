// Stand-in for Unity's Resources, TextAsset and ResourceRequest: text assets are read from Resources/<path>.json or .txt beside the program; other assets (art) are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static void Clear() => loaded.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // Done on the next frame.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object =>
            new ResourceRequest { asset = Load<T>(path), readyAfterFrame = EngineHost.frameCount };

        /// <summary>
        /// This does nothing, and the asset stays cached in loaded, while Unity frees the asset's
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };

        static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (loaded.TryGetValue(key, out var asset) && asset) return asset;
            asset = Create(path, type);
            if (asset) loaded[key] = asset;
            return asset;
        }

        static Object Create(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string ext in new[] { ".json", ".txt" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = name };
                }
                return null;
            }
            // A GameObject load never gives null here, because a blank object is made for any
            // path, while Unity gives null for a path that holds no asset.
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var eGo = new GameObject(name, false) { blank = true };
                return type == typeof(GameObject) ? eGo : eGo.GetComponent(type);
            }
            var placeholder = (Object)EngineHost.Create(type);
            placeholder.name = name;
            return placeholder;
        }
    }
}
