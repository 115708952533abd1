// Stand-in for Unity's AudioMixerSnapshot: a transition to it is remembered on its mixer.
namespace UnityEngine.Audio
{
    public partial class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null)
                return;
            audioMixer.HostSnapshot = this;
        }
    }
}
