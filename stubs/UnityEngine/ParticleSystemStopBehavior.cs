// Stand-in for Unity's ParticleSystemStopBehavior: whether a stop clears the live particles or lets them die out.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }
}
