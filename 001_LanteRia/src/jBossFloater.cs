/*
 * Drives a flying boss in one of two variants chosen by SpecialEnemyType. DICKBAR waits, spots the
 * player, turns alert and dives at them. BIGMEECH loops through a scripted table of
 * screen-crossing dashes indexed by MeechDir. Update runs the variant's timer-based state machine
 * on BossTimer and turns the eye meshes toward EnemyFlight.TargetObject, while FixedUpdate applies
 * dash velocity through MissileUpdate. BossAttackState is the current state and BossNextState is
 * the state to enter when a dash ends; OnSpawned resets both for pooled reuse, and Start and
 * OnDestroy pair the subscriptions to static events.
 */
using PathologicalGames;
using UnityEngine;

public class jBossFloater : MonoBehaviour
{
    #region Declarations

    /// <summary>
    /// Hover and follow component. Its bHoverDisabled flag is switched on for each dash and back
    /// off when a hover state resumes; TargetObject is the point the eyes and every aimed dash are
    /// measured from.
    /// </summary>
    private jEnemyFloater EnemyFlight;
    public enum FLYANDATTACK { LOOKINGFORPLAYER, NOTICEDPLAYER, FLYWITHPLAYER, ATTACKPLAYER, }
    /// <summary>
    /// BossAttackState and BossNextState hold values of this enum, and the per-variant update
    /// methods switch on the current one.
    /// </summary>
    public enum BOSSFIGHT { INFRONTOFPLAYER, ALERT, SPOTTING, ATTACKPLAYER, LOOKINGFORPLAYER, NOTICEDPLAYER, FLYWITHPLAYER, UPPERLEFT,
        ATTACKPLAYER2, PAUSERIGHT, BEHINDPLAYER, SHOOTLEFT, SHOOTRIGHT, SHOOTDIAGLEFT, SHOOTDIAGRIGHT, SHOOTDIRECTION, DEAD, }

    /// <summary>
    /// SHOOTEAST is 0 and SHOOTWEST is 1. The FireDirection switches use SHOOTEAST plus an offset
    /// from 0 to 6 as a step index, so SHOOTWEST + 4 lands on step 5.
    /// </summary>
    public enum FIREDIR { SHOOTEAST, SHOOTWEST, }
    /// <summary>
    /// Seconds BossTimer must pass in INFRONTOFPLAYER before the range check can trigger spotting.
    /// </summary>
    public float TimeForAlert = 10.0f;
    /// <summary>
    /// Distance to the target, compared squared in CheckInRange.
    /// </summary>
    public float VisibleRange = 52.0f;
    /// <summary>
    /// Speed scale for the current dash. Velocity is MissileDirection times this value, and every
    /// attack setup overwrites it.
    /// </summary>
    public float AttackSpeed = 160.0f;
    /// <summary>
    /// Seconds spent in ALERT before the dive starts.
    /// </summary>
    public float AlertTime = 3.0f;

    #region Eye Refs
    [Header("Eye Refs")]
    [SerializeField] MeshRenderer LeftEye = null;
    [SerializeField] MeshRenderer LeftPupil = null;
    [SerializeField] MeshRenderer LeftGlare = null;
    [SerializeField] MeshRenderer RightEye = null;
    [SerializeField] MeshRenderer RightPupil = null;
    [SerializeField] MeshRenderer RightGlare = null;

    /// <summary>
    /// Eye offsets from the body root, captured once in Awake. They are added back to
    /// transform.position each frame, with x mirrored by the sign of the body's scale.
    /// </summary>
    Vector3 LeftEyeVec;
    Vector3 RightEyeVec;
    #endregion

    Rigidbody MyRigidBody;

    /// <summary>
    /// Current state. The update methods switch on it.
    /// </summary>
    BOSSFIGHT BossAttackState;
    /// <summary>
    /// Queued state, applied when a dash ends. It also marks a boss that should leave for good when
    /// it holds DEAD.
    /// </summary>
    BOSSFIGHT BossNextState;

    #region SFX
    [Header("SFX")]
    public AudioClip sfx_Dash;
    public AudioClip sfx_Huh;

    /// <summary>
    /// Inner and outer radii passed to PlaySFXWithDist for both sound effects.
    /// </summary>
    const float sfxInnerRadius = 50f;
    const float sfxOuterRadius = 150f;
    #endregion

    tk2dSpriteAnimator CharAnimation;
    private jEnemy MyEnemy;

    public enum SPECIALENEMYTYPE { DICKBAR, BIGMEECH }
    public SPECIALENEMYTYPE SpecialEnemyType;

    /// <summary>
    /// Key under which the BIGMEECH camera event is added and removed; both calls must use the same
    /// name.
    /// </summary>
    [SerializeField] string camEventName = "MEECH";
    /// <summary>
    /// Copied into TempKill.additionalKillDist while a BIGMEECH fight runs, and set back to 0 on
    /// the DEAD and EXIT steps.
    /// </summary>
    [SerializeField] float additionalKillDist = 0f;

    /// <summary>
    /// Overlay animation shown when the alert starts and hidden as soon as a dive, impact or leave
    /// begins.
    /// </summary>
    [SerializeField] tk2dSpriteAnimator dickbarOverlay;
    #endregion

    #region Methods

    /// <summary>
    /// Caches sibling components and records the eye offsets before anything moves the eyes.
    /// </summary>
    private void Awake()
    {
        MyRigidBody = GetComponent<Rigidbody>();
        m_pSI = GetComponent<jSpawnableItem>();
        EnemyFlight = GetComponent<jEnemyFloater>();
        MyEnemy = GetComponent<jEnemy>();
        CharAnimation = GetComponent<tk2dSpriteAnimator>();
        m_pSI = GetComponent<jSpawnableItem>();

        // Offsets are measured in world space against the root, so adding them to the root
        // position later puts the eyes back at their authored spacing.
        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR || SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {
            if (LeftEye != null)
            {
                LeftEyeVec = LeftEye.transform.position - transform.position;
            }

            if (RightEye != null)
            {
                RightEyeVec = RightEye.transform.position - transform.position;
            }
        }

        // DICKBAR starts with its eyes hidden; Update shows them once AlertMode is set.
        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            if (LeftEye != null)
            {
                LeftEye.enabled = false;
                LeftPupil.enabled = false;
                LeftGlare.enabled = false;
            }

            if (RightEye != null)
            {
                RightEye.enabled = false;
                RightPupil.enabled = false;
                RightGlare.enabled = false;
            }
        }
    }
    #region Initializing and Spawning
    // Use this for initialization
    void Start()
    {
        // DICKBAR leaves when the head sequence starts, with its collider turned off. BIGMEECH
        // exits when the boss-removal event fires. Both are static events, so OnDestroy removes
        // the same handlers under the same variant checks.
        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            disableColliderOnLeave = true;
            jBaseMovement.OnHeadSequenceStarted += DickBarLeave;
        }
        else if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {
            jCharInterface.OnRemoveBoss += ExitStage;
        }

        if (dickbarOverlay)
        {
            dickbarOverlay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// SHOOTWEST + 4 is 1 + 4 = 5, the DEAD step of FireDirectionNormal: a rightward dash with
    /// BossNextState set to DEAD and BossTimer reset.
    /// </summary>
    public void ExitStage()
    {
        FireDirectionNormal((int)FIREDIR.SHOOTWEST + 4);
    }

    /// <summary>
    /// Pool spawn callback. Pooled objects are reused, so every piece of runtime state a previous
    /// life could have changed is reset here.
    /// </summary>
    void OnSpawned()
    {
        BossTimer = 0.0f;
        SetBossAttackState(BOSSFIGHT.INFRONTOFPLAYER);
        SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);

        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            CharAnimation.Play("Dickbar-Idle");
            dickBarLeft = false;

            // Returns the eyes to their authored offsets, since Update moved them during a
            // previous life.
            LeftEye.transform.position = LeftEyeVec + transform.position;
            RightEye.transform.position = RightEyeVec + transform.position;

            if (LeftEye != null)
            {
                LeftEye.enabled = false;
                LeftPupil.enabled = false;
                LeftGlare.enabled = false;
            }

            if (RightEye != null)
            {
                RightEye.enabled = false;
                RightPupil.enabled = false;
                RightGlare.enabled = false;
            }
        }


        AlertMode = false;
        Attacks = 0;
        EnemyFlight.bHoverDisabled = false;
        // Drops any completion delegate left from a previous life, so an old spotting or shootdown
        // handler cannot fire on the new idle animation.
        CharAnimation.AnimationCompleted = null;

        // Dashes rotate and mirror the body; this undoes both before the new life starts.
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        // BIGMEECH starts hovering at height 80. It waits 2.5 s before its first dash, and
        // MeechDir 0 selects step 0 of the dash table.
        if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {
            HoverHeight = 80;
            EnemyFlight.SetAlt(HoverHeight);
            WaitTime = 2.5f;
            DelayAttackTime = 0f;
            MeechDir = 0;
        }

        // Cleared so the first hover frame of this life registers the camera event again.
        camEventStarted = false;

        if (dickbarOverlay)
        {
            dickbarOverlay.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Updating
    // Update is called once per frame
    void Update()
    {
        // A paused or stunned boss skips both the state machine and the eye tracking for the
        // frame.
        if (m_pSI.Paused == true)
        {
            return;
        }
        if (MyEnemy.StunTime > 0)
        {
            return;
        }

        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            DickbarUpdate();
        }
        else if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {
            BigMeechUpdate();
        }




        // Eyes track the target while alerted, and always for BIGMEECH.
        if (AlertMode == true || SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {

            // Vec points from the target to the boss, flattened to the boss's z. Subtracting Vec
            // times a radius moves each eye toward the target; with the target straight to the
            // left, Vec is (1,0,0) and the left eye sits 0.95 units left of its offset.
            Vector3 TargetPos = EnemyFlight.TargetObject.transform.position;
            TargetPos.z = transform.position.z;
            Vector3 Vec = (transform.position - TargetPos).normalized;

            if (LeftEye != null)
            {
                if (LeftEye.enabled == false)
                {
                    LeftEye.enabled = true;
                    LeftPupil.enabled = true;
                    LeftGlare.enabled = true;
                }

                Vector3 leftEyeFlippedVec = LeftEyeVec;
                // When the body is mirrored with localScale.x of -1, the offset's x flips so the
                // eye stays on the correct side of the mirrored sprite.
                leftEyeFlippedVec.x *= Mathf.Sign(transform.localScale.x);
                LeftEye.transform.position = transform.position + leftEyeFlippedVec - (Vec * eyeRadiusDickbarL);
            }

            if (RightEye != null)
            {
                // Only DICKBAR re-enables its right eye here. BIGMEECH's right eye is moved with
                // radius eyeRadiusMeechR but keeps whatever enabled state it has.
                if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR && RightEye.enabled == false)
                {
                    RightEye.enabled = true;
                    RightPupil.enabled = true;
                    RightGlare.enabled = true;
                }

                Vector3 rightEyeFlippedVec = RightEyeVec;
                rightEyeFlippedVec.x *= Mathf.Sign(transform.localScale.x);
                RightEye.transform.position = transform.position + rightEyeFlippedVec - (Vec * (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR ? eyeRadiusDickbarR : eyeRadiusMeechR));
            }
        }
    }

    /// <summary>
    /// Physics step. While not stunned, MissileUpdate sets dash velocity. While stunned, the hurt
    /// animation plays and velocity is set to (60,-40,0) on every step until StunTime runs out.
    /// </summary>
    private void FixedUpdate()
    {
        if (m_pSI.Paused == true)
        {
            return;
        }

        if (MyEnemy.StunTime <= 0)
        {
            MissileUpdate();
        }
        else
        {
            CharAnimation.Play("Meech-Hurt");
            MyRigidBody.velocity = new Vector3(60, -40, 0);
        }
    }
    #endregion

    #region Behaviour

    /// <summary>
    /// Removes the static-event handlers added in Start so a destroyed instance is not called
    /// again.
    /// </summary>
    private void OnDestroy()
    {
        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            jBaseMovement.OnHeadSequenceStarted -= DickBarLeave;
        }
        else if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
        {
            jCharInterface.OnRemoveBoss -= ExitStage;
        }
    }
    /// <summary>
    /// Starts a dive at the player unless the boss is left of the player or more than 180 units
    /// away vertically. In either of those cases it turns into a straight leftward flight instead.
    /// For example, the boss at y 200 with the player at y 0 gives a gap of 200, which is over 180,
    /// so the dive is cancelled.
    /// </summary>
    void MissileTowardPlayer(float attackspeed, jBossFloater.BOSSFIGHT thisstate, jBossFloater.BOSSFIGHT nextstate)
    {
        bool farFromPlayer = transform.position.x < jCharInterface.instance._transform.position.x;
        float yDistFromPlayer = Mathf.Abs(transform.position.y - jCharInterface.instance._transform.position.y);

        if (farFromPlayer || yDistFromPlayer > cancelAttackDist)
        {
            MissileLeft(attackspeed, jBossFloater.BOSSFIGHT.SHOOTLEFT, jBossFloater.BOSSFIGHT.BEHINDPLAYER, true);
            return;
        }
        else
        {
            AttackSpeed = attackspeed;
            Attacks++;
            // Aims 30 units to the right of the target. Normalizing leaves AttackSpeed alone to
            // set the speed.
            MissileDirection = EnemyFlight.TargetObject.transform.position + (Vector3.right * 30) - transform.position;
            MissileDirection.Normalize();
            // A boss already marked DEAD keeps its states. Callers still set ATTACKPLAYER right
            // after this returns.
            if (BossAttackState != BOSSFIGHT.DEAD)
            {
                SetBossAttackState(thisstate);
                SetBossNextState(nextstate);
            }
            EnemyFlight.bHoverDisabled = true;
            AlertMode = false;

            if (dickbarOverlay)
            {
                dickbarOverlay.gameObject.SetActive(false);
            }
            
            if (LeftEye)
            {
                LeftEye.enabled = false;
                LeftPupil.enabled = false;
                LeftGlare.enabled = false;
            }

            if (RightEye)
            {
                RightEye.enabled = false;
                RightPupil.enabled = false;
                RightGlare.enabled = false;
            }
        }
    }

    /// <summary>
    /// Same setup as MissileTowardPlayer but with no cancel check and no 30-unit offset, and it
    /// always overwrites both states.
    /// </summary>
    void MissileTowardPlayer2(float attackspeed, jBossFloater.BOSSFIGHT thisstate, jBossFloater.BOSSFIGHT nextstate)
    {
        AttackSpeed = attackspeed;
        Attacks++;
        MissileDirection = EnemyFlight.TargetObject.transform.position - transform.position;
        MissileDirection.Normalize();
        SetBossAttackState(thisstate);
        SetBossNextState(nextstate);
        EnemyFlight.bHoverDisabled = true;
        AlertMode = false;

        if (dickbarOverlay)
        {
            dickbarOverlay.gameObject.SetActive(false);
        }

        if (LeftEye)
        {
            LeftEye.enabled = false;
            LeftPupil.enabled = false;
            LeftGlare.enabled = false;
        }

        if (RightEye)
        {
            RightEye.enabled = false;
            RightPupil.enabled = false;
            RightGlare.enabled = false;
        }
    }

    /// <summary>
    /// Re-aims straight at the target and touches no other state.
    /// </summary>
    void MissileTowardDirection()
    {
        MissileDirection = EnemyFlight.TargetObject.transform.position - transform.position;
        MissileDirection.Normalize();
    }

    /// <summary>
    /// Sets up a leftward dash. A cancelled attack flies straight along -x; otherwise (-30,-20)
    /// normalizes to about (-0.83,-0.55), down and to the left. Eyes and overlay are hidden only
    /// for DICKBAR.
    /// </summary>
    void MissileLeft(float attackspeed, jBossFloater.BOSSFIGHT thisstate, jBossFloater.BOSSFIGHT nextstate, bool cancelledAttack = false)
    {
        AttackSpeed = attackspeed;
        Attacks++;

        if (cancelledAttack)
        {
            MissileDirection = -Vector3.right;
        }
        else
        {
            var vec = new Vector3(-30, -20, 0);
            MissileDirection = vec.normalized;
        }
        
        SetBossAttackState(thisstate);
        SetBossNextState(nextstate);
        EnemyFlight.bHoverDisabled = true;
        AlertMode = false;

        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            if (LeftEye)
            {
                LeftEye.enabled = false;
                LeftPupil.enabled = false;
                LeftGlare.enabled = false;
            }
            if (RightEye)
            {
                RightEye.enabled = false;
                RightPupil.enabled = false;
                RightGlare.enabled = false;
            }
            if (dickbarOverlay)
            {
                dickbarOverlay.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only ATTACKPLAYER and SHOOTDIRECTION set velocity here; in every other state the body keeps
    /// whatever velocity it already has. It is called from FixedUpdate and also from
    /// BigMeechUpdate's dash states.
    /// </summary>
    private void MissileUpdate()
    {
        if (BossAttackState == BOSSFIGHT.ATTACKPLAYER)
        {
            MissileDirection.z = 0;
            MyRigidBody.velocity = MissileDirection * AttackSpeed;
            Vector3 curPos = transform.position;
            Vector3 newPos = transform.position + (MissileDirection * 100.0f);

            // cancelAttackDist is 180, so this turns the Atan2 radians into degrees. Moving along
            // (-1,0) gives 180°, and the leftward branch then rotates by 180 - 180 - 40 = -40.
            float angle = Mathf.Atan2(newPos.y - curPos.y, newPos.x - curPos.x) * cancelAttackDist / Mathf.PI;
            // When moving right, the sprite is mirrored in x if rising or in y if falling, and the
            // angle is negated to match the mirror.
            if (MyRigidBody.velocity.x > 0)
            {
                if (MyRigidBody.velocity.y > 0)
                {
                    transform.localScale = new Vector3(-1, 1, 1);
                    transform.rotation = Quaternion.Euler(0, 0, -angle - cancelAttackDist - 40);
                }
                else
                {
                    transform.localScale = new Vector3(1, -1, 1);
                    transform.rotation = Quaternion.Euler(0, 0, -angle - cancelAttackDist - 40);
                }
            }
            else
            {
                transform.rotation = Quaternion.Euler(0, 0, angle - cancelAttackDist - 40);
            }
        }

        if (BossAttackState == BOSSFIGHT.SHOOTDIRECTION)
        {
            MissileDirection.z = 0;
            MyRigidBody.velocity = MissileDirection * AttackSpeed;

            // Straight dashes stay upright and are only mirrored in x while moving right.
            if (MyRigidBody.velocity.x > 0)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = Vector3.one;
            }

            transform.rotation = Quaternion.identity;
        }
    }

    #region Events
    /// <summary>
    /// Set as AnimationCompleted when the spotting animation starts. When the animation ends it
    /// enters ALERT and restarts BossTimer so AlertTime counts from this point. It clears itself so
    /// it fires only once.
    /// </summary>
    void SpottingDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {

        if (SpecialEnemyType == SPECIALENEMYTYPE.DICKBAR)
        {
            CharAnimation.Play("Dickbar-Alert2");
            dickbarOverlay.gameObject.SetActive(true);
            dickbarOverlay.Play();
        }

        AlertMode = true;
        CharAnimation.AnimationCompleted = null;
        BossTimer = 0;
        SetBossAttackState(BOSSFIGHT.ALERT);
    }

    /// <summary>
    /// Completion handler of the shootdown animation. It chains into the descent animation and
    /// clears itself so the descent does not retrigger it.
    /// </summary>
    void ShootdownDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        CharAnimation.Play("Dickbar-Descent");
        CharAnimation.AnimationCompleted = null;
        if (dickbarOverlay)
        {
            dickbarOverlay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Compares squared lengths to avoid a square root; a range of 52 is tested as a squared
    /// distance under 2704.
    /// </summary>
    bool CheckInRange(float range)
    {
        if ((EnemyFlight.TargetObject.transform.position - transform.position).sqrMagnitude < range * range)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A dive that hits an object tagged GroundItem plays the impact animation and hides the
    /// overlay. The state and velocity are left unchanged.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (BossAttackState == BOSSFIGHT.ATTACKPLAYER)
        {

            if (collision.collider.CompareTag("GroundItem"))
            {
                CharAnimation.Play("Dickbar-Impact");
                if (dickbarOverlay)
                {
                    dickbarOverlay.gameObject.SetActive(false);
                }
            }
        }
    }

    #endregion
    #region Stuff
    void StayBehind()
    {
        EnemyFlight.DesiredDistInFrontOfPlayer = 170f;
    }

    /// <summary>
    /// Aims at the target and starts a straight dash. SHOOTEAST uses a shorter wait and a slower
    /// speed and queues BEHINDPLAYER unless DEAD is already queued; any other value queues
    /// INFRONTOFPLAYER.
    /// </summary>
    void FireAtPlayer(int LeftOrRight)
    {
        MissileTowardDirection();
        EnemyFlight.bHoverDisabled = true;
        SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);

        TargetOffset = new Vector3(-80, 30, 0);
        HoverHeight = 70;
        AttackTime = 1.1f;

        if (LeftOrRight == (int)FIREDIR.SHOOTEAST)
        {
            WaitTime = 1.7f;
            EnemyFlight.DesiredDistInFrontOfPlayer = -175 - 0;
            AttackSpeed = 160;
            AttackTime = 1.1f;
            if (BossNextState == BOSSFIGHT.DEAD)
            {
                return;
            }
            SetBossNextState(BOSSFIGHT.BEHINDPLAYER);
        }
        else
        {
            WaitTime = 2.4f;
            EnemyFlight.DesiredDistInFrontOfPlayer = 175 - 0;
            AttackSpeed = 270;
            AttackTime = 1.8f;
            SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);
        }
    }
    /// <summary>
    /// All state changes go through these two setters.
    /// </summary>
    void SetBossAttackState(BOSSFIGHT NextState)
    {
        BossAttackState = NextState;
    }

    void SetBossNextState(BOSSFIGHT NextState)
    {
        BossNextState = NextState;
    }

    /// <summary>
    /// BIGMEECH's dash table, indexed by MeechDir from the hover states. Each step sets the dash
    /// direction, enters SHOOTDIRECTION, queues the next hover state with its height, wait and
    /// distance, and advances MeechDir. Steps 1 to 3 first move the boss to an offset from the
    /// target. Step 4 resets MeechDir and runs step 0 of FireDirectionNormal, which leaves MeechDir
    /// at 1, so later loops take step 0 from that method. Values outside 0 to 6 change nothing.
    /// </summary>
    void FireDirectionScreen(int dir)
    {
        switch (dir)
        {
            case (int)FIREDIR.SHOOTEAST + 0:
                // Directions here are not normalized. (-1,-0.3) has length about 1.044, so at
                // AttackSpeed 140 the actual speed is about 146.
                MissileDirection = new Vector3(-1, -0.3f, 0);
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.BEHINDPLAYER);
                TargetOffset = new Vector3(-80, 30, 0);
                HoverHeight = 80;
                MeechDir++;
                WaitTime = 1.5f;
                AttackTime = 2.9f;
                AttackSpeed = 140;
                EnemyFlight.DesiredDistInFrontOfPlayer = -295;
                break;
            case (int)FIREDIR.SHOOTEAST + 1:

                MissileDirection = new Vector3(1, -0.3f, 0);
                // Moves the boss to 160 units left of and 60 above the target before it dashes
                // down and to the right across the screen.
                transform.position = EnemyFlight.TargetObject.transform.position + (new Vector3(-160, 60, 0));

                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;
                HoverHeight = -20;
                WaitTime = 1.5f;
                AttackTime = 2.4f;
                AttackSpeed = 190;
                EnemyFlight.DesiredDistInFrontOfPlayer = 280;
                break;
            case (int)FIREDIR.SHOOTEAST + 2:
                transform.position = EnemyFlight.TargetObject.transform.position + (new Vector3(260, -50, 0));

                MissileDirection = new Vector3(-1, 0.4f, 0);
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.BEHINDPLAYER);
                TargetOffset = new Vector3(-80, 30, 0);
                HoverHeight = 30;
                MeechDir++;
                WaitTime = 1.5f;
                AttackTime = 2.9f;
                AttackSpeed = 140;
                EnemyFlight.DesiredDistInFrontOfPlayer = -265;
                break;
            case (int)FIREDIR.SHOOTEAST + 3:

                MissileDirection = Vector3.right;
                transform.position = EnemyFlight.TargetObject.transform.position + (Vector3.right * -160);

                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;
                HoverHeight = 80;

                WaitTime = 3.5f;
                AttackTime = 2.1f;
                AttackSpeed = 190;
                EnemyFlight.DesiredDistInFrontOfPlayer = 280;
                // Recorded for FireDirectionNormal, which subtracts it from its waits. After step
                // 4, step 0 there waits 3.3 - 2.1 = 1.2 s.
                DelayAttackTime = 2.1f;
                break;

            case (int)FIREDIR.SHOOTEAST + 4:

                MeechDir = 0;
                FireDirectionNormal((int)FIREDIR.SHOOTEAST);
                break;


            // Ends the fight. It removes the camera event, restores the kill distance, and sends
            // one rightward dash with DEAD queued; after AttackTime of 1.4 s the DEAD state
            // despawns the boss.
            case (int)FIREDIR.SHOOTEAST + 5: // DEAD 

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                    TempKill.additionalKillDist = 0f;
                 }

                MissileDirection = Vector3.right;
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.DEAD);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;

                HoverHeight = -10;


                WaitTime = 2.5f;
                AttackTime = 1.4f;
                AttackSpeed = 210;
                EnemyFlight.DesiredDistInFrontOfPlayer = cancelAttackDist;
                BossTimer = 0;
                break;
            // Removes the camera event and returns the boss to the level's pool at once.
            case (int)FIREDIR.SHOOTEAST + 6: // EXIT

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                    TempKill.additionalKillDist = 0f;
                }

                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                break;
        }
    }

    /// <summary>
    /// Same step layout as FireDirectionScreen but with no repositioning, and each wait is
    /// shortened by DelayAttackTime. ExitStage enters it at step 5, and step 4 of either table
    /// enters it at step 0.
    /// </summary>
    void FireDirectionNormal(int dir)
    {
        switch (dir)
        {
            case (int)FIREDIR.SHOOTEAST + 0: // Dive Down Back
                MissileDirection = new Vector3(-1, -0.3f, 0);
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.BEHINDPLAYER);
                TargetOffset = new Vector3(-80, 30, 0);
                HoverHeight = 80;
                MeechDir++;
                // With DelayAttackTime still 0 from spawn the wait is the full 3.3 s; after step 3
                // has set it to 2.1 the wait is 1.2 s.
                WaitTime = 3.3f - DelayAttackTime;
                AttackTime = 1.2f;
                AttackSpeed = 120;
                EnemyFlight.DesiredDistInFrontOfPlayer = -175;
                break;
            case (int)FIREDIR.SHOOTEAST + 1: // Dive Down Front
                MissileDirection = new Vector3(1, -0.3f, 0);
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;
                HoverHeight = -20;
                WaitTime = 3.3f - DelayAttackTime;
                AttackTime = 1.6f;
                AttackSpeed = 210;
                EnemyFlight.DesiredDistInFrontOfPlayer = cancelAttackDist;
                break;
            case (int)FIREDIR.SHOOTEAST + 2: // Dive Up Back
                MissileDirection = new Vector3(-1, 0.4f, 0);
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.BEHINDPLAYER);
                TargetOffset = new Vector3(-80, 30, 0);
                HoverHeight = 30;
                MeechDir++;
                WaitTime = 3.3f - DelayAttackTime;
                AttackTime = 1.2f;
                AttackSpeed = 120;
                EnemyFlight.DesiredDistInFrontOfPlayer = -165;
                break;
            case (int)FIREDIR.SHOOTEAST + 3: // SHOOT (left to right)
                MissileDirection = Vector3.right;
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.INFRONTOFPLAYER);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;
                HoverHeight = 80;
                WaitTime = 4.5f - DelayAttackTime;
                AttackTime = 1.6f;
                AttackSpeed = 210;
                EnemyFlight.DesiredDistInFrontOfPlayer = cancelAttackDist;
                DelayAttackTime = 2.1f;
                break;

            case (int)FIREDIR.SHOOTEAST + 4: // RESET
                MeechDir = 0;
                FireDirectionNormal((int)FIREDIR.SHOOTEAST);
                break;
            case (int)FIREDIR.SHOOTEAST + 5: // DEAD

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                    TempKill.additionalKillDist = 0f;
                }

                MissileDirection = Vector3.right;
                EnemyFlight.bHoverDisabled = true;
                SetBossAttackState(BOSSFIGHT.SHOOTDIRECTION);
                SetBossNextState(BOSSFIGHT.DEAD);
                TargetOffset = new Vector3(80, 30, 0);
                MeechDir++;
                HoverHeight = -10;
                WaitTime = 2.5f;
                // SHOOTDIRECTION ends only when BossTimer passes AttackTime, so this value keeps
                // the final rightward flight going for about 5.5 hours of play.
                AttackTime = 19999.4f;
                AttackSpeed = 210;
                EnemyFlight.DesiredDistInFrontOfPlayer = cancelAttackDist;
                DelayAttackTime = 2.1f;
                BossTimer = 0;
                break;
            case (int)FIREDIR.SHOOTEAST + 6: // EXIT

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                    TempKill.additionalKillDist = 0f;
                }

                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                break;
        }
    }

    /// <summary>
    /// BIGMEECH state machine. Hover states wait WaitTime, or longer while the player is reviving,
    /// and then fire the next table step. SHOOTDIRECTION runs until AttackTime and then applies the
    /// queued state. DEAD despawns.
    /// </summary>
    void BigMeechUpdate()
    {
        BossTimer += Time.deltaTime;

        switch (BossAttackState)
        {
            case BOSSFIGHT.INFRONTOFPLAYER:
                EnemyFlight.bHoverDisabled = false;

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    // Adds the camera event and kill distance once per life; camEventStarted stops
                    // this from repeating on every hover frame.
                    if (camEventStarted == false)
                    {
                        TempKill.additionalKillDist = additionalKillDist;
                        CameraManager.instance.AddCameraEvent(camEventName, new CameraEvent(75, -40, false, false, 0f, 0f, 0f, false, null, 0f, false,
                            false));
                        camEventStarted = true;
                    }
                }


                transform.rotation = Quaternion.identity;
                // Hover height comes from the last table step, for example 80 after step 0 or -20
                // after step 1.
                EnemyFlight.SetAlt(HoverHeight);

                if (BossTimer > WaitTime && jCharInterface.instance.reviving == false)
                {
                    FireDirectionScreen(MeechDir);
                    CharAnimation.Play("Meech-Attack");
                    BossTimer = 0;
                }
                break;

            case BOSSFIGHT.SHOOTDIRECTION:
                MissileUpdate();
                if (BossTimer > AttackTime)
                {
                    CharAnimation.Play("Meech-Idle");

                    if (BossAttackState == BOSSFIGHT.DEAD)
                    {
                        FireDirectionNormal((int)FIREDIR.SHOOTEAST + 6);
                    }
                    else
                    {
                        // The queued state becomes current. BEHINDPLAYER mirrors the body in x and
                        // INFRONTOFPLAYER restores normal scale. A queued DEAD falls into the DEAD
                        // case on the next frame and despawns.
                        SetBossAttackState(BossNextState);
                        if (BossAttackState == BOSSFIGHT.BEHINDPLAYER)
                        {
                            transform.localScale = new Vector3(-1, 1, 1);
                        }
                        else if (BossAttackState == BOSSFIGHT.INFRONTOFPLAYER)
                        {
                            transform.localScale = Vector3.one;
                        }
                    }
                    BossTimer = 0;
                }
                break;

            case BOSSFIGHT.ATTACKPLAYER:
                MissileUpdate();
                // Dives from the other setups end after a fixed 1.2 s, when hovering resumes and
                // the queued state takes over.
                if (BossTimer > 1.2f)
                {
                    EnemyFlight.bHoverDisabled = false;
                    SetBossAttackState(BossNextState);
                    BossTimer = 0;
                }
                break;

            case BOSSFIGHT.BEHINDPLAYER:
                EnemyFlight.bHoverDisabled = false;

                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    if (camEventStarted == false)
                    {
                        TempKill.additionalKillDist = additionalKillDist;
                        CameraManager.instance.AddCameraEvent(camEventName, new CameraEvent(75, -40, false, false, 0f, 0f, 0f, false, null, 0f, false,
                            false));
                        camEventStarted = true;

                    }
                }

                transform.rotation = Quaternion.identity;
                EnemyFlight.SetAlt(HoverHeight);

                if (BossTimer > WaitTime && jCharInterface.instance.reviving == false)
                {
                    CharAnimation.Play("Meech-Attack");
                    FireDirectionScreen(MeechDir);

                    BossTimer = 0;
                }
                break;

            // Runs every frame while DEAD, but the despawn removes the boss from play on the first
            // frame.
            case BOSSFIGHT.DEAD:
                if (SpecialEnemyType == SPECIALENEMYTYPE.BIGMEECH)
                {
                    CameraManager.instance.RemoveCameraEvent(camEventName);
                    TempKill.additionalKillDist = 0f;
                }

                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                break;
        }
    }

    /// <summary>
    /// After 65 s it forces a leftward dash, keeping a queued DEAD. Otherwise it runs the spot,
    /// alert and dive sequence and despawns 3.9 s into an attack or a BEHINDPLAYER state. Once the
    /// 65 s limit passes, the leave setup repeats every frame because the timer is not reset.
    /// </summary>
    void BigBartUpdate()
    {
        BossTimer += Time.deltaTime;
        if (BossTimer > 65)
        {
            if (BossNextState == BOSSFIGHT.DEAD)
            {
                MissileLeft(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.DEAD);
            }
            else
            {
                MissileLeft(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.BEHINDPLAYER);
            }
            return;
        }
        switch (BossAttackState)
        {
            case BOSSFIGHT.INFRONTOFPLAYER:
                StayBehind();
                if (BossTimer > TimeForAlert)
                {
                    if (CheckInRange(VisibleRange))
                    {
                        jMusic.m_instance.PlaySFXWithDist(sfx_Huh, transform.position, 0.75f, sfxOuterRadius, sfxInnerRadius);
                        SetBossAttackState(BOSSFIGHT.SPOTTING);
                        BossTimer = 0;
                    }
                }
                break;
            case BOSSFIGHT.SPOTTING:
                // Spotting Animation Plays
                break;
            case BOSSFIGHT.ALERT:
                if (BossTimer > AlertTime)
                {
                    jMusic.m_instance.PlaySFXWithDist(sfx_Dash, transform.position, 0.75f, sfxOuterRadius, sfxInnerRadius);
                    CharAnimation.AnimationCompleted = ShootdownDelegate;
                    MissileTowardPlayer(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.BEHINDPLAYER);
                    SetBossAttackState(BOSSFIGHT.ATTACKPLAYER);
                    BossTimer = 0;
                }
                break;
            case BOSSFIGHT.ATTACKPLAYER:
                if (BossTimer > 3.9f)
                {
                    PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                }
                break;
            case BOSSFIGHT.BEHINDPLAYER:
                if (BossTimer > 3.9f)
                {
                    PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                }
                break;
        }
    }

    /// <summary>
    /// DICKBAR state machine. It spots the player after TimeForAlert within VisibleRange, waits for
    /// the spotting animation, dives after AlertTime, and despawns after 60 s of attacking.
    /// </summary>
    void DickbarUpdate()
    {
        BossTimer += Time.deltaTime;


        // Once the timer passes 15 s the leave runs every frame. MissileLeft re-applies the dash
        // each time, while dickBarLeft limits the animation and sound to once. The collider stays
        // on for this timed leave.
        if (BossTimer > 15)
        {
            disableColliderOnLeave = false;
            DickBarLeave();
        }

        switch (BossAttackState)
        {
            case BOSSFIGHT.INFRONTOFPLAYER:

                if (BossTimer > TimeForAlert)
                {
                    if (CheckInRange(VisibleRange))
                    {
                        // A boss already set to leave for good does not start a new spotting
                        // sequence.
                        if (BossNextState != BOSSFIGHT.DEAD)
                        {
                            CharAnimation.Play("Dickbar-Spotting");
                            if (dickbarOverlay != null)
                            {
                                dickbarOverlay.gameObject.SetActive(false);
                            }
                            jMusic.m_instance.PlaySFXWithDist(sfx_Huh, transform.position, 0.75f, sfxOuterRadius, sfxInnerRadius);
                            // The state moves from SPOTTING to ALERT only through this delegate,
                            // when the spotting animation finishes.
                            CharAnimation.AnimationCompleted = SpottingDelegate;
                            SetBossAttackState(BOSSFIGHT.SPOTTING);
                            BossTimer = 0;
                        }
                    }
                }
                break;
            case BOSSFIGHT.SPOTTING:
                break;

            case BOSSFIGHT.ALERT:
                if (BossTimer > AlertTime)
                {
                    CharAnimation.Play("Dickbar-Shootdown");
                    if (dickbarOverlay)
                    {
                        dickbarOverlay.gameObject.SetActive(false);
                    }
                    jMusic.m_instance.PlaySFXWithDist(sfx_Dash, transform.position, 0.75f, sfxOuterRadius, sfxInnerRadius);
                    CharAnimation.AnimationCompleted = ShootdownDelegate;
                    // A cancelled dive sets SHOOTLEFT internally, so the next line forces
                    // ATTACKPLAYER either way and MissileUpdate drives the dash with BEHINDPLAYER
                    // queued.
                    MissileTowardPlayer(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.BEHINDPLAYER);
                    SetBossAttackState(BOSSFIGHT.ATTACKPLAYER);
                    BossTimer = 0;
                }

                break;

            case BOSSFIGHT.ATTACKPLAYER:
                if (BossTimer > 60)
                {
                    PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
                }

                break;
        }
    }

    /// <summary>
    /// True for head-sequence leaves, which turn the collider off; cleared before the timed leave
    /// so that one keeps it on.
    /// </summary>
    private bool disableColliderOnLeave = true;

    /// <summary>
    /// Sends DICKBAR off down and to the left, keeping a queued DEAD. The shootdown animation and
    /// dash sound play only on the first call of each life.
    /// </summary>
    private void DickBarLeave()
    {
        if (disableColliderOnLeave)
        {
            GetComponent<BoxCollider>().enabled = false;
        }

        if (BossNextState == BOSSFIGHT.DEAD)
        {
            MissileLeft(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.DEAD, false);
        }
        else
        {
            MissileLeft(AttackSpeed, BOSSFIGHT.ATTACKPLAYER, BOSSFIGHT.BEHINDPLAYER, false);
        }

        if (!dickBarLeft)
        {
            CharAnimation.Play("Dickbar-Shootdown");

            CharAnimation.AnimationCompleted = ShootdownDelegate;

            if (dickbarOverlay != null)
            {
                dickbarOverlay.gameObject.SetActive(false);
            }



            jMusic.m_instance.PlaySFXWithDist(sfx_Dash, transform.position, 0.75f, sfxOuterRadius, sfxInnerRadius);
            dickBarLeft = true;
        }
    }
    #endregion
    /// <summary>
    /// Hover wait in seconds before the next BIGMEECH table step; each step sets a new value.
    /// </summary>
    private float WaitTime = 10.0f;
    /// <summary>
    /// Length in seconds of a SHOOTDIRECTION dash before the queued state applies.
    /// </summary>
    private float AttackTime = 1.5f;
    private int Attacks = 0;
    private Vector3 MissileDirection;
    /// <summary>
    /// Seconds spent in the current state. Each transition resets it, and the timed limits read it.
    /// </summary>
    private float BossTimer;
    /// <summary>
    /// Set when the spotting animation finishes; shows and drives the eyes until a dive starts.
    /// </summary>
    private bool AlertMode;
    /// <summary>
    /// Serves as the 180-unit vertical limit that cancels a dive, the radians-to-degrees factor and
    /// offset in MissileUpdate, and a desired distance in the table.
    /// </summary>
    private const float cancelAttackDist = 180.0f;
    /// <summary>
    /// Step index for the BIGMEECH dash table, from 0 to 6; most steps advance it and step 4 resets
    /// it.
    /// </summary>
    private int MeechDir;
    private Vector3 TargetOffset;
    /// <summary>
    /// Altitude passed to EnemyFlight.SetAlt each frame while BIGMEECH hovers.
    /// </summary>
    private float HoverHeight;

    #region Eye Refs / Animation
    [Header("Eye Movement")]
    [SerializeField] float eyeRadiusDickbarL = 0.95f;
    [SerializeField] float eyeRadiusDickbarR = 1.2f;
    [SerializeField] float eyeRadiusMeechR = 1f;

    #endregion

    jSpawnableItem m_pSI;

    /// <summary>
    /// Subtracted from FireDirectionNormal's waits. It is 0 at BIGMEECH spawn and set to 2.1 by the
    /// step-3 shots and the DEAD step of FireDirectionNormal.
    /// </summary>
    float DelayAttackTime;
    /// <summary>
    /// Guards the one-time camera event registration in BIGMEECH's hover states; OnSpawned clears
    /// it.
    /// </summary>
    bool camEventStarted = false;
    /// <summary>
    /// Set by the first DickBarLeave of a life so the leave animation and sound do not repeat;
    /// OnSpawned clears it.
    /// </summary>
    bool dickBarLeft = false;
}
#endregion
#endregion
