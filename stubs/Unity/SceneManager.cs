// Stand-in for UnityEngine.SceneManagement: scenes are built by name from builders that the host part
// registers (as a scene file would be loaded). A single load replaces the objects of the scenes loaded
// before, except those marked DontDestroyOnLoad; assets such as ScriptableObjects outlive scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public event Action<AsyncOperation> completed;

        /// <summary>
        /// Only the handlers added so far are run. Unity also runs a handler that is added after
        /// completion, at once.
        /// </summary>
        internal void Complete()
        {
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene
    {
        public int handle { get; }
        public Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.NameOf(handle);
        internal GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.AllGameObjects().Where(g => g.sceneHandle == h && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action builder)> registered = new List<(string, Action)>();
        private static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static int nextHandle = 1;

        internal static int ActiveHandle { get; private set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host part: registers the code that builds a scene's GameObjects, under the scene's name or path.</summary>
        public static void RegisterScene(string name, Action builder) => registered.Add((name, builder));

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
            pending.Clear();
            ActiveHandle = 0;
            sceneLoaded = null;
        }

        internal static string NameOf(int handle) => loaded.TryGetValue(handle, out string n) ? n : null;

        private static bool Matches(string registeredName, string requested) =>
            registeredName == requested || Path.GetFileNameWithoutExtension(registeredName) == Path.GetFileNameWithoutExtension(requested ?? "");

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        /// <summary>
        /// The scene loads at once, inside this call. Unity defers a LoadScene until the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load(NameAt(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneParameters parameters) => Load(sceneName, parameters.loadSceneMode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) => Load(NameAt(sceneBuildIndex), parameters.loadSceneMode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(NameAt(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => Queue(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => Queue(NameAt(sceneBuildIndex), parameters.loadSceneMode);

        private static string NameAt(int index) => index >= 0 && index < registered.Count ? registered[index].name : null;

        private static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            if (!registered.Exists(r => Matches(r.name, sceneName)))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        /// <summary>Loads queued scenes; called by the frame loop at the start of a frame.</summary>
        internal static void ProcessPendingLoads()
        {
            while (pending.Count > 0)
            {
                var next = pending[0];
                pending.RemoveAt(0);
                Load(next.name, next.mode);
                next.op.Complete();
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            int index = registered.FindIndex(r => Matches(r.name, sceneName));
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (int handle in loaded.Keys.ToArray()) Unload(handle);
            }
            int newHandle = nextHandle++;
            loaded[newHandle] = registered[index].name;
            int previous = ActiveHandle;
            ActiveHandle = newHandle;
            Engine.BuildScene(registered[index].builder);
            if (mode == LoadSceneMode.Additive && previous != 0) ActiveHandle = previous;
            sceneLoaded?.Invoke(new Scene(newHandle), mode);
        }

        private static void Unload(int handle)
        {
            foreach (GameObject go in new Scene(handle).GetRootGameObjects())
            {
                // Kept objects keep the handle of the unloaded scene, so their scene name becomes
                // null. Unity instead moves them into its separate DontDestroyOnLoad scene.
                if (!go.dontDestroyOnLoad) Engine.DestroyNow(go);
            }
            loaded.Remove(handle);
        }
    }
}
