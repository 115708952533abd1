// Stand-in for Spine's SkeletonAnimation component: owns an AnimationState over its skeleton's animations and
// advances it each frame by Time.deltaTime * timeScale. Nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;

        Skeleton skeleton;
        // Not serialized, so that a copy made by Instantiate makes its own state, not the original's.
        [System.NonSerialized] AnimationState state;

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
            get { return state ?? (state = new AnimationState(Skeleton.Data)); }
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
