// Stand-in for Unity's AnimationClip: a named clip of a length in seconds (settable here, since no curves are loaded).
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }
}
