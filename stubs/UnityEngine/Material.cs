// Stand-in for Unity's Material: keeps its shader and property values; SetPass succeeds for a pass the material has.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            passCount = source.passCount;
            foreach (var kv in source.m_values) m_values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        // A shader's pass count is not compiled here: a material has one pass unless the host sets another number.
        public int passCount { get; set; } = 1;

        public Texture mainTexture
        {
            get { return m_values.TryGetValue("_MainTex", out object t) ? t as Texture : null; }
            set { m_values["_MainTex"] = value; }
        }

        public bool SetPass(int pass)
        {
            if (pass < 0 || pass >= passCount || (shader != null && !shader.isSupported)) return false;
            Graphics.s_currentMaterial = this;
            Graphics.s_currentPass = pass;
            return true;
        }
    }
}
