/*
 * Drives the visuals of the shield power-up. Each Update polls jPowerUpManager for an active
 * SHIELD, fades the fire effect in or out with DOTween when that state changes, and pulses its
 * alpha during the last six seconds. An upgraded shield also shows a rainbow sprite with its own
 * fire effect. A separate contact effect (a sphere plus particle emission) is switched on by
 * TurnOnShieldEffect and kept emitting while EffectTime counts down. ShieldTempKill hides the
 * shield and pauses polling until it is released.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class Shield : MonoBehaviour {

    /// <summary>
    /// Mirrors the power-up state as last seen by Update, so EnableShield and DisableShield run
    /// once per change, not every frame.
    /// </summary>
    [HideInInspector]
    public bool shieldEnabled;
    /// <summary>
    /// Whether the contact sphere is showing; it guards TurnOnShieldEffect and TurnOffShieldEffect
    /// against repeating.
    /// </summary>
    [HideInInspector]
    public bool shieldOn;

    [SerializeField]
    GameObject contactSphere;
    [SerializeField]
    ParticleSystem contactEffect;
    [SerializeField]
    ParticleSystem particles;
    [SerializeField, Range(0f, 1f)]
    float shieldOpacityWithRainbow = 0.6f;
    [SerializeField]
    float particleTrailIntensity = 10f;

    [Header("Rainbow Shield")]
    [SerializeField]
    SpriteRenderer rainbowShield;
    _2dxFX_Fire fireFX;
    _2dxFX_Fire fireFXRainbow;
    ParticleSystem.EmissionModule particleEmission;
    SpriteRenderer spriteRenderer;
    Material m_contactMaterial;
    ParticleSystem.EmissionModule contactEmission;
    float shieldtime;
    /// <summary>
    /// Seconds left for contact emission, counted down only while the shield power-up is active.
    /// </summary>
    float EffectTime;
    bool bTempKill;
    float HitShieldTime = 0f;
    bool hadShieldLastFrame = false;
    Tween fadeTween;
    bool firstShield;
    bool isRainbow;
    float defaultShieldAlpha;
    float defaultShieldAlphaRainbow;
    const float fadeTime = 0.5f;

    void Awake () {
        fireFX = GetComponent<_2dxFX_Fire>();
        fireFXRainbow = rainbowShield.GetComponent<_2dxFX_Fire>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        m_contactMaterial = contactSphere.GetComponent<Renderer>().material;
        particleEmission = particles.emission;

        // The contact particles keep playing the whole time; their visibility is controlled by
        // enabling and disabling emission.
        contactEffect.gameObject.SetActive(true);
        contactEffect.Play();

        fireFX._Alpha = 0;
        fireFXRainbow._Alpha = 0;
        particleEmission.rateOverTimeMultiplier = 0;
        contactEmission = contactEffect.emission;
        contactEmission.enabled = false;

        TurnOffShieldEffect();

        firstShield = true;
        rainbowShield.gameObject.SetActive(false);
        isRainbow = false;

        // Captured before any ToggleRainbowShield call overwrites the sprite color.
        defaultShieldAlpha = spriteRenderer.color.a;
        defaultShieldAlphaRainbow = rainbowShield.color.a;
    }

    void Update()
    {
        if (jPowerUpManager.instance && !bTempKill)
        {
            bool shieldActive = jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.SHIELD);

            if (shieldActive)
            {
                float remainingPowerUpTime = jPowerUpManager.instance.GetPowerupTime(PowerUpType.SHIELD);
                if (!shieldEnabled)
                {
                    shieldEnabled = true;
                    EnableShield();
                }

                // Steady or pulsing alpha is written only when no fade tween is running, so a fade
                // in or out can reach its target.
                if (fadeTween == null || !fadeTween.IsPlaying())
                {
                    if (remainingPowerUpTime <= 6.0f) //Shield has 6 seconds left(pulse effect)
                    {
                        // t stays between 0 and 1 and cycles at about 1.9 times per second (12
                        // radians per second), so the shield blinks faster than the fade time.
                        float t = (Mathf.Sin(remainingPowerUpTime * 12.0f) + 1) / 2f;
                        float alpha = t * (isRainbow ? shieldOpacityWithRainbow : defaultShieldAlpha);
                        float alphaRainbow = t * defaultShieldAlphaRainbow;

                        fireFX._Alpha = alpha;
                        fireFXRainbow._Alpha = alphaRainbow;

                        // Near zero remaining time the UI's shieldWasHitException flag is cleared.
                        if (remainingPowerUpTime <= 0.01f)
                            jUIPowerUpManager.m_instance.shieldWasHitException = false;
                    }
                    else
                    {
                        fireFX._Alpha = isRainbow ? shieldOpacityWithRainbow : defaultShieldAlpha;
                        fireFXRainbow._Alpha = defaultShieldAlphaRainbow;
                    }
                }

                // Once EffectTime reaches zero, TurnOffShieldEffect runs each frame but only acts
                // while shieldOn is set.
                if (EffectTime > 0)
                {
                    EffectTime -= Time.deltaTime;
                    contactEmission.enabled = true;
                }
                else
                {
                    contactEmission.enabled = false;

                    TurnOffShieldEffect();
                }
                
            }
            else if (shieldEnabled)
            {
                shieldEnabled = false;
                DisableShield();
            }
        }
    }

    public void SetEffectTime(float newtime)
    {
        EffectTime = newtime;
    }

    /// <summary>
    /// Releasing only clears the flag; because shieldEnabled was reset, the next Update calls
    /// EnableShield again if the power-up is still active.
    /// </summary>
    public void ShieldTempKill(bool on)
    {
        if (on)
        {
            bTempKill = true;
            if (shieldEnabled)
            {
                shieldEnabled = false;
                DisableShield();
            }
        }
        else
        {
            bTempKill = false;
        }
    }//ShieldTempKill

    public void EnableShield()
    {
        // The upgraded power-up selects the rainbow look.
        isRainbow = jPowerUpManager.instance.GetPowerUpUpgraded(PowerUpType.SHIELD);
        ToggleRainbowShield(isRainbow);

        // cancel all other shield fades and create one torwards the full alpha
        if(fadeTween != null && fadeTween.IsPlaying())
        {
            // Complete snaps the running fade to its end value, so the new tween starts from a
            // settled alpha.
            fadeTween.Complete();
        }

        if (fireFX._Alpha < 1) {
            // Fades in over 0.5 seconds while particle emission follows alpha, for example alpha
            // 0.6 with intensity 10 gives a rate multiplier of 6.
            fadeTween = DOTween.To(() =>
                fireFX._Alpha,
                x => fireFX._Alpha = x,
                isRainbow ? shieldOpacityWithRainbow : defaultShieldAlpha,
                fadeTime)
              .OnUpdate(() =>
                particleEmission.rateOverTimeMultiplier = fireFX._Alpha * particleTrailIntensity);
        }

        if(isRainbow && fireFXRainbow._Alpha < 1)
        {
            // Replaces fadeTween with the rainbow tween, so later IsPlaying checks track the
            // rainbow fade.
            fadeTween = DOTween.To(() =>
                fireFXRainbow._Alpha,
                x => fireFXRainbow._Alpha = x,
                isRainbow ? shieldOpacityWithRainbow : defaultShieldAlphaRainbow,
                fadeTime);
        }
    }

    public void DisableShield()
    {
        // cancel all other fades and create one torwards alpha 0
        if(fadeTween != null && fadeTween.IsPlaying())
        {
            fadeTween.Complete();
        }

        // fade small shield around player v
        if (fireFX._Alpha > 0)
        {
            // InFlash with 21 flashes makes the alpha flicker while it falls to 0 over 0.5
            // seconds.
            fadeTween = DOTween.To(() =>
                fireFX._Alpha,
                x => fireFX._Alpha = x,
                0,
                fadeTime)
                .SetEase(Ease.InFlash, 21, 1)
                .OnUpdate(() => 
                    particleEmission.rateOverTimeMultiplier = fireFX._Alpha * particleTrailIntensity);
        }

        // fade Rainbow Shield
        if (fireFXRainbow._Alpha > 0){
            fadeTween = DOTween.To(() =>
                fireFXRainbow._Alpha,
                x => fireFXRainbow._Alpha = x,
                0,
                fadeTime)
                .SetEase(Ease.InFlash, 21, 1);
        }

        // end contact
        contactEmission.enabled = false;
    }

    public void TurnOnShieldEffect()
    {
        // Only acts while the shield is enabled and the contact effect is not already on; it also
        // restarts the fade toward full alpha.
        if (shieldEnabled && !shieldOn) {
            shieldOn = true;

            EnableShield();

            contactSphere.SetActive(true);
            // The shader's _ColorIntense is set to 1 while the contact effect shows and back to 0
            // when it turns off.
            m_contactMaterial.SetFloat("_ColorIntense", 1);
            contactEmission.enabled = true;
        }
    }

    public void TurnOffShieldEffect()
    {
        if (shieldOn) {
            shieldOn = false;

            contactSphere.SetActive(false);
            m_contactMaterial.SetFloat("_ColorIntense", 0);
            contactEmission.enabled = false;
        }
    }

    public void ToggleRainbowShield (bool on)
    {
        rainbowShield.gameObject.SetActive(on);
        Color c = Color.white;
        // Lowers the base sprite's alpha when the rainbow sprite is shown over it.
        c.a = on ? shieldOpacityWithRainbow : defaultShieldAlpha;
        spriteRenderer.color = c;
    }
}
