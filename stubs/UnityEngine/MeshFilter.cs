// Stand-in for Unity's MeshFilter: holds the mesh; mesh gives this filter its own copy on first use.
namespace UnityEngine
{
    public partial class MeshFilter : Component
    {
        Mesh m_mesh;
        [System.NonSerialized] bool m_instanced;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set
            {
                m_mesh = value;
                m_instanced = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_instanced || m_mesh == null)
                {
                    m_mesh = m_mesh != null ? new Mesh(m_mesh) : new Mesh();
                    m_instanced = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_instanced = true;
            }
        }
    }
}
