// Stand-in for Unity's scene management (UnityEngine.SceneManagement): SceneManager, Scene and
// LoadSceneMode. A load happens at the start of the next frame (EngineLoop): it destroys every root not
// kept by DontDestroyOnLoad, builds the scene from the player's table, then raises sceneLoaded.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        private readonly string _name;
        internal readonly int handle;

        internal Scene(string name, int handle)
        {
            _name = name;
            this.handle = handle;
        }

        public string name { get { return _name; } }
        public GameObject[] GetRootGameObjects() { return EngineLoop.SceneRoots(this); }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return EngineLoop.activeScene; }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.QueueSceneLoad(sceneName, op);
            return op;
        }

        internal static void RaiseSceneLoaded(Scene scene)
        {
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(scene, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
