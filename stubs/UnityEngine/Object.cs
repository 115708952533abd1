// Stand-in for Unity's Object: name, hide flags and instance id; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_nextId;
        // Every object by its own type, each list in the order the objects were made; and for each type asked for, the
        // lists of the types it takes in (found again when a new type appears).
        static readonly Dictionary<Type, List<Object>> s_byType = new Dictionary<Type, List<Object>>();
        static readonly Dictionary<Type, List<List<Object>>> s_matching = new Dictionary<Type, List<List<Object>>>();
        internal int m_id;
        internal bool m_destroyed;
        internal bool m_destroyQueued;
        string m_name = "";

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            m_id = ++s_nextId;
            m_destroyed = false;
            m_destroyQueued = false;
            if (!s_byType.TryGetValue(GetType(), out List<Object> list))
            {
                s_byType[GetType()] = list = new List<Object>();
                s_matching.Clear();
            }
            list.Add(this);
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public string name
        {
            get { return this is Component c ? (c.m_gameObject != null ? c.m_gameObject.name : "") : m_name; }
            set
            {
                if (this is Component c)
                {
                    if (c.m_gameObject != null) c.m_gameObject.name = value;
                }
                else
                {
                    m_name = value;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_id; }

        public override int GetHashCode() { return m_id; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o is null && other != null) return false;
            return Same(this, o);
        }

        public override string ToString() { return m_destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        static bool Same(Object a, Object b)
        {
            bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.m_destroyed; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_destroyed) return;
            HostLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { HostLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_scene != null) go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static Object Instantiate(Object original) { return ObjectCloner.Clone(original, null, null, null); }

        public static Object Instantiate(Object original, Transform parent) { return ObjectCloner.Clone(original, parent, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, null, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindLive(type)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in FindLive(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        // Objects in loaded scenes on active GameObjects, and loaded non-scene objects (ScriptableObjects, materials...).
        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (Object o in Snapshot(type))
            {
                if (o.m_destroyed) continue;
                GameObject go = o as GameObject ?? (o as Component)?.m_gameObject;
                if (go != null && (!go.IsLive || !go.activeInHierarchy)) continue;
                yield return o;
            }
        }

        // The objects of a type and of the types derived from it, in the order they were made.
        internal static List<Object> Snapshot(Type type)
        {
            if (!s_matching.TryGetValue(type, out List<List<Object>> lists))
            {
                s_matching[type] = lists = new List<List<Object>>();
                foreach (KeyValuePair<Type, List<Object>> e in s_byType)
                {
                    if (type.IsAssignableFrom(e.Key)) lists.Add(e.Value);
                }
            }
            List<Object> found = new List<Object>();
            foreach (List<Object> list in lists)
            {
                list.RemoveAll(o => o.m_destroyed);
                found.AddRange(list);
            }
            // Results come back in creation order, and FindObjectOfType and FindObjectsOfType
            // inherit it; Unity promises no order for what they return.
            if (lists.Count > 1) found.Sort((a, b) => a.m_id.CompareTo(b.m_id));
            return found;
        }

        // HostLoop.Reset: every object is gone.
        internal static void DestroyAll()
        {
            foreach (List<Object> list in s_byType.Values)
            {
                foreach (Object o in list) o.m_destroyed = true;
            }
            s_byType.Clear();
            s_matching.Clear();
        }
    }
}
