// Stand-in for Unity's GameObject, Transform, Component, Behaviour and MonoBehaviour: a hierarchy of objects with components; EngineHost runs their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inWorld;     // false for an asset (a placeholder prefab): never awake, never found
        internal bool blank;       // stands for an object a scene would hold: GetComponent adds what is asked for
        internal bool keep;        // DontDestroyOnLoad
        internal bool active = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inWorld)
        {
            this.name = name;
            this.inWorld = inWorld;
            transform = new Transform { eGo = this };
            components.Add(transform);
            if (inWorld) EngineHost.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentT == null || transform.parentT.eGo.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this);
        }

        // Finds an active object by name or by path ("A/B/C"; "/A/B" from a root). A scene would hold it, so where
        // there is no object of that name at all, a blank active one is made.
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            bool exists = false;
            foreach (var go in EngineHost.objects)
            {
                if (go.eDestroyed || !Matches(go.transform, parts, name.StartsWith("/"))) continue;
                if (go.activeInHierarchy) return go;
                exists = true;
            }
            if (exists) return null;
            // When no object of that name exists anywhere, this stub makes a new blank object and
            // returns it, where Unity's GameObject.Find returns null.
            if (parts.Length == 1) return new GameObject(parts[0]) { blank = true };
            GameObject parent = Find((name.StartsWith("/") ? "/" : "") + string.Join("/", parts, 0, parts.Length - 1));
            return parent == null ? null : parent.transform.Find(parts[parts.Length - 1]).gameObject;
        }

        static bool Matches(Transform t, string[] parts, bool fromRoot)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parentT)
                if (t == null || t.eGo.name != parts[i]) return false;
            return !fromRoot || t == null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Cannot add component of type " + componentType.Name);
                return null;
            }
            var c = (Component)EngineHost.Create(componentType);
            c.eGo = this;
            components.Add(c);
            EngineHost.Fill(c);
            EngineHost.Register(c);
            return c;
        }

        Component Own(Type type) => components.Find(type.IsInstanceOfType);

        // On a blank object the component the scene would hold is added.
        Component OwnOrBlank(Type type) =>
            Own(type) ?? (blank && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) ? AddComponent(type) : null);

        /// <summary>
        /// Unity's GetComponent never adds a component and gives null when none is found; here a
        /// blank object gets a missing component added and returned.
        /// </summary>
        public Component GetComponent(Type type) => OwnOrBlank(type);
        public T GetComponent<T>() => (T)(object)OwnOrBlank(typeof(T));

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : (T)(object)(blank ? OwnOrBlank(typeof(T)) : null);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false, true);
            return found.ToArray();
        }

        // Depth first, this object first. The single form wants an active object; the plural form always searches the
        // object it starts at and skips the objects switched off below it (the game refreshes the labels of its hidden
        // forms, and reads the parts of its inactive copies, through it).
        bool Collect<T>(List<T> found, bool includeInactive, bool firstOnly, bool start = false)
        {
            if (!includeInactive && !start && !(firstOnly ? activeInHierarchy : activeSelf)) return false;
            foreach (var c in components)
                if (c is T t) { found.Add(t); if (firstOnly) return true; }
            foreach (var child in transform.children.ToArray())
                if (child.eGo.Collect(found, includeInactive, firstOnly) && firstOnly) return true;
            return false;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // Calls the method on every MonoBehaviour of this object (enabled or not); an inactive object gets nothing.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour m && !m.eDestroyed) received |= EngineHost.Call(m, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject eGo;

        public GameObject gameObject => eGo;
        public Transform transform => eGo.transform;
        internal override string GetName() => eGo.name;
        internal override void SetName(string value) => eGo.name = value;

        public T GetComponent<T>() => eGo.GetComponent<T>();
        public T GetComponentInChildren<T>() => eGo.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => eGo.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 scale = Vector3.one;
        Quaternion rot = Quaternion.identity;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get => rot; set => rot = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 localEulerAngles { get => rot.eulerAngles; set => rot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? rot : parentT.rotation * rot;
            set => rot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);

        public Matrix4x4 localToWorldMatrix =>
            parentT == null ? Matrix4x4.TRS(localPosition, rot, scale) : parentT.localToWorldMatrix * Matrix4x4.TRS(localPosition, rot, scale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = rot * Vector3.Scale(scale, p) + localPosition;
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(rot) * (p - localPosition);
            return new Vector3(Div(v.x, scale.x), Div(v.y, scale.y), Div(v.z, scale.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return children[index];
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT)
                if (t == this) { Debug.LogError("Cannot make an object a child of itself."); return; }
            Vector3 pos = position, size = lossyScale;
            Quaternion r = rotation;
            bool was = eGo.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = r;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                scale = new Vector3(Div(size.x, ps.x), Div(size.y, ps.y), Div(size.z, ps.z));
            }
            if (was != eGo.activeInHierarchy) EngineHost.ActiveChanged(eGo);
        }

        // Finds a child by name or path ("a/b"), active or not. A scene would hold it, so a missing one is made blank.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = t.children.Find(c => c.eGo.name == part);
                if (next == null)
                {
                    // Unity's Transform.Find returns null for a child that is not there; this stub
                    // makes the missing object, marks it blank and parents it under the current
                    // transform.
                    var made = new GameObject(part, t.eGo.inWorld) { blank = true };
                    next = made.transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }
    }

    public class Behaviour : Component
    {
        internal bool eEnabled = true;

        public bool enabled
        {
            get => eEnabled;
            set
            {
                if (eEnabled == value) return;
                eEnabled = value;
                if (this is MonoBehaviour m) EngineHost.EnabledChanged(m);
            }
        }

        public bool isActiveAndEnabled => eEnabled && eGo.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool eAwoken, eStarted, eAwakePending;
        internal Action eUpdate, eLateUpdate, eFixedUpdate;
        internal readonly List<Coroutine> eRoutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) =>
            EngineHost.StartCoroutine(this, EngineHost.FindMethod(GetType(), methodName, 0)?.Invoke(this, null) as IEnumerator, methodName);

        public void StopCoroutine(string methodName)
        {
            foreach (var c in eRoutines.ToArray())
                if (c.method == methodName) EngineHost.Finish(c);
        }

        public void Invoke(string methodName, float time) => EngineHost.Invoke(this, methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineHost.CancelInvoke(this);
    }
}
