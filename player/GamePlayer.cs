// The host's part of the Unity player: a fresh world with the scene builders, then commands (touches, waits,
// inspector calls, the back key, a look at the screen, leaving the app and coming back, quit) carried out on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GamePlayer
{
    static readonly StringBuilder output = new StringBuilder();
    static bool quitShown;

    // Every component type of the game and the stand-ins, by name and by full name (Tutorial.TutorialManager).
    public static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

    static GamePlayer()
    {
        foreach (var t in typeof(MainManager).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()))
        {
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
            Types[t.FullName.Replace('+', '.')] = t;
            if (!t.IsNested || !Types.ContainsKey(t.Name)) Types[t.Name] = t;
        }
        EngineHost.SceneLoaded += name => output.AppendLine("scene: " + name);
    }

    /// <summary>A fresh world: registers the scenes, loads MainLogo and runs its first frame.</summary>
    public static string Boot()
    {
        EngineHost.Reset();
        quitShown = false;
        Scenes.Register();
        SceneManager.LoadScene("MainLogo");
        EngineHost.Step();
        return Flush();
    }

    /// <summary>Carries out one command line and returns what it printed.</summary>
    public static string Execute(string commandLine)
    {
        var args = Split(commandLine);
        if (args.Count == 0 || args[0].StartsWith("#")) return "";
        string rest = string.Join(" ", args.Skip(1));
        try
        {
            // As on the device, the game's code runs on the frame thread: service continuations come back at the next frame.
            Firebase.FrameTaskScheduler.RunFrame(() =>
            {
            switch (args[0])
            {
                case "wait": EngineHost.Run(Num(args[1])); break;
                case "click": Touch(rest, true, true); break;
                case "press": Touch(rest, true, false); break;
                case "release": Touch(rest, false, true); break;
                case "drag":
                    GameObject go = Touchable(string.Join(" ", args.Skip(1).Take(args.Count - 3)));
                    go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                    // As a finger sends it: one step a frame, the move spread over 10 frames.
                    for (int i = 0; i < 10; i++, EngineHost.Step())
                        go.SendMessage("OnDrag", new Vector2(Num(args[args.Count - 2]), Num(args[args.Count - 1])) * 0.1f, SendMessageOptions.DontRequireReceiver);
                    go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                    break;
                case "call": Call(args[1], args[2], args.Skip(3).ToList()); break;
                case "contact": Contact(args.Skip(1).ToArray()); break;
                case "key":
                    if (rest != "escape") throw new ArgumentException("only the escape key");
                    EngineHost.PressKey(KeyCode.Escape);
                    EngineHost.Step();
                    break;
                case "screen": output.Append(Screen()); break;
                case "pause": EngineHost.Pause(true); break;
                case "resume": EngineHost.Pause(false); break;
                case "quit": EngineHost.Quit(); break;
                default: throw new ArgumentException("unknown command " + args[0]);
            }
            });
        }
        catch (Exception e)
        {
            e = e is TargetInvocationException ? e.InnerException : e;
            output.AppendLine("error: " + e.Message);
            Console.Error.WriteLine(e);
        }
        if (EngineHost.QuitRequested && !quitShown) output.AppendLine("quit");
        quitShown = EngineHost.QuitRequested;
        return Flush();
    }

    /// <summary>Each active label with text and sprite the game named: its path and its text or sprite (the stand-in for the screen).</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        foreach (var w in UnityEngine.Object.FindObjectsOfType<UIWidget>())
        {
            string shown = w is UILabel label ? label.text?.Replace("\n", "\\n") : w is UISprite sprite && !string.IsNullOrEmpty(sprite.spriteName) ? "sprite " + sprite.spriteName : null;
            if (!string.IsNullOrEmpty(shown)) sb.AppendLine(PathOf(w.transform) + ": " + shown);
        }
        return sb.ToString();
    }

    /// <summary>The active object at a path ("A/B/C" ends at C; "/A" starts at a root) that matches; null when there is none.</summary>
    public static GameObject Find(string path, Func<GameObject, bool> match = null)
    {
        string[] parts = path.Trim('/').Split('/');
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            var p = t;
            int i = parts.Length - 1;
            for (; i >= 0 && p != null && p.name == parts[i]; i--) p = p.parent;
            if (i < 0 && (!path.StartsWith("/") || p == null) && (match == null || match(t.gameObject))) return t.gameObject;
        }
        return null;
    }

    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    // A touch as NGUI's UICamera reports it: press, release and click messages to the touched object.
    static void Touch(string path, bool down, bool up)
    {
        GameObject go = Touchable(path);
        UICamera.lastWorldPosition = go.transform.position;
        Camera cam = UICamera.currentCamera ? UICamera.currentCamera : Camera.main;
        Vector3 screen = cam ? cam.WorldToScreenPoint(go.transform.position) : go.transform.position;
        if (down)
        {
            if (!up) EngineHost.Pointer(screen, true);
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        }
        if (up)
        {
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            EngineHost.Pointer(screen, false);
        }
    }

    static GameObject Target(string path) => Find(path) ?? throw new ArgumentException("no active object " + path);

    // What a touch can hit: an active object whose colliders (if any) are on.
    static GameObject Touchable(string path)
    {
        GameObject go = Target(path);
        if (go.GetComponents<Collider>().Any(c => !c.enabled)) throw new ArgumentException("collider off: " + path);
        return go;
    }

    // What the physics engine reports a contact with: an active object at the path whose 2D colliders (if any) are on.
    static GameObject Contact(string path) => Find(path, go => go.GetComponents<Collider2D>().All(c => c.enabled)) ?? throw new ArgumentException("no contact with " + path);

    // A contact between two objects as the physics engine reports it: each gets the enter message of a trigger and of a
    // collision with the other (a script answers the one its collider makes).
    static void Contact(string[] paths)
    {
        if (paths.Length != 2) throw new ArgumentException("contact PATH OTHERPATH (\"quotes\" keep spaces)");
        GameObject a = Contact(paths[0]), b = Contact(paths[1]);
        foreach (var (go, other) in new[] { (a, b), (b, a) })
        {
            go.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>(), SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = other }, SendMessageOptions.DontRequireReceiver);
        }
    }

    // What an inspector-wired button does: a public method of the component's own (not MonoBehaviour's, such as Invoke
    // or SendMessage) on the active component of that type, arguments converted.
    static void Call(string typeName, string method, List<string> args)
    {
        if (!Types.TryGetValue(typeName, out Type type)) throw new ArgumentException("no component type " + typeName);
        var mi = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == method && !m.DeclaringType.IsAssignableFrom(typeof(MonoBehaviour)) && !m.IsGenericMethodDefinition && m.GetParameters().Count(p => !p.IsOptional) <= args.Count && m.GetParameters().Length >= args.Count)
            ?? throw new ArgumentException("no public method " + typeName + "." + method + " with " + args.Count + " arguments");
        object target = UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault() ?? throw new ArgumentException("no active " + typeName);
        var ps = mi.GetParameters();
        object[] values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result = mi.Invoke(target, values);
        if (mi.ReturnType != typeof(void) && !(result is System.Collections.IEnumerator)) output.AppendLine("=> " + result);
    }

    static object Convert(string s, Type t)
    {
        if (t == typeof(GameObject)) return Target(s);
        if (typeof(Component).IsAssignableFrom(t)) return Target(s).GetComponents<Component>().FirstOrDefault(t.IsInstanceOfType);
        if (t.IsEnum) return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Words split on spaces; "double quotes" keep spaces.
    static List<string> Split(string line)
    {
        var words = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line.Trim() + " ")
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (c == ' ' && !quoted) { if (any) words.Add(sb.ToString()); sb.Clear(); any = false; }
            else { sb.Append(c); any = true; }
        }
        return words;
    }

    static string Flush()
    {
        string s = output.ToString();
        output.Clear();
        return s;
    }
}
