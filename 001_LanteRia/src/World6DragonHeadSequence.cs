/*
 * Runs the world-6 dragon head fight on the shared DragonHeadSequence base with no animation or
 * roar logic of its own. Wiggle and damage hooks advance a wrapping index into the data's wiggle
 * intervals, and every ending here goes through CrashDown: dragon death starts a hard crash, while
 * a jump-off with the dragon still alive starts one that is soft when the player is a pacifist or
 * hasDied is false. crashStarted stops the jump-off from starting a second crash, and CrashDown
 * sets finishedHeadSequence once the ground lands, then hands over to the Ending.
 */
#pragma warning disable 0429
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// World6 Head sequence (Yaga). The most basic head sequence
/// </summary>
public class World6DragonHeadSequence : DragonHeadSequence
{
    //Sequence end
    [Header("Yaga Head Sequence")]
    [SerializeField] Transform groundCrashTransform;
    [SerializeField] ParticleSystem crashParticles;

    //Skips
    Ending endingRun;

    //Hit
    int wiggleIndex;

    /// <summary>
    /// Lets OutOfTime run the base at most once, and never after the dragon's health reaches zero.
    /// </summary>
    bool outOfTimeGate;
    bool crashStarted;


    const float CRASH_TIME = 6f;
    const float CRASH_SMASH_TIME = 2f;
    const float CRASH_SMASH_TIME_DRILLTOP = 4f;
    const float CRASH_WAIT_BEAT = 3f;
    /// <summary>
    /// Because CrashDown tweens with From(), the ground starts at this local offset and moves to
    /// its placed position.
    /// </summary>
    [SerializeField] Vector3 groundCrashOffScreenOffset = new Vector3(500f, -250f, 0f);


    void Awake()
    {
        //Init crash down object
        groundCrashTransform.gameObject.SetActive(false);

        //Cache ending run object for killing later
        endingRun = FindObjectOfType<Ending>();
    }

    /// <summary>
    /// Calls the base on every input, even after finishedHeadSequence is set.
    /// </summary>
    protected override bool DoAttackInput()
    {
        bool hit = base.DoAttackInput();

        //If attack input succeeded, force the next wiggle
        if (hit && data.incrementWigglesInterruptDamage)
        {
            IncrementWiggleIndex();
        }

        return hit;
    }

    protected override void InitHeadSequence()
    {
        base.InitHeadSequence();

        groundCrashTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each interval in ChemoWiggleTimes is used once before the index moves on, wrapping to the
    /// first at the end.
    /// </summary>
    protected override void DoWiggleCheck()
    {
        if (timeSinceLastWiggle > data.ChemoWiggleTimes[wiggleIndex])
        {
            DoIntermittentWiggle();
            timeSinceLastWiggle = 0f;
            IncrementWiggleIndex();
        }
    }

    protected override void DoIntermittentWiggle()
    {
        //Prevent wiggles during death anim
        if (DragonHealth <= 0)
        {
            return;
        }
        base.DoIntermittentWiggle();
    }

    void IncrementWiggleIndex()
    {
        wiggleIndex += 1;
        if (wiggleIndex >= data.ChemoWiggleTimes.Length)
        {
            wiggleIndex = 0;
        }
    }

    public override void DealDamage(float damage)
    {
        base.DealDamage(damage);

        //When dragonHealth has decremented to 0, do not interrupt wiggle animation
        if (DragonHealth <= 0)
        {
            return;
        }

        if (!data.incrementWigglesInterruptDamage)
        {
            IncrementWiggleIndex();
        }

    }

    protected override void OnDragonDeath()
    {
        base.OnDragonDeath();

        //Update total time for the crash down
        totalAttackTime -= CRASH_TIME;
        // Hard crash: the ground accelerates in and the impact effects play.
        StartCoroutine(CrashDown());
    }

    protected override void OutOfTime()
    {
        if (outOfTimeGate || DragonHealth <= 0)
        {
            return;
        }
        outOfTimeGate = true;

        base.OutOfTime();
    }

    protected override IEnumerator DoJumpOff()
    {
        yield return StartCoroutine(base.DoJumpOff());

        //If not died as result of jumpoff, then crashdown because did not die
        if (DragonHealth > 0f && !crashStarted)
        {
            StartCoroutine(CrashDown(jCharInterface.instance.pacifist || !hasDied));
        }
    }

    /// <summary>
    /// Disables pausing, swaps Syd's auras after one frame, sets the background to crash scrolling
    /// outside the level editor, then tweens the ground in over 6 s. A hard crash adds particles,
    /// shake, smash sound and a 2 s wait; the background then stops and the Ending starts with the
    /// pacifist flag and data.
    /// </summary>
    IEnumerator CrashDown(bool softCrash = false)
    {
        crashStarted = true;
        jMusic.m_instance.PlayEndingSong();

        //Larry no slide on kill since drill gets broken
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        BillOfSale.instance.FadeMult(false, false);
        if (jCharInterface.instance.WhoAmI == Character.Syd && Aura)
        {
            Aura.Larry_DRG_Exit();
            Aura.ResetFireEffectIntensity();
            yield return null;
            var move = jCharInterface.instance.movement as jSydneyMovement;
            move.KillAura.gameObject.SetActive(true);
            move.HeadAura.gameObject.SetActive(false);
        }

        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Crashing, 0.5f);
        }
        groundCrashTransform.gameObject.SetActive(true);
        // From() swaps ends, so the ground jumps to the off-screen offset and returns; OutQuad
        // lands softly, InQuad speeds into the impact.
        yield return groundCrashTransform.DOLocalMove(groundCrashOffScreenOffset, CRASH_TIME).From().SetEase(softCrash ? Ease.OutQuad : Ease.InQuad).WaitForCompletion();

        finishedHeadSequence = true; //enable win condition
        if (!softCrash)
        {
            crashParticles.Play(true);
            CameraManager.instance.StartShake(2f, 10f);
            jMusic.m_instance.PlayDownSmashHitSFX();
        }

        jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Still, 0f);
        groundCrashTransform.SetParent(null, true);
        yield return null;

        if (!softCrash)
        {
            float t = 0;
            while (t < CRASH_SMASH_TIME)
            {
                yield return null;
                t += Time.deltaTime;
            }
        }

        endingRun.StartEnding(jCharInterface.instance.pacifist, data);
    }
}
