/*
 * Drives a character aura, which covers its animated sprites, their colors and fades, two
 * colliders, and a flame effect whose intensity eases toward a target each frame. Turning the aura
 * on picks its clip and flame color from the active bread power-up. While it is on, the trigger
 * smashes enemies whose side matches an active power-up. A head-aura variant skips the power-up
 * logic and instead plays a sequence of named clips, starting from HeadSeqStart. AuraOff fades
 * everything out and ends the UI feedback for all three bread power-ups.
 */
using System.Collections.Generic;
using UnityEngine;

public class AuraScript : MonoBehaviour
{
    public bool dragonHeadStarted { get; set; }
    public bool auraOn { get; private set; }
    /// <summary>
    /// Reads the same "_ColorMult" property that AuraOn and HeadSeqStart set on the flame material.
    /// </summary>
    public Color currentColor { get { return flameMeshRenderer.material.GetColor("_ColorMult"); } }

    public tk2dAnimatedSprite auraAnimation { get; private set; }

    [SerializeField]
    BoxCollider charSmashBoxCollider;
    [SerializeField]
    List<tk2dAnimatedSprite> frontSortingSprites;
    [SerializeField]
    Color lightEnergyColor;
    [SerializeField]
    Color darkEnergyColor;
    [SerializeField]
    Color comboEnergyColor;
    [SerializeField]
    public MeshRenderer flameMeshRenderer;
    [SerializeField]
    bool isHeadAura;

    LarryFireMatScript fireEffect;
    jFadeMe fadeMe;
    List<jFadeMe> fadeMeFrontSprites;
    BoxCollider _collider;
    Vector3 defaultLocalPos;
    float fireIntensityTarget;
    bool flamesOff;

    private void Awake()
    {
        _collider = GetComponent<BoxCollider>();
        auraAnimation = GetComponent<tk2dAnimatedSprite>();
        fadeMe = GetComponent<jFadeMe>();
        fadeMeFrontSprites = new List<jFadeMe>();
        foreach (tk2dAnimatedSprite sprite in frontSortingSprites)
        {
            fadeMeFrontSprites.Add(sprite.GetComponent<jFadeMe>());
        }
        defaultLocalPos = transform.localPosition;

        fireEffect = flameMeshRenderer.GetComponent<LarryFireMatScript>();
    }

    private void Start()
    {
        // The aura starts hidden. The fades in AuraOn and AuraOff handle its visibility from then
        // on.
        GetComponent<Renderer>().enabled = false;
        foreach (jFadeMe fademe in fadeMeFrontSprites)
        {
            fademe.GetComponent<Renderer>().enabled = false;
        }
        PlayAuraAnimation("AuraCharge");
        flameMeshRenderer.sortingOrder = -10;
    }

    // Update is called once per frame
    void Update()
    {
        // Intensity rises at 1 per second and falls at 10 per second, clamped at the target. Going
        // from 0 to 1 takes about 1 s, and going back takes about 0.1 s. Turning the flames off
        // forces both values to zero.
        if (fireIntensityTarget == fireEffect.powerIntensity)
            return;

        if (flamesOff)
        {
            fireIntensityTarget = 0;
            fireEffect.powerIntensity = 0;
            return;
        }

        if (fireIntensityTarget > fireEffect.powerIntensity)
        {
            fireEffect.powerIntensity += Time.deltaTime;

            if (fireEffect.powerIntensity > fireIntensityTarget)
                fireEffect.powerIntensity = fireIntensityTarget;
        }
        else
        {
            fireEffect.powerIntensity -= Time.deltaTime * 10;

            if (fireEffect.powerIntensity < fireIntensityTarget)
                fireEffect.powerIntensity = fireIntensityTarget;
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        jEnemy collidingEnemy = collider.gameObject.GetComponent<jEnemy>();
     
        if (collidingEnemy)
        {
            bool shouldSmash = false;
            // Enemies tagged this way are ignored while the character is inside a block cave.
            if (jCharInterface.instance.movement.inBlockCave && collider.CompareTag("DontHitInsideCave"))
            {
                return;
            }

            // LIGHT and DARK enemies use the combined power-up check, but RED enemies need the
            // combo power-up itself to be active.
            if (collidingEnemy.Side == jEnemy.SideOfTheForce.LIGHT)
            {
                shouldSmash = LanteRia.Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_LIGHT);
            }
            else if (collidingEnemy.Side == jEnemy.SideOfTheForce.DARK)
            {
                shouldSmash = LanteRia.Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_DARK);
            }
            else if (collidingEnemy.Side == jEnemy.SideOfTheForce.RED)
            {
                shouldSmash = LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK);
            }

            if (shouldSmash)
            {
                jEnemySmashBox smashBox = collidingEnemy.GetComponentInChildren<jEnemySmashBox>();

                if (smashBox)
                {
                    smashBox.Explode();
                }
            }
        }
    }

    public void TurnOffFlames()
    {
        flamesOff = true;
        fireEffect.gameObject.SetActive(false);
    }

    public void TurnOnFlames()
    {
        flamesOff = false;
        fireEffect.gameObject.SetActive(true);
    }

    public void PlayAuraAnimation(string anim, bool fadeOffOnEnd = false)
    {
        auraAnimation.Play(anim);
        foreach (tk2dAnimatedSprite anim2 in frontSortingSprites)
        {
            anim2.Play(anim);
        }
 
        // Clearing the callback on every play stops an earlier fade-off request from firing when a
        // later clip ends. Only the main sprite's animator gets the callback.
        auraAnimation.Animator.AnimationCompleted = null;
        if (fadeOffOnEnd)
        {
            auraAnimation.Animator.AnimationCompleted = delegate (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
            {
                AuraOff();
            };
        }

    }

    public void SetAuraColor(Color c)
    {
        auraAnimation.color = c;
        foreach (tk2dAnimatedSprite anim in frontSortingSprites)
        {
            anim.color = c;
        }
    }

    public bool IsPlayingBreadAura()
    {
        // True only for the three bread charge clips, not for the head-sequence clips.
        return auraAnimation.IsPlaying("AuraCharge") || auraAnimation.IsPlaying("DarkAuraCharge") || auraAnimation.IsPlaying("ComboAuraCharge");
    }

    public void AuraColliderOn()
    {
        charSmashBoxCollider.enabled = true;
    }

    public void ResetAuraPosition()
    {
        transform.localPosition = defaultLocalPos;
    }

    public void ResetFireEffectIntensity()
    {
        fireIntensityTarget = 0;
    }

    public float GetFireEffectIntensity()
    {
        return fireEffect.powerIntensity;
    }

    public void FireEffectIntensity(float fireintensity)
    {
        fireIntensityTarget = fireintensity;
    }

    /// <summary>
    /// Enables both colliders, resets the sprites to white and fades them in over 0.15 s.
    /// </summary>
    public void AuraOn()
    {
        _collider.enabled = true;
        charSmashBoxCollider.enabled = true;
        auraAnimation.color = Color.white;
        foreach (tk2dAnimatedSprite anim in frontSortingSprites)
        {
            anim.color = Color.white;
        }

        fadeMe.FadeIn(0.15f);
        foreach (jFadeMe fade in fadeMeFrontSprites)
        {
            fade.FadeIn(0.15f);
        }

        auraOn = true;

        // The head aura keeps its current clip and color and gives no power-up feedback.
        if (isHeadAura)
            return;

        // Checks run in priority order: combo first, then light, then dark. If none is active, the
        // clip and flame color stay as they were.
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK))
        {
            PlayAuraAnimation("ComboAuraCharge");
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BREAD_LIGHT_DARK, true);
            flameMeshRenderer.material.SetColor("_ColorMult", comboEnergyColor);
        }
        else if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BREAD_LIGHT))
        {
            PlayAuraAnimation("AuraCharge");
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BREAD_LIGHT, true);
            flameMeshRenderer.material.SetColor("_ColorMult", lightEnergyColor);
        }
        else if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BREAD_DARK))
        {
            PlayAuraAnimation("DarkAuraCharge");
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BREAD_DARK, true);
            flameMeshRenderer.material.SetColor("_ColorMult", darkEnergyColor);
        }
    }

    void LarryReset()
    {
        PlayAuraAnimation("Larry_DRG-SwordRaised");
    }

    /// <summary>
    /// Goes back to the sword-raised clip and clears the older completion delegates on the main and
    /// front sprites.
    /// </summary>
    void LarryIdleDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        PlayAuraAnimation("Larry_DRG-SwordRaised");
        auraAnimation.animationCompleteDelegate = null;
        foreach (tk2dAnimatedSprite anim in frontSortingSprites)
        {
            anim.animationCompleteDelegate = null;
        }
    }

    /// <summary>
    /// Only the head aura runs the sequence; any other aura just turns off. The head aura gets the
    /// light flame color, is turned on, plays its spawn clip and jumps to a fixed local offset.
    /// </summary>
    public void HeadSeqStart()
    {
        if (!isHeadAura)
        {
            AuraOff();
            return;
        }

        flameMeshRenderer.material.SetColor("_ColorMult", lightEnergyColor);
        TurnOnFlames();
        AuraOn();
        auraAnimation.color = Color.white;
        foreach (tk2dAnimatedSprite anim in frontSortingSprites)
        {
            anim.color = Color.white;
        }
        dragonHeadStarted = true;

        PlayAuraAnimation("LarrySpawn");
        auraAnimation.animationCompleteDelegate = null;
        foreach (tk2dAnimatedSprite anim in frontSortingSprites)
        {
            anim.animationCompleteDelegate = null;
        }

        transform.localPosition = new Vector3(-1.5f, 7f, 0);
    }

    public void Larry_DRG_SwordRaised()
    {
        PlayAuraAnimation("Larry_DRG-SwordRaised");
    }

    public void Larry_DRG_LosingBalance()
    {
        PlayAuraAnimation("Larry_DRG-LosingBalance");
    }

    public void Larry_DRG_Exit()
    {
        PlayAuraAnimation("LarryExit", true);
    }

    public void Larry_DRG_SwordUp()
    {
        PlayAuraAnimation("Larry_DRG-SwordUp");
    }

    public void Larry_DRG_ShortStab()
    {
        PlayAuraAnimation("Larry_DRG-ShortStab");
    }

    public void Larry_DRG_StabUp()
    {
        PlayAuraAnimation("Larry_DRG-StabUp");
    }

    public void Larry_DRG_ShortStabUp()
    {
        PlayAuraAnimation("Larry_DRG-ShortStabUp");
    }

    public void Larry_DRG_DragonLanding()
    {
        PlayAuraAnimation("Larry_DRG-DragonLanding");
    }

    public void AuraOff(bool instant = false)
    {
        _collider.enabled = false;
        charSmashBoxCollider.enabled = false;
        // References are looked up again here if they are missing, so AuraOff still works when the
        // cached ones were never filled.
        if (fadeMe == null)
        {
            fadeMe = GetComponent<jFadeMe>();
        }
        if (fadeMeFrontSprites == null || fadeMeFrontSprites.Count == 0)
        {
            fadeMeFrontSprites = new List<jFadeMe>();
            foreach (tk2dAnimatedSprite sprite in frontSortingSprites)
            {
                fadeMeFrontSprites.Add(sprite.GetComponent<jFadeMe>());
            }
        }

        // An instant request still goes through the fade, but lasts only 0.001 s instead of 0.2 s.
        fadeMe.FadeOut(instant ? 0.001f : 0.2f);
        foreach (jFadeMe fade in fadeMeFrontSprites)
        {
            fade.FadeOut(instant ? 0.001f : 0.2f);
        }

        // Feedback for all three bread types ends no matter which one was active.
        jUIPowerUpManager.m_instance.PowerupEndFeedback(PowerUpType.BREAD_LIGHT, 0.33f);
        jUIPowerUpManager.m_instance.PowerupEndFeedback(PowerUpType.BREAD_DARK, 0.33f);
        jUIPowerUpManager.m_instance.PowerupEndFeedback(PowerUpType.BREAD_LIGHT_DARK, 0.33f);

        auraOn = false;
    }


}
