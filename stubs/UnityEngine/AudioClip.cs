// Stand-in for Unity's AudioClip: a named sound of a length in seconds (settable here, since no sound data is loaded).
namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length { get; set; }

        // Samples per second, for AudioSource.timeSamples.
        internal int frequency { get; set; } = 44100;
    }
}
