// Stand-in for Unity's Scene: a handle to a scene of the host's list (SceneData holds its state).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        static int s_nextHandle;
        internal readonly int handle = ++s_nextHandle;
        internal string name;
        internal int buildIndex;
        internal bool loaded;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }

    public partial struct Scene
    {
        readonly SceneData m_data;

        internal Scene(SceneData data) { m_data = data; }

        internal SceneData Data { get { return m_data; } }
        public int handle { get { return m_data != null ? m_data.handle : 0; } }
        public string name { get { return m_data?.name; } }
        public string path { get { return m_data == null ? "" : m_data.name; } }
        public int buildIndex { get { return m_data != null ? m_data.buildIndex : -1; } }
        public bool isLoaded { get { return m_data != null && m_data.loaded; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return m_data != null; }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            if (m_data == null) return roots.ToArray();
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (go.m_scene == m_data && go.transform.m_parent == null) roots.Add(go);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_data == b.m_data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_data != b.m_data; }
        public override bool Equals(object other) { return other is Scene s && s.m_data == m_data; }
        public override int GetHashCode() { return handle; }
    }
}
