// Stand-in for the Unity player loop: frames of game time, component lifecycle messages, coroutines, Invoke, Destroy and scene loading. The player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static List<Action> posts = new List<Action>();
        static readonly object postLock = new object();
        static bool quitPending, quitDone, endOfFrame;
        static int fillDepth;

        internal static double now, realNow, levelStart;     // game time (scaled), real time
        internal static float deltaTime, timeScale = 1f;
        internal static int frameCount;
        internal static int holdAwake;       // > 0 while a scene is built or a copy is made: Awake waits until it is done
        internal static string activeScene = "";

        class Invocation { public MonoBehaviour owner; public string method; public double at; public float repeat; public bool cancelled; }

        public static event Action<string> SceneLoaded;
        public static bool QuitRequested { get; private set; }

        // A fresh world: every object is dropped (without messages), and with it every pending call; time starts at 0.
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.eDestroyed = true;
                foreach (var c in go.components) c.eDestroyed = true;
            }
            objects.Clear(); behaviours.Clear(); starting.Clear(); pendingAwake.Clear(); pendingDestroy.Clear();
            coroutines.Clear(); invocations.Clear(); loads.Clear();
            lock (postLock) posts.Clear();
            quitPending = quitDone = QuitRequested = false;
            now = realNow = levelStart = 0; deltaTime = 0f; timeScale = 1f; frameCount = 0; holdAwake = 0; activeScene = "";
            Input.Clear();
            Resources.Clear();
            PlayerPrefs.Load();
            (Social.Active as SocialPlatforms.Local)?.SignOut();
        }

        public static void RegisterScene(string name, Action build)
        {
            // Build indexes follow the order of first registration; registering a name again
            // replaces its builder but keeps its index, which SceneName reads.
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        public static void Run(float seconds)
        {
            // Frames are counted by rounding up, less a small margin so float error adds no frame:
            // 1 s gives 60 steps and 0.5 s gives 30; a quit request stops the run after the frame
            // that made it.
            for (int n = (int)Math.Ceiling(seconds / FrameTime - 1e-4); n > 0 && !QuitRequested; n--) Step();
        }

        // The frame runs as a task on the frame scheduler, so the continuations the game attaches to service tasks
        // during a frame come back on the frame thread at the next frame.
        public static void Step() => Firebase.FrameTaskScheduler.RunFrame(Frame);

        static void Frame()
        {
            List<Action> run;
            // The list is swapped out under the lock, so actions posted from another thread, or by
            // a posted action itself, run at the start of the next frame.
            lock (postLock) { run = posts; posts = new List<Action>(); }
            foreach (var a in run) Safe(a);
            frameCount++;
            // Real time moves by one FrameTime per frame whatever the time scale, so
            // realtimeSinceStartup counts frames rather than wall-clock time, unlike Unity.
            realNow += FrameTime;
            // Every frame has the same delta, FrameTime times timeScale; in Unity it follows the
            // real length of the frame.
            deltaTime = FrameTime * timeScale;
            now += deltaTime;
            Input.BeginFrame();
            behaviours.RemoveAll(b => b.eDestroyed);
            ActivateScenes();
            RunStarts();
            // FixedUpdate runs exactly once per frame, before Update and with the same delta;
            // Unity runs it zero or more times per frame on its own fixed step.
            ForEach(b => b.eFixedUpdate);
            RunCoroutines(1);
            RunStarts();
            ForEach(b => b.eUpdate);
            RunInvocations();
            RunCoroutines(0);
            ForEach(b => b.eLateUpdate);
            DestroyPending();
            endOfFrame = true;
            RunCoroutines(2);
            endOfFrame = false;
            DestroyPending();
            if (quitPending) Quit();
        }

        public static void PressKey(KeyCode key) => Input.nextKeys.Add(key);

        // The touch (mouse button 0) from the next frame on: down or up at a screen position.
        public static void Pointer(Vector2 position, bool down)
        {
            Input.nextPosition = position;
            Input.nextDown = down;
        }

        public static void Post(Action action)
        {
            lock (postLock) posts.Add(action);
        }

        public static void Quit()
        {
            if (quitDone) return;
            quitDone = QuitRequested = true;
            var live = behaviours.FindAll(b => !b.eDestroyed && b.eAwoken && b.eGo.activeInHierarchy);
            foreach (var b in live) Call(b, "OnApplicationPause", true);
            foreach (var b in live) Call(b, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        // The app goes to the background (true), as when another app opens over it, or comes back (false).
        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.FindAll(b => !b.eDestroyed && b.eAwoken && b.eGo.activeInHierarchy)) Call(b, "OnApplicationPause", paused);
        }

        /// <summary>
        /// The flag is set at once, so Run stops after this frame, while the OnApplicationPause and
        /// OnApplicationQuit calls wait for the end of the frame.
        /// </summary>
        internal static void RequestQuit() => quitPending = QuitRequested = true;

        // ---- scenes ----

        internal static string SceneName(int buildIndex) => buildIndex >= 0 && buildIndex < sceneOrder.Count ? sceneOrder[buildIndex] : "#" + buildIndex;

        internal static AsyncOperation QueueLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation { sceneName = name };
            loads.Add(op);
            return op;
        }

        static void ActivateScenes()
        {
            while (loads.Count > 0)
            {
                var op = loads[0];
                if (!op.allowSceneActivation) return;
                loads.RemoveAt(0);
                foreach (var go in objects.ToArray())
                    if (!go.eDestroyed && go.transform.parentT == null && !go.keep) DestroyNow(go);
                objects.RemoveAll(o => o.eDestroyed);
                activeScene = op.sceneName;
                levelStart = now;
                holdAwake++;
                // Awake of every object the builder creates waits until the whole builder has run;
                // an exception in the builder is logged, yet the load still completes and
                // SceneLoaded is raised.
                try { scenes[op.sceneName](); }
                catch (Exception e) { Debug.LogException(e); }
                finally { ReleaseAwake(); }
                op.done = true;
                SceneLoaded?.Invoke(op.sceneName);
            }
        }

        // ---- objects and components ----

        internal static object Create(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        internal static bool UnitySerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // What a scene would supply: each empty serialized field of GameObject or stand-in component type gets a
        // blank child object named after the field (with that component).
        internal static void Fill(Component c)
        {
            // A Fill started while three are already running returns at once, leaving that
            // component's fields null.
            if (fillDepth > 2) return;
            fillDepth++;
            try
            {
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type ft = f.FieldType;
                        bool stubComponent = typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Component).Assembly && !ft.IsAbstract;
                        if (!UnitySerialized(f) || f.GetValue(c) != null || ft != typeof(GameObject) && !stubComponent) continue;
                        GameObject child = c.transform.Find(f.Name).gameObject;
                        f.SetValue(c, ft == typeof(GameObject) ? child : child.GetComponent(ft) ?? child.AddComponent(ft));
                    }
            }
            finally { fillDepth--; }
        }

        internal static void Register(Component c)
        {
            if (!(c is MonoBehaviour m) || !m.eGo.inWorld) return;
            m.eUpdate = Bind(m, "Update");
            m.eLateUpdate = Bind(m, "LateUpdate");
            m.eFixedUpdate = Bind(m, "FixedUpdate");
            behaviours.Add(m);
            Awake(m);
        }

        static Action Bind(MonoBehaviour m, string name)
        {
            var mi = FindMethod(m.GetType(), name, 0);
            if (mi == null) return null;
            if (mi.ReturnType == typeof(void)) return (Action)mi.CreateDelegate(typeof(Action), m);
            return () => Invoke(mi, m, null);
        }

        static void Awake(MonoBehaviour m)
        {
            if (m.eAwoken || m.eDestroyed || !m.eGo.inWorld || !m.eGo.activeInHierarchy) return;
            if (holdAwake > 0)
            {
                if (!m.eAwakePending) { m.eAwakePending = true; pendingAwake.Add(m); }
                return;
            }
            m.eAwoken = true;
            Call(m, "Awake", null);
            if (m.eEnabled && !m.eDestroyed && m.eGo.activeInHierarchy) Call(m, "OnEnable", null);
            starting.Add(m);
        }

        internal static void ReleaseAwake()
        {
            if (--holdAwake > 0) return;
            var list = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (var m in list) { m.eAwakePending = false; Awake(m); }
        }

        // An object became active or inactive in the hierarchy: Awake/OnEnable or OnDisable on what changed with it.
        internal static void ActiveChanged(GameObject go)
        {
            if (!go.inWorld) return;
            bool on = go.activeInHierarchy;
            var list = new List<MonoBehaviour>();
            Behaviours(go, list);
            foreach (var m in list)
            {
                if (m.eDestroyed) continue;
                if (on && !m.eAwoken) Awake(m);
                else if (on && m.eEnabled && m.eGo.activeInHierarchy) Call(m, "OnEnable", null);
                else if (!on)
                {
                    StopCoroutines(m);
                    if (m.eAwoken && m.eEnabled) Call(m, "OnDisable", null);
                }
            }
        }

        // The behaviours of go and of the children whose state follows go's.
        static void Behaviours(GameObject go, List<MonoBehaviour> list)
        {
            foreach (var c in go.components) if (c is MonoBehaviour m) list.Add(m);
            foreach (var t in go.transform.children) if (t.eGo.active) Behaviours(t.eGo, list);
        }

        internal static void EnabledChanged(MonoBehaviour m)
        {
            if (m.eAwoken && m.eGo.activeInHierarchy) Call(m, m.eEnabled ? "OnEnable" : "OnDisable", null);
        }

        internal static List<Object> FindObjects(Type type)
        {
            var found = new List<Object>();
            foreach (var go in objects)
            {
                if (go.eDestroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // ---- destruction ----

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            pendingDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            if (pendingDestroy.Count == 0) return;
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            objects.RemoveAll(o => o.eDestroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                var list = new List<MonoBehaviour>();
                Behaviours(go, list);
                foreach (var m in list) TearDown(m, wasActive && m.eGo.activeInHierarchy);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                if (c is MonoBehaviour m) TearDown(m, m.eGo.activeInHierarchy);
                c.eGo.components.Remove(c);
                c.eDestroyed = true;
            }
            else obj.eDestroyed = true;
        }

        // Children that are inactive themselves never had their behaviours in the list above, so they are torn down here.
        static void MarkDestroyed(GameObject go)
        {
            go.eDestroyed = true;
            foreach (var c in go.components)
            {
                if (c is MonoBehaviour m && !m.eDestroyed && m.eAwoken) { StopCoroutines(m); Call(m, "OnDestroy", null); }
                c.eDestroyed = true;
            }
            foreach (var t in go.transform.children.ToArray()) MarkDestroyed(t.eGo);
        }

        static void TearDown(MonoBehaviour m, bool active)
        {
            if (m.eDestroyed) return;
            StopCoroutines(m);
            if (m.eAwoken && active && m.eEnabled) Call(m, "OnDisable", null);
            if (m.eAwoken) Call(m, "OnDestroy", null);
            m.eDestroyed = true;
        }

        // ---- frame phases ----

        static void RunStarts()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (var m in starting.ToArray())
                {
                    if (m.eStarted || m.eDestroyed || !m.eEnabled || !m.eGo.activeInHierarchy) continue;
                    m.eStarted = again = true;
                    Call(m, "Start", null);
                }
                starting.RemoveAll(m => m.eStarted || m.eDestroyed);
            }
        }

        static void ForEach(Func<MonoBehaviour, Action> message)
        {
            foreach (var m in behaviours.ToArray())
            {
                Action a = message(m);
                if (a != null && m.eStarted && !m.eDestroyed && m.eEnabled && m.eGo.activeInHierarchy) Safe(a);
            }
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- messages by name ----

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out var found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == parameters) { found = mi; break; }
            return methods[key] = found;
        }

        // Calls the named method (with the argument if it takes one); a returned IEnumerator runs as a coroutine.
        // An exception is logged, as Unity does. False when there is no such method.
        internal static bool Call(MonoBehaviour m, string name, object arg)
        {
            MethodInfo mi = arg == null ? null : FindMethod(m.GetType(), name, 1);
            if (mi != null && !mi.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) mi = null;
            object[] args = mi != null ? new[] { arg } : null;
            mi ??= FindMethod(m.GetType(), name, 0);
            if (mi == null) return false;
            if (Invoke(mi, m, args) is IEnumerator routine) StartCoroutine(m, routine, null);
            return true;
        }

        static object Invoke(MethodInfo mi, object target, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour m, string method, float time, float repeat) =>
            invocations.Add(new Invocation { owner = m, method = method, at = now + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour m)
        {
            foreach (var i in invocations) if (i.owner == m) i.cancelled = true;
        }

        static void RunInvocations()
        {
            foreach (var i in invocations.ToArray())
            {
                if (i.cancelled || i.at > now + 1e-6) continue;
                if (i.owner.eDestroyed) { i.cancelled = true; continue; }
                if (i.repeat > 0f) i.at += i.repeat; else i.cancelled = true;
                if (!Call(i.owner, i.method, null))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
            invocations.RemoveAll(i => i.cancelled);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("Coroutine '" + method + "' couldn't be eStarted: no such coroutine."); return null; }
            if (!m.eGo.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be eStarted because the game object '" + m.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = m, routine = routine, method = method };
            m.eRoutines.Add(c);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            object yielded;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
                yielded = c.routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            if (c.done) return;
            c.phase = yielded is WaitForFixedUpdate ? 1 : yielded is WaitForEndOfFrame ? 2 : 0;
            c.frame = c.phase == 2 && !endOfFrame ? frameCount : frameCount + 1;
            c.until = yielded is WaitForSeconds w ? now + w.seconds - 1e-6 : 0;
            c.waitFor = yielded is Coroutine || yielded is AsyncOperation || yielded is CustomYieldInstruction ? yielded : null;
        }

        static bool Waiting(object waitFor) =>
            waitFor is Coroutine c ? !c.done : waitFor is AsyncOperation a ? !a.isDone : waitFor is CustomYieldInstruction y && y.keepWaiting;

        static void RunCoroutines(int phase)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.phase == phase && frameCount >= c.frame && now >= c.until && !Waiting(c.waitFor)) Advance(c);
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.eRoutines.Remove(c);
        }

        static void StopCoroutines(MonoBehaviour m)
        {
            foreach (var c in m.eRoutines.ToArray()) Finish(c);
        }
    }
}
