/*
 * Fades in both clouds over the given time, unless powerupLocked is set, in which case the call
 * does nothing.
 */
using UnityEngine;

public class jCloudPickup : MonoBehaviour
{
    public jFadeMe FadeCloud1;
    public jFadeMe FadeCloud2;

    [HideInInspector]
    public bool powerupLocked = false;

    public void FadeInClouds(float fadeTime)
    {
        if (powerupLocked)
        {
            return;
        }
        FadeCloud1.FadeIn(fadeTime);
        FadeCloud2.FadeIn(fadeTime);
    }
}
