// Stand-in for Unity's Application, Screen, Input, Time, Debug, SleepTimeout and WWW (no device, no network; game time only).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // GAME_DATA_DIR, else player-data in the working directory.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "player-data" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// A fixed identifier; Unity reports the app's own bundle identifier.
        /// </summary>
        public static string identifier => "com.example.game";
        public static bool isPlaying => true;
        /// <summary>
        /// Always a local-network connection, while Unity reports the device's actual network
        /// state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // English unless GAME_SYSTEM_LANGUAGE names a SystemLanguage.
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("GAME_SYSTEM_LANGUAGE"), true, out SystemLanguage l) && Enum.IsDefined(l)
                ? l : SystemLanguage.English;

        /// <summary>
        /// Only writes the URL to standard error; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.Error.WriteLine("OpenURL: " + url);

        public static void Quit() => EngineHost.RequestQuit();
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 720 by 1280 portrait screen, which Camera uses for its projection; Unity reports
        /// the real resolution.
        /// </summary>
        public static int width => 720;
        public static int height => 1280;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // Fed by EngineHost.PressKey and EngineHost.Pointer; the state holds for one frame.
    public static class Input
    {
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        internal static bool down, wasDown, nextDown;
        internal static Vector3 position, nextPosition;

        internal static void BeginFrame()
        {
            (keys, nextKeys) = (nextKeys, keys);
            nextKeys.Clear();
            wasDown = down; down = nextDown;
            position = nextPosition;
        }

        internal static void Clear()
        {
            keys.Clear(); nextKeys.Clear();
            down = wasDown = nextDown = false;
            position = nextPosition = Vector3.zero;
        }

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && down && !wasDown;
        public static bool GetMouseButton(int button) => button == 0 && down;
        public static Vector3 mousePosition => position;
        public static int touchCount => down || wasDown ? 1 : 0;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || touchCount == 0) throw new ArgumentException("Index out of bounds.");
            return new Touch { position = position, phase = !down ? TouchPhase.Ended : !wasDown ? TouchPhase.Began : TouchPhase.Stationary };
        }
    }

    // Game time only: each frame lasts EngineHost.FrameTime of real time, scaled by timeScale; nothing sleeps.
    public static class Time
    {
        public static float deltaTime => EngineHost.deltaTime;
        public static float unscaledDeltaTime => EngineHost.FrameTime;
        public static float timeScale { get => EngineHost.timeScale; set => EngineHost.timeScale = Math.Max(0f, value); }
        public static float realtimeSinceStartup => (float)EngineHost.realNow;
        public static float timeSinceLevelLoad => (float)(EngineHost.now - EngineHost.levelStart);
    }

    // Everything goes to standard error, so standard output stays the player's.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    // There is no network: a request completes on the next frame.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly int frame = EngineHost.frameCount;
        public WWW(string url) { this.url = url; }
        public string url { get; }
        public bool isDone => EngineHost.frameCount > frame;
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }
}
