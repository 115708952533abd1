// Stand-in for Unity's Shader: a named shader; Find gives the same shader for the same name. The host
// may mark one unsupported on this machine, as a shader whose passes can't run.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();

        public bool isSupported { get; set; } = true;

        public static Shader Find(string name)
        {
            if (!s_found.TryGetValue(name, out Shader s) || s == null) s_found[name] = s = new Shader { name = name };
            return s;
        }
    }
}
