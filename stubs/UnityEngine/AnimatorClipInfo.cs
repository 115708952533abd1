// Stand-in for Unity's AnimatorClipInfo: the clip an Animator's current state plays.
namespace UnityEngine
{
    public partial struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; }
    }
}
