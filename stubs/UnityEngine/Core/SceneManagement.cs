// Stand-in for Unity: SceneManager; scenes are built in code by EngineHost.SceneBuilder.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The mode argument is ignored, so an Additive load is queued the same way as a Single
            // one, unlike Unity.
            EngineHost.QueueSceneLoad(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return EngineHost.QueueSceneLoad(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = EngineHost.ActiveSceneName };
        }
    }
}
