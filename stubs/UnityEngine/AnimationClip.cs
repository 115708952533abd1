// Stand-in for Unity's AnimationClip: a named clip of a length in seconds and whether it loops (settable here, since no
// curves or import settings are loaded).
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
    }
}
