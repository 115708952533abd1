// Stand-in for Unity's SceneManager: the host's scenes by build index and name (HostLoop.RegisterScene); loading runs the
// scene's builder, Single destroys what isn't DontDestroyOnLoad, async loads complete over frames.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        static readonly SortedDictionary<int, (string name, Action builder)> s_registry = new SortedDictionary<int, (string, Action)>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        static readonly List<Action> s_pending = new List<Action>();
        static SceneData s_active, s_dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static SceneData ActiveData
        {
            get
            {
                // Before any load, this makes an unnamed active scene with build index -1 on first
                // ask, whereas in Unity a scene is always loaded and active.
                if (s_active == null)
                {
                    s_active = new SceneData("", -1) { loaded = true };
                    s_loaded.Add(s_active);
                }
                return s_active;
            }
        }

        internal static SceneData DontDestroyScene
        {
            get { return s_dontDestroy ?? (s_dontDestroy = new SceneData("DontDestroyOnLoad", -1) { loaded = true }); }
        }

        internal static void Register(int buildIndex, string name, Action builder) { s_registry[buildIndex] = (name, builder); }

        internal static void Reset()
        {
            s_registry.Clear();
            s_loaded.Clear();
            s_operations.Clear();
            s_pending.Clear();
            s_active = null;
            s_dontDestroy = null;
        }

        public static Scene GetActiveScene() { return new Scene(ActiveData); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !scene.Data.loaded || scene.Data == s_dontDestroy) return false;
            s_active = scene.Data;
            return true;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(s_loaded.Find(s => s.buildIndex == buildIndex));
        }

        static int IndexOf(string sceneName)
        {
            foreach (var e in s_registry)
            {
                if (e.Value.name == sceneName) return e.Key;
            }
            return -1;
        }

        static bool Check(int buildIndex, string what)
        {
            if (s_registry.ContainsKey(buildIndex)) return true;
            Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(IndexOf(sceneName), mode, sceneName); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex, mode, sceneBuildIndex.ToString()); }

        // Inside a frame the load happens at the frame's end; from the host between frames it happens at once.
        static void LoadScene(int index, LoadSceneMode mode, string what)
        {
            if (!Check(index, what)) return;
            if (HostLoop.s_inStep) s_pending.Add(() => LoadNow(index, mode));
            else LoadNow(index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(sceneBuildIndex, mode, sceneBuildIndex.ToString()); }

        static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode, string what)
        {
            if (!Check(index, what)) return null;
            AsyncOperation op = new AsyncOperation { m_finish = () => LoadNow(index, mode) };
            s_operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.loaded || !s_loaded.Contains(data)) return null;
            if (s_loaded.Count == 1)
            {
                Debug.LogError("Unloading the last loaded scene " + data.name + ", is not supported.");
                return null;
            }
            AsyncOperation op = new AsyncOperation { m_framesLeft = 1, m_finish = () => Unload(data) };
            s_operations.Add(op);
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (scene.Data == null || !scene.Data.loaded) throw new ArgumentException("Scene is invalid or not loaded.");
            if (go.transform.parent != null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            go.SetSceneRecursive(scene.Data);
        }

        internal static void AdvanceOperations()
        {
            foreach (AsyncOperation op in s_operations.ToArray())
            {
                try
                {
                    if (op.Advance()) s_operations.Remove(op);
                }
                catch (Exception e)
                {
                    s_operations.Remove(op);
                    HostLoop.ReportException(e);
                }
            }
        }

        internal static void FlushPending()
        {
            Action[] pending = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action a in pending) a();
        }

        static void LoadNow(int index, LoadSceneMode mode)
        {
            var entry = s_registry[index];
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in s_loaded.ToArray()) Unload(s);
            }
            SceneData data = new SceneData(entry.name, index) { loaded = true };
            s_loaded.Add(data);
            SceneData old = s_active;
            s_active = data;
            HostLoop.BeginDeferredWake();
            try
            {
                entry.builder?.Invoke();
            }
            catch (Exception e)
            {
                HostLoop.ReportException(e);
            }
            finally
            {
                if (mode == LoadSceneMode.Additive && old != null && old.loaded) s_active = old;
                HostLoop.EndDeferredWake();
            }
            try
            {
                sceneLoaded?.Invoke(new Scene(data), mode);
            }
            catch (Exception e)
            {
                HostLoop.ReportException(e);
            }
        }

        static void Unload(SceneData data)
        {
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (go.m_scene == data && go.transform.m_parent == null) HostLoop.DestroyNow(go);
            }
            data.loaded = false;
            s_loaded.Remove(data);
            if (s_active == data) s_active = s_loaded.Count > 0 ? s_loaded[0] : null;
            sceneUnloaded?.Invoke(new Scene(data));
        }
    }
}
