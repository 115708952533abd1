// Stand-in for Unity Standard Assets' PostEffectsBase: the checks an image effect runs before drawing. A missing
// shader makes the effect unsupported and turns it off; nothing is drawn here.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        public virtual bool CheckResources()
        {
            return isSupported;
        }

        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null)
            {
                Debug.Log("Missing shader in " + ToString());
                isSupported = false;
                enabled = false;
                return null;
            }
            if (m2Create != null && m2Create.shader == s) return m2Create;
            return new Material(s);
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }
    }
}
