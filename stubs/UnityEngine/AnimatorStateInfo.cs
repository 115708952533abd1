// Stand-in for Unity's AnimatorStateInfo: the state an Animator is in, by name hash, with its length, normalized time and
// whether its clip loops.
namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float length, float normalizedTime, bool loop)
        {
            this.shortNameHash = shortNameHash;
            this.fullPathHash = fullPathHash;
            this.length = length;
            this.normalizedTime = normalizedTime;
            this.loop = loop;
        }

        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public float length { get; }
        public float normalizedTime { get; }
        public bool loop { get; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }
}
