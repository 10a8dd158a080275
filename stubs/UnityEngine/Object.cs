// Stand-in for UnityEngine.Object: Unity's fake null (a destroyed object equals null), Destroy at the end of the frame, Instantiate as a deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool eDestroyed;
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? "";
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.eDestroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => ReferenceEquals(this, other) || other == null && eDestroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj) => EngineHost.Destroy(obj);

        // Keeps the object's root (and so the object) when a scene is loaded.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keep = true;
        }

        // The active objects and components of that type (a component's object must be active; enabled or not).
        public static Object[] FindObjectsOfType(Type type) => EngineHost.FindObjects(type).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, t => { t.position = position; t.rotation = rotation; });

        // A GameObject (or a component's GameObject) is copied with its children and components; references inside
        // the copy point to the copy. Awake runs once the whole copy is made.
        static Object Clone(Object original, Action<Transform> place)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<Component>();
            EngineHost.holdAwake++;
            try
            {
                GameObject root = CopyTree(source, null, map, made);
                root.name = source.name + "(Clone)";
                foreach (var c in made) CopyFields(c, (Component)map[c], map);
                place?.Invoke(root.transform);
                foreach (var c in made) EngineHost.Register((Component)map[c]);
                return (Object)map[original];
            }
            finally { EngineHost.ReleaseAwake(); }
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> made)
        {
            var go = new GameObject(source.name, true) { blank = source.blank, layer = source.layer, active = source.active };
            Transform from = source.transform, to = go.transform;
            map[source] = go; map[from] = to;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            if (parent != null) { to.parentT = parent; parent.children.Add(to); }
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)EngineHost.Create(c.GetType());
                copy.eGo = go; go.components.Add(copy);
                map[c] = copy; made.Add(c);
            }
            foreach (var child in from.children.ToArray()) CopyTree(child.gameObject, to, map, made);
            return go;
        }

        // Stand-in components keep all their fields; the game's own keep what Unity serializes.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (stub || EngineHost.UnitySerialized(f) && Serializable(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
            if (from is Behaviour b) ((Behaviour)to).eEnabled = b.eEnabled;
        }

        static bool Serializable(Type t)
        {
            // Nested collections such as List<List<int>> or an array of lists pass this check by
            // recursion and are copied here, while Unity does not serialize a collection nested
            // directly in another.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Assembly == typeof(Object).Assembly && !typeof(Delegate).IsAssignableFrom(t) || Plain(t);
        }

        // A [Serializable] class or struct of the game's (or a stand-in's): copied by value, as Unity does.
        static bool Plain(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum
            && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t);

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null list, array or [Serializable] class field stays null in the copy here, while
            // Unity's serializer gives it an empty collection or a new instance.
            if (value == null || value is string || value is Delegate) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            // A struct is returned as it is, so any list or class held in a struct field is shared
            // with the original rather than deep-copied as Unity would copy it.
            if (t.IsValueType) return value;
            // The map keeps shared references shared and allows cycles among plain classes, while
            // Unity serializes each reference to a plain class as its own separate copy.
            if (map.TryGetValue(value, out var seen)) return seen;
            if (value is Array a && a.Rank == 1)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[value] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (var item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (!Plain(t)) return value;
            var plain = RuntimeHelpers.GetUninitializedObject(t);
            map[value] = plain;
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(plain, CopyValue(f.GetValue(value), map));
            return plain;
        }
    }

    // Stand-in for Unity's ScriptableObject: a plain asset object.
    public class ScriptableObject : Object { }
}
