// Stand-in for Unity's Material (the game's part): colours, floats, ints, vectors, textures, texture offsets and scales,
// keywords and the render queue, kept per property name and answered back. Renders nothing.
namespace UnityEngine
{
    public partial class Material
    {
        // Shaders' colour properties start white.
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex scale", Vector2.one); } set { m_values["_MainTex scale"] = value; } }
        /// <summary>
        /// The render queue reads 2000 here until it is set, whatever the shader; Unity's Material
        /// reports the shader's own queue (3000 for a transparent shader, for example) when none
        /// was set.
        /// </summary>
        public int renderQueue { get { return Get(" renderQueue", 2000); } set { m_values[" renderQueue"] = value; } }

        private T Get<T>(string key, T fallback)
        {
            return m_values.TryGetValue(key, out object v) && v is T t ? t : fallback;
        }

        public void SetColor(string name, Color value) { m_values[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        public float GetFloat(string name) { return m_values.TryGetValue(name, out object v) && v is int i ? i : Get(name, 0f); }
        public void SetInt(string name, int value) { m_values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { m_values[name + " offset"] = value; }
        private Vector2 GetTextureOffset(string name) { return Get(name + " offset", Vector2.zero); }
        public void EnableKeyword(string keyword) { m_values[" keyword " + keyword] = true; }
        public void DisableKeyword(string keyword) { m_values.Remove(" keyword " + keyword); }
    }
}
