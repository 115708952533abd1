/*
 * Turns emission of a set of run-puff particle systems on or off, either at once or after a delay
 * counted in a coroutine. Each new toggle cancels any pending one, so only the latest request
 * takes effect.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Toggles wait out their delay in unscaled time, since they are used while time is slowed.
/// </summary>
public class RunPuffsPlayer : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem[] runPuffs;

    private Coroutine toggleRoutine;

    public void ToggleRunPuffs(bool on, float delay = 0f)
    {
        if (toggleRoutine != null)
        {
            StopCoroutine(toggleRoutine);
            toggleRoutine = null;
        }

        // A coroutine cannot start on an inactive object, so an inactive one switches at once, as
        // does a zero or negative delay.
        if (delay <= 0f || !gameObject.activeInHierarchy)
        {
            SetEmission(on);
            return;
        }
        toggleRoutine = StartCoroutine(ToggleCo(on, delay));
    }

    IEnumerator ToggleCo(bool on, float delay)
    {
        float t = 0f;
        while (t < delay)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        SetEmission(on);
        toggleRoutine = null;
    }

    private void SetEmission(bool on)
    {
        foreach (ParticleSystem puffs in runPuffs)
        {
            ParticleSystem.EmissionModule emission = puffs.emission;
            emission.enabled = on;
        }
    }
}
