// Stand-in for Unity's Renderer: keeps its materials, sorting and enabled state; bounds are its local bounds (the
// MeshFilter's mesh by default) placed in the world by the transform. Draws nothing.
namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        [System.NonSerialized] bool m_instanced;

        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        // Seen while enabled on an active object with its bounds in front of an enabled camera and inside its view.
        public bool isVisible
        {
            get
            {
                // Worked out from the world bounds on each read: a camera counts when the viewport
                // box of the corners in front of it overlaps 0..1 in x and y, with no far-plane or
                // occlusion test. Unity's isVisible instead tells whether any camera, the scene
                // view included, rendered it.
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.enabled) continue;
                    float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                    for (int i = 0; i < 8; i++)
                    {
                        Vector3 v = cam.WorldToViewportPoint(b.Corner(i));
                        if (v.z <= 0f) continue;
                        minX = Mathf.Min(minX, v.x); maxX = Mathf.Max(maxX, v.x);
                        minY = Mathf.Min(minY, v.y); maxY = Mathf.Max(maxY, v.y);
                    }
                    if (maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f) return true;
                }
                return false;
            }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0) m_materials = new Material[1];
                m_materials[0] = value;
                m_instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set
            {
                m_materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_instanced = false;
            }
        }

        // The renderer's own copies of its materials, made on first use.
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_instanced = true; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set { sharedMaterials = value; m_instanced = true; }
        }

        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            for (int i = 0; i < m_materials.Length; i++)
            {
                if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
            }
        }

        public Bounds bounds
        {
            get { return transform.WorldBounds(LocalBounds()); }
        }

        internal virtual Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
