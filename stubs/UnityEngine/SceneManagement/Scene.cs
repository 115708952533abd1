// Stand-in for Unity's Scene: a handle to a scene of the host's list (SceneData holds its state).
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
        public int buildIndex { get { return m_data != null ? m_data.buildIndex : -1; } }
        public bool isLoaded { get { return m_data != null && m_data.loaded; } }

        /// <summary>
        /// Stays true here after the scene is unloaded, whereas Unity's IsValid turns false once
        /// its scene is gone.
        /// </summary>
        public bool IsValid() { return m_data != null; }

        public override bool Equals(object other) { return other is Scene s && s.m_data == m_data; }
        public override int GetHashCode() { return handle; }
    }
}
