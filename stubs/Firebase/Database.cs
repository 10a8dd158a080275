// Stand-in for Firebase Realtime Database: one JSON tree kept in FirebaseDatabase.json in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference GetReference(string path) => new DatabaseReference(Query.Split(path));

        static string FilePath => Path.Combine(Application.persistentDataPath, "FirebaseDatabase.json");

        // The file is read on every call, so a test may write it beforehand.
        internal static JObject Load()
        {
            if (!File.Exists(FilePath))
                return new JObject();
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(FilePath))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        internal static void Save(JObject root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, root.ToString());
        }
    }

    public class Query
    {
        internal readonly string[] path;

        internal Query(string[] path) => this.path = path;

        internal static string[] Split(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static JToken Find(JToken node, IEnumerable<string> path)
        {
            foreach (var key in path)
                node = node is JObject o ? o[key] : null;
            return node;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            JToken node = Find(FirebaseDatabase.Load(), path);
            Debug.Log("Firebase Database: read /" + string.Join("/", path));
            return FrameTaskScheduler.Done(new DataSnapshot(node));
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path) { }

        public DatabaseReference Child(string pathString) => new DatabaseReference(path.Concat(Split(pathString)).ToArray());

        public Task SetValueAsync(object value)
        {
            var root = FirebaseDatabase.Load();
            Set(root, path, value);
            FirebaseDatabase.Save(root);
            return FrameTaskScheduler.Done(true);
        }

        /// <summary>
        /// Sets each child path of the update. The game makes a serial number single-use only by this write,
        /// relying on the server to refuse it a second time; so an update only adds: if a child already
        /// holds a value, nothing is written and the task faults (permission denied).
        /// </summary>
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            var root = FirebaseDatabase.Load();
            foreach (var pair in update)
                if (Find(root, path.Concat(Split(pair.Key))) != null)
                {
                    Debug.Log("Firebase Database: permission denied, /" + string.Join("/", path) + "/" + pair.Key + " is already set");
                    return FrameTaskScheduler.Done(false, new InvalidOperationException("Permission denied"));
                }
            foreach (var pair in update)
                Set(root, path.Concat(Split(pair.Key)).ToArray(), pair.Value);
            FirebaseDatabase.Save(root);
            return FrameTaskScheduler.Done(true);
        }

        static void Set(JObject root, string[] path, object value)
        {
            Debug.Log("Firebase Database: write /" + string.Join("/", path));
            JObject parent = root;
            for (int i = 0; i < path.Length - 1; i++)
            {
                var next = parent[path[i]] as JObject;
                if (next == null)
                    parent[path[i]] = next = new JObject();
                parent = next;
            }
            // A null value is stored as JSON null here, while Firebase deletes the node when null
            // is set.
            parent[path[path.Length - 1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }

    public class DataSnapshot
    {
        readonly JToken node;

        internal DataSnapshot(JToken node) => this.node = node;

        /// <summary>As Firebase gives it: long, double, string, bool, Dictionary&lt;string, object&gt;, List&lt;object&gt; or null.</summary>
        public object Value => ToValue(node);

        public string GetRawJsonValue() => node == null ? null : node.ToString(Formatting.None);

        static object ToValue(JToken t)
        {
            if (t == null)
                return null;
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));
                case JTokenType.Array: return t.Select(ToValue).ToList();
                case JTokenType.Integer: return (long)t;
                case JTokenType.Float: return (double)t;
                case JTokenType.String: return (string)t;
                case JTokenType.Boolean: return (bool)t;
                default: return null;
            }
        }
    }
}
