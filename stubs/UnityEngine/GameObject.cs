// Stand-in for Unity's GameObject: components, name, tag, layer, active state and the scene it lives in.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal SceneData m_scene;
        internal bool m_activeSelf = true;

        public GameObject(string name) : this(name, SceneManager.ActiveData) { }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            m_scene = scene;
            Transform t = new Transform();
            t.Attach(this);
            m_components.Add(t);
        }

        public Transform transform { get { return m_components.Count > 0 ? m_components[0] as Transform : null; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept as the layer here, while Unity rejects a layer outside the range 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set and compared as a tag here, while Unity throws when a tag that is
        /// not defined in the project's tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf) return false;
                Transform p = transform.m_parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        // A GameObject of a loaded scene (or DontDestroyOnLoad): not an asset such as a prefab.
        internal bool IsLive { get { return m_scene != null && !m_destroyed; } }

        internal void SetSceneRecursive(SceneData scene)
        {
            m_scene = scene;
            foreach (Transform c in transform.m_children) c.gameObject.SetSceneRecursive(scene);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            HostLoop.ActiveChanged(this, was);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type named by each RequireComponent is added here, while Unity
                // adds every type the attribute names.
                Type req = rc.m_Type0;
                if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            }
            if (typeof(Transform).IsAssignableFrom(componentType) && !componentType.IsSubclassOf(transform.GetType())) return null;
            Component c = (Component)Activator.CreateInstance(componentType, true);
            if (c is Transform nt)
            {
                Transform old = transform;
                nt.CopyFrom(old);
                nt.Attach(this);
                m_components[0] = nt;
                old.m_destroyed = true;
                return nt;
            }
            c.Attach(this);
            m_components.Add(c);
            HostLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() { return ToArray<T>(Collect(typeof(T), false, false)); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<Component> all = Collect(typeof(T), true, includeInactive);
            return all.Count > 0 ? (T)(object)all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return ToArray<T>(Collect(typeof(T), true, includeInactive)); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        internal List<Component> Collect(Type type, bool children, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            if (children && !includeInactive && !activeInHierarchy) return list;
            foreach (GameObject go in children ? HostLoop.Hierarchy(this, !includeInactive) : new[] { this })
            {
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
                }
            }
            return list;
        }

        static T[] ToArray<T>(List<Component> list)
        {
            T[] a = new T[list.Count];
            for (int i = 0; i < a.Length; i++) a[i] = (T)(object)list[i];
            return a;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.SendTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject go in HostLoop.Hierarchy(this, false)) any |= Messages.SendTo(go, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    string first = slash < 0 ? path : path.Substring(0, slash);
                    if (go.transform.m_parent != null || go.name != first) continue;
                    if (slash < 0) return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined simply finds nothing (null) in this stub, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag) list.Add(go);
            }
            return list.ToArray();
        }

        internal static List<GameObject> LiveObjects()
        {
            return Snapshot(typeof(GameObject)).ConvertAll(o => (GameObject)o).FindAll(g => g.IsLive);
        }
    }
}
