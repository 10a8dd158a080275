// Stand-in for Unity's SceneManager, Scene and AsyncOperation: a scene is built by the builder the player registered (EngineHost.RegisterScene).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal int readyAfterFrame = -1;     // done once this frame has passed (ResourceRequest)
        internal string sceneName;

        public bool isDone => done || readyAfterFrame >= 0 && EngineHost.frameCount > readyAfterFrame;
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    // Loads take effect at the start of the next frame, as in Unity; build indices follow the order of registration.
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(EngineHost.activeScene);

        public static void LoadScene(string sceneName) => EngineHost.QueueLoad(sceneName);

        public static void LoadScene(int sceneBuildIndex) => EngineHost.QueueLoad(EngineHost.SceneName(sceneBuildIndex));

        public static AsyncOperation LoadSceneAsync(string sceneName) => EngineHost.QueueLoad(sceneName);
    }
}
