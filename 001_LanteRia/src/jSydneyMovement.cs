/*
 * Drives one playable character's movement on each physics step, on top of jBaseMovement.
 * FixedUpdate first retries a queued down dash and applies cookie-powerup scaling, then branches
 * on movementMode; in RUN mode, RunMode applies any pending enemy-bounce or fire impulse, or else
 * calls DoJump, which branches on runState. Ground states run along surfaces through RunOnPlatform
 * and RunOnDragon, while NextJump picks the in-air follow-ups from jumpNumber and the
 * button-release flags: second jump, dash jump, down dash, or the powerup last hop. Every jump
 * writes the rigidbody velocity directly, and JumpForceOverTime keeps overwriting it while
 * StartJumpTime is under MinDownPressTime. Speed, trails, auras and animation-complete delegates
 * follow these states through shared fields such as currentSpeed, AngleSpeedBoost, jumpNumber and
 * m_bJumpReleased.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class jSydneyMovement : jBaseMovement
{
    private TempSDMove m_mySD;

    // Layer used to cast rays to the ground. This check for downDash
    [SerializeField]
    protected LayerMask downDashCheckLayer;

    /// <summary>
    /// DownDash casts up to ten times this distance, but it only treats a hit closer than this
    /// value as ground too near to dash into. With the default of 15, a hit at 20 units counts as
    /// open air and the dash goes ahead.
    /// </summary>
    [Header("DOWN DASH SETTINGS")]
    [SerializeField]
    private float downDashCheckDist = 15f;

    /// <summary>
    /// Degrees that Vector3.down is rotated about the Z axis before the down-dash ray is cast. With
    /// 15 the direction is about (0.26, -0.97, 0), tilted toward +x.
    /// </summary>
    [SerializeField]
    private float downDashCheckAngle = 15f;

    /// <summary>
    /// KillAura is switched on by dash jumps while a bread powerup is active. It is switched off on
    /// landing, bull riding, anchoring and the last hop, and MakeBig toggles its flames with the
    /// character's size.
    /// </summary>
    [Header("Syd-specific Refs")]

    public AuraScript KillAura;

    /// <summary>
    /// Hidden in Start and shown only for the head sequence: the PREBOSS2 landing activates it and
    /// calls HeadSeqStart, and ResetHeadStuff clears its dragonHeadStarted flag.
    /// </summary>
    public AuraScript HeadAura;

    /// <summary>
    /// Backing field for TrailModeState. Write through the property rather than this field, so that
    /// OnTrailModeChangedState also updates the trail material.
    /// </summary>
    private TRAILMODESTATE m_TrailModeState;

    /// <summary>
    /// Each value is written only through JumpStateChange. FirstJump, the non-slide path of
    /// FirstFallJump and EnemyBounce set FIRSTJUMP, DashJump sets DASHJUMP, SecondJump sets
    /// DOUBLEJUMP, KickDiveJump sets DOWNDASHJUMP, and LandedOnGround sets NOJUMP.
    /// </summary>
    public enum JUMPSTATE
    {
        NOJUMP,        /*!< The running state */
        FIRSTJUMP,     /*!< The first jump state */
        DASHJUMP,      /*!< The high jump */
        DOUBLEJUMP,    /*!< The double jump */
        DOWNDASHJUMP   /*!< The down dash jump */
    };

    private enum TRAILMODESTATE
    {
        NOSECONDJUMP,
        DASHJUMPMODE,
        DOUBLEJUMPMODE,
        DOWNDASHMODE,
        ONGROUNDMODE,
    };

    /// <summary>
    /// Public so other components can read the jump kind. Awake resets it to NOJUMP before the
    /// first jump.
    /// </summary>
    [HideInInspector]
    public JUMPSTATE CurrentJumpState = JUMPSTATE.NOJUMP;

    /// <summary>
    /// FirstJump and FirstFallJump set this when the character leaves a loop item at a ground angle
    /// between 0 and 92 degrees. While it is true, DoJump never calls NextJump, so no in-air
    /// follow-up is possible until the next first jump clears it.
    /// </summary>
    private bool bDisableSecondJump = false;
    /// <summary>
    /// Force per unit of stick axis that DoJump adds in the air. Full right stick gives 15, or 40
    /// while rising with speed boots or a cookie.
    /// </summary>
    private float JOYFORCE = 15f;

    private float Momentum;
    /// <summary>
    /// Read only by JumpOffSeq as the base of the dive rotation's Y angle. While it stays 0, the
    /// target rotation is Euler(87, -90, 0).
    /// </summary>
    private float RotCounter;
    /// <summary>
    /// Starts false, so the first JumpOffSeq can show the world-one name and pass true to the
    /// skydive checklist. Every later run sees true.
    /// </summary>
    private bool firstJumpOffSeqDone;

    /// Called on TrailModeState update
    private void OnTrailModeChangedState(TRAILMODESTATE newState)
    {
        // The setter calls this before it stores the new value, so the trail control is written
        // even when the value does not change. TrailStateDetermination compares first to avoid
        // that.
        switch (newState)
        {
            case TRAILMODESTATE.ONGROUNDMODE:
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
                break;
            case TRAILMODESTATE.NOSECONDJUMP:
                // Without BREAD_LIGHT this case leaves the current trail material in place.
                if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_LIGHT))
                {
                    jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.normal;
                }
                break;
            case TRAILMODESTATE.DOUBLEJUMPMODE:
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.doublejump;
                break;
            case TRAILMODESTATE.DASHJUMPMODE:
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.dashjump;
                break;
            case TRAILMODESTATE.DOWNDASHMODE:
                jCharInterface.instance.TrailControl.trailState = PlayerTrailMatControl.TrailStates.downdashjump;
                break;
        }
    }

    //Trail
    private TRAILMODESTATE TrailModeState
    {
        get { return m_TrailModeState; }
        set
        {
            // Order matters only if the handler reads m_TrailModeState: the handler runs while the
            // old value is still stored.
            OnTrailModeChangedState(value);
            m_TrailModeState = value;
        }
    }

    /// <summary>
    /// called on jump
    /// assume double jump is the only state that happens not at jump time
    /// </summary>
    private void JumpStateChange(JUMPSTATE js)
    {
        // Nothing else happens on a change, so this behaves like a plain assignment of
        // CurrentJumpState.
        if (js != CurrentJumpState)
        {
            CurrentJumpState = js;
        }
    }

    //Begin Enemy Stuff
    bool m_bTriggerBounce = false;
    /// <summary>
    /// TriggerBounce sets this flag and force, and the next RunMode consumes them, clearing the
    /// flag and calling EnemyBounce. That way the impulse is applied from the physics step instead
    /// of inside the caller.
    /// </summary>
    Vector2 m_fBounceFroce = Vector2.zero;

    //phogo stuff begin
    bool m_bFireForce = false;
    /// <summary>
    /// Set by TriggerFire and consumed by RunMode only when no bounce is pending in the same step.
    /// When both are set, the bounce runs first and the fire waits for the following step.
    /// </summary>
    Vector2 m_fFireFroce = Vector2.zero;

    //phogo stuff end

    public override void TriggerBounce(Vector2 _BounceForce, jEnemy myenemy)
    {
        // Any charging down smash is cancelled before the bounce is queued. The bone angle that
        // BounceAdjust and DashJump later read is flattened to 0, unless the enemy is a walker on
        // the dragon; then it keeps the last bone angle so the bounce follows the slope.
        CancelDownSmash();
        m_bTriggerBounce = true;
        m_fBounceFroce = _BounceForce;

        if (myenemy)
        {
            jEnemyWalker jWalker = myenemy.GetComponent<jEnemyWalker>();
            if (jWalker)
            {
                if (!jWalker.onDragon)
                {
                    BoneCollider.DefaultBoneAngle = 0f;
                }
                else
                {
                    // Chained assignment: both the ground angle and the default bone angle take
                    // LastBoneAngle.
                    GroundAngleDeg = BoneCollider.DefaultBoneAngle = BoneCollider.LastBoneAngle;
                }
            }
            else
            {
                BoneCollider.DefaultBoneAngle = 0f;
            }
        }
        else
        {
            BoneCollider.DefaultBoneAngle = 0f;
        }
    }

    //phogo stuff begin

    public override void TriggerFire(Vector2 _BounceForce)
    {
        // jumpNumber is set to 1 so that, after the fire impulse, NextJump treats the next fresh
        // jump press as a second jump.
        m_bFireForce = true;
        m_fFireFroce = _BounceForce;
        jumpNumber = 1;
    }

    //phogo stuff end

    //End Enemy Stuff

    private bool bWasOnLoop = false;
    public void RunOnPlatform()
    {
        // When RunOnSurface reports no surface, every ground flag and angle below is left
        // untouched.
        if (!RunOnSurface())
        {
            return;
        }

        m_bOnGround = true;

        m_bOnPlatform = true;

        if (runState == eRunState.ONSLIDEPLATFORM)
        {
            wasOnPlatform = true;
        }
        wasOnPlatform = true;

        // Remembered for the next jump: DashJump, KickDiveJump, JumpForceOverTime, NextJump and
        // CircleTriFwdDown all branch on whether the character just left a loop item.
        bWasOnLoop = (groundState == GroundState.LOOPITEM);

        // A platform counts as level ground. Angles, rotation and the angle boost are cleared, and
        // jumpNumber 0 lets the jump chain start over.
        BoneCollider.DefaultBoneAngle = 0f;
        GroundAngleDeg = 0f;


        jumpNumber = 0;
        AngleSpeedBoost = 0f;

        rotationBoneTrans.rotation = Quaternion.identity;
        // GroundObjTrans now points at the rotation bone, which was just set to identity. The
        // PREBOSS launch reads its Z Euler angle.
        GroundObjTrans = rotationBoneTrans.transform;



        // With a joystick, speed changes only when the stick is pushed past half in either
        // direction. Without one, the character keeps accelerating unless the anchor is held.
        if (m_bJoyStick)
        {
            if (m_HorzAxis > 0.5f)
            {
                SpeedToMax();
            }
            if (m_HorzAxis < -0.5f)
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
    /// jump changes? Its when running on dragon
    /// </summary>
    public void RunOnDragon()
    {
        // A dead character neither runs nor triggers the slope fall-offs below.
        if (jCharInterface.instance.dead)
            return;

        if (!RunOnSurface())
        {
            return;
        }

        m_bOnGround = true;
        bWasOnLoop = (groundState == GroundState.LOOPITEM);

        // These angle bands apply only off loop items. From 110 to 250 degrees, below max speed,
        // the character falls off with its X velocity reversed. From 89 to 110 it hops with a Y
        // impulse of 19. From 250 to 275, with X velocity between -0.2 and 0.2, it hops with 10.
        if (groundState != GroundState.LOOPITEM)
        {
            if (GroundAngleDeg > 110f & GroundAngleDeg < 250f && (currentSpeed < MaxCharSpeed))
            {
                FallOffJump(-_rigidbody.velocity.x, _rigidbody.velocity.y);
            }

            if (GroundAngleDeg >= 89 & GroundAngleDeg < 110)
            {
                // FirstFallJump needs m_bOnGround, which was set just above, so this hop is not
                // rejected. The multiplier becomes the Y impulse: 1.9 × 10 = 19.
                FirstFallJump(1.9f);
                runState = eRunState.JUMPINGOFF;
            }
            if (GroundAngleDeg > 250f && GroundAngleDeg < 275f)
            {
                if (_rigidbody.velocity.x < .2f)
                {
                    if (_rigidbody.velocity.x > -.2f)
                    {
                        FirstFallJump(1f);
                        runState = eRunState.JUMPINGOFF;

                    }
                }
            }
        }

        // AngleSpeedUpdate runs on every surface step. Stick input is skipped while the Charge
        // animation from a dash plays, and unlike RunOnPlatform there is no automatic acceleration
        // here.
        AngleSpeedUpdate();
        if (!charAnimation.IsPlaying("Charge"))
        {
            if (m_bJoyStick)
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
        }
    }

    public override void ResetHeadStuff(Vector3 land, Vector3 jump)
    {
        base.ResetHeadStuff(land, jump);
        // Cleared alongside the base reset so that the next dragon-head approach starts fresh.
        UglyHackFlagWhenHittingDragonForFirstTime = false;
        HeadAura.dragonHeadStarted = false;
    }

    public override void Awake()
    {
        base.Awake();
        CurrentJumpState = JUMPSTATE.NOJUMP;
        // speedChange is the midpoint between the minimum and maximum speeds: with 40 and 120 it
        // is 80. It is the threshold between the RunSlow and RunFast animations, and the character
        // starts at half of max, here 60.
        speedChange = ((MaxCharSpeed - MinCharSpeed) / 2f) + MinCharSpeed;
        sineWave = FindObjectOfType<jSineWave>();
        currentSpeed = MaxCharSpeed / 2f;
    }

    // Use this for initialization
    protected override void Start()
    {
        // These drag values are assigned before base.Start. SetDefaultMovementVars runs after it,
        // so the default jump and bounce vectors are copied once the base has started.
        hitDragForce = new Vector3(70f, 50f, 0f);
        hitDragAnimWait = 0.5f;
        base.Start();
        SetDefaultMovementVars();
        m_bOnGround = false;
        m_bAnchor = false;
        m_bJump = false;
        // Both auras and the trails start off; LandedOnGround turns the trails on at the first
        // landing.
        KillAura.AuraOff();
        HeadAura.AuraOff();
        HeadAura.gameObject.SetActive(false);

        TrailsOn(false);
    }

    void FixedUpdate()
    {
        // A down dash queued near the ground is retried every step. It fires once the ray finds
        // open air and the special button has been released since, and landing, bounces, fires,
        // dashes and bull riding all clear the queue.
        if (queuedDownDash)
        {
            DownDash();
        }

        // While the cookie powerup ends its countdown, size eases back to 1. Otherwise, the first
        // step at normal size grows the character to cookieScale, enables the invincibility
        // collider and leaves the block cave. Without the cookie, the collider is disabled and any
        // leftover size is restored.
        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            if (jPowerUpManager.instance.GetPowerupCountdown(PowerUpType.COOKIE))
            {
                if (TargetScale != 1)
                {
                    MakeBig(1, 0.8f);
                }
            }
            else
            {
                if (TargetScale == 1)
                {
                    MakeBig(cookieScale, 1f);
                    InvinicibilityCollider.enabled = true;
                    inBlockCave = false;
                    ExitCaveSorting(false);
                }
            }
        }
        else
        {
            InvinicibilityCollider.enabled = false;
            if (CurrentScale != 1)
            {
                MakeBig(1, 0.8f);
            }
        }

        // REVIVE and PAUSE do nothing here. Each other mode owns all movement for the step, and
        // only RUN and PREBOSS reach RunMode.
        switch (movementMode)
        {
            case eMovementMode.REVIVE:
                break;
            case eMovementMode.PREBOSS2:

                // Within 10 units of the head target in X, horizontal speed decays by 2% per step,
                // so it drops to roughly 0.98^50 ≈ 36% after 50 steps.
                float distance2 = headTarget.transform.position.x - transform.position.x;

                if (distance2 < 10)
                {
                    float tempvel = _rigidbody.velocity.x;
                    tempvel *= 0.98f;
                    _rigidbody.velocity = new Vector3(tempvel, _rigidbody.velocity.y, _rigidbody.velocity.z);
                }

                // Once missiletohead is armed, the character is snapped onto the head as soon as
                // it falls below the landing point. Movement is paused, the body turns kinematic,
                // input is deactivated, the character is parented to the head, and the mode
                // switches to BOSS.
                if (missiletohead)
                {
                    Vector3 distvec = (headTarget.transform.position + new Vector3(39f, 0f, 0f)) - transform.position;

                    Vector3 tempvel = _rigidbody.velocity;

                    if (distvec.x > 0)
                    { tempvel.x = distvec.x * 1.5f; }
                    if (distvec.x < 0)
                    { tempvel.x = distvec.x * 1.5f; }

                    // The landing point is landPosition rotated into the head's frame and offset
                    // from its position, so it follows a tilted head.
                    Vector3 landpos = headTarget.transform.position + headTarget.transform.TransformDirection(landPosition.x, landPosition.y, 0);



                    if (transform.position.y < landpos.y)
                    {
                        SortForHeadSequence(1f);
                        missiletohead = true;
                        movementMode = eMovementMode.PAUSE;//stop player
                        TrailsOn(false);
                        HeadAura.HeadSeqStart();
                        KillAura.gameObject.SetActive(false);
                        HeadAura.gameObject.SetActive(true);

                        if (jCharInterface.instance.shieldEffectControl)
                        {
                            jCharInterface.instance.shieldEffectControl.ShieldTempKill(true);
                        }

                        DeactivateInput(false);
                        _rigidbody.isKinematic = true;
                        // The position uses the full landPosition vector, including Z, whereas the
                        // landing test above drops Z.
                        _transform.position = headTarget.transform.position + headTarget.transform.TransformDirection(landPosition);

                        if (secondaryHT != null)
                        {
                            _transform.parent = secondaryHT;
                            _transform.rotation = secondaryHT.transform.rotation;
                            secondaryHT = null;
                        }
                        else
                        {
                            _transform.parent = headTarget.transform;
                            _transform.rotation = headTarget.transform.rotation;

                        }

                        runState = eRunState.JUMPONHEAD;
                        ChangeMovmentState(eMovementMode.BOSS);
                    }
                }
                else
                {
                    // Until the character is falling faster than 4 units per second, missiletohead
                    // stays unarmed. Arming it also retunes the sine wave, except in world 5.
                    if (_rigidbody.velocity.y < -4)
                    {
                        missiletohead = true;
                        if (LoadingManager.instance.currentWorld != 5)
                        {
                            sineWave.SetAmp(15f, 1f);
                            sineWave.SetSpeed(2f, 1f);
                        }
                    }
                    SortForHeadSequence(1f);
                }

                // The body is kept upright on every PREBOSS2 step.
                _transform.rotation = Quaternion.identity;
                break;

            case eMovementMode.PAUSE:
                break;
            case eMovementMode.DIVE:
                if (diveState == eDiveState.DIVING)
                {
                    SkydiveMovement();
                }
                break;
            case eMovementMode.PREBOSS:
                // Beyond 580 units from the head, the character only runs at max speed. The first
                // step inside 580 starts the head music, resets the head camera and deactivates
                // input. Inside 100 units it launches the head jump.
                PreBossTimer -= Time.deltaTime;
                float distance = headTarget.transform.position.x - transform.position.x;

                if (distance < 580f)
                {
                    if (!startheadmusic)
                    {
                        DeactivateInput(true);
                        startheadmusic = true;
                        jMusic.m_instance.PlayHeadMusic(2f);
                        CameraManager.instance.ResetHeadCam();
                        if (LoadingManager.instance.currentWorld != 5)
                        {
                            sineWave.SetAmp(7f, 1f);
                            sineWave.SetSpeed(3f, 1f);
                        }
                    }

                }
                else
                {
                    SpeedToMax();
                    RunMode();
                    // This break leaves the switch, so the launch check below runs only inside 580
                    // units.
                    break;
                }

                if (distance < 100f)
                {
                    if (LoadingManager.CurrentGameState != GameState.LevelEditor) // level editor code
                    {
                        jUIControl.m_Instance.HUD.playerAnimator.SetTrigger("JumpToHead");
                        jBGManager.m_instance.SetBGAnimHeadSeq();
                    }
                    CameraManager.instance.ChangeCamState(CameraState.BOSS);

                    float addvelx = 0f;

                    // addvelx measures how far the ground tilts below level. At a Z angle of 350
                    // it is 10, which lowers the jump's Y by 14.
                    if (GroundObjTrans.eulerAngles.z > 180)
                    {
                        if (GroundObjTrans.eulerAngles.z < 360)
                        {
                            addvelx = 360 - GroundObjTrans.eulerAngles.z;
                        }
                    }

                    // The Y reduction is 1.4 times the tilt. jumpVector is then passed through
                    // TransformJump before it replaces the velocity.
                    Vector3 jumpvec = (new Vector3(jumpVector.x, jumpVector.y - addvelx * 1.4f, 0));

                    jumpvec = TransformJump(jumpvec);
                    _rigidbody.velocity = jumpvec;

                    PlayAnim("Jump1");

                    SortForHeadSequence(1f);

                    runState = eRunState.JUMPONHEAD;

                    // The spin delegate chains the jump animations, and PREBOSS2 takes over from
                    // the next physics step.
                    charAnimation.animationCompleteDelegate = JumpSpinDelegate;
                    movementMode = eMovementMode.PREBOSS2;

                    TrailsOn(false);
                }
                else
                {
                    SpeedToMax();
                    RunMode();
                }

                break;
            case eMovementMode.RUN:

                // While riding a bull, RunMode and DoJump are skipped, so the release flag is
                // tracked here: only a press that follows a release jumps off.
                if (bullRef != null)
                {
                    RideBullUpdate();

                    if (m_bJump)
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
                else
                {
                    RunMode();
                }
                break;
        }
    }

    /// <summary>
    /// Uses a longer cast (20.5) than DoJump's ground checks (13.5), so the dragon can be caught
    /// from further away.
    /// </summary>
    public void QuickDRagonCheck()
    {
        if (IHitSomething(20.5f))
        {
            RunOnDragon();
        }
    }
    /// <summary>
    /// Growing above size 1 hides the flames at once. Any other size re-enables them through a
    /// coroutine, once the transform has shrunk back.
    /// </summary>
    protected override void MakeBig(float size, float speed)
    {
        base.MakeBig(size, speed);
        if (size > 1)
        {
            KillAura.TurnOffFlames();
        }
        else
        {
            StartCoroutine(CoDelayedTurnOnFlames());
        }
    }
    void DelayedTurnOnFlames()
    {
        KillAura.TurnOnFlames();
    }
    IEnumerator CoDelayedTurnOnFlames()
    {
        // One frame is skipped, then the coroutine polls every frame until localScale.x reaches 1
        // or less.
        yield return null;

        while (transform.localScale.x > 1)
        {
            yield return null;
        }
        KillAura.TurnOnFlames();
    }

    /// <summary>
    /// Within this override, skipAnim only decides whether the Fall animation plays.
    /// </summary>
    public override void FallOffJump(float xvel, float yvel, bool skipAnim = false)
    {
        base.FallOffJump(xvel, yvel);
        if (!skipAnim)
        {
            PlayAnim("Fall");
        }
    }

    protected override void LoopJump()
    {
        // After the base loop jump, the spin chain starts and the slope boost is dropped, so speed
        // does not carry the loop bonus into the air.
        base.LoopJump();
        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;
        AngleSpeedBoost = 0f;
    }

    public void MaxAirSpeedNormalized()
    {
        // Hard clamp that keeps the direction. A velocity of (300, 400), magnitude 500, with a
        // MaxAirSpeed of 250 becomes (150, 200).
        if (_rigidbody.velocity.magnitude > MaxAirSpeed)
        {
            _rigidbody.velocity = _rigidbody.velocity.normalized * MaxAirSpeed;
        }
    }

    /// <summary>
    /// Slows player off if too egregious, with SpeedBoot exceptions
    /// </summary>
    void MaxAirSpeedFunc(float maxspd)
    {

        // Soft limit: a force opposite the velocity is added instead of clamping. With speed boots
        // the threshold rises by 40%, so a maxspd of 200 becomes 280.
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS))
        {
            if (_rigidbody.velocity.magnitude > maxspd + (maxspd * 0.4f))
            {
                _rigidbody.AddForce(-_rigidbody.velocity * 0.999f);
            }
        }
        else
        {
            if (_rigidbody.velocity.magnitude > maxspd)
            {
                _rigidbody.AddForce(-_rigidbody.velocity * 0.997f);
            }
        }
    }




    public override void RunMode()
    {

        // After base.RunMode, exactly one of bounce, fire or DoJump runs each step, so a bounce
        // step skips the normal jump handling.
        base.RunMode();

        if (m_bTriggerBounce)
        {
            m_bTriggerBounce = false;
            queuedDownDash = false;
            EnemyBounce(m_fBounceFroce);
        }
        else
            if (m_bFireForce)
        {
            m_bFireForce = false;
            queuedDownDash = false;
            BulletFire(m_fFireFroce);
        }
        else
        {
            DoJump();
        }

        // In the air only the soft speed cap applies. On the dragon the run animation is compared
        // against the previous speed, only while grounded. OldSpeed is stored after the check so
        // that the next step sees this step's speed.
        switch (runState)
        {
            case eRunState.INAIR:
                MaxAirSpeedFunc(MaxAirSpeed);
                break;
            case eRunState.JUMPINGOFF:
                break;
            case eRunState.ONDRAGON:
                if (m_bOnGround)
                {
                    RunAnimation(OldSpeed);
                }
                OldSpeed = currentSpeed;
                break;
            case eRunState.ONPLATFORM:
                RunAnimation(OldSpeed);
                OldSpeed = currentSpeed;
                break;
        }
    }

    #region motion funcs
    /// <summary>
    /// Set default vars
    /// </summary>
    private void SetDefaultMovementVars()
    {
        // Called from Start after base.Start. The bounce vector is 1.5 times its default, and the
        // jump hold power is reset to the Y of the hold vector.
        LeftArrowDownForce = DefaultLeftArrowDownForce;
        jumpForceOverTimeVector = DefaultJumpForceOverTimeVector;
        FirstJumpVector = DefaultFirstJumpVector;
        bounceVector = DefaultBounceVector * 1.5f;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        MinDownPressTime = DefaultMinDownPressTime;
    }

    /// <summary>
    /// What should happen to currspeed based on conditions
    /// </summary>
    public override void SpeedToMax()
    {
        // During PREBOSS the speed climbs 33 per second, capped at max plus the angle boost. The
        // shared tail below then still adjusts it, using whatever speedBootBoost was left from
        // earlier calls.
        if (movementMode == eMovementMode.PREBOSS)
        {
            currentSpeed += Time.deltaTime * 33f;
            if (currentSpeed >= MaxCharSpeed + AngleSpeedBoost)
            {
                currentSpeed = MaxCharSpeed + AngleSpeedBoost;
            }
        }
        else
        {
            // Between 90 and 280 degrees the boost is 50 on a loop item and 0 elsewhere. Because
            // this band runs to 280, the 40 boost of the next band only applies from 280 to 351.
            if (GroundAngleDeg > 90f && GroundAngleDeg < 280f)
            {
                if (groundString == "LoopItem")
                {
                    AngleSpeedBoost = 50f;
                }
                else
                {
                    AngleSpeedBoost = 0f;
                }
            }
            else
            {
                // On this slope the Slide animation starts once speed exceeds max, and the boost
                // of 40 keeps it above max.
                if (GroundAngleDeg > 270f && GroundAngleDeg < 351f)
                {
                    AngleSpeedBoost = 40f;
                    if (currentSpeed > MaxCharSpeed && AngleSpeedBoost > 5f && !charAnimation.IsPlaying("Slide"))
                    {
                        PlayAnim("Slide");
                    }
                }
                else
                {
                    // This is near-level ground: 0–90 and 351–360 degrees. A Slide animation drops
                    // to RunSlow once the speed or boost is gone, unless the surface is a slide
                    // platform. Only this branch refreshes speedBootBoost.
                    if ((currentSpeed < MaxCharSpeed) || AngleSpeedBoost <= 0f)
                    {
                        if (charAnimation.IsPlaying("Slide"))
                        {
                            if (HitPosition.collider.gameObject.tag != "SlidePlatform")
                            {
                                PlayAnim("RunSlow");
                            }
                        }
                    }

                    if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) || jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                    {
                        speedBootBoost = 30f;
                    }
                    else
                    {
                        speedBootBoost = 0f;
                    }
                }
            }
        }

        // Shared tail: at or above the target, speed falls 35 per second; below it, speed rises 20
        // per second. At a target of 120 the speed therefore settles in a small band around 120.
        if (currentSpeed >= MaxCharSpeed + AngleSpeedBoost + speedBootBoost)
        {
            currentSpeed -= Time.deltaTime * 35f;
        }
        else
        {
            currentSpeed += Time.deltaTime * 20f;
        }
    }

    /// <summary>
    /// Currspeed and animation changer after ground angle deg check
    /// </summary>
    private void AngleSpeedUpdate()
    {

        // The slope boost decays 20 per second. On the step it bottoms out, a Slide animation
        // switches to RunFast, unless the surface is a slide platform.
        if (AngleSpeedBoost > 0f)
        {
            AngleSpeedBoost -= Time.deltaTime * 20f;

            if (AngleSpeedBoost < 0f)
            {
                AngleSpeedBoost = 0f;

                if (charAnimation.IsPlaying("Slide"))
                {
                    if (HitPosition.collider.gameObject.tag != "SlidePlatform")
                    {
                        PlayAnim("RunFast");
                    }
                }
            }
        }


        // Recomputed on every call, so speed boots or a cookie raise the target by 30 the moment
        // either is active.
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) || jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            speedBootBoost = 30f;
        }
        else
        {
            speedBootBoost = 0f;
        }

        // Both ifs can run in one call. With a target of 150, speed 149.9 and dt 0.02, speed rises
        // to 150.56 and then drops to 149.86, so it hovers just under the target.
        if (AngleSpeedBoost != 0f || speedBootBoost != 0f)
        {
            if (currentSpeed < MaxCharSpeed + AngleSpeedBoost + speedBootBoost)
            {
                currentSpeed += Time.deltaTime * 33f;
            }
            if (currentSpeed >= MaxCharSpeed + AngleSpeedBoost + speedBootBoost)
            {
                currentSpeed -= Time.deltaTime * 35f;
            }
        }
        else
        {
            // With no boost, speed only decays toward max at 35 per second and is floored at min;
            // nothing raises it here.
            if (currentSpeed > MaxCharSpeed)
            {
                currentSpeed -= Time.deltaTime * 35f;
            }
            if (currentSpeed < MinCharSpeed)
            {
                currentSpeed = MinCharSpeed;
            }
        }



        // On steep ground (100–330 degrees), holding right grows the boost slowly, 1 per second up
        // to 80. Any other input shrinks it 30 per second.
        if (GroundAngleDeg > 100f && GroundAngleDeg < 330f)
        {
            if (m_HorzAxis > 0.5f)
            {
                AngleSpeedBoost += Time.deltaTime * 1f;
                if (AngleSpeedBoost > 80f)
                {
                    AngleSpeedBoost = 80f;
                }
            }
            else
            {

                AngleSpeedBoost -= Time.deltaTime * 30f;
                if (AngleSpeedBoost <= 0f)
                {
                    AngleSpeedBoost = 0f;
                }
            }
        }

        // Holding left drains the boost 40 per second. A fast slide also returns to a run
        // animation, RunSlow under the cookie, and is flagged as the fast animation.
        if (m_HorzAxis < 0f)
        {
            AngleSpeedBoost -= Time.deltaTime * 40f;
            if (AngleSpeedBoost < 0)
            {
                AngleSpeedBoost = 0f;
            }

            if (currentSpeed < MaxCharSpeed || AngleSpeedBoost <= 0f)
            {
                if (charAnimation.IsPlaying("Slide") && HitPosition.collider.tag != "SlidePlatform" && currentSpeed >= speedChange)
                {
                    if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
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
        }
    }

    /// <summary>
    /// Slows currspeed when catching up
    /// </summary>
    public override void SlowToMin()
    {
        // Speed drops 26 per second and is floored at min. Below max, a Slide animation switches
        // to RunFast, unless the collider from the latest ground cast is tagged SlidePlatform.
        currentSpeed -= Time.deltaTime * 26;
        if (currentSpeed < MinCharSpeed)
        {
            currentSpeed = MinCharSpeed;
        }

        if (currentSpeed < MaxCharSpeed)
        {
            if (HitPosition.collider.gameObject.tag != "SlidePlatform")
            {
                if (charAnimation.IsPlaying("Slide"))
                {
                    PlayAnim("RunFast");
                }
            }
        }
    }

    #endregion
    #region Anchor

    void AnchorButton()
    {

        // With input disabled, neither the delay countdown nor the anchor runs.
        if (m_bDisableInput)
            return;

        // leftUseDelay (EnemyBounce sets it to 0.35) counts down here. Until it reaches 0, holding
        // the anchor only closes the chute and cancels the down smash.
        if (leftUseDelay > 0)
        {
            leftUseDelay -= Time.deltaTime;
            if (leftUseDelay <= 0)
            {
                leftUseDelay = 0f;
            }
        }
        // Holding the anchor in the air pulls the character down every step and charges the down
        // smash while falling. On the ground, or when released, the smash is cancelled; on release
        // while falling, JumpAnchor falls back to Fall.
        if (m_bAnchor)
        {
            ChuteClose();

            if (leftUseDelay <= 0)
            {
                if (!m_bOnGround)
                {

                    if (_rigidbody.velocity.y < 0 && !charAnimation.IsPlaying("JumpAnchor"))
                    {
                        PlayAnim("JumpAnchor");
                        InAirAngle = 0f;
                    }

                    KillAura.AuraOff();
                    if (!downSmashBlocked && !doingDownSmash)
                    {
                        if (_rigidbody.velocity.y < 0)
                        {
                            // The charge timer advances only while falling. Rising or landing
                            // cancels the charge, so each down smash needs a continuous fall.
                            downSmashTimer += Time.deltaTime;

                            if (downSmashTimer > anchorChargeParticlesStartTime)
                            {
                                if (!downSmashChargeParticles.isPlaying)
                                {
                                    downSmashChargeParticles.Play();
                                }
                                // The particle rate ramps linearly with the charge. At half of
                                // downSmashAnchorTime it is half of
                                // downSmashChargeParticlesMaxRate.
                                downSmashChargeParticleEm.rateOverTime = Mathf.Lerp(0f, downSmashChargeParticlesMaxRate, downSmashTimer / downSmashAnchorTime);
                            }
                            else
                            {
                                downSmashChargeParticleEm.rateOverTime = 0f;
                            }

                            if (downSmashTimer > downSmashStartCamTime)
                            {
                                doingDownSmashCam = true;
                            }

                            // The camera flag is raised at downSmashStartCamTime, before the smash
                            // itself starts at downSmashAnchorTime.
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
                    // The downward force applies on every airborne anchor step, whether or not the
                    // smash can charge.
                    _rigidbody.AddForce(new Vector3(0f, LeftArrowDownForce, 0f));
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
        }
        else
        {
            CancelDownSmash();
            if (_rigidbody.velocity.y < 0 && !m_bOnGround)
            {
                if (charAnimation.IsPlaying("JumpAnchor"))
                {
                    PlayAnim("Fall");
                }
            }
        }
    }

    #endregion

    public override void BulletFire(Vector2 bounceOffMultiplier)
    {
        // After the base, the velocity is replaced with three times the multiplier, rotated by
        // TransformJump: (10, 20) becomes (30, 60) before the rotation. The spin animation
        // restarts and the rotation is levelled.
        base.BulletFire(bounceOffMultiplier);
        var addSpeed = new Vector3(bounceOffMultiplier.x * 3f, bounceOffMultiplier.y * 3f, 0f); ;
        addSpeed = TransformJump(addSpeed);
        _rigidbody.velocity = addSpeed;
        PlayAnim("Jump1");

        charAnimation.animationCompleteDelegate = JumpSpinDelegate;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;

        _transform.rotation = Quaternion.identity;
    }

    #region Bounce

    private Vector3 BounceAdjust(Vector3 inbounce)
    {
        // The bone angle picks the adjustment. From 10 to 25: X floored at 10, then +10. From 25
        // to 50: floor, +60 X and +10 Y. From 50 to 90: floor, +75 X and +20 Y. At angle 30, (4,
        // 50) becomes (70, 60).
        if (BoneCollider.DefaultBoneAngle > 10 && BoneCollider.DefaultBoneAngle < 25)
        {
            if (inbounce.x < 10f) { inbounce.x = 10f; }
            inbounce.y = inbounce.y;
            inbounce.x += 10;
        }
        if (BoneCollider.DefaultBoneAngle >= 25 && BoneCollider.DefaultBoneAngle < 50)
        {
            if (inbounce.x < 10f) { inbounce.x = 10f; }
            inbounce.y += 10;
            inbounce.x += 60;
        }
        if (BoneCollider.DefaultBoneAngle >= 50 && BoneCollider.DefaultBoneAngle < 90)
        {
            if (inbounce.x < 10f) { inbounce.x = 10f; }
            inbounce.y += 20;
            inbounce.x += 75;
        }

        // Downhill bands add lift instead: 270 to 316 gives -5 X and +40 Y, and 316 to 345 gives
        // +20 Y. Angles from 0 to 10, 90 to 270 and 345 to 360 pass through unchanged.
        if (BoneCollider.DefaultBoneAngle >= 270 && BoneCollider.DefaultBoneAngle < 316)
        {
            inbounce.x -= 5;
            inbounce.y += (40);
        }
        if (BoneCollider.DefaultBoneAngle >= 316 && BoneCollider.DefaultBoneAngle < 345)
        {
            inbounce.y += (20);
        }

        return inbounce;
    }

    //GumdropPowerup
    //
    public virtual void EnemyBounce(Vector2 BounceOffMultiplier)
    {
        // The anchor delay is set even when the bounce is ignored. A character already rising
        // faster than 20 keeps its velocity untouched.
        leftUseDelay = 0.35f;
        if (_rigidbody.velocity.y > 20)
        {
            return;
        }


        // The in-air tilt is taken from the camera roll, and the rotation bone is levelled.
        InAirAngle = CameraManager.instance.zRot;
        _transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);
        rotationBoneTrans.transform.rotation = Quaternion.identity;
        runState = eRunState.JUMPINGOFF;
        JumpStateChange(JUMPSTATE.FIRSTJUMP);

        float modifier = 1.0f;

        // After a bounce, the next fresh press counts as a second jump.
        jumpNumber = 1;

        var prebouncevel = BounceOffMultiplier;

        // Any bouncy-boots variant reports use for all four bouncy powerup types and scales the
        // bounce by 1.5.
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BOUNCY_BOOTS))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.BOUNCY_BOOTS);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_BOUNCY);
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY_DOUBLE);
            prebouncevel = prebouncevel * 1.5f;
        }

        // Holding the anchor keeps all of the current X velocity and 1.65 times the bounce Y.
        // Otherwise the bounce keeps 90% of the X velocity, 70% of the bounce X and 1.3 times the
        // bounce Y. With a bounce Y of 40 and a multiplier of 1, that is 66 against 52.
        if (m_bAnchor)
        {
            var addSpeed = new Vector3(modifier * _rigidbody.velocity.x * 1.0f + modifier * bounceVector.x * prebouncevel.x, 1.65f * bounceVector.y * prebouncevel.y, 0f);

            addSpeed = TransformJump(addSpeed);
            addSpeed = BounceAdjust(addSpeed);
            _rigidbody.velocity = addSpeed;
        }
        else
        {
            var addSpeed = new Vector3(modifier * _rigidbody.velocity.x * 0.9f + modifier * bounceVector.x * 0.7f * prebouncevel.x, 1.3f * bounceVector.y * prebouncevel.y, 0f);

            addSpeed = TransformJump(addSpeed);
            addSpeed = BounceAdjust(addSpeed);
            _rigidbody.velocity = addSpeed;
        }

        // A jump button still held from before the bounce is not taken as a new press.
        m_bJumpReleased = false;

        // While the kill aura is on, the current animation is left playing.
        if (!KillAura.auraOn)
        {
            PlayAnim("Jump1");
            charAnimation.animationCompleteDelegate = JumpSpinDelegate;
        }
    }
    #endregion

    #region AnimDelegates

    private void JumpSpinDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        // During a dive, these animation delegates leave the skydive animations alone.
        if (movementMode == eMovementMode.DIVE)
        {
            return;
        }

        // Jump2 loops by re-registering this delegate. Once the character falls faster than 10, it
        // switches to Fall, and the end delegate closes the chain.
        PlayAnim("Jump2");
        InAirAngle = 0f;
        if (_rigidbody.velocity.y < -10f)
        {
            if (!charAnimation.IsPlaying("Fall"))
            {
                PlayAnim("Fall");

                charAnimation.animationCompleteDelegate = JumpEndspinDelegate;
            }
        }
        else
        {
            PlayAnim("Jump2");
            charAnimation.animationCompleteDelegate = JumpSpinDelegate;
        }
    }

    public override void StartFall(bool roofFall = false, bool slamDown = false)
    {

        // A roof fall sets StartJumpTime to 20, which stops JumpForceOverTime's override whenever
        // MinDownPressTime is 20 or less, and forces Y down: -200 for a slam, -15 otherwise.
        if (roofFall)
        {
            StartJumpTime = 20f;
            _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, (slamDown ? -200f : -15f), 0f);
        }

        // Fall is not restarted when it is already playing, so repeated calls do not reset the
        // clip.
        if (!charAnimation.IsPlaying("Fall"))
        {
            PlayAnim("Fall");

            charAnimation.animationCompleteDelegate = JumpEndspinDelegate;
        }
    }

    private void JumpEndspinDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        // Last link of the jump animation chain: Fall plays and the delegate is cleared.
        if (movementMode == eMovementMode.DIVE)
        {
            return;
        }

        InAirAngle = 0f;
        PlayAnim("Fall");

        charAnimation.animationCompleteDelegate = null;
    }

    private void JumpLandDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        // A slide platform keeps its Slide animation, so landing there does not pick a run
        // animation.
        if (movementMode == eMovementMode.DIVE)
        {
            return;
        }

        if (runState == eRunState.ONSLIDEPLATFORM)
        {
            return;
        }
        // Above the speedChange threshold the fast run plays, but under the cookie RunSlow plays
        // even at speed. Neither clip is restarted when it is already playing.
        if (currentSpeed > speedChange)
        {
            if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
            {
                if (!charAnimation.IsPlaying("RunSlow"))
                {
                    PlayAnim("RunSlow");
                }
            }
            else
            {
                if (!charAnimation.IsPlaying("RunFast"))
                {
                    PlayAnim("RunFast");
                }
            }
        }
        else
        {
            if (!charAnimation.IsPlaying("RunSlow"))
            {

                PlayAnim("RunSlow");
            }
        }
        charAnimation.animationCompleteDelegate = null;
    }
    #endregion

    //End Animation Delegates

    #region Jump

    /// <summary>
    /// Can get rid of HighJump, Slams character forward, gets run 
    /// </summary>
    protected virtual void DashJump()
    {

        // Dash jumps add to jumpNumber, and StartJumpTime is set to 20 so the hold-to-rise
        // override never runs for a dash.
        if (m_bDisableInput)
            return;

        jumpNumber++;

        StartJumpTime = 20f;

        // zmod is the current speed as a fraction of maximum. At half speed it is 0.5, so the
        // forward part of the dash is (120 × 0.5 + 80) × movementDir.
        float zmod = currentSpeed / MaxCharSpeed;

        PlayAnim("Charge");

        charAnimation.animationCompleteDelegate = null;

        // Either bread powerup lights the kill aura for the dash.
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_LIGHT))
        {
            KillAura.AuraOn();
        }
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_DARK))
        {
            KillAura.AuraOn();
        }

        JumpStateChange(JUMPSTATE.DASHJUMP);

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXSydDashJump);

        // DesiredAngle follows the slope being left, whereas other jumps set it to 0.
        DesiredAngle = BoneCollider.DefaultBoneAngle;

        Vector3 startVector = new Vector3((120f * zmod * movementDir) + (80f * movementDir), 50f, 0f);


        // Leaving a downhill (270–350), a loop item, or the step right after a loop gives a level,
        // untransformed launch. Otherwise the launch is rotated to the slope, and angles from 25
        // to 90 add the excess over 25 to X: 45 degrees adds 20.
        if (!((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 350)))
        {
            if (groundState != GroundState.LOOPITEM)
            {
                if (bWasOnLoop)
                {
                    InAirAngle = 0f;
                    _transform.rotation = Quaternion.identity;
                    bWasOnLoop = false;
                }
                else
                {

                    if (BoneCollider.DefaultBoneAngle >= 25 && BoneCollider.DefaultBoneAngle < 90)
                    {
                        startVector.x += (BoneCollider.DefaultBoneAngle - 25);
                    }

                    startVector = TransformJump(startVector);
                    InAirAngle = BoneCollider.DefaultBoneAngle;
                    _transform.rotation = Quaternion.Euler(0f, 0f, BoneCollider.DefaultBoneAngle);
                }
            }
            else
            {
                InAirAngle = 0f;
                _transform.rotation = Quaternion.identity;
            }
        }
        else
        {
            InAirAngle = 0f;
            _transform.rotation = Quaternion.identity;
        }

        // The velocity is replaced outright; momentum from before the dash is not kept.
        _rigidbody.velocity = startVector;
    }

    /// <summary>
    /// Opposite of a highjump, Slams character downwards, gets run 
    /// </summary>
    protected virtual void KickDiveJump()
    {

        if (m_bDisableInput)
            return;

        // Unlike DashJump, the down dash keeps the hold-to-rise timing untouched.
        DesiredAngle = 0f;
        jumpNumber++;

        StartJumpTime = 20f;

        float zmod = currentSpeed / MaxCharSpeed;

        PlayAnim("Charge");

        charAnimation.animationCompleteDelegate = null;

        // On level ground (within 5 degrees of 0, or from 355 to 360) the body tilts to -30.
        // Otherwise the current InAirAngle is used for this rotation.
        if (((BoneCollider.DefaultBoneAngle < 5f) && (BoneCollider.DefaultBoneAngle > -5f)) ||
            ((BoneCollider.DefaultBoneAngle > 355f) && (BoneCollider.DefaultBoneAngle <= 360f)))
        {
            InAirAngle = -30f;
        }
        _transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);


        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_LIGHT))
        {
            KillAura.AuraOn();
        }
        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.BREAD_DARK))
        {
            KillAura.AuraOn();
        }

        JumpStateChange(JUMPSTATE.DOWNDASHJUMP);

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXSydDashJump);

        // At full speed (zmod 1) the X is (137 + 200) × 0.8 = 269.6, and at half speed it is
        // 214.8, both with a fixed Y of -76.
        Vector3 jumpstartImpulseDir = new Vector3(((zmod * 137) + 200) * 0.8f * movementDir, -76f, 0f);




        // Right after a loop, the impulse is only rotated. The angle rules below are skipped, and
        // the flag is consumed.
        if (bWasOnLoop)
        {
            jumpstartImpulseDir = TransformJump(jumpstartImpulseDir);
            bWasOnLoop = false;
        }
        else
        {

            // The new InAirAngle takes effect on later JUMPINGOFF steps, since the rotation above
            // was already applied. A bone angle of 40 gives -10, and 310 gives -50.
            if ((BoneCollider.DefaultBoneAngle >= 10) && (BoneCollider.DefaultBoneAngle < 90))
            {
                InAirAngle = -30f + ((BoneCollider.DefaultBoneAngle) * 0.5f);
            }
            else if ((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 350))
            {
                InAirAngle = -30f - ((350f - BoneCollider.DefaultBoneAngle) * 0.5f);
            }

            // Leaving a downhill slope, the dive is kept in world space, so it is not turned into
            // the slope.
            if (!((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 350)))
            {
                jumpstartImpulseDir = TransformJump(jumpstartImpulseDir);
            }
        }

        _rigidbody.velocity = jumpstartImpulseDir;
    }


    private void SecondJump()
    {

        if (m_bDisableInput)
            return;

        // 1.1 is the share of the current upward speed added when jumping again while still
        // rising.
        float modifier = 1.1f;
        DesiredAngle = 0f;
        jumpNumber++;

        // Resetting StartJumpTime reopens the hold window, so JumpForceOverTime can extend this
        // jump from firstJumpVelocity.
        StartJumpTime = 0f;
        float zmod = currentSpeed / MaxCharSpeed;
        firstJumpVelocity = _rigidbody.velocity;
        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;

        // Leaving a downhill slope resets the bones before the impulse is built.
        if ((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 345))
        {
            ResetBones();
        }

        Vector3 impulseNorm;
        // X takes the second-jump X scaled by speed, plus half the current X velocity. With a
        // vector of (60, 80), zmod 0.5 and a velocity of (100, 20), the result is (80, 102); when
        // falling, the Y stays 80.
        if (_rigidbody.velocity.y > 0)
        {
            impulseNorm = new Vector3(SecondJumpVector.x * zmod + firstJumpVelocity.x * 0.5f, (SecondJumpVector.y + _rigidbody.velocity.y * modifier), 0);
        }
        else
        {
            impulseNorm = new Vector3(SecondJumpVector.x * zmod + firstJumpVelocity.x * 0.5f, (SecondJumpVector.y), 0);
        }

        JumpStateChange(JUMPSTATE.DOUBLEJUMP);

        // On a slope from 30 to 90 degrees, the second jump gains 25 X and loses 10 Y. It is not
        // passed through TransformJump.
        if (((BoneCollider.DefaultBoneAngle >= 30) && (BoneCollider.DefaultBoneAngle < 90)))
        {
            impulseNorm.x += 25f;
            impulseNorm.y -= 10f;
        }

        _rigidbody.velocity = impulseNorm;

        // Stored so that the X term in JumpForceOverTime uses the second jump's velocity.
        firstJumpVelocity = _rigidbody.velocity;
    }

    protected virtual void FallOff()
    {
        // A fall-off uses 30% of the first-jump vector and of the hold power, with speed floored
        // at half, so it is a weak hop that leaves the loop camera.
        if (m_bDisableInput)
            return;

        if (CameraManager.instance.cameraState == CameraState.LOOP)
        {
            CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        }

        DesiredAngle = 0f;
        InAirAngle = 0f;
        jumpNumber++;

        StartJumpTime = 0f;
        float zmod = currentSpeed / MaxCharSpeed;

        firstJumpVelocity = _rigidbody.velocity;
        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

        // Flooring zmod at 0.5 means even a crawl keeps half of the jump's forward push.
        if (zmod < 0.5f)
        {
            zmod = 0.5f;
        }
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y * 0.3f;

        Vector3 impulseNorm = new Vector3(FirstJumpVector.x * zmod * 0.3f, FirstJumpVector.y * 0.3f, 0f);
        firstJumpVelocity = impulseNorm;
        impulseNorm = TransformJump(impulseNorm);
        _rigidbody.velocity = impulseNorm;
        _transform.rotation = Quaternion.identity;
    }

    private void FirstFallJump(float multip)
    {
        // This path is only for an immediate hop while still grounded.
        if (!m_bOnGround)
            return;

        if (m_bDisableInput)
            return;

        AngleSpeedBoost = 0f;
        DesiredAngle = 0f;
        if (CameraManager.instance.cameraState == CameraState.LOOP)
        {
            CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        }
        InAirAngle = 0f;
        jumpNumber++;

        StartJumpTime = 0f;

        float zmod = currentSpeed / MaxCharSpeed;

        firstJumpVelocity = _rigidbody.velocity;

        bDisableSecondJump = false;

        // Leaving a loop item at 0–92 degrees blocks in-air follow-ups until the next first jump.
        if ((groundState == GroundState.LOOPITEM) && (GroundAngleDeg > 0f && GroundAngleDeg < 92f))
        {
            bDisableSecondJump = true;
        }


        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);

        float TempJumpForceOverTimeMultiplier = 1f;

        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            TempJumpForceOverTimeMultiplier = 1.5f;
        }

        Vector3 impulseNorm = new Vector3(FirstJumpVector.x, multip * 10f, 0f);
        // On a slide platform, the velocity is only capped. The launch comes from
        // JumpForceOverTime using the stored firstJumpVelocity and the boosted hold power, and
        // CurrentJumpState is not changed.
        if (runState == eRunState.ONSLIDEPLATFORM)
        {
            // Any upward speed above 20 is set to exactly 54, so 30 becomes 54 and 80 becomes 54.
            if (_rigidbody.velocity.y > 20f)
            {
                Vector3 cappedVel = _rigidbody.velocity;
                cappedVel.y = 54f;
                _rigidbody.velocity = cappedVel;
            }

            // The hold power grows with the capped rise: a Y of 54 adds 70.2.
            jumpForceOverTimeUpPower = jumpForceOverTimeVector.y + (_rigidbody.velocity.y * 1.3f);


            float clampedX = _rigidbody.velocity.x;
            float clampedY = _rigidbody.velocity.y;

            if (clampedX < 5f)
            {
                clampedX = 5f;
            }

            if (clampedY < 10f)
            {
                clampedY = 10f;
            }

            // X and Y are floored at 5 and 10. X adds the rise to the run speed, and Y is 1.4
            // times the rise: a velocity of (100, 54) gives (154, 75.6).
            Vector3 jumpStartVec = new Vector3(clampedX + clampedY, clampedY * 1.4f, 0f);
            jumpStartVec = TransformJump(jumpStartVec);

            firstJumpVelocity = jumpStartVec * TempJumpForceOverTimeMultiplier;
        }
        else
        {

            // Off slide platforms, the forward part scales with speed, floored at half, while the
            // Y is the multiplier times 10.
            if (zmod < 0.5f)
            {
                zmod = 0.5f;
            }

            jumpForceOverTimeUpPower = jumpForceOverTimeVector.y * TempJumpForceOverTimeMultiplier;

            Vector3 impulsevec = new Vector3(impulseNorm.x * zmod, impulseNorm.y, 0f);
            firstJumpVelocity = impulsevec;
            impulsevec = TransformJump(impulsevec);
            _rigidbody.velocity = impulsevec;
            JumpStateChange(JUMPSTATE.FIRSTJUMP);
        }
    }

    /// <summary>
    /// Last jump for all jumps
    /// </summary>
    protected virtual void LastHop()
    {

        // The last hop is the third link of the jump chain. It levels the angles, drops the aura
        // and launches at least 126 up (the 90 floor times 1.4). StartJumpTime is not reset.
        if (m_bDisableInput)
            return;

        InAirAngle = 0f;
        jumpNumber++;

        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;

        // Zeroing the bone angle makes TransformJump and the angle rules in JumpForceOverTime
        // treat the hop as level.
        GroundAngleDeg = BoneCollider.DefaultBoneAngle = 0f;
        KillAura.AuraOff();
        float clampedX = _rigidbody.velocity.x;
        float clampedY = _rigidbody.velocity.y;

        if (clampedX < 5f)
        {
            clampedX = 5f;
        }

        // Y is floored at 90, so even a fall becomes a strong rise. The hold power is raised by
        // the same amount.
        if (clampedY < 90f)
        {
            clampedY = 90f;
        }

        // X is only floored at 5, so the hop keeps forward speed.
        Vector3 impulseMaker = new Vector3(clampedX, clampedY * 1.4f, 0f);
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y + clampedY;
        impulseMaker = TransformJump(impulseMaker);

        _rigidbody.velocity = impulseMaker;
    }



    /// <summary>
    /// Jump
    /// </summary>
    protected override void FirstJump()
    {

        // Airborne jumps are accepted only while the ledge grace timer runs; JumpWithGraceUpdate
        // relies on this.
        if (!m_bOnGround && jumpGraceTimer <= 0f)
            return;

        if (m_bDisableInput)
            return;

        if (onRoof)
            return;

        // Jumping clears the bull reference; JumpOffBull is not called from here.
        if (bullRef != null)
        {
            bullRef = null;
        }

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);
        AngleSpeedBoost = 0f;
        DesiredAngle = 0f;
        if (CameraManager.instance.cameraState == CameraState.LOOP)
        {
            CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        }
        InAirAngle = 0f;
        jumpNumber++;

        // Jumping from a platform, current or just left, resets the bones first.
        if (wasOnPlatform)
        {
            ResetBones();
        }
        else if (m_bOnPlatform)
        {
            ResetBones();
        }

        StartJumpTime = 0f;

        float zmod = currentSpeed / MaxCharSpeed;

        firstJumpVelocity = _rigidbody.velocity;

        bDisableSecondJump = false;

        if ((groundState == GroundState.LOOPITEM) && (GroundAngleDeg > 0f && GroundAngleDeg < 92f))
        {
            bDisableSecondJump = true;
        }


        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;


        float TempJumpForceOverTimeMultiplier = 1f;

        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
        {
            TempJumpForceOverTimeMultiplier = 1.5f;
        }

        // The slide-platform branch matches FirstFallJump's: it caps the rise and leaves the
        // launch to JumpForceOverTime through firstJumpVelocity.
        if (runState == eRunState.ONSLIDEPLATFORM)
        {
            if (_rigidbody.velocity.y > 20)
            {
                Vector3 cappedVel = _rigidbody.velocity;
                cappedVel.y = 54f;
                _rigidbody.velocity = cappedVel;
            }

            jumpForceOverTimeUpPower = jumpForceOverTimeVector.y + (_rigidbody.velocity.y * 1.3f);


            float clampedX = _rigidbody.velocity.x;
            float clampedY = _rigidbody.velocity.y;

            if (clampedX < 5f)
            {
                clampedX = 5f;
            }

            if (clampedY < 10f)
            {
                clampedY = 10f;
            }

            Vector3 jumpStartVec = new Vector3(clampedX + clampedY, clampedY * 1.4f, 0f);
            jumpStartVec = TransformJump(jumpStartVec);

            firstJumpVelocity = jumpStartVec * TempJumpForceOverTimeMultiplier;
        }
        else
        {

            // On other ground the forward push scales with speed, floored at half, and the full
            // first-jump Y applies. Under the cookie, the hold power is 1.5 times larger.
            if (zmod < .5f)
            {
                zmod = .5f;
            }

            jumpForceOverTimeUpPower = jumpForceOverTimeVector.y * TempJumpForceOverTimeMultiplier;

            // firstJumpVelocity keeps the unrotated vector, because JumpForceOverTime rotates its
            // own result each step.
            Vector3 impulsevec = new Vector3(FirstJumpVector.x * zmod, FirstJumpVector.y, 0f);
            firstJumpVelocity = impulsevec;
            impulsevec = TransformJump(impulsevec);
            _rigidbody.velocity = impulsevec;
            JumpStateChange(JUMPSTATE.FIRSTJUMP);
        }
    }

    void OldJumpForceOverTime()
    {

        // Simpler hold override: it replaces the velocity without movementDir, angle tweaks or
        // TransformJump. The window's end switches JUMPINGOFF to INAIR.
        if (StartJumpTime < MinDownPressTime)
        {
            Vector3 jumpForce = new Vector3(jumpForceOverTimeVector.x + firstJumpVelocity.x, jumpForceOverTimeUpPower, 0f);



            _rigidbody.velocity = jumpForce;
        }
        else
        {
            if (runState == eRunState.JUMPINGOFF)
            {
                runState = eRunState.INAIR;
            }
        }
    }

    void JumpForceOverTime()
    {

        // Inside the hold window, the velocity is rewritten every step while the jump is held, and
        // always for the first 0.03 s. Releasing the button earlier hands the jump to gravity, so
        // hold time sets jump height.
        if (StartJumpTime < MinDownPressTime)
        {
            if (m_bJump || StartJumpTime < 0.03f)
            {
                // X is the hold vector plus the stored jump X, both multiplied by movementDir, so
                // a reversed direction flips the whole push.
                Vector3 jumpForce = new Vector3((jumpForceOverTimeVector.x * movementDir) + (firstJumpVelocity.x * movementDir), jumpForceOverTimeUpPower, 0f);

                //jump: downdash modifying height
                if (groundState != GroundState.LOOPITEM)
                {
                    // After a loop, slopes from 10 to 40 gain 40 X and 10 Y, slopes from 40 to 90
                    // lose 10 X and 2 Y, and downhills gain 25 X and 30 Y.
                    if (bWasOnLoop)
                    {
                        if ((BoneCollider.DefaultBoneAngle > 10) && BoneCollider.DefaultBoneAngle < 40)
                        {
                            jumpForce.x += 40;
                            jumpForce.y += 10;
                        }
                        else if ((BoneCollider.DefaultBoneAngle >= 40) && (BoneCollider.DefaultBoneAngle < 90))
                        {
                            jumpForce.x -= 10;
                            jumpForce.y += -2;
                        }

                        if ((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 350))
                        {
                            jumpForce.x += 25;
                            jumpForce.y += 30;
                        }
                    }
                    else
                    {
                        // Off loops, a 45-degree slope gains 70 X and loses 8 Y, and downhills
                        // lose 15 X and gain 10 Y.
                        if ((BoneCollider.DefaultBoneAngle > 10) && BoneCollider.DefaultBoneAngle < 40)
                        {
                            jumpForce.x += 25;
                            jumpForce.y = jumpForce.y;
                        }
                        else if ((BoneCollider.DefaultBoneAngle >= 40) && (BoneCollider.DefaultBoneAngle < 90))
                        {
                            jumpForce.x += 70;
                            jumpForce.y += -8;
                        }

                        if ((BoneCollider.DefaultBoneAngle >= 270) && (BoneCollider.DefaultBoneAngle < 350))
                        {
                            jumpForce.x -= 15;
                            jumpForce.y += 10;
                        }
                    }
                }

                jumpForce = TransformJump(jumpForce);


                _rigidbody.velocity = jumpForce;
            }
        }
        else
        {
            // When the window closes, the character becomes INAIR and the in-air tilt is applied.
            if (runState == eRunState.JUMPINGOFF)
            {
                runState = eRunState.INAIR;
                transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);
            }
        }
    }

    private void SecondJumpEffect()
    {
        // Called after LastHop. Each double-jump powerup variant that is active reports its own
        // use.
        if (doubleJumpEffect)
        {
            doubleJumpEffect.Play();
        }

        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXBootsJump);

        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_JUMP);
        }
        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_SPIKE))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_SPIKE);
        }
        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_BOUNCY))
        {
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_BOUNCY);
        }
        if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.SPIKE_BOUNCY_DOUBLE))
        {

            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY_DOUBLE);

        }
    }


    /// <summary>
    /// Set by DownDash when the ground is too near while rising, and retried by FixedUpdate.
    /// Landing, bounces, fires, second jumps, dashes and bull riding clear it.
    /// </summary>
    [HideInInspector]
    public bool queuedDownDash = false;

    /// <summary>
    /// Check if player is attempting to jump again
    /// </summary>
    private void DoubleJumpCheck()
    {
        // In the air, a press after a release clears the flag and a release sets it, so each press
        // is seen once.
        if (!m_bOnGround)
        {
            if (m_bJumpReleased)
            {
                if (m_bJump)
                {
                    m_bJumpReleased = false;
                }
            }
            else if (!m_bJump)
            {
                m_bJumpReleased = true;
            }
        }
    }


    /// <summary>
    /// Check if player is landing or returning to run if change of speeds
    /// </summary>
    private void RunAnimation(float OldSpeed)
    {
        // Only a crossing of speedChange changes the clip. With speedChange at 80, 79 → 81 plays
        // RunFast (RunSlow under the cookie) and 81 → 79 plays RunSlow.
        if (OldSpeed < speedChange)
        {
            if (currentSpeed >= speedChange)
            {
                if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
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
                FastSpeedAnimation = false;
                PlayAnim("RunSlow");
            }
        }
    }


    /// <summary>
    /// Trail Status Control
    /// </summary>
    private void TrailChangeState(TRAILMODESTATE newstate)
    {
        // Goes through the property so the trail material is updated.
        TrailModeState = newstate;
    }


    /// <summary>
    /// Check Trail States
    /// </summary>
    private void TrailStateDetermination()
    {
        // In the air the trail follows jumpNumber: 1 gives the dash trail, 2 gives the double-jump
        // trail with the DOUBLE_JUMP powerup and the ground trail otherwise, and 3 gives the
        // ground trail. On the ground it is the ground trail.
        if (!m_bOnGround)
        {
            if (jumpNumber == 1)
            {
                if (TrailModeState != TRAILMODESTATE.DASHJUMPMODE)
                {
                    TrailChangeState(TRAILMODESTATE.DASHJUMPMODE);
                }
            }

            // This check uses the combined powerup test, whereas XSecondJump uses the single one.
            if (jumpNumber == 2)
            {
                if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
                {
                    if (TrailModeState != TRAILMODESTATE.DOUBLEJUMPMODE)
                    {
                        TrailChangeState(TRAILMODESTATE.DOUBLEJUMPMODE);
                    }
                }
                else
                {
                    if (TrailModeState != TRAILMODESTATE.ONGROUNDMODE)
                    {
                        TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
                    }
                }
            }

            if (jumpNumber == 3)
            {
                if (TrailModeState != TRAILMODESTATE.ONGROUNDMODE)
                {
                    TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
                }
            }
        }
        else
        {
            // Each state is compared before changing, so the setter does not run every step.
            if (TrailModeState != TRAILMODESTATE.ONGROUNDMODE)
            {
                TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
            }
        }
    }


    /// <summary>
    /// Checks if player has pressed forward, circle or triangle. 
    /// jumpnumber checks if it is first or second jump 
    /// </summary>
    private void NextJump()
    {
        // While Ron.inARon is set, neither trails nor follow-up jumps are processed.
        if (Ron.inARon)
        {
            return;
        }

        // The trail is refreshed before any jump changes jumpNumber, so a new jump shows on the
        // next step.
        TrailStateDetermination();

        // A fresh press (released, then held) picks the jump. Releasing the button allows the
        // specials, and holding past 0.03 s of the jump allows them as well.
        if (m_bJumpReleased)
        {
            if (m_bJump)
            {
                if (jumpNumber == 1)
                {
                    if (wasOnPlatform)
                    {
                        ResetBones();
                        wasOnPlatform = false;
                    }
                    // Leaving a loop at 0–92 degrees consumes the press without jumping. Other
                    // loop exits do the second jump.
                    if (bWasOnLoop)
                    {
                        if (GroundAngleDeg > 0f && GroundAngleDeg < 92f)
                        {
                            ResetBones();
                            wasOnPlatform = false;
                        }
                        else
                        {
                            ResetBones();
                            wasOnPlatform = false;
                            XSecondJump();
                        }
                        m_bJumpReleased = false;
                    }
                    else
                    {
                        XSecondJump();
                    }
                }
                else
                {
                    if (jumpNumber == 2)
                    {
                        // The third jump waits for the ledge grace to end and needs the
                        // DOUBLE_JUMP powerup.
                        if (jumpGraceTimer <= 0f)
                        {
                            if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.DOUBLE_JUMP))
                            {
                                LastHop();
                                SecondJumpEffect();
                            }
                        }
                    }
                }
            }
            else
            {
                CircleTriFwdDown();
            }
        }
        else
        {
            // A still-held first jump blocks the specials for its first 0.03 s.
            if (StartJumpTime > 0.03f)
            {
                CircleTriFwdDown();
            }
        }

        // Re-arms the next press once the button is up.
        if (!m_bJump)
        {
            m_bJumpReleased = true;
        }
    }

    //Method for Circle and Forward
    private void CircleTriFwdDown()
    {
        // Both specials act only at jumpNumber 1. The release flags set here are what let
        // ForwardDash and DownDash fire, once per press.
        if (m_bSpecialA)
        {
            if (jumpNumber == 1)
            {
                ForwardDash();
            }
        }
        else
        {
            m_bSpecialAReleased = true;
        }
        // Both specials can be processed in one step.
        if (m_bSpecialB)
        {
            if (jumpNumber == 1)
            {
                if (bWasOnLoop)
                {
                    ResetBones();
                    DownDash();
                    bWasOnLoop = false;
                }
                else
                {
                    DownDash();
                }
            }
        }
        else
        {
            m_bSpecialBReleased = true;
        }
    }

    private void XSecondJump()
    {
        // runState is set before SecondJump so that the next DoJump step runs JumpForceOverTime.
        runState = eRunState.JUMPINGOFF;

        SecondJump();
        queuedDownDash = false;
        m_bJumpReleased = false;

        // The single-powerup test here can disagree with TrailStateDetermination's combined test
        // on the next step.
        if (!jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP))
        {
            TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
        }
        else
        {
            TrailChangeState(TRAILMODESTATE.DOUBLEJUMPMODE);
        }
    }

    private void ForwardDash()
    {
        // Only the first step of a special-A press dashes; the flag stays down until the button is
        // released.
        if (m_bSpecialAReleased)
        {
            runState = eRunState.JUMPINGOFF;
            queuedDownDash = false;
            DashJump();
            m_bSpecialAReleased = false;
            if (!jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP))
            {
                TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
            }
            else
            {
                TrailChangeState(TRAILMODESTATE.DOUBLEJUMPMODE);
            }
        }
    }

    private void DownDash()
    {
        // The ray starts at the character's position and points down, tilted by
        // downDashCheckAngle.
        Vector3 castDir = (Quaternion.AngleAxis(downDashCheckAngle, Vector3.forward) * Vector3.down).normalized;

        RaycastHit outInfo;

        // The cast reaches ten times downDashCheckDist, but only a hit nearer than
        // downDashCheckDist blocks the dive.
        if (Physics.Raycast(transform.position, castDir, out outInfo, downDashCheckDist * 10, downDashCheckLayer) &&
            outInfo.distance < downDashCheckDist)
        {
            // When blocked, the press is used up, and only a rising character queues the dive. A
            // queued dive fires once the ground is far enough away and the button has been
            // released since.
            m_bSpecialBReleased = false;

            if (_rigidbody.velocity.y > 0)
            {
                queuedDownDash = true;
            }
        }
        else
        {
            // In open air, the dive needs a fresh special-B press.
            if (m_bSpecialBReleased)
            {
                queuedDownDash = false;
                runState = eRunState.JUMPINGOFF;
                KickDiveJump();
                m_bSpecialBReleased = false;
                if (!jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.DOUBLE_JUMP))
                {
                    TrailChangeState(TRAILMODESTATE.ONGROUNDMODE);
                }
                else
                {
                    TrailChangeState(TRAILMODESTATE.DOUBLEJUMPMODE);
                }
            }
        }
    }

    private void ArcJump1()
    {
        // The vertical speed picks the follow-up: below -50 a down dive, below 50 a second jump,
        // otherwise a dash jump. A Y speed of 30 gives SecondJump.
        if (_rigidbody.velocity.y < -50)
        {
            wasOnPlatform = false;
            runState = eRunState.JUMPINGOFF;
            KickDiveJump();
            m_bJumpReleased = false;
        }
        else
        {
            if (_rigidbody.velocity.y < 50)
            {
                runState = eRunState.JUMPINGOFF;
                SecondJump();
                m_bJumpReleased = false;
            }
            else
            {
                runState = eRunState.JUMPINGOFF;
                DashJump();
                m_bJumpReleased = false;
            }
        }
    }

    protected override void LandedOnGround()
    {
        // The queued dive is dropped before the base landing logic runs.
        queuedDownDash = false;
        base.LandedOnGround();

        ChuteClose();

        // Only the first landing step, while m_bOnGround is still false, resets the jump state,
        // trail, animation and trails.
        if (!m_bOnGround)
        {
            wasOnPlatform = false;
            JumpStateChange(JUMPSTATE.NOJUMP);

            TrailModeState = TRAILMODESTATE.ONGROUNDMODE;
            m_bOnGround = true;
            PlayAnim("JumpLand");
            charAnimation.animationCompleteDelegate = JumpLandDelegate;
            TrailsOn(true);

        }
        // The kill aura goes off on every landing call.
        KillAura.AuraOff();
    }
    #endregion
    #region RIdingBull

    /// <summary>
    /// Sur Bull jump...
    /// </summary>
    public override void JumpOffBull()
    {
        base.JumpOffBull();

        // Only when the base leaves the character on a platform does it get the fixed launch of
        // (90, 160). jumpNumber 0 lets the full jump chain follow.
        if (runState == eRunState.ONPLATFORM)
        {
            PlayAnim("Jump1");
            charAnimation.animationCompleteDelegate = JumpSpinDelegate;
            _rigidbody.velocity = new Vector3(90, 160);
            jumpNumber = 0;
            m_bJumpReleased = false;
        }
    }

    public override void RideBull(jBullShitter bull)
    {
        // Riding a bull drops any queued dive and the in-air tilt before the base attaches the
        // bull.
        queuedDownDash = false;
        InAirAngle = 0f;
        base.RideBull(bull);
        KillAura.AuraOff(true);
        PlayAnim("RidingBull");
    }
    #endregion
    #region DoJump
    protected void DoJump()
    {
        switch (runState)
        {
            case eRunState.INAIR:

                // During ledge grace, a fresh press gives a full first jump.
                if (jumpGraceTimer > 0f)
                {
                    JumpWithGraceUpdate();
                }

                // Every INAIR step marks the character airborne, so LandedOnGround can detect the
                // next landing.
                m_bOnGround = false;
                MoveToBoneZ(0.3f);
                // Follow-ups wait until the grace window ends, so a grace press is not also a
                // second jump.
                if (!bDisableSecondJump)
                {
                    if (jumpGraceTimer <= 0f)
                    {
                        NextJump();
                    }
                }
                m_bOnPlatform = false;
                if (CameraManager.instance.cameraState == CameraState.LOOP)
                {
                    if (deactivateCollider != null)
                    {
                        deactivateCollider.TriggerIt(true);
                        CameraManager.instance.ChangeCamState(CameraState.RUNNING);
                    }
                }
                // Air speed snaps currentSpeed: an X velocity above 150 gives max speed, below 40
                // gives min. A velocity of 30 lands at MinCharSpeed.
                if (_rigidbody.velocity.x > 150)
                {
                    currentSpeed = MaxCharSpeed;
                }
                else
                    if (_rigidbody.velocity.x < 40)
                {
                    currentSpeed = MinCharSpeed;
                }
                // The cookie powerup skips the roof check.
                if (!jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                {
                    CheckForRoof();
                }
                // While rising, a hit on anything but a roof moves to the dragon state, and stick
                // input pushes the body.
                if (_rigidbody.velocity.y > 0f)
                {
                    if (IHitSomething(13.5f))
                    {

                        if ((hitString != "Roof"))
                        {
                            RunOnSurface();
                            runState = eRunState.ONDRAGON;
                        }
                    }

                    if (!m_bDisableInput)
                    {
                        AnchorButton();

                        // The boots or cookie bonus of 25 applies only when pushing right.
                        float powerupBoost = 0f;

                        if (jPowerUpManager.instance.CheckCombinedActivePowerUp(PowerUpType.SPEED_BOOTS) || jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                        {
                            if (m_HorzAxis > 0)
                            {
                                powerupBoost = 25f;
                            }
                        }

                        Vector3 impulseMaker = new Vector3(m_HorzAxis * (JOYFORCE + powerupBoost), m_VertAxis * JOYFORCE, 0f);

                        // Near a standstill (X under 15), pushing left has only 10% force, so the
                        // character cannot easily reverse.
                        if (_rigidbody.velocity.x < 15f)
                        {
                            if (impulseMaker.x < 0)
                            {
                                impulseMaker.x *= 0.1f;
                            }
                        }
                        _rigidbody.AddForce(impulseMaker);
                    }
                }
                else
                {
                    // While falling with nothing below, the body tilts, the anchor is checked and
                    // stick force applies. A hit routes to the matching ground state by tag; other
                    // tags stay INAIR.
                    if (!IHitSomething(13.5f))
                    {
                        _transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);

                        // The release flag mirrors the button on every falling step, after
                        // NextJump has already run this step.
                        m_bJumpReleased = !m_bJump;
                        AnchorButton();
                        Vector3 impulseMaker = new Vector3(m_HorzAxis * JOYFORCE, m_VertAxis * JOYFORCE, 0f);
                        if (_rigidbody.velocity.x < 15f)
                        {
                            if (impulseMaker.x < 0)
                            {
                                impulseMaker.x *= 0.1f;
                            }
                        }
                        _rigidbody.AddForce(impulseMaker);

                        // Pushing up or holding jump while falling hovers.
                        if (impulseMaker.y > 0 || m_bJump)
                        {
                            HoverUnit(80f);
                        }
                    }
                    else if (HitPosition.collider.CompareTag("Airplane") && inPocketSection == false ||

                                  HitPosition.collider.CompareTag("InsidePlatform") && inBlockCave == true ||
                                  HitPosition.collider.CompareTag("PocketSectionPlatform") && inPocketSection == true)
                    {
                        // Reached for an Airplane outside a pocket section, an InsidePlatform
                        // inside a block cave, or a PocketSectionPlatform inside a pocket section.
                        // && binds tighter than ||, so each tag goes with its own flag.
                        runState = eRunState.ONPLATFORM;
                        InAirAngle = 0f;

                    }
                    else if (HitPosition.collider.CompareTag("SlidePlatform"))
                    {
                        // A slide platform starts at max speed and runs the platform setup
                        // immediately.
                        currentSpeed = MaxCharSpeed;
                        runState = eRunState.ONSLIDEPLATFORM;
                        RunOnPlatform();

                        PlayAnim("Slide");

                    }
                    else if (HitPosition.collider.CompareTag("GroundItem") || HitPosition.collider.CompareTag("LoopItem"))
                    {
                        // Ground and loop items start dragon running on the same step.
                        runState = eRunState.ONDRAGON;
                        RunOnDragon();

                    }
                }
                break;
            case eRunState.JUMPINGOFF:
                // Each step re-applies the tilt, advances the hold timer and lets
                // JumpForceOverTime override the velocity.
                _transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);
                StartJumpTime += Time.deltaTime;
                JumpForceOverTime();
                MoveToBoneZ(0.3f);

                if (IHitSomething(13.5f))
                {
                    if (!jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.COOKIE))
                    {
                        CheckForRoof();
                    }
                }
                // Falling shows Fall, unless the dash's Charge clip is playing.
                if (_rigidbody.velocity.y < 0 && !m_bOnGround)
                {
                    if (!charAnimation.IsPlaying("Charge"))
                    {
                        if (!charAnimation.IsPlaying("Fall"))
                        {
                            PlayAnim("Fall");
                        }
                    }
                }

                m_bOnGround = false;
                // No grace check here, unlike INAIR.
                if (!bDisableSecondJump)
                {
                    NextJump();
                }
                break;
            case eRunState.ONDRAGON:
                // With no contact within 13.5, nothing changes this step and the state stays
                // ONDRAGON.
                if (IHitSomething(13.5f))
                {
                    Momentum = 0f;
                    jumpNumber = 0;
                    // A fresh press jumps, with the loop jump on loop items. Otherwise the
                    // character runs and the anchor is handled.
                    if (m_bJump)
                    {
                        if (m_bJumpReleased)
                        {
                            runState = eRunState.JUMPINGOFF;

                            if (groundState == GroundState.LOOPITEM)
                            {
                                LoopJump();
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
            case eRunState.ONPLATFORM:

                // Wall jump: direction flips before FirstJump, and the sprite's X scale is set to
                // the new movementDir so the character faces it.
                if (m_bJump && m_bJumpReleased && m_bOnWall)
                {
                    runState = eRunState.JUMPINGOFF;
                    movementDir = -movementDir;
                    FirstJump();

                    Vector3 modscale = charAnimation.scale;
                    modscale.x = movementDir;
                    charAnimation.scale = modscale;

                    m_bOnWall = false;
                    m_bJumpReleased = false;

                    break;
                }

                // In contact within 15.5, the bones reset every step. The character then jumps on
                // a fresh press, or runs, and a released button re-arms the jump.
                if (IHitSomething(15.5f))
                {
                    ResetBones();

                    if (m_bJump)
                    {
                        if (m_bJumpReleased)
                        {
                            FirstJump();
                            runState = eRunState.JUMPINGOFF;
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
                    // Running off an edge starts the ledge grace. Holding jump goes straight to
                    // JUMPINGOFF with no new impulse; otherwise INAIR lets JumpWithGraceUpdate
                    // take a late press.
                    jumpGraceTimer = ledgeGrace;
                    if (m_bJump)
                    {
                        PlayAnim("Fall");
                        runState = eRunState.JUMPINGOFF;
                        jumpNumber = 1;
                    }
                    else
                    {
                        PlayAnim("Fall");
                        m_bJumpReleased = true;
                        jumpNumber = 1;
                        runState = eRunState.INAIR;
                    }
                }
                break;
            case eRunState.ONSLIDEPLATFORM:

                // Slide contact uses a shorter cast (9.5), and the anchor blocks jumping.
                if (IHitSomething(9.5f))
                {
                    jumpNumber = 0;

                    if (m_bJump && !m_bAnchor && m_bJumpReleased)
                    {
                        FirstJump();
                        runState = eRunState.JUMPINGOFF;
                        m_bJumpReleased = false;
                        ResetBones();
                    }
                    else
                    {
                        RunOnPlatform();
                        AnchorButton();
                        if (!charAnimation.IsPlaying("Slide"))
                        {
                            PlayAnim("Slide");
                        }

                    }
                }
                else
                {
                    // Leaving a slide platform mirrors the platform edge. When falling, the
                    // rotation is levelled.
                    jumpGraceTimer = ledgeGrace;
                    if (m_bJump)
                    {
                        runState = eRunState.JUMPINGOFF;
                        jumpNumber = 1;
                        ResetBones();
                    }
                    else
                    {
                        PlayAnim("Fall");
                        jumpNumber = 1;
                        m_bJumpReleased = true;
                        runState = eRunState.INAIR;
                        _transform.rotation = Quaternion.identity;
                    }
                }
                break;
        }
    }
    #endregion
    #region

    void JumpWithGraceUpdate()
    {

        // During grace, a fresh press jumps, and a release re-arms it.
        if (jumpGraceTimer > 0)
        {
            if (m_bJump)
            {
                if (m_bJumpReleased)
                {
                    ResetBones();
                    // FirstJump runs before the timer is cleared, because airborne jumps are only
                    // accepted while jumpGraceTimer is above 0.
                    FirstJump();
                    runState = eRunState.JUMPINGOFF;
                    jumpGraceTimer = 0;
                    // FirstJump raised jumpNumber from the edge's 1 to 2, so it is set back to 1:
                    // the next press is a second jump.
                    jumpNumber = 1;
                    m_bJumpReleased = false;
                }
            }
            else
            {
                m_bJumpReleased = true;
            }
        }
    }

    protected override IEnumerator JumpOffSeq()
    {
        // The skydive intro clip chains into SkydiveSlow through a one-shot delegate.
        PlayAnim("SkydiveTo");
        charAnimation.animationCompleteDelegate =
            delegate (tk2dAnimatedSprite sprite, int clipID)
            {
                PlayAnim("SkydiveSlow");
                charAnimation.animationCompleteDelegate = null;
            };

        // Input is deactivated while the impulse of (190, 150) throws the character out.
        DeactivateInput(false);  //(so we can control the player manually)
        _rigidbody.AddForce(new Vector3(190f, 150f, 0f), ForceMode.Impulse);
        // The coroutine waits 1.389 s of frames before resetting sorting and velocity.
        float timer = 0;
        while (timer < 1.389f)
        {
            yield return null;
            timer += Time.deltaTime;
        }
        sortingGroup.sortingLayerName = "Player";
        sortingGroup.sortingOrder = 0;

        _rigidbody.velocity = m_MinVel;
        // yield return waits for the 0.94 s rotation to finish before the dive starts.
        yield return StartCoroutine(LerpRotation(_transform.rotation, Quaternion.Euler(87, RotCounter - 90f, 0f), 0.94f));
        if (LoadingManager.CurrentGameState != GameState.LevelEditor) // level editor code
        {
            jBGManager.m_instance.SetBGAnim(0f, Vector3.zero);
            jBGManager.m_instance.SetFGObjs(false);
            jBGManager.m_instance.DoubleCheckAnimatingOff();
        }
        // The dive state begins only after the rotation, and the jump counters and hold power are
        // reset for landing later.
        ChangeDiveState(eDiveState.DIVING);
        ResetJumpVars();
        jumpNumber = 0;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;

        //Show tutorial checklist
        if (!firstJumpOffSeqDone && LoadingManager.instance.currentWorld == 1)
        {
            jUIControl.m_Instance.ShowWorldName(1, 1f);
        }

        // The checklist's second argument is true only on the first run, which the next line
        // records.
        jUIControl.m_Instance.ShowSkydiveChecklist(jLevelManager.m_Instance.nWorld, !firstJumpOffSeqDone);

        firstJumpOffSeqDone = true;
    }
    #endregion

    protected override void UpdatePowerupOverlays()
    {
        base.UpdatePowerupOverlays();
        // The aura flickers using the longest remaining of the three bread timers. Without bread
        // it is switched off every call.
        if (jPowerUpManager.instance.CheckAnyBread())
        {
            float maxBreadDuration = 0f;

            float lightTimer = jPowerUpManager.instance.GetPowerupTime(PowerUpType.BREAD_LIGHT);
            float darkTimer = jPowerUpManager.instance.GetPowerupTime(PowerUpType.BREAD_DARK);
            float combinedTimer = jPowerUpManager.instance.GetPowerupTime(PowerUpType.BREAD_LIGHT_DARK);

            maxBreadDuration = lightTimer;
            if (darkTimer > maxBreadDuration) maxBreadDuration = darkTimer;
            if (combinedTimer > maxBreadDuration) maxBreadDuration = combinedTimer;

            if (maxBreadDuration < 6f)
            {
                //Bread timer is running out, so flicker the aura on and off
                float flickerParam = (Mathf.Sin(maxBreadDuration * 12f) + 1) / 2f;
                // The parameter runs from 0 to 1 with a period of about 0.52 s (2π/12). At 0 s
                // left it is 0.5, and at about 0.13 s it is 1.
                KillAura.SetAuraColor(Color.white * flickerParam);
            }
        }
        else
        {
            KillAura.AuraOff();
        }
    }

    public override void FakeJumpAnims()
    {
        // Only the jump animation chain and sound play; velocity and jump state are not changed.
        PlayAnim("Jump1");
        charAnimation.animationCompleteDelegate = JumpSpinDelegate;
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);
    }
}
