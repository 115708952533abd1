// Stand-in for Spine's Animation: a named animation of a skeleton and its length in seconds.
namespace Spine
{
    public class Animation
    {
        public string Name { get; private set; }
        public float Duration { get; set; }

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }
    }
}
