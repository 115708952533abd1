// Stand-in for Unity's AnimationState: the play position and speed of one clip of an Animation.
namespace UnityEngine
{
    public partial class AnimationState
    {
        private readonly AnimationClip m_Clip;

        internal AnimationState(AnimationClip clip)
        {
            m_Clip = clip;
        }

        internal bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        internal float length { get { return m_Clip.length; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }
}
