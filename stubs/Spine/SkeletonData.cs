// Stand-in for Spine's SkeletonData and Skeleton: the animations a skeleton has, found by name.
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        public List<Animation> Animations = new List<Animation>();

        public Animation FindAnimation(string name)
        {
            return Animations.Find(a => a.Name == name);
        }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; private set; }

        public Skeleton(SkeletonData data)
        {
            Data = data;
        }
    }
}
