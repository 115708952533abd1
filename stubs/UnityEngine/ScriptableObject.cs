// Stand-in for Unity's ScriptableObject: a data asset in no scene; CreateInstance sends Awake and OnEnable.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Awaken(so);
            return so;
        }

        internal static void Awaken(ScriptableObject so)
        {
            Messages.Invoke(so, "Awake", null);
            Messages.Invoke(so, "OnEnable", null);
        }
    }
}
