// Stand-in for Spine's SkeletonAnimation component: owns an AnimationState over its skeleton's animations and
// advances it each frame by Time.deltaTime * timeScale. Nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;

        Skeleton skeleton;
        // Kept outside the fields, so that a copy made by Instantiate gets its own state, not the original's.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<SkeletonAnimation, AnimationState> states =
            new System.Runtime.CompilerServices.ConditionalWeakTable<SkeletonAnimation, AnimationState>();

        public Skeleton Skeleton
        {
            get
            {
                if (skeleton == null) skeleton = new Skeleton(new SkeletonData());
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get { return states.GetValue(this, sa => new AnimationState(sa.Skeleton.Data)); }
        }

        public void ClearState()
        {
            AnimationState.ClearTracks();
        }

        void Update()
        {
            AnimationState.Update(Time.deltaTime * timeScale);
        }
    }
}
