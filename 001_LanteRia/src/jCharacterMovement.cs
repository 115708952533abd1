/*
 * Drives the player character each physics step. FixedUpdate first applies cookie power-up
 * scaling, then dispatches on movementMode. The RUN and boss-approach modes call RunMode, which
 * runs DoJump's per-runState logic (ground contact, jump start, air control), then any bounce or
 * fire request queued by TriggerBounce or TriggerFire, then gravity and animation upkeep. Jumps
 * work in two phases: FirstJump, EnemyBounce and similar methods set firstJumpVelocity,
 * jumpForceOverTimeUpPower and JumpCount, and while runState is JUMPINGOFF, JumpForceOverTime
 * rewrites the velocity from those values until StartJumpTime passes MinDownPressTime. Animations
 * are chained through the sprite's single completion delegate, and PlayAnim refuses new clips
 * while an air swipe plays.
 */
using UnityEngine;
using System.Collections;
using LanteRia;


/// <summary>
/// Player movement built on jBaseMovement. It overrides the base jump, bounce, speed and animation
/// hooks and adds the per-frame state machines in FixedUpdate and DoJump.
/// </summary>
public class jCharacterMovement : jBaseMovement
{
    #region Variable Declarations

    [Header("Stan Settings")]
    
    [SerializeField] private float DefaultCharPullDownForce = -110f;
    /// <summary>
    /// Copied into ForwardJumpForce. DoJump multiplies it by movementDir and adds it as a forward
    /// push on every airborne step without contact while jump is released.
    /// </summary>
    [SerializeField] private float DefaultForwardJumpForce = 3.5f;

    [Header("Assign Stan Prefab Refs")]
    [SerializeField] protected GameObject SwordKillEffect;

    private jSwordCollider swordCollider;

    /// <summary>
    /// Working copies of the serialized defaults. They are assigned in Start through
    /// SetDefaultMovementVars and read by DoJump.
    /// </summary>
    private float ForwardJumpForce;
    private float CharPullDownForce;

    /// <summary>
    /// Jump progress counter. It is 0 on the ground, 1 after FirstJump or SecondJump, 2 once the
    /// jump force window ends or after an enemy bounce, and 3 after the double-jump air jump.
    /// NextJump allows an air jump only while it is below 3.
    /// </summary>
    private int JumpCount;
    /// <summary>
    /// Holds the x of firstJumpVelocity from the last anchored bounce. EnemyBounce uses it to make
    /// each chained anchored bounce at least 2 faster than the previous one, and LandedOnGround
    /// zeroes it.
    /// </summary>
    private Vector3 prevBounce;
    /// <summary>
    /// Set by a BOUNCY_BOOTS bounce. It raises the air speed cap by 20% in MaxAirSpeedFunc. It is
    /// cleared on landing on a surface and once the character starts falling in CheckForWings.
    /// </summary>
    private bool m_bBouncyBounce = false;

    /// <summary>
    /// The bounce request flag and its force are stored by TriggerBounce and consumed in RunMode
    /// after DoJump. This lets the bounce velocity be applied inside the physics step and override
    /// anything DoJump set that step.
    /// </summary>
    private bool m_bTriggerBounce;
    private Vector2 m_fBounceFroce;

    /// <summary>
    /// Same queued pattern as the bounce: TriggerFire stores the force, and RunMode passes it to
    /// BulletFire on the next run step.
    /// </summary>
    private bool m_bFireForce;
    private Vector2 m_fFireFroce;

    /// <summary>
    /// Set to true in CheckForWings once vertical velocity turns negative. LandedOnGround resets
    /// it.
    /// </summary>
    bool WingsReachedTop;

    /// <summary>
    /// AttackEnemy records here whether an air swipe animation was already playing when a sword
    /// kill happened. In that case the enemy is kept in DelayedEnemy instead of starting a new
    /// swipe.
    /// </summary>
    private bool bJumpSwipeDelay;
    private jEnemy DelayedEnemy;

    /// <summary>
    /// Set to WingsAngleShift + 30 (90 with the default shift) by CheckForWings and EnemyBounce.
    /// </summary>
    private float WingsAngleCurr;

    private float WingsAngleShift = 60f;
    /// <summary>
    /// Cleared on landing. When it is set and horizontal speed is at least 15, CheckForWings turns
    /// it off, straightens the rotation and plays JumpToAnchor.
    /// </summary>
    bool WingsuitWasActive;

    /// <summary>
    /// Read to choose between wing animations and the normal jump-top and bounce animations.
    /// LandedOnGround resets it.
    /// </summary>
    bool WingsOpened;
    /// <summary>
    /// Yaw offset used by JumpOffSeq. The skydive rotation targets a yaw of RotCounter - 90.
    /// </summary>
    private float RotCounter;
    /// <summary>
    /// Lets JumpOffSeq show the world name only on its first run in world 1. It also tells
    /// ShowSkydiveChecklist whether this is the first run.
    /// </summary>
    bool firstJumpOffSeqDone = false;

    #endregion
    #region Standard Mono Functions

    /// <summary>
    /// Caches the sprite animator, computes the run-animation threshold and finds the sine wave
    /// object, after the base Awake has run.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        charAnimation = GetComponent<tk2dAnimatedSprite>();
        // speedChange is the midpoint of the speed range and is the threshold between the RunSlow
        // and RunFast clips. Example: Min 60 and Max 120 give (120 - 60) / 2 + 60 = 90.
        speedChange = (MaxCharSpeed - MinCharSpeed) / 2 + MinCharSpeed;

        // Looked up once and used by the head approach and LockMeToHead, except in world 5.
        sineWave = FindObjectOfType<jSineWave>();
    }

    protected override void Start()
    {
        hitDragForce = new Vector3(70f, 50f, 0.0f);
        hitDragAnimWait = 0.444f;
        // base.Start runs after the hit drag values are set and before the movement defaults are
        // copied. SetDefaultMovementVars therefore has the last word on the jump fields it
        // assigns.
        base.Start();
        SetDefaultMovementVars();
      
        // The character starts airborne, unanchored and with no jump pressed. The first ground
        // contact found by DoJump sets m_bOnGround.
        m_bOnGround = false;
        m_bAnchor = false;
        m_bJump = false;

        jCharInterface.instance.startPosition = Vector3.zero;

        // Trails stay off until LandedOnGround turns them on.
        TrailsOn(false);
    }

    #endregion

    #region Update Functions

    private void FixedUpdate()
    {
        // Cookie handling runs before the mode switch on every step, whatever the mode.
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            // While the manager reports the cookie countdown, the scale is taken back to 1.0 over
            // 0.8. Otherwise the character is grown to cookieScale.
            if (Singleton<jPowerUpManager>.instance.GetPowerupCountdown(PowerUpType.COOKIE))
            {
                if (TargetScale != 1.0f)
                {
                    MakeBig(1.0f, 0.8f);
                }
            }
            else
            {
                // Growth starts only while TargetScale is still 1.0. Growing also enables the
                // invincibility collider and pulls the character out of block cave sorting.
                if (TargetScale == 1.0f)
                {
                    MakeBig(cookieScale, 1.0f);

                    InvinicibilityCollider.enabled = true;
                    inBlockCave = false;
                    ExitCaveSorting(false);
                }
            }
        }
        else
        {
            // With no cookie, the invincibility collider is switched off on every step and any
            // leftover scale is restored to 1.0.
            InvinicibilityCollider.enabled = false;
            if (CurrentScale != 1.0f)
            {
                MakeBig(1.0f, 0.8f);
            }
        }

        switch (movementMode)
        {
            case eMovementMode.REVIVE:
                break;
            case eMovementMode.OFF:
                // Even with movement off, the character snaps onto the dragon surface whenever
                // IHitSomething(20.5f) reports contact.
                if (IHitSomething(20.5f))
                {
                    RunOnDragon();
                }
                break;
            case eMovementMode.PAUSE:
                break;
            case eMovementMode.DIVE:
                // Dive mode only moves the character while diveState is DIVING; every other dive
                // state is a no-op here.
                switch (diveState)
                {
                    case eDiveState.DIVING:  
                        SkydiveMovement();
                        break;
                    default:
                        break;
                }
                break;
            case eMovementMode.RUN:
                // Normal running happens only when no bull is ridden. Bull riding has its own
                // update and dismount below.
                if (bullRef == null)
                {
                    RunMode();
                    if (groundState != GroundState.AIRPLANE)
                    {
                        // On ground angles strictly between 110 and 351 degrees, AngleSpeedBoost
                        // is set straight to 30.
                        if (GroundAngleDeg > 110 && GroundAngleDeg < 351)
                        {
                            AngleSpeedBoost = 30;
                        }
                        else if (GroundAngleDeg > 351 && GroundAngleDeg <= 0)
                        {
                            AngleSpeedBoost -= Time.deltaTime * 30;
                            if (AngleSpeedBoost < 0)
                            {
                                AngleSpeedBoost = 0;
                            }
                        }
                    }
                }
                else if (bullRef != null)
                {
                    RideBullUpdate();
                    // Dismounting needs a fresh press. m_bJumpReleased turns true only on a step
                    // where neither jump nor special is held, so a button still held from mounting
                    // does not dismount.
                    if (m_bJump || m_bSpecialA)
                    {
                        if (m_bJumpReleased)
                        {
                            JumpOffBull();
                        }
                    }
                    else
                    {
                        m_bJumpReleased = true;
                    }
                }
                break;
            case eMovementMode.PREBOSS:
                
                // PREBOSS counts PreBossTimer down by frame time on every step of this mode.
                PreBossTimer -= Time.deltaTime;

                // Horizontal distance from the player to the head target. It is positive while the
                // head is still ahead.
                float distCheck = headTarget.transform.position.x - gameObject.transform.position.x;
                // Inside 580 units the approach sequence starts once, guarded by startheadmusic:
                // input is disabled, head music starts, the head camera resets and, outside world
                // 5, the sine wave amplitude and speed change.
                if (distCheck < 580)
                {
                    if (!startheadmusic)
                    {
                        DeactivateInput(true);

                        startheadmusic = true;
                        jMusic.m_instance.PlayHeadMusic(2f);
                        CameraManager.instance.ResetHeadCam();

                        if (Singleton<LoadingManager>.instance.currentWorld != 5)
                        {
                            sineWave.SetAmp(7,1);
                            sineWave.SetSpeed(3,1);
                        }
                    }
                }
                else
                {
                    // Farther than 580, the character just accelerates and runs. The early return
                    // skips the launch check below.
                    SpeedToMax();
                    RunMode();
                    return;
                }

                // Within 100 units the character is launched toward the head. This step only runs
                // after the 580 check above has passed.
                if (distCheck < 100)
                {
                    if(LoadingManager.CurrentGameState != GameState.LevelEditor)
                    {
                        jUIControl.m_Instance.HUD.playerAnimator.SetTrigger("JumpToHead");

                        jBGManager.m_instance.SetBGAnimHeadSeq();
                    }

                    CameraManager.instance.ChangeCamState(CameraState.BOSS);


                    // groundAngleAdjust measures how far the ground tilts below horizontal.
                    // Example: a ground z of 350 gives 10, which lowers the jump's y by 10 × 1.4 =
                    // 14 before it is rotated into the ground's frame.
                    float groundAngleAdjust = 0.0f;

                    if (GroundObjTrans.eulerAngles.z > 180)
                    {
                        if (GroundObjTrans.eulerAngles.z < 360)
                        {
                            groundAngleAdjust = 360 - GroundObjTrans.eulerAngles.z;
                        }
                    }

                    Vector3 adjustedJumpVec = new Vector3(jumpVector.x, jumpVector.y - (groundAngleAdjust * 1.4f), 0);
                    // TransformDirection turns the ground-local launch vector into world space, so
                    // the jump follows the surface's tilt.
                    adjustedJumpVec = GroundObjTrans.TransformDirection(adjustedJumpVec);
                    _rigidbody.velocity = adjustedJumpVec;

                    PlayAnim("JumpStart1");

                    SortForHeadSequence(1f);

                    // runState JUMPONHEAD together with the switch to PREBOSS2 makes this launch
                    // happen only once.
                    runState = eRunState.JUMPONHEAD;
                    SetCompleteDelegate(JumpStartDelegate);

                    movementMode = eMovementMode.PREBOSS2;
                    TrailsOn(false);

                }
                else
                {
                    // Between 100 and 580 units, the character keeps running at top speed while
                    // the approach sequence is active.
                    SpeedToMax();
                    RunMode();
                }

                break;
            case eMovementMode.PREBOSS2:
                float distCheck2 = headTarget.transform.position.x - gameObject.transform.position.x;

                // In the last 10 units the horizontal speed is cut by 2% each step. Example: 120
                // becomes 117.6, so the character settles over the head.
                if (distCheck2 < 10)
                {
                    float tempxspd = _rigidbody.velocity.x;
                    tempxspd*=.98f;
                    _rigidbody.velocity = new Vector3(tempxspd, _rigidbody.velocity.y, _rigidbody.velocity.z);
                }

                // missiletohead is set near the top of the arc. Afterwards, once the character
                // drops below the landing point (the head target's position plus landPosition
                // rotated into the head's frame), it locks onto the head.
                if (missiletohead)
                {
                    Vector3 targetPosTemp = headTarget.transform.position + headTarget.transform.TransformDirection(landPosition.x,landPosition.y, 0);
                    if (gameObject.transform.position.y < targetPosTemp.y)
                    {
                        missiletohead = false;
                        LockMeToHead();
                    }
                }
                else if (_rigidbody.velocity.y < 50)
                {
                    // A vertical velocity between 0 and 50, exclusive, marks the approach to the
                    // apex. That is where the head sorting and the JumpTop3 clip begin.
                    if (_rigidbody.velocity.y > 0)
                    {
                        SortForHeadSequence(1f);
                        missiletohead = true;
                        if (!charAnimation.IsPlaying("JumpTop3") && !charAnimation.IsPlaying("JumpHover4"))
                        {
                            PlayAnim("JumpTop3");
                            SetCompleteDelegate(JumpTopDelegate);
                        }
                    }
                }

                // Rotation is forced upright on every step of the head flight.
                transform.rotation = Quaternion.identity;

                // RunMode still runs so that jump physics and gravity keep acting during the
                // flight.
                RunMode();
                break;
            case eMovementMode.BOSS:
                break;
            case eMovementMode.DEAD:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// skipAnim is handled here and is not passed to the base call. After the base applies the
    /// fall, the falling clip plays unless skipped and the trail style is refreshed.
    /// </summary>
    public override void FallOffJump(float xvel, float yvel, bool skipAnim = false)
    {
        base.FallOffJump(xvel, yvel);
        m_bOnGround = false;
        if (!skipAnim)
        {
            PlayAnim("JumpFalling6");
        }
        // The double-jump trail style shows while the combined DOUBLE_JUMP power-up is active;
        // otherwise the normal style is used. The same check recurs in several jump paths below.
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
        }
        else
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
        }
        
    }

    /// <summary>
    /// After the base loop jump, the character is treated as airborne and shows the falling clip.
    /// </summary>
    protected override void LoopJump()
    {
        base.LoopJump();

        runState = eRunState.INAIR;
        PlayAnim("JumpFalling6");
    }

    /// <summary>
    /// The order matters. DoJump decides contact and jump start first. Queued bounce and fire
    /// requests then overwrite the velocity for this step. Gravity runs after all velocity changes,
    /// and the per-state animation upkeep runs last.
    /// </summary>
    public override void RunMode()
    {
        base.RunMode();
        DoJump();
        if(m_bTriggerBounce)
        {
            // Any down smash is cancelled before the bounce, so the bounce velocity is not
            // followed by smash logic.
            CancelDownSmash();
            m_bTriggerBounce = false;
            EnemyBounce(m_fBounceFroce);
        }

        if(m_bFireForce)
        {
            m_bFireForce = false;
            BulletFire(m_fFireFroce);
        }

        DealWithGravity();
        switch (runState)
        {
            case eRunState.INAIR:
                // While airborne and unanchored, a rising velocity under 50 starts the JumpTop3 to
                // JumpHover4 chain. It is skipped with an open wingsuit or while a top, hover or
                // swipe clip is already playing.
                if (!m_bAnchor)
                {
                    if (_rigidbody.velocity.y < 50.0f)
                    {
                        if (_rigidbody.velocity.y > 0.0f)
                        {
                            if (!Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.WINGSUIT) || !WingsOpened)
                            {
                                if (!charAnimation.IsPlaying("JumpTop3") &&
                                     !charAnimation.IsPlaying("JumpHover4") &&
                                     !charAnimation.IsPlaying("JumpSwipeUpAgain") &&
                                     !charAnimation.IsPlaying("JumpSwipeDown") &&
                                     !charAnimation.IsPlaying("JumpSwipeEnd"))
                                {
                                    PlayAnim("JumpTop3");
                                    SetCompleteDelegate(JumpTopDelegate);
                                }
                            }
                        }
                    }
                }
                break;
            case eRunState.JUMPINGOFF:
                
                break;
            case eRunState.ONDRAGON:
                // RunAnimation compares the speed from the previous step with the current one to
                // detect a crossing of speedChange. OldSpeed is then updated for the next step.
                RunAnimation(OldSpeed);
                OldSpeed = currentSpeed;
                // If contact is lost while a ground clip is showing, the airborne top clip
                // replaces it.
                if (!m_bOnGround)
                {
                    if (charAnimation.IsPlaying("JumpLand") || charAnimation.IsPlaying("RunSlow") || charAnimation.IsPlaying("RunFast") || charAnimation.IsPlaying("Slide"))
                    {
                        PlayAnim("JumpTop3");
                        SetCompleteDelegate(JumpTopDelegate);
                    }
                }
                break;
            case eRunState.ONPLATFORM:
                RunAnimation(OldSpeed);
                OldSpeed = currentSpeed;
                break;
        }
    }

    public override void RideBull(jBullShitter bull)
    {
        base.RideBull(bull);

        // Played after the base mount logic so the riding clip wins over any clip the base chose.
        PlayAnim("RidingBull");
    }

    public override void JumpOffBull()
    {
        base.JumpOffBull();

        // The extra launch happens only when runState is ONPLATFORM after the base dismount. It
        // uses a fixed (90, 170) velocity and clears m_bJumpReleased so the held button does not
        // count as a new press.
        if (runState == eRunState.ONPLATFORM)
        {
            PlayAnim("JumpStart1");
            SetCompleteDelegate(JumpStartDelegate);
            _rigidbody.velocity = new Vector3(90, 170, 0.0f);
            JumpCount = 0;
            m_bJumpReleased = false;
        }
    }

    /// <summary>
    /// Pins the character to the boss head. Movement is paused, input is disabled, the body is made
    /// kinematic, the body is placed at the landing offset and parented to the head target, and the
    /// mode changes to BOSS.
    /// </summary>
    public override void LockMeToHead()
    {
        movementMode = eMovementMode.PAUSE;
        TrailsOn(false);
        UglyHackFlagWhenHittingDragonForFirstTime = false;
        if (jCharInterface.instance.shieldEffectControl)
        {
            jCharInterface.instance.shieldEffectControl.ShieldTempKill(true);
        }

        DeactivateInput(false);

        // Kinematic mode stops physics from moving the body while it is parented to the moving
        // head.
        _rigidbody.isKinematic = true;
        transform.position = headTarget.transform.position + headTarget.transform.TransformDirection(landPosition);

        if(Singleton<LoadingManager>.instance.currentWorld != 5)
        {
            sineWave.SetWiggle(.8f, 15);
        }

        // A pending secondaryHT is used once and then cleared, so the next lock falls back to
        // headTarget.
        if (secondaryHT != null)
        {
            transform.parent = secondaryHT.transform;
            transform.rotation = secondaryHT.transform.rotation;
            secondaryHT = null;
        }
        else
        {
            transform.parent = headTarget.transform;
            transform.rotation = headTarget.transform.rotation;
        }

        runState = eRunState.JUMPONHEAD;
        ChangeMovmentState(eMovementMode.BOSS);
    }

    /// <summary>
    /// Queues a bounce for RunMode and sets the bone angle that TransformJump and BounceAdjust will
    /// use. Only a walker enemy standing on the dragon keeps the dragon's last bone angle; every
    /// other case uses a flat 0.
    /// </summary>
    public override void TriggerBounce(Vector2 _BounceForce, jEnemy myenemy)
    {
        CancelDownSmash();
        m_bTriggerBounce = true;
        m_fBounceFroce = _BounceForce;

        if (myenemy)
        {
            jEnemyWalker myenemywalker = myenemy.GetComponent<jEnemyWalker>();
            if (myenemywalker)
            {
                if (!myenemywalker.onDragon)
                {
                    BoneCollider.DefaultBoneAngle = 0;
                }else
                {
                    // A chained assignment: both GroundAngleDeg and DefaultBoneAngle receive
                    // LastBoneAngle.
                    GroundAngleDeg = BoneCollider.DefaultBoneAngle = BoneCollider.LastBoneAngle;
                }
            }
            else
            {
                BoneCollider.DefaultBoneAngle = 0;
            }
        }
        else
        {
            BoneCollider.DefaultBoneAngle = 0;
        }
    }

    /// <summary>
    /// Only stores the request. RunMode turns it into BulletFire on the next run step.
    /// </summary>
    public override void TriggerFire(Vector2 _BounceForce)
    {
        m_bFireForce = true;
        m_fFireFroce = _BounceForce;
    }

    /// <summary>
    /// Landing routine for flat platforms. It does nothing when RunOnSurface fails. Otherwise it
    /// resets jump, bounce and angle state, since platforms count as 0 degrees, and then adjusts
    /// speed from input.
    /// </summary>
    public void RunOnPlatform()
    {
        if (!RunOnSurface())
        {
            return;
        }

        m_bOnGround = true;
        m_bOnPlatform = true;
        JumpCount = 0;
        wasOnPlatform = true;
        AngleSpeedBoost = 0;
        GroundAngleDeg = 0.0f;
        m_bBouncyBounce = false;

        imBouncing = false;

        ResetBones();

        // With a joystick, speed changes only when the stick goes past ±0.5, and inside that dead
        // zone speed is held. Without a joystick the character always accelerates unless anchored.
        if (m_bJoyStick == true)
        {
            if (m_HorzAxis > 0.5)
            {
                SpeedToMax();
            }
            if (m_HorzAxis < -0.5)
            {
                SlowToMin();
            }
        }
        else
        {
            if (!m_bAnchor)
            {
                SpeedToMax();
            }
        }

    }

    /// <summary>
    /// Air control for airborne steps with no contact. In RUN mode the stick adds a force, and
    /// falling with up or jump held triggers a hover. In other modes it only starts the falling
    /// clip.
    /// </summary>
    void CheckForWings()
    {
        float WingBoost = 0;

        // Speed boots or the cookie add 35 to the forward push, but only while the stick points
        // forward.
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) ||
            Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            if (m_HorzAxis > 0)
            {
                WingBoost = 35;
            }
        }

        if (movementMode == eMovementMode.RUN)
        {
            Vector3 dorce;

            float angle = StickAngle;
            // Each stick axis is scaled by 25, plus the boost on x. Example: horizontal 1 with
            // boots and vertical 0.5 give a force of (60, 12.5).
            dorce = new Vector3(m_HorzAxis * (25 + WingBoost), m_VertAxis * 25, 0);

            // Below a horizontal speed of 15, backward input is cut to 10%. Example: -25 becomes
            // -2.5, so the player cannot reverse direction in mid-air.
            if (_rigidbody.velocity.x < 15)
            {
                if (dorce.x < 0)
                    dorce.x *= .1f;
            }
            else if(WingsuitWasActive)
            {
                WingsAngleCurr = WingsAngleShift + 30;
                WingsuitWasActive = false;

				transform.rotation = Quaternion.identity;
				PlayAnim("JumpToAnchor");
            }
            _rigidbody.AddForce(dorce);

            // Once falling, the top is marked reached and the bouncy speed allowance ends. Holding
            // up, jump or special then starts a 65 hover unless the wings are open.
            if (_rigidbody.velocity.y < 0)
            {
                WingsReachedTop = true;

                if (m_bBouncyBounce)
                {
                    m_bBouncyBounce = false;
                }

                if (dorce.y > 0 || m_bJump || m_bSpecialA)
                {
                    if (!WingsOpened)
                    {
                            HoverUnit(65f);
                    }

                }
            }
        }
        else
        {
            // Outside RUN mode, falling starts JumpFalling6 once. It also clears the completion
            // chain, straightens the rotation and sets the trail style.
            if (!m_bOnGround)
            {
                if (_rigidbody.velocity.y < 0.0f)
                {
                    if (!charAnimation.IsPlaying("JumpFalling6"))
                    {
                        PlayAnim("JumpFalling6");
                        charAnimation.animationCompleteDelegate = null;
                        transform.rotation = Quaternion.identity;
                        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
                        {
                            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
                        }
                        else
                        {
                            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Landing and running routine for dragon surfaces. It returns at once if the character is dead
    /// or RunOnSurface fails, resets jump and bounce state, applies fall-offs on steep angles, then
    /// adjusts speed from input.
    /// </summary>
    public void RunOnDragon()
    {
        if (jCharInterface.instance.dead)
        {
            return;
        }
        if (!RunOnSurface())
        {
            return;
        }

        m_bOnGround = true;
        JumpCount = 0;
        wasOnPlatform = false;
        m_bBouncyBounce = false;
        imBouncing = false;

        // Fall-offs only apply when already grounded (not INAIR) and not on a loop item, so a
        // fresh landing on a steep part is not thrown off straight away.
        if (runState != eRunState.INAIR && groundState != GroundState.LOOPITEM)
        {
            if (GroundAngleDeg > 110 && GroundAngleDeg < 180 && currentSpeed < MaxCharSpeed)
            {
                // Between 110 and 180 degrees below top speed, the character falls off with its
                // horizontal speed reversed. Example: velocity x 80 gives FallOffJump(-80, 0).
                FallOffJump(-_rigidbody.velocity.x, 0);
            }

            if (GroundAngleDeg > 250 && GroundAngleDeg < 275)
            {
                runState = eRunState.JUMPINGOFF;
                // Between 250 and 275 degrees, the velocity components are swapped and the new x
                // is negated. Example: (10, 30) becomes FallOffJump(-30, 10).
                FallOffJump(-_rigidbody.velocity.y, _rigidbody.velocity.x);
            }
        }

        if (m_bJoyStick == true)
        {
            if (m_HorzAxis > 0.5)
            {
                SpeedToMax();
            }
            if (m_HorzAxis < -0.5)
            {
                SlowToMin();
            }
            //Edge case 1, when on a 0 - 90 degree surface, when pushing back, cancel the Speed Boost gained.
            if (GroundAngleDeg > 0 && GroundAngleDeg < 90 && m_HorzAxis < 0)
            {
                SlowToMin();
            }

            // On near-flat ground a leftover Slide clip is replaced by a run clip, RunSlow under
            // the cookie.
            if (GroundAngleDeg > -1 && GroundAngleDeg < 1)
            {
                if (charAnimation.IsPlaying("Slide"))
                {
                    if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                    {
                        PlayAnim("RunSlow");
                    }
                    else
                    {
                        PlayAnim("RunFast");
                    }
                }
            }
        }
        else
        {
            if (!m_bAnchor)
            {
                SpeedToMax();
            }
        }
    }

    /// <summary>
    /// Copies the tuning defaults into the working fields. bounceVector is 1.5 times its default,
    /// and jumpForceOverTimeUpPower starts at the y of jumpForceOverTimeVector.
    /// </summary>
    void SetDefaultMovementVars()
    {
        ForwardJumpForce = DefaultForwardJumpForce;
        CharPullDownForce = DefaultCharPullDownForce;
        LeftArrowDownForce = DefaultLeftArrowDownForce;
        jumpForceOverTimeVector = DefaultJumpForceOverTimeVector;
        FirstJumpVector = DefaultFirstJumpVector;
        bounceVector = DefaultBounceVector * 1.5f;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        MinDownPressTime = DefaultMinDownPressTime;
    }

    /// <summary>
    /// Accelerates at 13 per second on every call. Example: at 60 steps per second that is about
    /// 0.22 per step. PREBOSS then clamps at top speed; other modes add angle and power-up boosts
    /// and clamp at a raised cap.
    /// </summary>
    public override void SpeedToMax()
    {
        currentSpeed += Time.deltaTime * 13;

        if (movementMode == eMovementMode.PREBOSS)
        {

            // In PREBOSS an extra 10 per second applies below top speed, for 23 per second in
            // total, and speed is held exactly at MaxCharSpeed.
            if(currentSpeed < MaxCharSpeed)
            {
                currentSpeed += Time.deltaTime * 10;

            }

            if (currentSpeed >= MaxCharSpeed)
            {
                currentSpeed = MaxCharSpeed;
                if (m_bOnGround)
                {
                    if (m_bOnPlatform)
                    {
                        // Platforms count as level ground for the angle checks that follow.
                        GroundAngleDeg = 0;
                    }

                    if (GroundAngleDeg > 270 && GroundAngleDeg < 351)
                    {
                        if (!charAnimation.IsPlaying("Slide") && !charAnimation.IsPlaying("JumpStart1") && !charAnimation.IsPlaying("SwipeFast") && !charAnimation.IsPlaying("SwipeSlow") )
                        {
                            PlayAnim("Slide");
                        }
                    }
                }
            }
        }
        else
        {
            if (m_bOnGround)
            {
                if (m_bOnPlatform)
                {
                    GroundAngleDeg = 0;
                }
                // Steep or upside-down ground between 60 and 300 degrees. On a LoopItem,
                // AngleSpeedBoost grows 30 per second while under 45 and sets the speed outright.
                // Elsewhere the boost decays 70 per second.
                if (GroundAngleDeg > 60 && GroundAngleDeg < 300)
                {
                    if (groundString == "LoopItem")
                    {
                        if (AngleSpeedBoost < 45)
                        {
                            AngleSpeedBoost += Time.deltaTime * 30;
                        }
                        // speedBootBoost is refreshed further down, so this sum uses the value
                        // from the previous call.
                        currentSpeed = MaxCharSpeed + AngleSpeedBoost + speedBootBoost;
                    }
                    else
                    {
                        if (AngleSpeedBoost > 0)
                        {
                            AngleSpeedBoost -= Time.deltaTime * 70;
                        }
                    }
                }
                else
                {
                    // Angles from 60 to 300 are handled above, so in practice this branch sees 300
                    // to 351. The boost rises 10 per second below 40 and falls 30 per second
                    // otherwise, and the speed gains 5 per second more.
                    if (GroundAngleDeg > 270 && GroundAngleDeg < 351)
                    {
                        if (AngleSpeedBoost < 40)
                        {
                            AngleSpeedBoost += Time.deltaTime * 10;
                        }
                        else
                        {
                            AngleSpeedBoost -= Time.deltaTime * 30;
                        }
                        currentSpeed += Time.deltaTime * 5;
                        // The Slide clip starts once speed exceeds top speed by 5, unless a jump
                        // start or swipe clip is playing.
                        if (currentSpeed >= (MaxCharSpeed + 5))
                        {
                            if (!charAnimation.IsPlaying("Slide") && !charAnimation.IsPlaying("JumpStart1") && !charAnimation.IsPlaying("SwipeFast") && !charAnimation.IsPlaying("SwipeSlow") )
                            {
                                PlayAnim("Slide");
                            }
                        }
                    }
                    else
                    {
                        // On near-level or gently tilted ground the boost decays 30 per second
                        // down to 0. A slide ends once speed is back within 10 of top speed.
                        if (AngleSpeedBoost > 0)
                        {
                            AngleSpeedBoost -= Time.deltaTime * 30;
                            if (AngleSpeedBoost < 0)
                            {
                                AngleSpeedBoost = 0;
                            }
                        }
                        if (currentSpeed <= (MaxCharSpeed + 10) && charAnimation.IsPlaying("Slide"))
                        {
                            if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                            {
                                PlayAnim("RunSlow");
                            }
                            else
                            {
                                PlayAnim("RunFast");
                            }                            
                        }
                    }
                }
            }

            // Speed boots or the cookie raise the speed cap by 60; otherwise the cap has no
            // power-up part.
            if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) ||
            Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
            {
                speedBootBoost = 60;
            }
            else
            {
                speedBootBoost = 0;
            }

            // The cap is top speed plus the larger of the two boosts. Example: max 120 and angle
            // boost 40 cap at 160 without boots; with boots (60) the cap is 180.
            if (AngleSpeedBoost > speedBootBoost)
            {
                if (currentSpeed >= (MaxCharSpeed + AngleSpeedBoost))
                {
                    currentSpeed = (MaxCharSpeed + AngleSpeedBoost);
                }
            }
            else
            {


                if (currentSpeed >= (MaxCharSpeed + speedBootBoost))
                {
                    currentSpeed = (MaxCharSpeed + speedBootBoost);
                }
            }
        }
    }

    /// <summary>
    /// Decelerates 20 per second and never goes below MinCharSpeed.
    /// </summary>
    public override void SlowToMin()
    {
        currentSpeed -= Time.deltaTime * 20;
        if (currentSpeed < MinCharSpeed)
        {
            currentSpeed = MinCharSpeed;
        }
    }

    /// <summary>
    /// Handles the anchor input each step. Holding it in the air plays the anchor clips, pushes the
    /// character down and charges the down smash. On the ground it slows the character. Releasing
    /// it in the air returns to the falling clips.
    /// </summary>
    public void AnchorButton()
    {
        // Disabled input blocks the anchor unless forceAnchor is set.
        if (m_bDisableInput && !forceAnchor)
        {
            return;
        }
        // leftUseDelay counts down by frame time; EnemyBounce sets it to 0.35. Until it reaches 0
        // an anchor press only closes the chute and cancels any smash.
        if(leftUseDelay > 0)
        {
            leftUseDelay -= Time.deltaTime;
            if (leftUseDelay <= 0)
            {
                leftUseDelay = 0;
            }
        }

        if (m_bAnchor)
        {
            ChuteClose();
            if (leftUseDelay <= 0)
            {
                if (!m_bOnGround)
                {
                    // JumpToAnchor starts once, and its completion handler moves on to the held
                    // JumpAnchor clip.
                    if (!charAnimation.IsPlaying("JumpToAnchor") && !charAnimation.IsPlaying("JumpAnchor"))
                    {
                        PlayAnim("JumpToAnchor");
                        SetCompleteDelegate(JumpToAnchorDelegate);

                    }

                    // The smash charges only while falling and not blocked or already smashing;
                    // rising cancels it. downSmashTimer drives the particles, the camera flag and
                    // finally StartDownSmash.
                    if (!downSmashBlocked && !doingDownSmash)
                    {
                        if (_rigidbody.velocity.y < 0)
                        {
                            downSmashTimer += Time.deltaTime;

                            if (downSmashTimer > anchorChargeParticlesStartTime)
                            {
                                if (!downSmashChargeParticles.isPlaying)
                                {
                                    downSmashChargeParticles.Play();
                                }

                                // The particle rate follows the charge fraction. Example: a timer
                                // at half of downSmashAnchorTime gives half of
                                // downSmashChargeParticlesMaxRate.
                                downSmashChargeParticleEm.rateOverTime = Mathf.Lerp(0, downSmashChargeParticlesMaxRate, downSmashTimer / downSmashAnchorTime);
                            }
                            else
                            {
                                downSmashChargeParticleEm.rateOverTime = 0;
                            }

                            if (downSmashTimer > downSmashStartCamTime)
                            {
                                doingDownSmashCam = true;
                            }

                            if (downSmashTimer >= downSmashAnchorTime)
                            {
                                StartDownSmash();
                            }
                        }
                        else
                        {
                            CancelDownSmash();
                        }
                    }
                    else
                    {
                        CancelDownSmash();
                    }

                    // The downward push applies on every anchored airborne step, whether or not
                    // the smash is charging.
                    _rigidbody.AddForce(new Vector3(0, LeftArrowDownForce, 0));
                }
                else
                {
                    CancelDownSmash();

                    // On the ground the anchor slows the character only without a joystick, since
                    // joystick speed comes from the stick axis in the surface routines.
                    if (!m_bJoyStick)
                    {
                        SlowToMin();
                    }
                }
            }
            else
            {
                CancelDownSmash();
            }
        }
        else
        {
            CancelDownSmash();
            if (!m_bOnGround)
            {
                // Releasing the anchor during the held clip switches to the falling start chain.
                if (charAnimation.IsPlaying("JumpAnchor"))
                {
                    PlayAnim("JumpStartFall5");
                    SetCompleteDelegate(JumpStartFallDelegate);
                }
            }
        }
    }

    /// <summary>
    /// While a jump swipe clip plays, every request is ignored so the swipe finishes. The swipe's
    /// completion handler then picks the next clip.
    /// </summary>
    public override void PlayAnim(string animName, int playFromFrame = -1)
    {
        if (charAnimation.IsPlaying("JumpSwipeUpAgain"))
        {
            return;
        }

        if (charAnimation.IsPlaying("JumpSwipeDown"))
        {
            return;
        }

        if (charAnimation.IsPlaying("JumpSwipeUpEnd"))
        {
            return;
        }

        base.PlayAnim(animName, playFromFrame);
    }

    /// <summary>
    /// The sprite has a single completion slot. Setting it replaces any earlier handler, and null
    /// ends the chain.
    /// </summary>
    void SetCompleteDelegate(tk2dAnimatedSprite.AnimationCompleteDelegate del)
    {
        charAnimation.animationCompleteDelegate = del;
    }

    /// <summary>
    /// Runs when an air swipe finishes. It does nothing in OFF or REVIVE. Clip id 35 continues to
    /// JumpStartFall5 when not rising; other clips go to JumpTop3. Rising always goes to JumpUp2.
    /// </summary>
    void AirSwipeDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }

        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }

        if (clipId == 35)
        {
            if (_rigidbody.velocity.y > 0)
            {
                PlayAnim("JumpUp2");
                SetCompleteDelegate(null);
            }
            else
            {
                PlayAnim("JumpStartFall5");
                SetCompleteDelegate(JumpStartFallDelegate);
            }
        }
        else
        {
            if (_rigidbody.velocity.y > 0)
            {
                PlayAnim("JumpUp2");
                SetCompleteDelegate(null);
            }
            else
            {
                PlayAnim("JumpTop3");
                SetCompleteDelegate(JumpTopDelegate);
            }
        }
    }

    /// <summary>
    /// Runs after a swipe end clip. It continues to JumpUp2 while rising, or to the JumpTop3 chain
    /// otherwise, and is ignored in OFF and REVIVE.
    /// </summary>
    void JumpSwipeEndDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }

        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }

        if (_rigidbody.velocity.y > 0)
        {
            PlayAnim("JumpUp2");
            SetCompleteDelegate(null);
        }
        else
        {
            PlayAnim("JumpTop3");
            SetCompleteDelegate(JumpTopDelegate);
        }
    }

    /// <summary>
    /// The handler is cleared first, so the chain ends even when one of the early returns below is
    /// taken. WallSlide plays only while still on a wall and not jumping off.
    /// </summary>
    void WallStartSlideDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        SetCompleteDelegate(null);

        if (movementMode == eMovementMode.OFF)
        {
            return;
        }
        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        if(runState == eRunState.JUMPINGOFF)
        {
            return;
        }
        if (!m_bOnWall)
        {
            return;
        }

        PlayAnim("WallSlide");
    }

    /// <summary>
    /// Ends the JumpStart1 clip by moving to JumpUp2, which has no follow-up.
    /// </summary>
    void JumpStartDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }
        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        PlayAnim("JumpUp2");
        SetCompleteDelegate(null);
    }

    /// <summary>
    /// Ends the falling start clip. It refreshes the trail style by DOUBLE_JUMP and loops into
    /// JumpFalling6 without a follow-up.
    /// </summary>
    void JumpStartFallDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }
        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
        }
        else
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
        }
        PlayAnim("JumpFalling6");
       
        SetCompleteDelegate(null);
    }
    
    /// <summary>
    /// Moves from the anchor entry clip to the held JumpAnchor clip.
    /// </summary>
    void JumpToAnchorDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }
        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        PlayAnim("JumpAnchor");
        SetCompleteDelegate(null);
    }

    /// <summary>
    /// Moves from the jump top clip to the hover clip, which ends the chain.
    /// </summary>
    void JumpTopDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }

        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }

        PlayAnim("JumpHover4");
        SetCompleteDelegate(null);
    }

    /// <summary>
    /// After a ground swipe, returns to the run clip that matches the speed, with the cookie
    /// forcing RunSlow. The handler is cleared even if the character has left the ground.
    /// </summary>
    void RunSwipeDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }

        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        if (m_bOnGround)
        {
            if (currentSpeed >= speedChange)
            {
                if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                {
                    PlayAnim("RunSlow");
                }
                else
                {
                    PlayAnim("RunFast");
                }
            }
            else
            {
                PlayAnim("RunSlow");
            }
        }

        SetCompleteDelegate(null);
    }

    /// <summary>
    /// After the landing clip, picks the run clip. On 270 to 351 degree ground, top speed gives
    /// RunFast and lower speeds choose by cookie and speedChange. On other ground a clip starts
    /// only if the matching one or a landing or falling clip is not already playing.
    /// </summary>
    void JumpLandDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }

        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }

        if (GroundAngleDeg < 351 && GroundAngleDeg > 270)
        {
            if (currentSpeed >= MaxCharSpeed)
            {
                PlayAnim("RunFast");
                SetCompleteDelegate(null);
            }
            else
            {
                if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                {
                    PlayAnim("RunSlow");
                }
                else if (currentSpeed <= speedChange)
                {
                    PlayAnim("RunSlow");
                    FastSpeedAnimation = false;
                }
                else
                {
                    PlayAnim("RunFast");
                    FastSpeedAnimation = true;
                }
            }
        }
        else if (m_bOnGround)
        {

            if (currentSpeed > speedChange)
            {
                if (!charAnimation.IsPlaying("RunFast") && !charAnimation.IsPlaying("JumpLand") && !charAnimation.IsPlaying("JumpStartFall5") && m_bOnGround)
                {
                    if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                    {
                        PlayAnim("RunSlow");
                    }
                    else
                    {
                        PlayAnim("RunFast");
                    }
                }
            }
            else
            {
                if (!charAnimation.IsPlaying("RunSlow") && !charAnimation.IsPlaying("JumpLand") && !charAnimation.IsPlaying("JumpStartFall5") && m_bOnGround)
                {
                    PlayAnim("RunSlow");
                }
            }
        }
        SetCompleteDelegate(null);
    }

    /// <summary>
    /// Rotates the vector by the camera's rotation whenever its zRot is non-zero, so the double
    /// jump follows a tilted view.
    /// </summary>
    Vector3 RotateVectorToGravity(Vector3 myvec)
    {
        Vector3 newvec;
        if (CameraManager.instance.zRot != 0)
        {
            newvec = CameraManager.instance._transform.rotation * myvec;
        }
        else
        {
            newvec = myvec;
        }
        return newvec;
    }

    /// <summary>
    /// Feedback for the air jump: particles if assigned, the boots sound, and a UI notice for each
    /// active doubled power-up. Each type is checked on its own, so several notices can fire
    /// together.
    /// </summary>
    private void SecondJumpEffect()
    {
        if (doubleJumpEffect)
        {
            doubleJumpEffect.Play();
        }
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXBootsJump);

        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_JUMP, false);
        }
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_SPIKE, false);
        }
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_BOUNCY, false);
        }
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY_DOUBLE, false);
        }
    }

    /// <summary>
    /// Builds an air jump into firstJumpVelocity and sets JumpCount to 1. The rigidbody velocity is
    /// not written here.
    /// </summary>
    protected virtual void SecondJump()
    {
        float BoostMove = 1.5f;
        DesiredAngle = 0;
        StartJumpTime = 0;
        float currspdpercent = currentSpeed / MaxCharSpeed;
        firstJumpVelocity = _rigidbody.velocity;
        PlayAnim("JumpStart1");
        SetCompleteDelegate(JumpStartDelegate);
        // The speed ratio is replaced by a fixed 0.5, so the horizontal part is always half of
        // SecondJumpVector.x.
        currspdpercent = .5f;

        if (currspdpercent < .5)
        {
            jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        }
        SecondJumpEffect();

        Vector3 tempvect;
        // While rising, 1.5 times the current upward speed is added. Example: vy 20 gives
        // SecondJumpVector.y + 30. When falling, only SecondJumpVector.y is used.
        if (_rigidbody.velocity.y > 0)
        {
            tempvect = new Vector3((SecondJumpVector.x * currspdpercent) * movementDir, (SecondJumpVector.y + (_rigidbody.velocity.y * BoostMove)), 0);
        }
        else
        {
            tempvect = new Vector3((SecondJumpVector.x * currspdpercent) * movementDir, SecondJumpVector.y, 0);
        }
        tempvect = TransformJump(tempvect);
        firstJumpVelocity = tempvect;

        JumpCount = 1;
    }

    /// <summary>
    /// Variant of TransformJump that takes the bone's default angle, or 0 after a platform. It sets
    /// rotationBoneTrans and GroundObjTrans from that angle and returns the input rotated into
    /// GroundObjTrans's frame.
    /// </summary>
    Vector3 NewTransformJump(Vector3 InJumpVec)
    {
        Vector3 trans;

        float angleOffset;
        if (wasOnPlatform)
        {
            ResetBones();
            angleOffset = 0;
        }
        else
        {
            angleOffset = BoneCollider.DefaultBoneAngle;
        }
        rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle));

        // Between 270 and 360 degrees the tilt is eased 30% toward level. Example: 330 gives a fix
        // of 30 and a rotation of 339.
        if (angleOffset < 360 && angleOffset > 270)
        {
            float angleFix = 360 - BoneCollider.DefaultBoneAngle;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle + (angleFix * .3f)));
            GroundObjTrans = rotationBoneTrans;
        }
        else if (angleOffset > 5 && angleOffset < 90)
        {
            float angleFix = 90 - BoneCollider.DefaultBoneAngle;
            angleFix = 0;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle + angleFix));
            GroundObjTrans = rotationBoneTrans;
        }
        else if (angleOffset > 90 && angleOffset < 270)
        {
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle));
            GroundObjTrans = rotationBoneTrans;
        }

        // Angles outside the three ranges leave GroundObjTrans as it was, so the previous frame is
        // used.
        trans = GroundObjTrans.TransformDirection(InJumpVec);

        return trans;
    }

    /// <summary>
    /// Rotates a ground-local jump vector into world space. The range is chosen from the bone's
    /// current z angle, and the rotation is built from DefaultBoneAngle, eased toward level on
    /// tilted ground.
    /// </summary>
    protected override Vector3 TransformJump(Vector3 InJumpVec)
    {
        Vector3 trans;

        float angleOffset;
        if (wasOnPlatform)
        {
            ResetBones();
            angleOffset = rotationBoneTrans.transform.eulerAngles.z;
        }
        else
        {
            angleOffset = rotationBoneTrans.transform.eulerAngles.z;
        }

        // For 270 to 360, downward tilt is cut by 30%. Example: 330 becomes 330 + 30 × 0.3 = 339.
        if (angleOffset < 360 && angleOffset > 270)
        {
            float angleFix = 360 - BoneCollider.DefaultBoneAngle;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle + (angleFix * .3f)));
            GroundObjTrans = rotationBoneTrans;
        }
        else if (angleOffset > 5 && angleOffset < 90)
        {
            float angleFix = 90 - BoneCollider.DefaultBoneAngle;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle - (angleFix * .5f)));
            GroundObjTrans = rotationBoneTrans;
        }
        else if (angleOffset > 90 && angleOffset < 270)
        {
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0, 0, BoneCollider.DefaultBoneAngle));
            GroundObjTrans = rotationBoneTrans;
        }
        // Below 5 degrees or at exactly 90 or 270, GroundObjTrans keeps its previous rotation.
        trans = GroundObjTrans.TransformDirection(InJumpVec);

        return trans;
    }


    /// <summary>
    /// Starts a jump from the ground. It is ignored while input is disabled and leaves any bull.
    /// The speed ratio never goes below 0.5, and the cookie multiplies by 1.5. The special jump and
    /// slide platform jump only set firstJumpVelocity; the plain jump sets the velocity directly.
    /// </summary>
    protected override void FirstJump()
    {
        if (m_bDisableInput)
        {
            return;
        }
        if (bullRef != null)
        {
            bullRef = null;
        }
        if (deactivateCollider)
        {
            deactivateCollider.TriggerIt(true);
        }
        DesiredAngle = 0;
        StartJumpTime = 0;
        float currspdpercent = currentSpeed / MaxCharSpeed;
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

        firstJumpVelocity = _rigidbody.velocity;
        PlayAnim("JumpStart1");
        SetCompleteDelegate(JumpStartDelegate);
        float mybonus = 1;
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            mybonus = 1.5f;
        }
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;

        }
        if (m_bSpecialA)
        {
            // Example of the speed ratio floor: speed 40 of max 120 is 0.33, which is raised to
            // 0.5.
            if (currspdpercent < .5)
            {
                currspdpercent = 0.5f;
            }
            Vector3 tempvel;
            if (m_bOnPlatform)
            {
                tempvel = new Vector3((FirstJumpVector.x * (currspdpercent) * AnchorJumpSpeedMultiplier.x * 1.1f) * mybonus,
                    (FirstJumpVector.y * AnchorJumpSpeedMultiplier.y * 0.8f) * mybonus, 0);
                jumpForceOverTimeUpPower = (jumpForceOverTimeVector.y * 0.7f) * mybonus;
                tempvel = TransformJump(tempvel);
                firstJumpVelocity = tempvel;
            }
            else
            {
                tempvel = new Vector3((FirstJumpVector.x * (currspdpercent) * AnchorJumpSpeedMultiplier.x) * mybonus,
                    (FirstJumpVector.y * AnchorJumpSpeedMultiplier.y * 0.9f) * mybonus, 0);
                // A wingsuit near top speed (above max - 5) gets 2.3 times the upward jump power
                // instead of 0.7.
                if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.WINGSUIT) && currentSpeed > MaxCharSpeed - 5)
                {
                    jumpForceOverTimeUpPower = (jumpForceOverTimeVector.y * 2.3f) * mybonus;
                }
                else
                {
                    jumpForceOverTimeUpPower = (jumpForceOverTimeVector.y * 0.7f) * mybonus;
                }

                tempvel = TransformJump(tempvel);
                firstJumpVelocity = tempvel;
            }
        }
        else
        {
            if (currspdpercent < .5)
            {
                currspdpercent = 0.5f;
            }
            // Slide platform jump. x is vx + vy and y is vy × 1.4, with vx floored at 5 and vy at
            // 10. Example: (3, 2) gives (15, 14). The up power adds 1.3 × vy without the floor.
            if (runState == eRunState.ONSLIDEPLATFORM)
            {
                jumpForceOverTimeUpPower = jumpForceOverTimeVector.y + (_rigidbody.velocity.y * 1.3f);
                float calcxspd = _rigidbody.velocity.x;
                float calcxspd2 = _rigidbody.velocity.y;


                if (calcxspd < 5)
                {
                    calcxspd = 5;
                }
                if (calcxspd2 < 10)
                {
                    calcxspd2 = 10;
                }
                Vector3 tempvel;
                tempvel = new Vector3(calcxspd + calcxspd2, calcxspd2 * 1.4f, 0);
                tempvel = TransformJump(tempvel);
                firstJumpVelocity = tempvel;
            }
            else
            {
                jumpForceOverTimeUpPower = jumpForceOverTimeVector.y * mybonus;
                // Plain jump example: FirstJumpVector (60, 100) at a 0.75 speed ratio without
                // cookie gives (45, 100); with cookie it gives (67.5, 150).
                _rigidbody.velocity = new Vector3((FirstJumpVector.x * currspdpercent) * mybonus, FirstJumpVector.y * mybonus, 0);
                firstJumpVelocity = _rigidbody.velocity;
            }
        }
        JumpCount = 1;
        transform.rotation = Quaternion.identity;
    }

    public override void JumpOffHead()
    {
        // Acts only when JumpCount is 1, as JumpOnHead leaves it, and resets it to 0 so repeated
        // calls do nothing. Example: zRot 10 gives a launch of (150, 190).
        if (JumpCount == 1)
        {
            currentSpeed = MaxCharSpeed;
            DesiredAngle = 0;
            StartJumpTime = 0;
            PlayAnim("JumpStart1");
            SetCompleteDelegate(JumpStartDelegate);
            _rigidbody.velocity = new Vector3(160 - CameraManager.instance.zRot, 200 - CameraManager.instance.zRot, 0);
            firstJumpVelocity = _rigidbody.velocity;
            JumpCount = 0;
        }
    }

    /// <summary>
    /// Launches from the head with a fixed (125, 120) velocity and an up power of 10, pulls the
    /// head camera back, and returns the constant 1.69f.
    /// </summary>
    public override float JumpOnHead()
    {
        StartJumpTime = 0;
        PlayAnim("JumpStart1");
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

        transform.rotation = Quaternion.identity;
        SetCompleteDelegate(JumpStartDelegate);
        _rigidbody.velocity = new Vector3(125, 120, 0);
        firstJumpVelocity = _rigidbody.velocity;
        jumpForceOverTimeUpPower = 10f;
        JumpCount = 1;
        CameraManager.instance.PullBackHeadCam();
        return 1.69f;
    }

    public override void BulletFire(Vector2 bounceOffMultiplier)
    {
        base.BulletFire(bounceOffMultiplier);
        // The multiplier is scaled by 12 and then rotated to the ground. Example: (5, 10) becomes
        // (60, 120) before rotation.
        Vector3 tempvel = new Vector3((bounceOffMultiplier.x * 12f), (bounceOffMultiplier.y * 12f), 0);
        tempvel = TransformJump(tempvel);
        _rigidbody.velocity = tempvel;
        PlayAnim("JumpStart1");
        SetCompleteDelegate(JumpStartDelegate);
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
        }
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        _transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Corrects a bounce vector after rotation by bone angle band. Examples: 20 gives y+20, x-10;
    /// 40 gives y+45, x-10; 60 gives y+60, x-15; 300 gives y-10, x+15. Other angles leave it
    /// unchanged.
    /// </summary>
    private Vector3 BounceAdjust(Vector3 inbounce)
    {
        if (BoneCollider.DefaultBoneAngle > 10 && BoneCollider.DefaultBoneAngle < 30)
        {
            inbounce.y += BoneCollider.DefaultBoneAngle;
            inbounce.x -= 10;
        }
        if (BoneCollider.DefaultBoneAngle >= 30 && BoneCollider.DefaultBoneAngle < 50)
        {
            inbounce.y += 5 + BoneCollider.DefaultBoneAngle;
            inbounce.x -= 10;
        }
        if (BoneCollider.DefaultBoneAngle >= 50 && BoneCollider.DefaultBoneAngle < 90)
        {
			inbounce.y += 60;
            inbounce.x -= 15;
        }
        if (BoneCollider.DefaultBoneAngle >= 270 && BoneCollider.DefaultBoneAngle < 350)
        {
            inbounce.y -= 10;
            inbounce.x += 15;
        }

        return inbounce;
    }

    /// <summary>
    /// Applies an enemy bounce. It briefly blocks the anchor, straightens the bone, enters
    /// JUMPINGOFF and sets the velocity from bounceVector and the multiplier, stronger with
    /// BOUNCY_BOOTS and stronger again while anchored, then sets JumpCount to 2.
    /// </summary>
    public virtual void EnemyBounce(Vector2 BounceOffMultiplier)
    {
        leftUseDelay = 0.35f;
        WingsAngleCurr = WingsAngleShift + 30;
        rotationBoneTrans.transform.rotation = Quaternion.identity;
        runState = eRunState.JUMPINGOFF;
        Vector2 fixedBounce = BounceOffMultiplier;
        imBouncing = true;
        
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.BOUNCY_BOOTS))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BOUNCY_BOOTS, false);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY, false);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_BOUNCY, false);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY_DOUBLE, false);

            // Bouncy boots scale both components by 1.275. Example: (1, 1) becomes (1.275, 1.275).
            fixedBounce = fixedBounce * 1.275f;
            m_bBouncyBounce = true;
            ChuteClose();
        }
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
        }

        if (m_bAnchor)
        {
            firstJumpVelocity = _rigidbody.velocity;
            // Anchored bounce: the stored forward speed is floored at 84, then scaled by 1.1.
            // Example: vx 50 becomes 84 and then 92.4.
            if (firstJumpVelocity.x < 84f)
            {
                Vector3 tempvec = firstJumpVelocity;
                tempvec.x = 84f;
                firstJumpVelocity = tempvec;
            }
            firstJumpVelocity.x *= 1.1f;
            Vector3 tempvel;
            // x = dir × vx × 1.15 + dir × bounceVector.x × fx × fy and y = 1.65 × bounceVector.y ×
            // fy². Example: vx 80, bounceVector (40, 80) and multiplier (1, 1) give (132, 132).
            tempvel = new Vector3(
                movementDir * _rigidbody.velocity.x * 1.15f + (movementDir * (bounceVector.x * (fixedBounce.x)) * fixedBounce.y),
                1.65f * (bounceVector.y * (fixedBounce.y * fixedBounce.y)),
                0);

            tempvel = TransformJump(tempvel);
            tempvel = BounceAdjust(tempvel);
            _rigidbody.velocity = tempvel;
            // Moving forward, the final horizontal speed is kept at 84 or more.
            if (movementDir > 0)
            {
                if (_rigidbody.velocity.x < 84f)
                {
                    Vector3 tempvec = _rigidbody.velocity;
                    tempvec.x = 84f;
                    _rigidbody.velocity = tempvec;
                }
            }
            // Chained anchored bounces must beat the last one. Example: a previous 100 with a new
            // 92.4 gives 102. prevBounce is cleared on landing.
            if (prevBounce.x != 0)
            {
               
                if (firstJumpVelocity.x < prevBounce.x)
                {
                    Vector3 tempvec = firstJumpVelocity;
                    tempvec.x = prevBounce.x + 2;
                    firstJumpVelocity = tempvec;
                }
            }
            prevBounce.x = firstJumpVelocity.x;

        }
        else
        {
            firstJumpVelocity = _rigidbody.velocity;
            Vector3 tempvel;
            // Unanchored bounce: x = dir × vx × 0.9 + dir × bounceVector.x × 0.7 × fx and y = 1.3
            // × bounceVector.y × fy.
            tempvel = new Vector3(
                movementDir * _rigidbody.velocity.x * 0.9f + (movementDir * (bounceVector.x * 0.7f) * fixedBounce.x),
				1.3f * (bounceVector.y * fixedBounce.y),
                0);
            tempvel = TransformJump(tempvel);
            tempvel = BounceAdjust(tempvel);
            if(tempvel.y < 0)
            {
                tempvel.y = -tempvel.y;//save height
            }
            _rigidbody.velocity = tempvel;
        }

        // JumpCount 2 skips NextJump's JumpCount-1 restart path while still allowing the single
        // air jump.
        JumpCount = 2;
        m_bJumpReleased = false;

        if(Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.WINGSUIT) && WingsOpened)
        {
            PlayAnim("WingsGoingUp");
        }
        else
        {
            PlayAnim("JumpStart1");
            SetCompleteDelegate(JumpStartDelegate);
        }
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Double-jump input, called from DoJump only with DOUBLE_JUMP active. A fresh press outside
    /// the ledge grace time either repeats FirstJump when JumpCount is 1 and falling faster than
    /// 50, or performs the air jump while JumpCount is below 3.
    /// </summary>
    private void NextJump()
    {
        if (m_bJumpReleased)
        {
            if (m_bJump || m_bSpecialA)
            {
                if(jumpGraceTimer > 0)
                {
                    return;
                }
                if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
                {
                    if (JumpCount == 1)
                    {
                        if (_rigidbody.velocity.y < -50)
                        {
                            wasOnPlatform = false;
                            // JumpCount goes to 0 and FirstJump sets it back to 1, so this path
                            // restarts the jump as if grounded.
                            JumpCount = 0;
                            runState = eRunState.JUMPINGOFF;
                            FirstJump();
                            CancelDownSmash();
                            m_bJumpReleased = false;
                            return;
                        }
                    }
                    if (JumpCount < 3)
                    {
                        CancelDownSmash();
                        PlayAnim("JumpStart1");
                        SetCompleteDelegate(JumpStartDelegate);
                        // The air jump keeps 1.35 times the horizontal speed with a fixed upward
                        // 135. Example: vx 80 becomes 108; vx 50 becomes 67.5, which is raised to
                        // 90 when moving forward.
                        _rigidbody.velocity = new Vector3((_rigidbody.velocity.x * 1.35f) * movementDir, 135, 0);
                        if (movementDir > 0)
                        {
                            SecondJumpEffect();

                            if (_rigidbody.velocity.x < 90)
                            {
                                Vector3 tempvel = _rigidbody.velocity;
                                tempvel.x = 90;
                                _rigidbody.velocity = tempvel;
                            }

						}//end movement check
						jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
                        _rigidbody.velocity = RotateVectorToGravity(_rigidbody.velocity);
                        m_bJumpReleased = false;
                        // JumpCount 3 blocks further air jumps until a landing resets the count.
                        JumpCount = 3;
                        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

                        firstJumpVelocity = _rigidbody.velocity;
                    }
                }
            }
        }

        if (!m_bJump && !m_bSpecialA)
        {
            m_bJumpReleased = true;
        }

    }

    public override void ResetForceJump()
    {
        // Setting StartJumpTime to 5 ends the jump force window at the next check whenever
        // MinDownPressTime is 5 or less.
        StartJumpTime = 5f;
    }

    /// <summary>
    /// Variable jump height. For MinDownPressTime after a jump, the velocity is overwritten each
    /// step while jump or special is held. x is dir × (jumpForceOverTimeVector.x +
    /// firstJumpVelocity.x) and y is jumpForceOverTimeUpPower. After the window, JUMPINGOFF becomes
    /// INAIR and JumpCount goes from 1 to 2.
    /// </summary>
    void JumpForceOverTime()
    {
        if (StartJumpTime < MinDownPressTime)
        {
            // The first 0.03 seconds always get lift, so even a tap leaves the ground.
            if (m_bJump || m_bSpecialA || StartJumpTime < .03)
            {
                Vector3 tempvector = new Vector3(jumpForceOverTimeVector.x * movementDir + (firstJumpVelocity.x * movementDir), jumpForceOverTimeUpPower, 0);
       
                // Uphill bands push forward harder and lift less. Example: x 10 + 45 = 55 with up
                // power 100 at 20 degrees becomes (95, 85).
                if (BoneCollider.DefaultBoneAngle > 10 && BoneCollider.DefaultBoneAngle < 40)
                {
                    tempvector.x += 40;
                    tempvector.y -= 15;
                }
                else if (BoneCollider.DefaultBoneAngle >= 40 && BoneCollider.DefaultBoneAngle < 90)
                {
                    tempvector.x += 70;
                    tempvector.y -= 5;
                }


                // Downhill angles from 270 to 350 trade 15 of forward speed for 10 of lift.
                if (BoneCollider.DefaultBoneAngle >= 270 && BoneCollider.DefaultBoneAngle < 350)
                {
                    tempvector.x -= 15;
                    tempvector.y += 10;
                }
                tempvector = TransformJump(tempvector);

                _rigidbody.velocity = tempvector;
            }
        }
        else
        {
            if (runState == eRunState.JUMPINGOFF)
            {
                runState = eRunState.INAIR;
            }

            if (JumpCount == 1)
            {
                JumpCount = 2;
            }
        }
    }

    public override void ResetJumpCount()
    {
        JumpCount = 0;
    }

    /// <summary>
    /// Same formula as JumpForceOverTime but without the input check, angle tweaks or ground
    /// rotation.
    /// </summary>
    void JumpForceOverTimeNOINPUT()
    {
        if (StartJumpTime < MinDownPressTime)
        {
            _rigidbody.velocity = new Vector3(jumpForceOverTimeVector.x * movementDir + (firstJumpVelocity.x * movementDir), jumpForceOverTimeUpPower, 0);
        }
    }

    /// <summary>
    /// Tracks button release while airborne. A press clears m_bJumpReleased, and letting go of both
    /// jump and special sets it again.
    /// </summary>
    protected virtual void DoubleJumpCheck()
    {
        if (!m_bOnGround)
        {
            if (m_bJumpReleased)
            {
                if (m_bJump)
                {
                    m_bJumpReleased = false;
                }
            }
            else
            {
                if (!m_bJump && !m_bSpecialA)
                {
                    m_bJumpReleased = true;
                }
            }
        }
    }

    /// <summary>
    /// Switches the run clip only when the speed crosses speedChange between two calls. Example:
    /// with 90, 88 to 91 plays RunFast (RunSlow under the cookie), and 91 to 89 plays RunSlow.
    /// </summary>
    void RunAnimation(float OldSpeed)
    {
        if (!m_bOnGround)
        {
            return;
        }
        if (OldSpeed < speedChange)
        {
            if (currentSpeed >= speedChange)
            {
                if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                {
                    PlayAnim("RunSlow");
                }
                else
                {
                    PlayAnim("RunFast");
                }
                FastSpeedAnimation = true;
            }
        }
        else
        {
            if (currentSpeed <= speedChange)
            {
                PlayAnim("RunSlow");
                FastSpeedAnimation = false;

            }
        }
    }

    /// <summary>
    /// Caps the speed magnitude and keeps the direction. Example: maxspd 200 caps at 260 with boots
    /// or cookie, 240 after a bouncy bounce, and 200 otherwise.
    /// </summary>
    void MaxAirSpeedFunc(float maxspd)
    {
        if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) ||
            Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            if (_rigidbody.velocity.magnitude > maxspd + (maxspd * 0.3f))
            {
                _rigidbody.velocity = _rigidbody.velocity.normalized * (maxspd + (maxspd * 0.3f));
            }
        }
        else
        {
            if (m_bBouncyBounce)
            {
                if (_rigidbody.velocity.magnitude > maxspd + (maxspd * 0.2f))
                {
                    _rigidbody.velocity = _rigidbody.velocity.normalized * (maxspd + (maxspd * 0.2f));
                }
            }
            else
            {
                if (_rigidbody.velocity.magnitude > maxspd)
                {
                    _rigidbody.velocity = _rigidbody.velocity.normalized * (maxspd);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only for a sword kill. Sliding into an enemy with canSlideKill returns false.
    /// Light kills LIGHT, dark kills DARK, and holding both also kills RED. Example: light alone
    /// against RED returns false.
    /// </summary>
    public override bool AttackEnemy(jEnemy enemy)
    {
        if (charAnimation.IsPlaying("Slide"))
        {
            if (enemy.canSlideKill)
            {
                return false;
            }
        }

        bool light = Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SWORD_LIGHT);
        bool dark = Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SWORD_DARK);

        if (light || dark)
        {
            bool validKill = false;
            if (light)
            {
                if (enemy.GetSide() == jEnemy.SideOfTheForce.LIGHT)
                {
                    validKill = true;
                }
                if (dark)
                {
                    if (enemy.GetSide() == jEnemy.SideOfTheForce.RED)
                    {
                        validKill = true;
                    }
                }
            }
            if (dark)
            {
                if (enemy.GetSide() == jEnemy.SideOfTheForce.DARK)
                {
                    validKill = true;
                }
                if (light)
                {
                    if (enemy.GetSide() == jEnemy.SideOfTheForce.RED)
                    {
                        validKill = true;
                    }
                }
            }

            if (!validKill)
            {
                return false;
            }

            Instantiate(SwordKillEffect, enemy.transform.position, Quaternion.identity);

            // On the ground without a bull, the ground swipe clip is chosen by speed. In the air,
            // a new swipe starts only if none is playing, upward or downward depending on whether
            // the enemy is above or below.
            if (m_bOnGround && bullRef == null)
            {
                PlayAnim(currentSpeed >= speedChange ? "SwipeFast" : "SwipeSlow");
                SetCompleteDelegate(RunSwipeDelegate);
            }
            else
            {
                bJumpSwipeDelay = charAnimation.IsPlaying("JumpSwipeUpAgain") || charAnimation.IsPlaying("JumpSwipeDown");
                if (!bJumpSwipeDelay)
                {
                    if (bullRef == null)
                    {
                        PlayAnim(enemy.transform.position.y > transform.position.y ? "JumpSwipeUpAgain" : "JumpSwipeDown");
                        SetCompleteDelegate(AirSwipeDelegate);
                    }

                    DelayedEnemy = null;
                }
                else
                {
                    // The enemy is kept because a swipe was already playing when this kill
                    // happened.
                    DelayedEnemy = enemy;
                }
            }

            // The combined notice replaces the two single sword notices when both swords are
            // active.
            if (light && dark)
            {
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.LIGHT_DARK, false);
            }
            else if (light)
            {
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SWORD_LIGHT, false);
            }
            else if (dark)
            {
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SWORD_DARK, false);
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    void SwordStuff()
    {
        bool light = Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SWORD_LIGHT);
        bool dark = Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SWORD_DARK);

        // With either sword active and no bull, SwipeFast plays.
        if (light || dark)
        {
            if (bullRef == null)
            {
                PlayAnim("SwipeFast");
            }
        }
    }

    /// <summary>
    /// Jump used on LoopItem surfaces tilted between 90 and 270 degrees. It ignores disabled input,
    /// counts the jump and sends the character straight out from the surface along the rotated
    /// FirstJumpVector.y.
    /// </summary>
    virtual protected void OldLoopJump()
    {
        if (m_bDisableInput)
        {
            return;
        }
        wasOnPlatform = false;
        DesiredAngle = 0;
        InAirAngle = 0;
        jumpNumber++;

        StartJumpTime = 0;

        firstJumpVelocity = _rigidbody.velocity;
        PlayAnim("JumpFalling6");
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        Vector3 tempvel = new Vector3(0, FirstJumpVector.y, 0);
        // firstJumpVelocity keeps the unrotated (0, y), so JumpForceOverTime adds only
        // jumpForceOverTimeVector.x horizontally.
        firstJumpVelocity = tempvel;
        tempvel = TransformJump(tempvel);
        _rigidbody.velocity = tempvel;
        transform.rotation = Quaternion.identity;
    }

    public override void StartFall(bool roofhitfall = false, bool slamDown = false)
    {
        // A roof hit keeps the horizontal speed, sets the vertical speed to -15 (or -200 when
        // slamDown is set) and zeroes z.
        if (roofhitfall)
        {
            _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, (slamDown == true) ? -200 : -15, 0);
        }
        // The falling clip and trail style change only if the falling clip is not already playing.
        if (!charAnimation.IsPlaying("JumpFalling6"))
        {
            PlayAnim("JumpFalling6");
            SetCompleteDelegate(null);
            if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
            {
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
            }
            else
            {
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
            }
        }
    }

    /// <summary>
    /// Per-runState step for RunMode. It handles airborne control and landing, the jump force
    /// window, jumping from dragon, slide and plain platforms, and walking off ledges.
    /// </summary>
    protected void DoJump()
    {

        switch (runState)
        {
            case eRunState.INAIR:
                // The ledge grace window lets a press shortly after walking off still start a
                // ground jump.
                if (jumpGraceTimer > 0)
                {
                    JumpWithGraceUpdate();
                }
                MaxAirSpeedFunc(MaxAirSpeed);

                AnchorButton();
                if (CameraManager.instance.cameraState == CameraState.LOOP)
                {
                    if (deactivateCollider)
                    {
                        deactivateCollider.TriggerIt(true);
                        CameraManager.instance.ChangeCamState(CameraState.RUNNING);
                    }
                }
                MoveToBoneZ(.3f);

                if (Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
                {
                    NextJump();
                }

                m_bOnPlatform = false;
                // In the air, currentSpeed follows horizontal velocity: above 150 it snaps to top
                // speed and below 40 to minimum speed.
                if (_rigidbody.velocity.x > 150)
                {
                    currentSpeed = MaxCharSpeed;
                }
                if (_rigidbody.velocity.x < 40)
                {
                    currentSpeed = MinCharSpeed;
                }
                if (!Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                {
                    CheckForRoof();
                }
                if (IHitSomething(12.5f))
                {
                    // Airplane surfaces count as platforms only outside pocket sections.
                    if (HitPosition.collider.CompareTag("Airplane") && !inPocketSection)
                    {
                        runState = eRunState.ONPLATFORM;
                        DesiredAngle = 0;
                        RunOnPlatform();
                    }
                    else if (HitPosition.collider.CompareTag("InsidePlatform") && inBlockCave || HitPosition.collider.CompareTag("PocketSectionPlatform") && inPocketSection)
                    {
                        runState = eRunState.ONPLATFORM;
                        DesiredAngle = 0;
                        RunOnPlatform();
                    }
                    else if (HitPosition.collider.CompareTag("SlidePlatform"))
                    {
                        runState = eRunState.ONSLIDEPLATFORM;
                        RunOnPlatform();
                        PlayAnim("Slide",-1);
                    }
                    else if (HitPosition.collider.CompareTag("GroundItem") || HitPosition.collider.CompareTag("LoopItem"))
                    {
                        runState = eRunState.ONDRAGON;
                        JumpCount = 0;
                        RunOnDragon();

                    }
                }
                else
                {
                    // With jump released and neither anchor nor float held, the forward and
                    // downward push is added. Example: 3.5 forward and -110 down with the
                    // defaults.
                    if (!m_bJump && !m_bSpecialA)
                    {
                        m_bJumpReleased = true;
                        if(!m_bAnchor)
                        {
                            if(!m_bFloatButton)
                            {
                                _rigidbody.AddForce(new Vector3(ForwardJumpForce * movementDir, CharPullDownForce, 0f));
                            }

                        }

                    }
                    else
                    {
                        m_bJumpReleased = false;
                    }

                    CheckForWings();
                }

                break;
            // The jump force window runs here while the character is off the ground. A wall-right
            // hit on anything but a loop item ends the jump early and returns to dragon running.
            case eRunState.JUMPINGOFF:


                StartJumpTime += Time.deltaTime;
                JumpForceOverTime();
                m_bOnGround = false;

                if (IHitSomething(12.5f))
                {
                    if (e_HitType == eHitType.HitRight)
                    {
                        if (groundString != "LoopItem")
                        {
                            runState = eRunState.ONDRAGON;

                            if (currentSpeed >= speedChange)
                            {
                                if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                                {
                                    PlayAnim("RunSlow");
                                }
                                else
                                {
                                    PlayAnim("RunFast");
                                }
                                FastSpeedAnimation = true;
                            }
                            else
                            {
                                PlayAnim("RunSlow");
                            }

                            RunOnDragon();
                            return;
                        }
                    }
                }

                CheckForRoof();
                MoveToBoneZ(.3f);

                // After the force window, a nearby contact triggers an extra roof check unless the
                // cookie is active.
                if (StartJumpTime > MinDownPressTime)
                {
                    if (IHitSomething(11.5f))
                    {
                        if (!Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                        {
                            CheckForRoof();
                        }
                    }
                }


                break;
            case eRunState.JUMPONHEAD:
                break;
            case eRunState.ONDRAGON:
                // On dragon ground, a fresh press jumps. Ground tilted between 90 and 270 degrees
                // uses a loop jump (OldLoopJump on loop items, LoopJump elsewhere); all other
                // ground uses FirstJump.
                if (IHitSomething(11.5f))
                {
                    if (m_bJump || m_bSpecialA)
                    {
                        if (m_bJumpReleased)
                        {
                            runState = eRunState.JUMPINGOFF;
                            if (BoneCollider.DefaultBoneAngle > 90 && BoneCollider.DefaultBoneAngle < 270)
                            {
                                if (groundState == GroundState.LOOPITEM)
                                {
                                    OldLoopJump();
                                }
                                else
                                {
									LoopJump();
								}
                            }
                            else
                            {
                                FirstJump();
                            }
                            m_bJumpReleased = false;
                        }
                        else
                        {
                            RunOnDragon();
                            AnchorButton();
                        }
                    }
                    else
                    {
                        RunOnDragon();
                        AnchorButton();
                    }
                }
                break;
            case eRunState.ONSLIDEPLATFORM:
                if (IHitSomething(9.5f))
                {
                    // Reads as (jump, not anchored, released) or (special, not anchored). When
                    // special is held without a release, the outer branch is taken but nothing
                    // happens this step.
                    if ((m_bJump && !m_bAnchor && m_bJumpReleased) || (m_bSpecialA) && !m_bAnchor)
                    {
                        if (m_bJumpReleased)
                        {
                            FirstJump();
                            runState = eRunState.JUMPINGOFF;
                            m_bJumpReleased = false;
                            ResetBones();
                        }
                    }
                    else
                    {
                        RunOnPlatform();
                        AnchorButton();
                        if (!charAnimation.IsPlaying("Slide"))
                        {
                            PlayAnim("Slide",-1);
                        }
                    }
                }
                else
                {
                    // Leaving a slide platform opens the ledge grace window. A held button keeps
                    // the jump state, while a release drops into the falling chain as INAIR.
                    jumpGraceTimer = ledgeGrace;
                    if (m_bJump || m_bSpecialA)
                    {
                        PlayAnim("JumpStartFall5");
                        runState = eRunState.JUMPINGOFF;
                        ResetBones();
                    }
                    else
                    {
                        m_bJumpReleased = true;
                        PlayAnim("JumpStartFall5");
                        SetCompleteDelegate(JumpStartFallDelegate);
                        runState = eRunState.INAIR;
                        transform.rotation = Quaternion.identity;
                    }
                }
                break;
            case eRunState.ONPLATFORM:
                if (IHitSomething(9.5f))
                {
                    // Touching a wall on a platform stops the character dead and ends this step.
                    if (m_bOnWall)
                    {
                        currentSpeed = 0;
                        StopOnSurface();
                        return;
                    }
                    if (m_bJump || m_bSpecialA)
                    {
                        if (m_bJumpReleased)
                        {
                            runState = eRunState.JUMPINGOFF;
                            FirstJump();
                            m_bJumpReleased = false;

                        }
                        else
                        {
                            RunOnPlatform();
                            AnchorButton();
                        }
                    }
                    else
                    {
                        m_bJumpReleased = true;
                        RunOnPlatform();
                        AnchorButton();
                    }
                }
                else
                {
                    // Same ledge handling as for slide platforms, without the bone reset.
                    jumpGraceTimer = ledgeGrace;
                    if (m_bJump || m_bSpecialA)
                    {
                        runState = eRunState.JUMPINGOFF;
                        PlayAnim("JumpStartFall5");
                    }
                    else
                    {
                        m_bJumpReleased = true;
                        PlayAnim("JumpStartFall5");
                        SetCompleteDelegate(JumpStartFallDelegate);
                        runState = eRunState.INAIR;
                    }
                }
                break;
        }
    }
   
    /// <summary>
    /// Consumes the grace window. A fresh press runs FirstJump and zeroes the timer; releasing
    /// marks the button as released.
    /// </summary>
    private void JumpWithGraceUpdate()
    {
        if(jumpGraceTimer > 0)
        {
            if (m_bJump || m_bSpecialA)
            {
                if (m_bJumpReleased)
                {
                    runState = eRunState.JUMPINGOFF;
                    FirstJump();
                    jumpGraceTimer = 0;
                    m_bJumpReleased = false;
                }
            }
            else
            {
                m_bJumpReleased = true;
            }
        }
    }

    /// <summary>
    /// Starts the head jump by setting JUMPONHEAD and calling JumpOnHead. The button is marked as
    /// held so it does not trigger another jump at once.
    /// </summary>
    public void TriggerJumpOff()
	{
        runState = eRunState.JUMPONHEAD;
        JumpOnHead();
        m_bJumpReleased = false;
    }

    /// <summary>
    /// Landing is ignored in OFF and REVIVE and during the jump force window. This stops contact on
    /// the launch step from counting as a landing. A real landing resets the wing, trail and bounce
    /// chain state and starts the landing clip chain.
    /// </summary>
    override protected void LandedOnGround()
    {
        if (movementMode == eMovementMode.OFF)
        {
            return;
        }
        if (movementMode == eMovementMode.REVIVE)
        {
            return;
        }
        if (StartJumpTime < MinDownPressTime)
        {
            return;
        }

        base.LandedOnGround();

        // A DesiredAngle of 270 is straightened back to upright on landing.
        if (DesiredAngle == 270)
        {
            _transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        WingsOpened = false;
        WingsReachedTop = false;
        WingsuitWasActive = false;
        TrailsOn(true);

        jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;

        prevBounce = Vector3.zero;

        PlayAnim("JumpLand");

        ChuteClose();
        SetCompleteDelegate(JumpLandDelegate);
    }

    /// <summary>
    /// Coroutine for jumping off into the skydive. It chains SkydiveTo into SkydiveSlow, applies an
    /// impulse, waits 1.55 seconds, sets a minimum velocity, rotates over 1.055 seconds, updates
    /// the background and sorting, then switches to DIVING and resets the jump state.
    /// </summary>
    protected override IEnumerator JumpOffSeq()
    {
        PlayAnim("SkydiveTo");
        charAnimation.animationCompleteDelegate = (sprite, clipId) =>
        {
            PlayAnim("SkydiveSlow");
            charAnimation.animationCompleteDelegate = null;
        };


        DeactivateInput(false);

        _rigidbody.AddForce(new Vector3(100, 100, 0), ForceMode.Impulse);

        float t = 0;
        // Waits whole frames while accumulating frame time, so at least one frame passes before
        // the velocity is set.
        while (t < 1.55f)
        {
            yield return null;
            t += Time.deltaTime;
        }

        _rigidbody.velocity = m_MinVel;

        // Yielding the nested coroutine waits for the rotation to finish before the scene changes.
        yield return StartCoroutine(LerpRotation(
            _transform.rotation,
           Quaternion.Euler(87f, RotCounter - 90, 0),
            1.055f));

        if(LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            jBGManager.m_instance.SetBGAnim(0, Vector3.zero);

            jBGManager.m_instance.SetFGObjs(false);

            jBGManager.m_instance.DoubleCheckAnimatingOff();
        }

        sortingGroup.sortingLayerName = "Player";
        sortingGroup.sortingOrder = 0;

        ChangeDiveState(eDiveState.DIVING);
        ResetJumpVars();
        jumpNumber = 0;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;

        // The world name shows only on the first jump-off in world 1, and the checklist is told
        // whether this is the first run.
        if (!firstJumpOffSeqDone && Singleton<LoadingManager>.instance.currentWorld == 1)
        {
            jUIControl.m_Instance.ShowWorldName(1, 1f);
        }
        jUIControl.m_Instance.ShowSkydiveChecklist(jLevelManager.m_Instance.nWorld, !firstJumpOffSeqDone);

        firstJumpOffSeqDone = true;
    }

    /// <summary>
    /// Plays the jump start clip chain and the jump sound without changing velocity or jump state.
    /// </summary>
    public override void FakeJumpAnims()
    {
        PlayAnim("JumpStart1");
        SetCompleteDelegate(JumpStartDelegate);
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

    }

    #endregion

}
