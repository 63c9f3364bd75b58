// Stand-in for UnityEngine.SceneManagement: one active scene at a time, built by the host's
// builders (Loop.SceneBuilders); objects kept by DontDestroyOnLoad live in their own scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Loop.SceneObjects().Where(o => o.transform.parent == null && o.sceneHandle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static int active, next;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => Loop.RequestLoad(sceneName);
        public static Scene GetActiveScene() => SceneOf(active);

        internal static int BuildHandle => active;
        internal static Scene SceneOf(int handle) =>
            new Scene { handle = handle, name = handle == DontDestroyHandle ? "DontDestroyOnLoad" : names.TryGetValue(handle, out var n) ? n : "" };

        internal static Scene Open(string sceneName)
        {
            active = ++next;
            names[active] = sceneName;
            return SceneOf(active);
        }

        internal static void RaiseActiveSceneChanged(Scene from, Scene to)
        {
            foreach (UnityAction<Scene, Scene> handler in activeSceneChanged?.GetInvocationList() ?? new System.Delegate[0])
            {
                try { handler(from, to); }
                catch (System.Exception e) { Loop.Report(e); }
            }
        }

        internal static void Reset()
        {
            activeSceneChanged = null;
            names.Clear();
            active = 0;
        }
    }
}
