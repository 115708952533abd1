/*
 * Lets a key, E by default, toggle the MotionBlur effect on this object at runtime; Start switches
 * the effect off first.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

public class CamEffectsTester : MonoBehaviour
{
    private MotionBlur motionBlurEffect;
    [SerializeField] private KeyCode toggleKey = KeyCode.E;

    private void Start()
    {
        motionBlurEffect = GetComponent<MotionBlur>();
        motionBlurEffect.enabled = false;
    }

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            motionBlurEffect.enabled = !motionBlurEffect.enabled;
        }
    }
}
