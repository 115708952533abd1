/*
 * Runs the world-5 dragon head fight on top of the shared DragonHeadSequence base, driving a Spine
 * skeleton, sound effects and tweens through overridden hooks. InitHeadSequence starts a timed
 * intro, and AttackStart ends the camera-pinned entrance and lifts the ground away. Wiggle and
 * damage hooks pick roar animations, while the roaringBig/roaringSmall flags, cleared by the
 * Complete callback, keep roars from overlapping. Death, running out of time and jumping off each
 * start a coroutine chain: CrashDown for a kill or a pacifist driller, PacifistEnding for other
 * pacifists, and EatPlayerSequence when time runs out with the dragon alive and the player not a
 * pacifist. finishedHeadSequence, set late in CrashDown, stops later attack input from reaching
 * the base class.
 */
#pragma warning disable 0429
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Spine.Unity;
using Rewired;

/// <summary>
/// world5 head sequence (Ijeoma). Ends in one of three ways: a crash down when the dragon dies
/// (soft crash for a pacifist driller), the pacifist ending, or EatPlayerSequence when time runs out.
/// </summary>
public class World5DragonHeadSequence : DragonHeadSequence
{
    //Sequence start
    [Header("Ijeoma Head Sequence")]
    [SerializeField] SkeletonAnimation skeletonAnim;
    /// <summary>
    /// Ground the head rests on; it is shifted by the background's ground offset at init, then
    /// unparented and driven upward in FlyUp.
    /// </summary>
    [SerializeField] Transform groundTransform;
    
    //World 5 specific
    [Header("Crash Down")]
    [SerializeField] Transform groundCrashTransform;
    [SerializeField] ParticleSystem crashParticles;
    /// <summary>
    /// Local position the crash ground tweens to; it starts at groundCrashOffScreenOffset, which is
    /// 45 units lower with these defaults.
    /// </summary>
    [SerializeField] Vector3 groundCrashOffset = new Vector3(0f, -30f, 0f);
    [SerializeField] Vector3 groundCrashOffScreenOffset = new Vector3(0f, -75f, 0f);

    #region SFX
    [Header("SFX")]
    [SerializeField]
    SoundSettings.SFX sfxIntro;
    [SerializeField]
    SoundSettings.SFX sfxGrowlShort;
    [SerializeField]
    SoundSettings.SFX sfxGrowlLong;
    #endregion
    //Skips
    Ending endingRun;
    /// <summary>
    /// Set while a roar animation plays and cleared by AnimationState_Complete; no new roar starts
    /// from a wiggle while either flag is set, and EatPlayerSequence waits for both to clear.
    /// </summary>
    bool roaringBig;
    bool roaringSmall;


    //animation names
    const string ENTER = "HeadEnter";
    const string LOOP = "HeadLoop";
    const string ROAR_SMALL = "RoarSmall";
    const string ROAR_BIG = "RoarBig";
    const string DEATH = "Death";
    const string EAT_PLAYER = "Eat Player";
    const string TO_SMILE = "toSmile";
    const string SMILING = "pant";



    //Hit
    float t; //timer
    /// <summary>
    /// Turned on at dragon death so Update accumulates t; the same field t is also reset and reused
    /// as the wait timer inside EatPlayerSequence.
    /// </summary>
    bool countTime;
    bool entering;
    /// <summary>
    /// Head position relative to the camera while entering, applied every frame in Update so the
    /// head follows camera movement.
    /// </summary>
    Vector3 offset = new Vector3(-305f, -40f, 150f);
    const float INTRO_DELAY_TIME = 3.478f;
    const float INTRO_SFX_TIME = 2.0f;

    //WiggleIndex
    int wiggleIndex;
    /// <summary>
    /// A single hit above this value forces a big roar in DealDamage, even over a running small
    /// roar: a 0.05 hit roars, a 0.03 hit does not.
    /// </summary>
    const float ROAR_DMG = 0.03f; //Ijeoma roars after more than this much damage


    /// <summary>
    /// Complete fires when a roar animation ends, which is what releases the roar flags; OnDestroy
    /// removes the same handler.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        //Setup anims
        skeletonAnim.AnimationState.Complete += AnimationState_Complete;
    }
    protected override void OnDestroy()
    {
        skeletonAnim.AnimationState.Complete -= AnimationState_Complete;
        base.OnDestroy();
    }

    /// <summary>
    /// Unity runs Awake before Start, so the crash ground is hidden and the Ending reference is
    /// cached before Start runs.
    /// </summary>
    void Awake()
    {
        //Init crash down object
        groundCrashTransform.gameObject.SetActive(false);

        //Cache ending run object for killing later
        endingRun = FindObjectOfType<Ending>();
    }
    void Update()
    {
        if (entering)
        {
            //update position during enter anim
            skeletonAnim.transform.position = CameraManager.instance._transform.position + offset;
        }

        if (countTime)
        {
            t += Time.deltaTime;
        }

    }

    /// <summary>
    /// Hides the crash ground again, moves the ground by the background's offset only when that
    /// background exists, records whether the gauntlet power-up is active as the driller flag later
    /// used to pick an ending, then starts the timed intro.
    /// </summary>
    protected override void InitHeadSequence()
    {
        base.InitHeadSequence();

        //ensure runs
        groundCrashTransform.gameObject.SetActive(false);
       
        if (EarthNightBG.instance)
        {
            groundTransform.position += Vector3.up * EarthNightBG.instance.groundOffsetY;
        }

        jCharInterface.instance.driller = jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.GAUNTLET);
        StartCoroutine(WaitAndStartIntro());
    }

    /// <summary>
    /// Only roar completions matter here; clearing the flag lets the next wiggle or heavy hit start
    /// a new roar.
    /// </summary>
    void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == ROAR_BIG)
        {
            roaringBig = false;
        }
        else if (trackEntry.Animation.Name == ROAR_SMALL)
        {
            roaringSmall = false;
        }
    }

    /// <summary>
    /// Waits INTRO_DELAY_TIME in scaled seconds before starting the Spine enter animation, firing
    /// the intro growl once at the 2 s mark; the local t hides the field t. At normal time scale
    /// the growl lands about 1.48 s before the animation starts.
    /// </summary>
    IEnumerator WaitAndStartIntro()
    {
        entering = true;

        //play sfx with delay
        bool sfxPlayed = false;
        float t = 0f;
        while (t < INTRO_DELAY_TIME)
        {
            yield return null;

            //entrance length
            t += Time.deltaTime;

            //play roar sfx
            if (!sfxPlayed && t >= INTRO_SFX_TIME)
            {
                sfxPlayed = true;
                jMusic.m_instance.PlayDragonGrowlSFX(sfxIntro);
            }
        }

        //start skeletonanim
        skeletonAnim.timeScale = 1.0f;
        // Enter plays once, and the loop is queued with no delay so it takes over when Enter
        // finishes.
        skeletonAnim.AnimationState.SetAnimation(0, ENTER, false);
        skeletonAnim.AnimationState.AddAnimation(0, LOOP, true, 0.0f);
    }

    /// <summary>
    /// Attack input stops reaching the base once the crash has set finishedHeadSequence; a
    /// successful hit can also advance the wiggle schedule when the data asks for that.
    /// </summary>
    protected override bool DoAttackInput()
    {
        bool hit = false;

        if (!finishedHeadSequence)
        {
            hit = base.DoAttackInput();
        }

        if (hit && data.incrementWigglesInterruptDamage)
        {
            IncrementWiggleIndex();
        }

        return hit;
    }

    protected override void DoWiggleCheck()
    {
        // ChemoWiggleTimes gives the interval before each wiggle in turn; with times {2, 3} the
        // head wiggles after 2 s, then 3 s, then 2 s again as the index wraps.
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

        //don't stomp
        if (!roaringBig && !roaringSmall)
        {
            //random roar small/big choice
            bool roarSmall = Random.value <= 0.5f;
            // Exactly one flag is set, matching the animation picked next, so that animation's
            // Complete callback clears it.
            this.roaringSmall = roarSmall;
            this.roaringBig = !roarSmall;

            //Set anim, queue up loop
            skeletonAnim.AnimationState.SetAnimation(0, roarSmall ? ROAR_SMALL : ROAR_BIG, false);
            // Queuing the loop returns the head to idle once the roar ends.
            skeletonAnim.AnimationState.AddAnimation(0, LOOP, true, 0f);

            //Growl sfx
            jMusic.m_instance.PlayDragonGrowlSFX(roarSmall ? sfxGrowlShort : sfxGrowlLong);
        }

    }

    /// <summary>
    /// Wraps to zero at the array length, so an array of length 3 cycles 0, 1, 2, 0.
    /// </summary>
    void IncrementWiggleIndex()
    {
        wiggleIndex += 1;
        if (wiggleIndex >= data.ChemoWiggleTimes.Length)
        {
            wiggleIndex = 0;
        }
    }

    /// <summary>
    /// After the base applies the damage, a living dragon advances the wiggle schedule on every hit
    /// unless the data ties that to input instead, and a hit over ROAR_DMG starts a big roar.
    /// </summary>
    public override void DealDamage(float damage)
    {
        base.DealDamage(damage);

        //If dragon has died, don't do damagestuff
        if (DragonHealth <= 0)
        {
            return;
        }

        if (!data.incrementWigglesInterruptDamage)
        {
            IncrementWiggleIndex();
        }

        //Big wiggle if enough damage 
        if (!roaringBig && damage > ROAR_DMG)
        {
            // A big roar may cut off a small one, so both flags are set below to describe the big
            // roar alone.
            PlayGrowlSFX(data.wiggleGrowlVol, false);
            skeletonAnim.AnimationState.SetAnimation(0, ROAR_BIG, false);
            skeletonAnim.AnimationState.AddAnimation(0, LOOP, true, 0f);

            roaringBig = true;
            roaringSmall = false;

            //Growl sfx
            jMusic.m_instance.PlayDragonGrowlSFX(sfxGrowlLong);
        }



    }

    /// <summary>
    /// Lets OutOfTime run its body at most once.
    /// </summary>
    bool outOfTimeGate;
    /// <summary>
    /// Three outcomes: a living dragon with a non-pacifist player eats the player; a pacifist gets
    /// the smile and the end-of-sequence cleanup; a dead dragon with a non-pacifist player gets
    /// only the base handling.
    /// </summary>
    protected override void OutOfTime()
    {
        if (outOfTimeGate)
        {
            return;
        }
        outOfTimeGate = true;

        base.OutOfTime();

        //Eat Player sequence if dragon has not died and we're not smiling
        if (!hasDied && !jCharInterface.instance.pacifist)
        {
            StartCoroutine(EatPlayerSequence());
        }
        else if (jCharInterface.instance.pacifist)//smile
        {
            skeletonAnim.AnimationState.SetAnimation(0, TO_SMILE, false);
            skeletonAnim.AnimationState.AddAnimation(0, SMILING, true, 0f);

            //start ending
            StartCoroutine(EndHeadSequence());
        }

    }

    /// <summary>
    /// Plays the death animation, starts the t counter, awards one tooth and, outside the level
    /// editor, counts the kill for the current character, then runs the cleanup and the hard crash.
    /// </summary>
    protected override void OnDragonDeath()
    {
        base.OnDragonDeath();

        skeletonAnim.AnimationState.SetAnimation(0, DEATH, false);

        countTime = true;

        jPowerUpManager.instance.GiveTooth(toothType, 1);

        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {

            if (jCharInterface.instance.WhoAmI == Character.Syd)
            {

                SavedGameManager.instance.PlusOneKillSyd();
            }
            else
            {
                SavedGameManager.instance.PlusOneKillStan();
            }
        }

        //end head sequence
        StartCoroutine(EndHeadSequence());

        //fix timings
        totalAttackTime -= CRASH_TIME;
        // softCrash is false here, so the ground speeds into an impact with particles and camera
        // shake.
        StartCoroutine(CrashDown());
    }

    /// <summary>
    /// Ends the entrance so Update stops pinning the head to the camera; the player is reparented
    /// with its world position kept so it rides the rotating parent.
    /// </summary>
    protected override void AttackStart()
    {
        base.AttackStart();

        //Not entering anymore
        entering = false;

        //change parent to playerparent so player moves with rotating playerparent
        jCharInterface.instance._transform.SetParent(playerParent.transform, true);

        //Sin wave settings
        SineWave.SetAmp(data.SineAmp, data.SineAmpTime);
        SineWave.SetSpeed(data.SineSpeed, data.SineSpeedTime);

        // FlyUp does nothing when there is no EarthNightBG.
        StartCoroutine(FlyUp());
    }

    /// <summary>
    /// Pacifists hear the ending song before the base jump-off runs; after it completes, pacifist
    /// drillers get the soft crash and other pacifists the drill-load ending, while non-pacifists
    /// get nothing extra here.
    /// </summary>
    protected override IEnumerator DoJumpOff()
    {
        if (jCharInterface.instance.pacifist)
        {
            jMusic.m_instance.PlayEndingSong();
        }

        yield return StartCoroutine(base.DoJumpOff());
        //pacifist: soft crash down for driller, otherwise pacifist ending
        if (jCharInterface.instance.pacifist)
        {
            if (jCharInterface.instance.driller)
            {
                yield return StartCoroutine(CrashDown(true));
            }
            else
            {
                yield return StartCoroutine(PacifistEnding());
            }
        }
    }

    /// <summary>
    /// Disables pausing and fades the sale display; for Syd with an Aura, waits a frame, then polls
    /// until LarryExit stops playing before swapping the head aura for the kill aura.
    /// </summary>
    IEnumerator EndHeadSequence()
    {
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        BillOfSale.instance.FadeMult(false, false);

        //disable slide on kill
        if (jCharInterface.instance.WhoAmI == Character.Syd && Aura)
        {
            Aura.Larry_DRG_Exit();
            Aura.ResetFireEffectIntensity();
            yield return null;
            while (Aura.auraAnimation.IsPlaying("LarryExit"))
            {
                yield return null;
            }
            var move = jCharInterface.instance.movement as jSydneyMovement;
            move.KillAura.gameObject.SetActive(true);
            move.HeadAura.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Detaches the ground, keeping its world position, and translates it each frame for the
    /// background's flyTime. The background velocity is mirrored on x and its y multiplied by 5, so
    /// (2, 3, 0) becomes (-2, 15, 0) units per second, applied in the ground's local axes since
    /// Translate defaults to Space.Self.
    /// </summary>
    IEnumerator FlyUp()
    {

        if (!EarthNightBG.instance)
        {
            yield break;
        }

        EarthNightBG.instance.HeadSeqFlyUp();

        groundTransform.SetParent(null, true);
        Vector3 groundVel = EarthNightBG.instance.headSeqFlyVel;
        groundVel.x *= -1;
        groundVel.y *= 5.0f;
        float t = 0f;
        while (t < EarthNightBG.instance.flyTime)
        {
            yield return null;
            t += Time.deltaTime;
            groundTransform.Translate(groundVel * Time.deltaTime);
        }
    }
    const float TAKE_OFF_YSPEED_MULT = 5f;

    /// <summary>
    /// Length of the crash-ground tween; OnDragonDeath also subtracts it from totalAttackTime.
    /// </summary>
    const float CRASH_TIME = 7.4f;
    const float CRASH_SMASH_TIME = 2f;



    /// <summary>
    /// Longer than the waits before the pacifist ground tween is killed at about 13 s, so that
    /// tween never reaches its end.
    /// </summary>
    const float PACIFIST_GROUND_TIME = 14f;

    [Header("Pacifist")]
    [SerializeField] Vector3 pacifistGroundOffset = new Vector3(-800f, 42f, 0f);
    /// <summary>
    /// Wait before the pacifist drill load starts; CrashDown also passes it as the second shake
    /// argument.
    /// </summary>
    const float EXIT_TIME_PACIFIST = 10f;

    /// <summary>
    /// Eases time back to normal, plays the ending song unless the player is a pacifist, raises the
    /// crash ground from its off-screen offset over CRASH_TIME, then sets finishedHeadSequence. A
    /// hard crash adds particles, shake, smash sound and a 2 s pause; a soft crash sends the head
    /// off by (500, 500) over 4 s instead. Both detach ground and head, stop player input and start
    /// the drill-top ending for drillers or the normal ending otherwise.
    /// </summary>
    IEnumerator CrashDown(bool softCrash = false)
    {
        //Restore timescale
        if (Time.timeScale < 1f)
        {
            // SetUpdate(true) runs the tween on unscaled time, so it still finishes while
            // timeScale is low: from 0.2 it reaches 1 in half a real second.
            DOTween.To(() => Time.timeScale, x => { Time.timeScale = x; }, 1f, 0.5f).SetUpdate(true);
        }

        //Assign ending music and sfx
        if (!jCharInterface.instance.pacifist)
        {
            jMusic.m_instance.PlayEndingSong(jCharInterface.instance.driller);
        }
        EarthNightBG.instance.HeadSeqCrashDown();
        groundCrashTransform.gameObject.SetActive(true);
        groundCrashTransform.localPosition = groundCrashOffScreenOffset;
        // OutQuad slows into place for a soft landing; InQuad speeds up into the impact.
        yield return groundCrashTransform.DOLocalMove(groundCrashOffset, CRASH_TIME).SetEase(softCrash ? Ease.OutQuad : Ease.InQuad).WaitForCompletion();

        finishedHeadSequence = true; //enable win condition
        if (!softCrash)
        {
            crashParticles.Play(true);
            CameraManager.instance.StartShake(2f, EXIT_TIME_PACIFIST);
            jMusic.m_instance.PlayDownSmashHitSFX();
        }

        groundCrashTransform.SetParent(null, true);
        EarthNightBG.instance.EndHeadSequence();
        jCharInterface.instance.movement.DeactivateInput(true);
        skeletonAnim.transform.SetParent(null, true);
        yield return null;

        if (softCrash)
        {
            // SetRelative makes the target an offset from the head's current position.
            skeletonAnim.transform.DOMove(new Vector3(500, 500, 0), 4.0f).SetRelative(true).SetEase(Ease.InSine);
        }

        if (!softCrash)
        {
            float t = 0;
            while (t < CRASH_SMASH_TIME)
            {
                yield return null;
                t += Time.deltaTime;
            }
        }

        // The driller ending gets the crash ground, which was detached above so it stays where it
        // landed.
        if (jCharInterface.instance.driller)
        {
            endingRun.StartDrillTopEnding(groundCrashTransform);
        }
        else
        {
            endingRun.StartEnding(false, null);
        }
    }


    /// <summary>
    /// Timeline: the ground tween begins, at 10 s the player is detached and the drill load starts
    /// a frame later, at about 13 s the ground tween is killed wherever it stands, at about 22 s
    /// the game warps to world 6, and 2 s after that the drill load is ended.
    /// </summary>
    IEnumerator PacifistEnding()
    {
        //Play idle player animation
        jCharInterface.instance.movement.PlayAnim(jCharInterface.instance.WhoAmI == Character.Syd ? "DRG-SwordRaised" : "DRG-OnHead", -1); 

        //Teardown, but don't do SFX aka almost exact copy of crashdown
        EarthNightBG.instance.HeadSeqCrashDown();
        groundCrashTransform.gameObject.SetActive(true);
        groundCrashTransform.localPosition = groundCrashOffScreenOffset;

        Tween groundTween = groundCrashTransform.DOLocalMove(pacifistGroundOffset, PACIFIST_GROUND_TIME);

        float t = 0;
        while (t < EXIT_TIME_PACIFIST)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //Change parent and allow for drill anim to play but still fall to bottom of drill
        jCharInterface.instance._transform.parent = null;
        yield return null;
        DrillLoad drillLoad = (DrillLoad)FindObjectOfType(typeof(DrillLoad));
        drillLoad.StartDrillLoad();
        // One timer spans both waits after StartDrillLoad: the ground tween is killed at 3 s and
        // the warp comes at 12 s.
        t = 0;
        while (t < 3f)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //cancel ground tween after drillload gate time
        groundTween.Kill();

        //wait for rest of drill load
        while (t < 12f)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //Warp to world 6
        jLevelManager.m_Instance.WarpToWorld(6, true);

        //wait a bit for transition to finish
        t = 0;
        while (t < 2f)
        {
            yield return null;
            t += Time.deltaTime; //not unscaled time but whatever
        }

        drillLoad.EndDrillLoad();
    }

    //Eat player sequence
    const float TIME_TO_THROW_PLAYER = 2.335f;
    const float THROW_PLAYER_DIST = 100f;
    const float THROW_PLAYER_TIME = 0.75f;
    const float EAT_PLAYER_CAM_DOWN_Y = -14f;
    const float EAT_PLAYER_THROW_UP_TIME = 2.5f;
    const float EAT_PLAYER_TIME_TO_DEATH = 2f;
    /// <summary>
    /// Stops the attack wave, waits out any roar, stops input and plays the grab, throws the player
    /// 100 units up in 0.75 s, then after 0.48 s moves the camera down, flips and reparents the
    /// player and drops them to local (310, 0) over 1.75 s with a brief slowdown, then plays the
    /// death music and hurt flash and, 2 real seconds later, the player death call.
    /// </summary>
    IEnumerator EatPlayerSequence()
    {
        //Stop attacking
        SineWave.KillDragon(true);

        // Waiting here keeps the eat animation from cutting off a roar.
        while (roaringBig || roaringSmall)
        {
            yield return null;
        }

        //Stop lightning
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            EarthNightBG.instance.doLightning = false;
        }

        //deactivate input and set up player
        jCharInterface.instance.movement.DeactivateInput(true);
        yield return null;

        //Grab player
        skeletonAnim.AnimationState.SetAnimation(0, EAT_PLAYER, false);
        skeletonAnim.AnimationState.AddAnimation(0, LOOP, true, 0f);

        //wait till throw
        t = 0f;
        while (t < TIME_TO_THROW_PLAYER)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //Move player up and over
        CameraManager.instance.totalCamFreeze = true;
        jCharInterface.instance.transform.SetParent(null, true);
        jCharInterface.instance.charAnimation.Play("DRG - IjeomaDeath");
        // Relative move: the player rises 100 units from the current y, slowing near the top.
        yield return jCharInterface.instance.transform.DOMoveY(THROW_PLAYER_DIST, THROW_PLAYER_TIME).SetEase(Ease.OutSine).SetRelative(true).WaitForCompletion();

        //Wait a bit
        t = 0f;
        while (t < TIME_BEFORE_FALLBACK)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //Move camera down, then player up back and down
        CameraManager.instance.ChangeCamState(CameraState.ENDING);
        CameraManager.instance._transform.DOMoveY(transform.position.y + EAT_PLAYER_CAM_DOWN_Y, EAT_PLAYER_THROW_UP_TIME).SetEase(Ease.Linear);
        // Negative scale on every axis mirrors the falling character, sized 1.3 for Syd and 1.25
        // otherwise.
        jCharInterface.instance.transform.localScale = -Vector3.one * (jCharInterface.instance.WhoAmI == Character.Syd ? 1.3f : 1.25f);
        jCharInterface.instance.sortingGroup.sortingLayerName = "Playfiled FG";
        jCharInterface.instance.charAnimation.Play("DeathFallLoop");
        // The new parent is the head's grandparent, with world position kept; resetting rotation
        // drops any inherited tilt before the local x is set.
        jCharInterface.instance.transform.SetParent(transform.parent.parent, true);
        jCharInterface.instance.transform.rotation = Quaternion.identity;
        yield return null;

        //move x position back 
        var pos = jCharInterface.instance.transform.localPosition;
        pos.x = FALL_BACK_X;
        jCharInterface.instance.transform.localPosition = pos;

        //Fall player back down to arena
        jCharInterface.instance.transform.DOLocalMoveY(FALL_BACK_Y, FALL_BACK_TIME).SetEase(Ease.Linear);

        bool slowDownHappened = false;
        bool slowDownEnded = false;
        // Automatic animation is turned off and the animation is stepped by unscaled time each
        // frame, so it plays at full speed during the slowdown.
        jCharInterface.instance.charAnimation.enabled = false;
        t = 0f;
        // t uses scaled time, matching the scaled fall tween: at 1.2 s time slows to 0.2 over 0.2
        // real seconds, and at 1.4 s it returns to 1 over 1 real second, so the 0.2 scaled seconds
        // between take roughly 0.6 real seconds.
        while (t < FALL_BACK_TIME)
        {
            jCharInterface.instance.charAnimation.UpdateAnimation(Time.unscaledDeltaTime);
            yield return null;
            t += Time.deltaTime;

            //Timescale changes
            if (!slowDownHappened && t > TIME_TO_SLOWDOWN)
            {
                slowDownHappened = true;
                StartCoroutine(ToTimeScale(0.2f, 0.2f));
            }

            if (!slowDownEnded && t > TIME_TO_END_SLOWDOWN)
            {
                slowDownEnded = true;
                StartCoroutine(ToTimeScale(1f, 1f));
            }
        }

        jMusic.m_instance.SetHeadMusicTime(36f);
        jMusic.m_instance.PlayDead();

        //Hurt flash
        jUIControl.m_Instance.HUD.FlashHurt();
        jCharInterface.instance.PlayHurtSFX();

        t = 0f;
        // Unscaled, so this wait is 2 real seconds even if the time scale has not fully returned
        // to 1.
        while (t < EAT_PLAYER_TIME_TO_DEATH)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        jCharInterface.instance.charAnimation.enabled = false;
        jCharInterface.instance.PlayerDeathIjeoma();
    }
    const float TIME_BEFORE_FALLBACK = 0.48f;
    const float FALL_BACK_X = 310f;
    const float FALL_BACK_Y = 0f;
    const float FALL_BACK_TIME = 1.75f;
    const float TIME_TO_SLOWDOWN = 1.2f;
    const float TIME_TO_END_SLOWDOWN = 1.4f;
    /// <summary>
    /// Lerps Time.timeScale from its current value to the target over fadeTime real seconds and
    /// keeps fixedDeltaTime at 0.02 times the scale, so physics steps shrink with time; going from
    /// 1 to 0.2 over 0.2 s gives 0.6 and a 0.012 step halfway. The last assignment lands exactly on
    /// the target, and a fadeTime of 0 skips the loop and sets it at once.
    /// </summary>
    IEnumerator ToTimeScale(float timeScale, float fadeTime)
    {
        float startTimeScale = Time.timeScale;

        float t = 0f;
        while (t < fadeTime)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
            Time.timeScale = Mathf.Lerp(startTimeScale, timeScale, t / fadeTime);
            Time.fixedDeltaTime = Time.timeScale * 0.02f;
        }

        Time.timeScale = timeScale;
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
    }

 
}
