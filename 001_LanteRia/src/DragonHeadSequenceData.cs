/*
 * Holds one dragon's tunable values for the head sequence as an asset made from the Create menu
 * under Dragon/Head Sequence Data. It covers growls, wiggles, tooth rewards, moving the background
 * away, particles, camera zoom, the jump to and from the head, stab timing, sine-wave motion and
 * world-specific damage. The class only stores data; every field is public and serialized so it
 * can be edited in the inspector. Field initializers give the defaults for newly created assets,
 * while an existing asset keeps its saved values.
 */
using System;
using UnityEngine;

/// <summary>
/// All the stuff about how to interact with the dragon head goes here
/// </summary>
[CreateAssetMenu(menuName = "Dragon/Head Sequence Data", fileName = "HeadSeqData", order = 1)]
public class DragonHeadSequenceData : ScriptableObject
{
    #region Growls
    [Header("Growls")]
    public bool mouthGrowlBehavior;


    public bool growlOnLand;
    public bool growlOnWiggle;

    /// <summary>
    /// The damage axes of these curves run from 0 to 100, the same scale as the Range limits on
    /// BreatheFireThreshold and ToothWiggleThreshold below, so curve inputs and thresholds can be
    /// compared directly.
    /// </summary>
    [Tooltip("How loud to growl (y axis from 0 to 1) based on the amount of damage dealt (x axis from 0 to 100)")]
    public AnimationCurve DamageVsGrowlVolume;
    [Tooltip("How long to wiggle in seconds (y axis) vs how much damage the player dealt from 0 to 100 (x axis)")]
    public AnimationCurve DamageVsWiggleTime;
    [Tooltip("How hard to wiggle (y axis) vs how much damage the player dealt from 0 to 100 (x axis)")]
    public AnimationCurve DamageVsWiggleSpeed;
    public AnimationCurve crackHeadCurve;

    [Header("World 3 Vars")]
    [Tooltip("The times between intermittent wiggles on the chemosphere dragon (or moon!)")]
    public float[] ChemoWiggleTimes;
    public bool incrementWigglesInterruptDamage;
    #endregion

    [Header("Tooth Vars")]
    [Tooltip("The kind of tooth this dragon awards when killed")]
    public jPowerUpManager.DragonToothType toothType;

    #region BGStuff
    [Header("Move-BG-Away Settings")]
    [Tooltip("At what point in the head sequence (seconds) should we start to move the BG? 0 for never.")]
    public float timeToMoveBGAway; // if 0 => never
    public bool bgMoveParentsToCam;
    [Tooltip("How fast should the BG move away?  Use negative num to move down instead of up.")]
    public float bgMoveAwaySpeed = 200;
    [Tooltip("How fast should the BG elements fade away during jump off?  0 for none.")]
    public float bgFadeAwayTime;
    public float bgFadeDelay;
    #endregion

    #region Particles
    [Header("Particles")]
    public GameObject toothPopParticles;
    /// <summary>
    /// Unlike toothPopParticles and killParticles, this takes an array, so several prefabs can be
    /// assigned for the tooth-get moment.
    /// </summary>
    public GameObject[] toothGetParticles;
    public GameObject killParticles;
    public AnimationCurve particleGrowth;
    #endregion

    #region Cam
    [Header("Cam Settings")]
    public float camStartZoom = 120;
    public float camZoomSpeed = 4.5f;
    public float wiggleGrowlVol = 1;
    #endregion

    [Header("Jump To Head Vars")]
    public Vector3 landPosition = new Vector3(22, 22, 0);
    public Vector3 jumpVector = new Vector3(77, 125, 0);

    [Header("Head Sequence Vars")]
    [Tooltip("How soon after a previous stab the player can stab again to get a short stab in seconds")]
    public float TimeToShortStab = .5f;
    [Tooltip("How long the player has to attack the dragon head in seconds")]
    public float HeadSequenceTime = 12.5f;
    [Tooltip("How long to wait before jumping the player off the head in seconds")]
    public float JumpOffDelay = 1.6f;
    [Tooltip("How long for time to slow down after killing the dragon before the jump off")]
    public float SlowDownTime = 1.5f;
    /// <summary>
    /// Range only limits the inspector slider to 0 to 100; a value written from code is not clamped
    /// by it.
    /// </summary>
    [Range(0, 100)]
    [Tooltip("How much damage is required to make the dragon breathe fire")]
    public float BreatheFireThreshold = 10;

    #region WiggleVars
    [Header("Various Wiggle Vars")]
    [Tooltip("True if the player's stabs resets the time until the next intermittent wiggle")]
    public bool StabsResetIntermittentWiggleTime = true;
    [Tooltip("How long between intermittent dragon wiggles")]
    public float TimeUntilIntermittentWiggle = 2;
    [Tooltip("How long for the dragon to do its intermittent wiggle in seconds")]
    public float IntermittentWiggleTime = 0.8f;
    [Tooltip("How fast for the dragon to intermittently wiggle")]
    public float IntermittentWiggleSpeed = 30;
    [Tooltip("How long for the dragon to do its out of time wiggle in seconds")]
    public float OutOfTimeWiggleTime = 1.8f;
    [Tooltip("How fast for the dragon to wiggle when out of time")]
    public float OutOfTimeWiggleSpeed = 32;
    #endregion

    #region SineVars
    [Header("Sine Wave Vars")]
    [Tooltip("Amplitude of the sine wave")]
    public float SineAmp = 12;
    /// <summary>
    /// Each paired time value sits next to the amplitude or speed it belongs to, per the tooltips.
    /// </summary>
    [Tooltip("Time value for the sine wave amplitude")]
    public float SineAmpTime = .6f;
    [Tooltip("Speed of the sine wave")]
    public float SineSpeed = 3;
    [Tooltip("Time value for the sine wave speed")]
    public float SineSpeedTime = .6f;
    #endregion

    #region World2
    [Header("World 2 Vars")]
    [Tooltip("Mesosphere deals constant damage, so this is how much damage per hit")]
    public float MesoDamageDealt = .05f;
    public float totalDamageMult = 1f;
    /// <summary>
    /// Shares the 0 to 100 damage scale with the damage curves and BreatheFireThreshold above.
    /// </summary>
    [Range(0, 100)]
    [Tooltip("How much damage (0-100) is required to make the tooth wiggle")]
    public float ToothWiggleThreshold = 10;
    #endregion

    [Header("Tooth Sequence")]
    public float toothPopPunchTime = .25f;
    public float punchPosAmt = 1.5f;
    public float toothScale = 1.2f;
    public float toothWaitTime = 2;
    public float toothMoveSpeed = 25;
    public float toothMoveAccel = 5;
    public float toothBurstDistance = 15;
    public float toothBailTime = 3;

}
