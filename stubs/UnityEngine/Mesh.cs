// Stand-in for Unity's Mesh: vertices, triangles and the bounds around the vertices (recalculated when they are set).
namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];

        public Mesh() { }

        internal Mesh(Mesh source)
        {
            name = source.name + " Instance";
            m_vertices = (Vector3[])source.m_vertices.Clone();
            m_triangles = (int[])source.m_triangles.Clone();
            bounds = source.bounds;
        }

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            // These indices are not checked against the vertex count here. Unity rejects an index
            // that points past the vertices and logs an error.
            set { m_triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
}
