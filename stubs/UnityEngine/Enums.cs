// Stand-in for UnityEngine's enums and the Touch struct (values as in Unity).
namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public enum TouchPhase { Began, Stationary = 2, Ended }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum TextureFormat { RGB24 = 3 }
}
