// The host's side of the stand-in engine (no Unity type has this name): runs frames, sends the lifecycle messages,
// destroys at the end of the frame, and holds the host's scene list and prefabs.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class HostLoop
    {
        /// <summary>
        /// Each Step advances unscaled time by exactly this amount, whatever real time has passed,
        /// while Unity measures how long each frame took.
        /// </summary>
        internal const float FrameTime = 0.02f;
        public static string ResourcesFolder { get; set; } = "Resources";
        public static Exception LastException { get; private set; }
        public static event Action FixedStepped;
        public static event Action Updating;
        public static event Action FrameEnded;
        public static event Action Resetting;

        internal static int FixedStepCount;
        static double s_fixedAccumulator;
        static bool s_deferring;
        static readonly List<MonoBehaviour> s_deferred = new List<MonoBehaviour>();
        // Behaviours added while a scene builder runs: they get the serializer's defaults before they wake.
        static readonly List<MonoBehaviour> s_sceneBuilt = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due, bool early)> s_destroyQueue = new List<(Object, float, bool)>();
        internal static bool s_inStep;

        public static GameObject CreatePrefab(string name) { return new GameObject(name, (SceneData)null); }

        public static void RegisterScene(int buildIndex, string name, Action builder) { SceneManager.Register(buildIndex, name, builder); }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RunSeconds(float unscaledSeconds)
        {
            Run((int)Math.Ceiling(unscaledSeconds / FrameTime - 1e-4));
        }

        public static void Step()
        {
            ProcessDestroys(true);
            s_inStep = true;
            Time.frameCount++;
            Time.s_unscaledDeltaTime = FrameTime;
            Time.s_deltaTime = FrameTime * Time.timeScale;
            Time.s_unscaledTime += (double)(decimal)FrameTime;
            Time.s_time += (double)(decimal)Time.s_deltaTime;
            SceneManager.AdvanceOperations();
            RunStarts();
            s_fixedAccumulator += (double)(decimal)Time.s_deltaTime;
            // All accumulated scaled time is spent on fixed steps, and nothing like Unity's
            // Time.maximumDeltaTime limits how much time one frame may add.
            while (Time.fixedDeltaTime > 0f && s_fixedAccumulator + 1e-6 >= (double)(decimal)Time.fixedDeltaTime)
            {
                s_fixedAccumulator -= (double)(decimal)Time.fixedDeltaTime;
                Time.s_fixedTime += (double)(decimal)Time.fixedDeltaTime;
                FixedStepCount++;
                Time.s_inFixedStep = true;
                try
                {
                    SendToAll("FixedUpdate");
                    Raise(FixedStepped);
                    Coroutines.Run(Coroutine.Wait.Fixed);
                }
                finally
                {
                    Time.s_inFixedStep = false;
                }
            }
            SendToAll("Update");
            Coroutines.Run(Coroutine.Wait.Frame);
            Invokes.Run();
            Raise(Updating);
            SendToAll("LateUpdate");
            PostRender();
            SendToAll("OnGUI");
            Coroutines.Run(Coroutine.Wait.EndOfFrame);
            // Due destroys are carried out here, after OnPostRender, OnGUI and end-of-frame
            // coroutines, while Unity destroys after the Update loop and before rendering.
            ProcessDestroys(false);
            s_inStep = false;
            SceneManager.FlushPending();
            Raise(FrameEnded);
        }

        public static void Reset()
        {
            // Every scene goes, as when Unity unloads it: live objects get OnDisable and OnDestroy, so the
            // game lets go of the static events it subscribed them to.
            s_inStep = false;
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (go.transform.m_parent == null) DestroyGameObject(go);
            }
            Object.DestroyAll();
            s_behaviours.Clear();
            s_destroyQueue.Clear();
            s_deferred.Clear();
            s_sceneBuilt.Clear();
            s_deferring = false;
            s_inStep = false;
            Coroutines.s_running.Clear();
            Invokes.Clear();
            FixedStepCount = 0;
            s_fixedAccumulator = 0;
            Time.Reset();
            Random.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Graphics.Reset();
            LastException = null;
            Raise(Resetting);
        }

        static void Raise(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action a in handlers.GetInvocationList())
            {
                try
                {
                    ((Action)a)();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        internal static void ReportException(Exception e)
        {
            LastException = e;
            Debug.LogException(e);
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.isActiveAndEnabled;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || !mb.m_awoken || !Runs(mb)) continue;
                    mb.m_started = true;
                    any = true;
                    Messages.Invoke(mb, "Start", null);
                }
            }
        }

        static void SendToAll(string message)
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && Messages.Has(mb, message) && Runs(mb)) Messages.Invoke(mb, message, null);
            }
        }

        // OnPostRender goes to the GameObjects of enabled cameras, in the order they were made.
        static void PostRender()
        {
            List<GameObject> viewers = new List<GameObject>();
            foreach (Object cam in Object.Snapshot(typeof(Camera)))
            {
                GameObject go = ((Camera)cam).m_gameObject;
                if (!viewers.Contains(go)) viewers.Add(go);
            }
            // Unity renders cameras in order of Camera.depth, so its OnPostRender order can differ
            // from this creation order.
            viewers.Sort((a, b) => a.m_id.CompareTo(b.m_id));
            foreach (GameObject go in viewers)
            {
                if (go.GetComponent<Camera>() is Camera cam && cam.enabled) Messages.SendTo(go, "OnPostRender", null);
            }
        }

        // Pre-order walk of a GameObject and its descendants (only those active by themselves when asked).
        internal static IEnumerable<GameObject> Hierarchy(GameObject go, bool activeSelfOnly)
        {
            yield return go;
            foreach (Transform c in go.transform.m_children.ToArray())
            {
                if (activeSelfOnly && !c.gameObject.activeSelf) continue;
                foreach (GameObject g in Hierarchy(c.gameObject, activeSelfOnly)) yield return g;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_behaviours.Add(mb);
            if (s_deferring) s_sceneBuilt.Add(mb);
            if (mb.m_gameObject.IsLive && mb.m_gameObject.activeInHierarchy) Wake(mb);
        }

        // Awake then OnEnable; while a scene is being built they wait until the builder is done.
        static void Wake(MonoBehaviour mb)
        {
            if (s_deferring)
            {
                if (!s_deferred.Contains(mb)) s_deferred.Add(mb);
                return;
            }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Invoke(mb, "Awake", null);
            }
            if (mb.m_enabled && !mb.m_onEnabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
            {
                mb.m_onEnabled = true;
                Messages.Invoke(mb, "OnEnable", null);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_onEnabled) return;
            mb.m_onEnabled = false;
            Messages.Invoke(mb, "OnDisable", null);
        }

        internal static void BeginDeferredWake() { s_deferring = true; }

        internal static void EndDeferredWake()
        {
            s_deferring = false;
            MonoBehaviour[] list = s_deferred.ToArray();
            s_deferred.Clear();
            foreach (MonoBehaviour mb in s_sceneBuilt) SerializedDefaults.Fill(mb);
            s_sceneBuilt.Clear();
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.m_destroyed && mb.m_gameObject.IsLive && mb.m_gameObject.activeInHierarchy) Wake(mb);
            }
        }

        // Called after anything that may change a GameObject's activeInHierarchy (SetActive, reparenting, a new copy).
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!go.IsLive) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject g in Hierarchy(go, true))
            {
                if (!now) Coroutines.StopAll(g);
                foreach (Component c in g.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                    if (now) Wake(mb);
                    else Sleep(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_gameObject == null || !mb.m_gameObject.IsLive || !mb.m_gameObject.activeInHierarchy) return;
            if (mb.m_enabled) Wake(mb);
            else Sleep(mb);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            obj.m_destroyQueued = true;
            s_destroyQueue.Add((obj, Time.time + t, !s_inStep && t <= 0f));
        }

        // At a frame's end: every due Destroy. Before a frame: the ones the host asked for between frames.
        static void ProcessDestroys(bool early)
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var entry in s_destroyQueue.ToArray())
                {
                    if (entry.due > Time.time + 1e-5f || (early && !entry.early)) continue;
                    s_destroyQueue.Remove(entry);
                    any = true;
                    DestroyNow(entry.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                Transform parent = go.transform.m_parent;
                DestroyGameObject(go);
                if (parent != null) parent.m_children.Remove(go.transform);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_gameObject?.m_components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Messages.Invoke(obj, "OnDisable", null);
                    Messages.Invoke(obj, "OnDestroy", null);
                }
                obj.m_destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (Transform child in go.transform.m_children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.m_components.ToArray()) DestroyComponent(c);
            Coroutines.StopAll(go);
            go.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb && mb.m_gameObject.IsLive)
            {
                Sleep(mb);
                if (mb.m_awoken) Messages.Invoke(mb, "OnDestroy", null);
                Coroutines.Stop(mb, r => true);
            }
            c.m_destroyed = true;
        }
    }
}
