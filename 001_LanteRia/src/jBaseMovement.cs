/*
 * Abstract MonoBehaviour base for the player character's movement. It holds the shared state and
 * routines for skydiving, running along surfaces, the down smash, cave, loop and pocket sorting,
 * bull riding, and the boot and parachute overlays. Awake caches components and silences the
 * down-smash particles, and Start detaches the rotation bone, computes the skydive drag and loads
 * the chute and boot prefabs. Each Update ticks timers, refreshes overlays and scale, caches
 * Rewired input, raycasts down to classify the ground, and then branches on movementMode.
 * ChangeMovmentState is the hub for mode changes: it runs side effects keyed on both the current
 * and the requested mode before storing the new mode, and a subclass must supply the abstract
 * jump, bounce and speed members.
 */
using System;
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public abstract class jBaseMovement : MonoBehaviour
{
    /// <summary>
    /// Timing for the HitPause coroutine. Over slowTime seconds the time scale eases from 1 down to
    /// timeScale, it holds there for pauseTime seconds, then eases back to 1 over speedTime
    /// seconds. All three durations are counted in unscaled time.
    /// </summary>
    [Serializable]
    public struct HitPauseVals
    {
        public float slowTime;

        public float pauseTime;

        public float speedTime;

        public float timeScale;
    }

    /// <summary>
    /// Passed to CameraManager.StartShake as (shakeTime, shakeStrength) when a down smash starts
    /// and when it lands.
    /// </summary>
    [Serializable]
    public struct ShakeParams
    {
        public float shakeStrength;

        public float shakeTime;
    }

    /// <summary>
    /// Records which probe in IHitSomething found the surface; the result is stored in e_HitType.
    /// </summary>
    protected enum eHitType
    {
        HitAbove,
        HitBelow,
        HitRight,
        HitLeft,
        HitVelocity
    }

    /// <summary>
    /// Sub-state while running. This class sets INAIR on fall-off and jump reset, ONPLATFORM when
    /// mounting a bull, JUMPINGOFF in BulletFire and BossToRunRoutine, and ONDRAGON at the end of
    /// HitDragon.
    /// </summary>
    public enum eRunState
    {
        ONDRAGON,
        JUMPINGOFF,
        ONPLATFORM,
        INAIR,
        JUMPONHEAD,
        ONSLIDEPLATFORM
    }

    /// <summary>
    /// ChangeDiveState maps DIVING to a rigidbody without gravity and TRANSITION to one with
    /// gravity.
    /// </summary>
    public enum eDiveState
    {
        DIVING,
        TRANSITION
    }

    /// <summary>
    /// One instantiated boot overlay. SetUpBoots builds three of these, and EquipBoots selects one
    /// by matching powerupTpe.
    /// </summary>
    [Serializable]
    public class BootEquip
    {
        public PowerUpType powerupTpe;

        public tk2dSpriteAnimator animator;

        public string equipPuffsName;

        [HideInInspector]
        public Renderer renderer;
        [HideInInspector]
        public tk2dSprite sprite;

        /// <summary>
        /// The animator must already be assigned. The renderer is hidden here, so boots stay
        /// invisible until EquipBoots turns them on.
        /// </summary>
        public void Init()
        {
            renderer = animator.GetComponent<Renderer>();
            renderer.enabled = false;

            sprite = animator.GetComponent<tk2dSprite>();
        }
    }

    /// <summary>
    /// Result of the downward raycast that Update makes every frame. AIRPLANE also covers
    /// InsidePlatform surfaces while inBlockCave and PocketSectionPlatform surfaces while
    /// inPocketSection.
    /// </summary>
    public enum GroundState
    {
        GROUNDITEM,
        LOOPITEM,
        NOGROUND,
        AIRPLANE
    }

    /// <summary>
    /// Top-level mode. Update stops after ground classification in OFF and PAUSE, and transitions
    /// with side effects go through ChangeMovmentState.
    /// </summary>
    public enum eMovementMode
    {
        OFF,
        PAUSE,
        DIVE,
        RUN,
        PREBOSS,
        PREBOSS2,
        BOSS,
        DEAD,
        REVIVE
    }

    public enum AnimState
    {
        RunFast,
        RunSlow
    }

    /// <summary>
    /// Read by MoveToBoneZ. BehindLoopZ adds behindBackLoopZOffset to the z target while airborne
    /// or on a platform. FollowDragonZEvenInAir keeps tracking the bone's z even in the air.
    /// DoReturnToDefaultSorting resets it to None.
    /// </summary>
    public enum LoopSortMode
    {
        None,
        BehindLoopZ,
        FollowDragonZEvenInAir
    }

    protected Transform _transform;

    protected Rigidbody _rigidbody;

    protected tk2dAnimatedSprite charAnimation;

    protected jDeactivateCollider deactivateCollider;

    [HideInInspector]
    public jBullShitter bullRef;

    [SerializeField]
    protected float ledgeGrace = 0.5f;

    [Header("Down Smash")]
    [SerializeField]
    protected float downSmashAnchorTime = 2f;

    [SerializeField]
    protected float anchorChargeParticlesStartTime = 0.5f;

    [SerializeField]
    protected float downSmashStartCamTime = 0.5f;

    [SerializeField]
    protected float downSmashForce = -600f;

    /// <summary>
    /// Hit-pause curve that EndDownSmash applies when a down smash lands.
    /// </summary>
    [SerializeField]
    private HitPauseVals downSmashHitPauseSmash;

    [SerializeField]
    private ShakeParams downSmashShakeParamsStart;

    [SerializeField]
    private ShakeParams downSmashShakeParamsSmash;

    /// <summary>
    /// Seconds, in scaled time, that downSmashCollider stays enabled after a non-drill down smash
    /// lands.
    /// </summary>
    [SerializeField]
    private float downSmashColliderTime = 0.1f;

    /// <summary>
    /// Delay before the combo resets after a down smash ends on landing, so hits from the smash can
    /// still count.
    /// </summary>
    [SerializeField]
    private float downSmashComboResetDelay = 0.15f;

    [SerializeField]
    protected ParticleSystem downSmashChargeParticles;

    [SerializeField]
    protected ParticleSystem downSmashBurstParticles;

    [SerializeField]
    protected ParticleSystem downSmashLandParticles;

    /// <summary>
    /// Disabled in Awake and enabled only for the short pulse in DoDownSmashCollider.
    /// </summary>
    [SerializeField]
    private Collider downSmashCollider;

    [Header("Drill")]
    [SerializeField]
    protected GameObject downSmashBurstParticlesDrill;

    [SerializeField]
    protected GameObject downSmashLandParticlesDrill;

    [Header("Movement")]
    public float MinCharSpeed = 27f;

    public float MaxCharSpeed = 55f;

    [SerializeField]
    protected float MaxAirSpeed = 200f;

    /// <summary>
    /// Target gap between the probe origin and the surface that RunOnSurface and StopOnSurface pull
    /// the character toward.
    /// </summary>
    [SerializeField]
    private float GroundHeight = 8.6f;

    [HideInInspector]
    public float currentSpeed;

    /// <summary>
    /// Exposed in the Inspector; no method in this class reads it.
    /// </summary>
    [SerializeField]
    protected Vector2 DefaultBounceVector = new Vector2(30.5f, 54f);

    [SerializeField]
    protected Vector3 AnchorJumpSpeedMultiplier = new Vector3(1.7f, 1f, 0f);

    [SerializeField]
    protected Vector3 DefaultJumpForceOverTimeVector = new Vector3(5f, 7100f, 0f);

    [SerializeField]
    protected Vector3 DefaultFirstJumpVector = new Vector3(77f, 54f);

    [SerializeField]
    protected Vector3 SecondJumpVector = new Vector3(77f, 54f);

    [SerializeField]
    protected float DefaultLeftArrowDownForce = -440f;

    [Header("Sorting Settings")]
    [SerializeField]
    protected int behindShipSortingOrder = -25;

    [SerializeField]
    protected int inCaveSortingOrder = -200;

    [SerializeField]
    protected int inCaveSortingOrder2F = -100;

    [SerializeField]
    protected string inCaveSortingLayer = "Platforms";

    [SerializeField]
    protected string loopBackSortingLayer = "BackLoopBG";

    [SerializeField]
    protected string loopFrontSortingLayer = "FrontLoop";

    [SerializeField]
    protected string pocketSectionSortingLayer = "Pocket Section";

    [SerializeField]
    protected int backLoopSortingOrder = 5000;

    [SerializeField]
    protected float behindBackLoopZOffset = 5.7f;

    [SerializeField]
    protected float moveToDefaultZSpeed = 0.8f;

    [Header("BOOTS")]
    [SerializeField]
    private Transform bootParent;

    /// <summary>
    /// SetUpBoots overwrites indices 0, 1 and 2, so the serialized array needs at least three
    /// slots.
    /// </summary>
    [SerializeField]
    private BootEquip[] bootEquips;

    [Header("Control Settings")]
    [SerializeField]
    protected float DefaultMinDownPressTime = 0.32f;

    [Header("Seems Important ¯\\_(ツ)_/¯")]
    public bool bAltHax = true;

    /// <summary>
    /// Indexed by bootClinkCount, which is clamped to Length - 1.
    /// </summary>
    [Header("Boot Clinks")]
    [SerializeField]
    private AudioClip[] bootClinkSFX;

    [Header("Skydive Settings")]
    [SerializeField]
    private float aclforce = 150f;

    [SerializeField]
    private float lateralAclForce = 100f;

    /// <summary>
    /// CalcDownForce turns this into m_MinVel = (0, -minVel, 0), the velocity assigned when a dive
    /// begins.
    /// </summary>
    [SerializeField]
    private float minVel = 100f;

    /// <summary>
    /// Used only by CalcDrag, together with aclforce and the rigidbody mass.
    /// </summary>
    [SerializeField]
    private float terminalVel = 130f;

    /// <summary>
    /// Bound on the absolute x and z velocity enforced by DirtyClampXZ while skydiving.
    /// </summary>
    [SerializeField]
    private float MaxLateralVel = 120f;

    /// <summary>
    /// Multiplies the lateral steering force while jump is held or the end-of-world boost is on.
    /// </summary>
    [SerializeField]
    private float LateralScaler = 1.5f;

    /// <summary>
    /// brakeDrag = myDrag * dragMod, so with 1.5 the no-boost drag is half as large again as the
    /// boost drag.
    /// </summary>
    [SerializeField]
    private float dragMod = 1.5f;

    [SerializeField]
    private float speedLinesFadeSpeed = 10f;

    /// <summary>
    /// Seconds jump must be held during a skydive before speed lines appear.
    /// </summary>
    [SerializeField]
    private float speedLinesTime = 0.7f;

    /// <summary>
    /// Clink count at which CheckSkydiveBootsClink gives its reward. The reward is only reachable
    /// when bootClinkSFX has more than this many entries.
    /// </summary>
    [SerializeField]
    private int clinkNumToReward = 4;

    [Header("Cookie Stuff")]
    [SerializeField]
    protected float cookieScale = 3.4f;

    /// <summary>
    /// canBreakBlocks turns on once CurrentScale exceeds cookieScale times this value; with the
    /// defaults that is 3.4 * 0.75 = 2.55.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float sizePercentToBreakBlocks = 0.75f;

    /// <summary>
    /// Layer mask for UpdateDistanceToNextWorld's downward ray, which also hits trigger colliders.
    /// </summary>
    [SerializeField]
    private LayerMask loadNextWorldLayer;

    [SerializeField]
    private Transform chuteOverlayParent;

    [SerializeField]
    protected ParticleSystem doubleJumpEffect;

    [Header("Bull")]
    [SerializeField]
    protected Vector3 bullRideOffset = new Vector3(3f, 8.5f, 0f);

    /// <summary>
    /// Indexed by the bull animator's current frame in RideBullUpdate, so it needs an entry for
    /// every frame of the bull's run clip. The slow arrays play the same role for its other clips.
    /// </summary>
    [SerializeField]
    protected Vector3[] bullRideFastOffsets;

    [SerializeField]
    protected float[] bullRideFastRotations;

    [SerializeField]
    protected Vector3[] bullRideSlowOffsets;

    [SerializeField]
    protected float[] bullRideSlowRotations;

    [HideInInspector]
    public jBaseMovement.eMovementMode movementMode;

    [HideInInspector]
    public GroundState groundState;

    [HideInInspector]
    public jBaseMovement.eDiveState diveState;

    [HideInInspector]
    public jBaseMovement.eRunState runState;

    /// <summary>
    /// Either +1 or -1. OnTheWall flips the sign, and it sets the side of the ground probe and the
    /// sign of the run velocity.
    /// </summary>
    protected float movementDir = 1f;

    protected float PreBossTimer = 5.5f;

    [HideInInspector]
    public Transform rotationBoneTrans;

    [HideInInspector]
    public Vector3 landPos;

    [HideInInspector]
    public Vector3 worldSelDirection;

    protected GameObject headTarget;

    protected SortingGroup sortingGroup;

    protected Vector3 landPosition;

    protected Vector3 jumpVector;

    protected string groundString;

    protected string hitString;

    protected float waterLevel;

    protected bool onRoof;

    /// <summary>
    /// Despite its name, this 0.2 also serves as the stick threshold for m_bFloatButton and as the
    /// lateral factor in HoverUnit.
    /// </summary>
    private const float SKYDIVE_TIME_TO_TRIGGER_TRANSITION = 0.2f;

    protected bool imBouncing;

    protected Vector2 bounceVector;

    protected Vector3 FirstJumpVector;

    protected bool missiletohead;

    protected bool startheadmusic;

    [HideInInspector]
    public float dragonDefaultZ;

    [HideInInspector]
    public float invulnTime;

    /// <summary>
    /// Counts down in Update and is clamped so it never goes below zero.
    /// </summary>
    protected float jumpGraceTimer;

    protected bool m_bJoyStick = true;

    protected float jumpForceOverTimeUpPower = 100f;

    protected float leftUseDelay;

    protected Vector3 firstJumpVelocity;

    protected bool wasOnPlatform;

    protected bool m_bJumpReleased;

    protected int jumpNumber;

    protected Vector3 jumpForceOverTimeVector;

    /// <summary>
    /// Starts at 0.2 so that the very first press already counts as past the transition threshold
    /// in SkydiveAnimation.
    /// </summary>
    private float timeSinceLastSkydiveButton = 0.2f;

    /// <summary>
    /// Makes OnCollisionEnter start HitDragon only once. Only the PAUSE-to-DIVE transition clears
    /// it again.
    /// </summary>
    protected bool UglyHackFlagWhenHittingDragonForFirstTime;

    protected float LeftArrowDownForce;

    protected float StartJumpTime = 10f;

    protected float LandedOnPlatform;

    protected float OldSpeed;

    protected float AngleSpeedBoost;

    protected float DistanceToCheck = 0.8f;

    /// <summary>
    /// Shared output of almost every raycast here. Each probe overwrites it, so whichever probe ran
    /// last decides what SetupBones, RunOnSurface and StopOnSurface read.
    /// </summary>
    protected RaycastHit HitPosition = default(RaycastHit);

    protected RaycastHit HitPositionBack = default(RaycastHit);

    /// <summary>
    /// ChangeScale moves CurrentScale toward TargetScale at ScaleSpeed units per second.
    /// </summary>
    protected float TargetScale = 1f;

    protected float CurrentScale = 1f;

    private float ScaleSpeed = 1f;

    protected float speedBootBoost;

    protected float TimeDead;

    protected float speedChange;

    /// <summary>
    /// Overwritten in Start by CalcDownForce from minVel.
    /// </summary>
    protected Vector3 m_MinVel = -Vector3.up;

    private Player rewiredPlayer;

    private GameObject targetObject;

    private GameObject dragonHead;

    private float drownTime;

    private bool wasPressingSkydiveButton;

    [HideInInspector]
    public bool m_bJump;

    [HideInInspector]
    public bool m_bAnchor;

    protected bool m_bFloatButton;

    protected bool m_bDisableInput;

    [HideInInspector]
    public bool m_bSpecialA;

    [HideInInspector]
    public bool m_bSpecialB;

    [HideInInspector]
    public bool m_bOnGround;

    [HideInInspector]
    public bool m_bOnPlatform;

    protected bool m_bOnWall;

    protected bool m_bSpecialAReleased;

    protected bool m_bSpecialBReleased;

    [HideInInspector]
    public bool canBreakBlocks;

    /// <summary>
    /// Both values are computed once in CalcDrag during Start, so a later change to
    /// Time.fixedDeltaTime does not update them.
    /// </summary>
    private float brakeDrag;

    private float myDrag;

    private float moveForce;

    protected bool doingFirstLanding;

    private bool shotFromRon;

    protected float DesiredAngle;

    protected float DrawAngle;

    protected float MinDownPressTime;

    protected float InAirAngle;

    protected bool FastSpeedAnimation;

    /// <summary>
    /// Cached in Awake, where its rate is read into downSmashChargeParticlesMaxRate and then
    /// zeroed.
    /// </summary>
    protected ParticleSystem.EmissionModule downSmashChargeParticleEm;

    protected float downSmashChargeParticlesMaxRate;

    /// <summary>
    /// Horizontal speed at which EndDownSmash pushes the land particles the full 10 units forward.
    /// HitDragon also assigns it to currentSpeed.
    /// </summary>
    private const float MAX_DOWNSMASH_XSPEED = 30f;

    private const float DEFAULT_SMASH_XPOS = 10f;

    [HideInInspector]
    public bool doingDownSmash;

    [HideInInspector]
    public bool doingDownSmashCam;

    [HideInInspector]
    public bool doingDownSmashHitPause;

    [HideInInspector]
    public bool downSmashBlocked;

    [HideInInspector]
    public BoxCollider LoadNextCollider;

    private MeshRenderer spriteRend;

    protected jSineWave sineWave;

    protected Transform secondaryHT;

    private float VibrationTime;

    private float MyAmp;

    [HideInInspector]
    public float GroundAngleDeg;

    /// <summary>
    /// TransformJump uses this transform's orientation to rotate jump vectors. Every assignment in
    /// this class points it at rotationBoneTrans.
    /// </summary>
    protected Transform GroundObjTrans;

    protected eHitType e_HitType;

    [SerializeField]
    public Collider DiveBox;

    [SerializeField]
    protected Collider SkydiveBox;

    [SerializeField]
    protected Collider InvinicibilityCollider;

    [SerializeField]
    protected Collider DragonLoopCollider;

    [HideInInspector]
    public bool inBlockCave;

    [HideInInspector]
    public bool inPocketSection;

    [HideInInspector]
    public bool inPoof;

    [HideInInspector]
    public bool cutsceneAutoRun;

    /// <summary>
    /// Set every physics step inside a cave-entrance trigger and cleared on exit. While true,
    /// CaveExitTriggered does nothing.
    /// </summary>
    private bool touchingCaveEntrance;

    /// <summary>
    /// EnterCave sets this so that a delayed ExitCaveSorting queued earlier does nothing if the
    /// player went back into a cave.
    /// </summary>
    private bool cancelExitSorting;

    private float airTime;

    public const string JUMP = "Jump";

    public const string ANCHOR = "Anchor";

    public const string BUTTON_ANCHOR = "Button Anchor";

    public const string MOVE_VERTICAL = "Move Vertical";

    public const string MOVE_HORIZONTAL = "Move Horizontal";

    public const string SPECIAL_A = "Special A";

    public const string SPECIAL_B = "Special B";

    /// <summary>
    /// Static, so the values are shared across instances. CacheInput writes all three every frame
    /// that input is read.
    /// </summary>
    public static float m_HorzAxis;

    public static float m_VertAxis;

    public static float StickAngle;

    /// <summary>
    /// While set, m_bJump stays false; CacheInput clears it when the jump button comes up.
    /// </summary>
    [HideInInspector]
    public bool jumpBlockedFromPause;

    public jSphereBoneCollider BoneCollider;

    [SerializeField]
    protected GameObject RotBoneObj;

    [SerializeField]
    protected jSkydiver SkydivingBuddie;

    protected Vector3 startAccel;

    [HideInInspector]
    public bool BlockParachute;

    protected tk2dAnimatedSprite ChuteOverlay;

    private Renderer chuteRenderer;

    /// <summary>
    /// Resources paths for the chute prefab; LoadChuteCollection picks the rainbow one when HOVER
    /// is upgraded.
    /// </summary>
    private const string CHUTE_PATH = "CharOverlays/ChuteOverlay";
    private const string CHUTE_RAINBOW_PATH = "CharOverlays/ChuteRainbowOverlay";

    /// <summary>
    /// Countdown consumed by PlaySkydiveDelayed, which starts the skydive music when it reaches
    /// zero.
    /// </summary>
    private float PlaySkydive;

    private float rotateit;

    [SerializeField]
    protected LayerMask RayCastMask;

    [SerializeField]
    protected PlayerTrail Trail;

    [HideInInspector]
    public BlockCollisionsType blockType;

    private bool bGravityFlip;

    /// <summary>
    /// Cooldown of 0.8 s between dragon-head bounces. The Update probe and the left probe in
    /// IHitSomething share it, so one head contact cannot bounce twice in quick succession.
    /// </summary>
    private float DisableBounceTimer;

    /// <summary>
    /// haxTimer and bHaxTrip re-enable SkydiveBox 5 s after Update first finds it disabled while
    /// DIVING.
    /// </summary>
    private float haxTimer;

    private bool bHaxTrip;

    [Header("Assign Child Refs")]
    [SerializeField]
    protected GameObject CharHitBox;

    /// <summary>
    /// Keeps at most one DoSortForHeadSequence coroutine pending.
    /// </summary>
    private bool doingHeadSequenceDelayedSort;

    /// <summary>
    /// Velocities saved by PauseRigidbody or ChangeCheckpoint and applied by UnpauseRigidbody.
    /// </summary>
    private Vector3 storeVel;

    private Vector3 storeAngVel;

    public static event Action OnHeadSequenceStarted;

    public static event Action OnHeadSequenceEnded;

    /// <summary>
    /// Order matters here. The SortingGroup has to be fetched before its order is set, and the
    /// emission rate is read before it is zeroed, so downSmashChargeParticlesMaxRate keeps the rate
    /// configured in the Inspector.
    /// </summary>
    public virtual void Awake()
    {
        _transform = base.transform;
        _rigidbody = GetComponent<Rigidbody>();
        spriteRend = GetComponent<MeshRenderer>();
        charAnimation = GetComponent<tk2dAnimatedSprite>();
        sortingGroup = GetComponent<SortingGroup>();
        sortingGroup.sortingOrder = behindShipSortingOrder;
        downSmashCollider.enabled = false;
        groundState = GroundState.NOGROUND;
        runState = jBaseMovement.eRunState.INAIR;
        // Stays at -5 until NewFirstGroundHit copies the bone collider's desired z on the first
        // dragon landing.
        dragonDefaultZ = -5f;
        downSmashChargeParticleEm = downSmashChargeParticles.emission;
        downSmashChargeParticlesMaxRate = downSmashChargeParticleEm.rateOverTime.constant;
        downSmashChargeParticleEm.rateOverTime = 0f;
        downSmashBurstParticles.Stop();
        downSmashLandParticles.Stop();
    }

    /// <summary>
    /// CalcDrag reads the rigidbody mass and Time.fixedDeltaTime, so it runs here after Awake has
    /// fetched the rigidbody. CalcDownForce must run before anything assigns m_MinVel to a
    /// velocity.
    /// </summary>
    protected virtual void Start()
    {
        CalcDownForce();
        CalcDrag();
        startAccel = Input.acceleration;
        // Unparents the rotation bone so that its rotation no longer follows the character's
        // transform. Outside the level editor it is also moved into the scene at build index 1.
        RotBoneObj.transform.parent = null;

        if(LoadingManager.CurrentGameState != GameState.LevelEditor) {
            SceneManager.MoveGameObjectToScene(RotBoneObj, SceneManager.GetSceneByBuildIndex(1));
        }

        rotationBoneTrans = RotBoneObj.transform;
        GroundObjTrans = rotationBoneTrans;
        sineWave = FindObjectOfType<jSineWave>();

        if (SkydivingBuddie)
        {
            SkydivingBuddie.SetBuddy(base.gameObject);
        }

        rewiredPlayer = ReInput.players.GetPlayer(0);

        if (LoadingManager.CurrentGameState != GameState.LevelEditor) {
            // Found by the SkyCam tag outside the level editor; inside the level editor it is left
            // unassigned.
            LoadNextCollider = GameObject.FindGameObjectWithTag("SkyCam").GetComponent<BoxCollider>();
        }

        LoadChuteCollection();
        SetUpBoots();
    }

    private void LoadChuteCollection()
    {
        // Picks the rainbow or plain chute prefab by the HOVER upgrade. SetParent with false keeps
        // the prefab's local transform under chuteOverlayParent.
        GameObject chuteOverlayGO = Instantiate(Resources.Load<GameObject>(LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpUpgraded(PowerUpType.HOVER) ? CHUTE_RAINBOW_PATH : CHUTE_PATH));
        chuteOverlayGO.transform.SetParent(chuteOverlayParent, false);
        ChuteOverlay = chuteOverlayGO.GetComponent<tk2dAnimatedSprite>();
        chuteRenderer = ChuteOverlay.GetComponent<Renderer>();
    }

    /// <summary>
    /// For each boot kind, builds the path from the character folder and the normal or Ultra
    /// prefab, instantiates it under bootParent at local zero, and records the puff effect name.
    /// For example, Character.Stan with upgraded spike boots loads "CharOverlays/BootsStan/Spike
    /// Boots Ultra" with puffs "Ultra Boots Puffs".
    /// </summary>
    private void SetUpBoots()
    {
        const string BOOTS_PATH_SYD = "CharOverlays/BootsSyd/";
        const string BOOTS_PATH_STAN = "CharOverlays/BootsStan/";

        const string BOOTS_PATH_DOUBLE = "Double Boots";
        const string BOOTS_PATH_DOUBLE_ULTRA = "Double Boots Ultra";

        const string BOOTS_PATH_SPIKE = "Spike Boots";
        const string BOOTS_PATH_SPIKE_ULTRA = "Spike Boots Ultra";

        const string BOOTS_PATH_BOUNCEY = "Bouncey Boots";
        const string BOOTS_PATH_BOUNCEY_ULTRA = "Bouncey Boots Ultra";

        const int BOOTS_INDEX_DOUBLE = 0;
        const int BOOTS_INDEX_SPIKE = 1;
        const int BOOTS_INDEX_BOUNCEY = 2;

        const string BOOT_PUFFS_DOUBLE = "DoubleJump Puffs";
        const string BOOT_PUFFS_SPIKE = "Spike Boot Puffs";
        const string BOOT_PUFFS_BOUNCEY = "Bouncy Puffs";

        const string BOOT_PUFFS_ULTRA = "Ultra Boots Puffs";

        string bootsPath = jCharInterface.instance.WhoAmI == Character.Syd ? BOOTS_PATH_SYD : BOOTS_PATH_STAN;

        bool doubleUpgraded = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpUpgraded(PowerUpType.DOUBLE_JUMP);
        string bootsPathDouble = bootsPath + (doubleUpgraded ? BOOTS_PATH_DOUBLE_ULTRA : BOOTS_PATH_DOUBLE);
        GameObject bootsDouble = Instantiate(Resources.Load<GameObject>(bootsPathDouble), bootParent);
        bootsDouble.transform.localPosition = Vector3.zero;

        BootEquip bootEquipDouble = new BootEquip();
        bootEquipDouble.powerupTpe = PowerUpType.DOUBLE_JUMP;
        bootEquipDouble.animator = bootsDouble.GetComponent<tk2dSpriteAnimator>();
        bootEquipDouble.equipPuffsName = doubleUpgraded ? BOOT_PUFFS_ULTRA : BOOT_PUFFS_DOUBLE;
        bootEquips[BOOTS_INDEX_DOUBLE] = bootEquipDouble;

        bool spikeUpgraded = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpUpgraded(PowerUpType.SPIKE_BOOTS);
        string bootsPathSpike = bootsPath + (spikeUpgraded ? BOOTS_PATH_SPIKE_ULTRA : BOOTS_PATH_SPIKE);
        GameObject bootsSpike = Instantiate(Resources.Load<GameObject>(bootsPathSpike), bootParent);
        bootsSpike.transform.localPosition = Vector3.zero;

        BootEquip bootEquipSpike = new BootEquip();
        bootEquipSpike.powerupTpe = PowerUpType.SPIKE_BOOTS;
        bootEquipSpike.animator = bootsSpike.GetComponent<tk2dSpriteAnimator>();
        bootEquipSpike.equipPuffsName = spikeUpgraded ? BOOT_PUFFS_ULTRA : BOOT_PUFFS_SPIKE;
        bootEquips[BOOTS_INDEX_SPIKE] = bootEquipSpike;

        bool bounceyUpgraded = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpUpgraded(PowerUpType.BOUNCY_BOOTS);
        string bootsPathBouncey = bootsPath + (bounceyUpgraded ? BOOTS_PATH_BOUNCEY_ULTRA : BOOTS_PATH_BOUNCEY);
        GameObject bootsBouncey = Instantiate(Resources.Load<GameObject>(bootsPathBouncey), bootParent);
        bootsBouncey.transform.localPosition = Vector3.zero;

        BootEquip bootEquipBouncey = new BootEquip();
        bootEquipBouncey.powerupTpe = PowerUpType.BOUNCY_BOOTS;
        bootEquipBouncey.animator = bootsBouncey.GetComponent<tk2dSpriteAnimator>();
        bootEquipBouncey.equipPuffsName = bounceyUpgraded ? BOOT_PUFFS_ULTRA : BOOT_PUFFS_BOUNCEY;
        bootEquips[BOOTS_INDEX_BOUNCEY] = bootEquipBouncey;

        // Init runs only after all three entries have their animators, since it reads components
        // from them.
        foreach (BootEquip bootEquip in bootEquips) {
            bootEquip.Init();
        }
    }

    /// <summary>
    /// With the COOKIE power-up active, cave entry is skipped entirely. The 2F tag selects the
    /// second-floor sorting order.
    /// </summary>
    protected virtual void OnTriggerEnter (Collider _other) {
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE)) return;

        if (_other.CompareTag("PlatCaveEnter") && !inPocketSection) {
            EnterCave();
        } else if (_other.CompareTag("PlatCaveEnter2F") && !inPocketSection) {
            EnterCave(true);
        }
    }

    /// <summary>
    /// Re-enters the cave while still inside an entrance trigger if entry was skipped earlier, for
    /// example because COOKIE was active on entry and ended inside the trigger, or because a pocket
    /// section ended there.
    /// </summary>
    protected virtual void OnTriggerStay (Collider _other) {
        if (_other.CompareTag("PlatCaveEnter") || _other.CompareTag("PlatCaveEnter2F")) {
            touchingCaveEntrance = true;

            if (!inBlockCave && !inPocketSection && !LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE)) {
                EnterCave(_other.CompareTag("PlatCaveEnter2F"));
            }
        }
    }

    protected void OnTriggerExit (Collider _other) {
        if (_other.CompareTag("PlatCaveEnter") || _other.CompareTag("PlatCaveEnter2F")) {
            touchingCaveEntrance = false;
        }
    }

    /// <summary>
    /// Ignored while touching an entrance, when not in a cave, or while in a pocket section. With a
    /// delay, the sorting restore is queued through Invoke, and an EnterCave before it fires sets
    /// cancelExitSorting, so the queued call does nothing.
    /// </summary>
    public void CaveExitTriggered(float exitSortingDelay = 0f) {
        if (touchingCaveEntrance || !inBlockCave || inPocketSection) return;

        inBlockCave = false;

        if (exitSortingDelay > 0f) {
            cancelExitSorting = false;
            Invoke("ExitCaveSorting", exitSortingDelay);
        } else {
            ExitCaveSorting();
        }
    }

    /// <summary>
    /// No cave entry while riding a bull, so the rider keeps the sorting it has on the bull.
    /// </summary>
    public void EnterCave(bool secondFloor = false) {
        if (bullRef != null) return;

        inBlockCave = true;
        cancelExitSorting = true;

        sortingGroup.sortingLayerName = inCaveSortingLayer;
        sortingGroup.sortingOrder = secondFloor ? inCaveSortingOrder2F : inCaveSortingOrder;
    }

    /// <summary>
    /// Invoke can only call a method by name without arguments, so this overload gives the delayed
    /// exit a parameterless target.
    /// </summary>
    protected void ExitCaveSorting() { ExitCaveSorting(false); }

    /// <summary>
    /// fromLandingOnPlatformDirectly bypasses cancelExitSorting. A pocket section keeps its own
    /// layer in every case.
    /// </summary>
    protected void ExitCaveSorting(bool fromLandingOnPlatformDirectly = false) {
        if (!cancelExitSorting || fromLandingOnPlatformDirectly) {
            if (!inPocketSection) {
                sortingGroup.sortingLayerName = "Player";
                sortingGroup.sortingOrder = 0;
                cancelExitSorting = false;
            }
        }
    }

    /// <summary>
    /// Clears inBlockCave, so PocketSectionPlatform surfaces count as ground and InsidePlatform
    /// surfaces no longer do.
    /// </summary>
    public void EnterPocketSection() {
        inPocketSection = true;
        inBlockCave = false;
        sortingGroup.sortingLayerName = pocketSectionSortingLayer;
        sortingGroup.sortingOrder = 0;
    }

    /// <summary>
    /// Also clears the shared block-collision type before restoring the default player sorting.
    /// </summary>
    public void ExitPocketSection() {
        inPocketSection = false;
        inBlockCave = false;
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
        ReturnToDefaultSorting();
    }

    /// <summary>
    /// Sets inBlockCave too, so InsidePlatform surfaces count as ground while in the poof.
    /// </summary>
    public void EnterPoof() {
        inBlockCave = true;
        inPoof = true;
    }

    public void ExitPoof() {
        inBlockCave = false;
        inPoof = false;
    }

    /// <summary>
    /// Any collision while in DIVE, or while OFF inside the level editor, starts HitDragon. The
    /// flag stops later collisions from starting it again.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        switch (movementMode)
        {
            case eMovementMode.OFF:
                if (!UglyHackFlagWhenHittingDragonForFirstTime && LoadingManager.CurrentGameState == GameState.LevelEditor ) {
                    StartCoroutine(HitDragon());
                    UglyHackFlagWhenHittingDragonForFirstTime = true;
                }
                break;
            case eMovementMode.DIVE:
                if (!UglyHackFlagWhenHittingDragonForFirstTime) {
                    StartCoroutine(HitDragon());
                    UglyHackFlagWhenHittingDragonForFirstTime = true;
                }
                break;
        }
    }

    protected virtual void Update()
    {
        // Clamping keeps the timer at exactly zero rather than slightly negative once it expires.
        if (jumpGraceTimer > 0f) {
            jumpGraceTimer -= Time.deltaTime;
            if (jumpGraceTimer < 0f) {
                jumpGraceTimer = 0f;
            }
        }

        UpdatePowerupOverlays();
        UpdateBootsAnim();

        // Copies the bone collider's default angle to the shared interface every frame, before any
        // mode-specific code reads it.
        jCharInterface.instance.boneAngle = BoneCollider.DefaultBoneAngle;
        if (invulnTime > 0f)
        {
            invulnTime -= Time.deltaTime;
        }

        // Scale is updated before input is cached, so canBreakBlocks already reflects this frame's
        // size.
        ChangeScale();
        CacheInput();

        if (DisableBounceTimer > 0f)
        {
            DisableBounceTimer -= Time.deltaTime;
        }
        // Probe origin is 1 unit up and 1.1 units ahead along movementDir; the ray runs 600 units
        // along local down.
        Vector3 position = _transform.position + _transform.up * 1f + _transform.right * 1.1f * movementDir;
        if (Physics.Raycast(position, -_transform.up, out HitPosition, 600f, (int)RayCastMask))
        {
            groundString = HitPosition.collider.tag;
            // A dragon head under the character flips vertical velocity at most once per 0.8 s.
            // The return skips the mode switch and the airTime update for this frame, even while
            // the cooldown is running.
            if (HitPosition.collider.CompareTag("DragonHead"))
            {
                if (DisableBounceTimer <= 0f)
                {
                    DisableBounceTimer = 0.8f;
                    groundState = GroundState.GROUNDITEM;
                    Vector3 velocity = _rigidbody.velocity;
                    velocity.y *= -1f;
                    _rigidbody.velocity = velocity;
                }
                return;
            }
            else if ((HitPosition.collider.CompareTag("Airplane") && !inPocketSection) || (HitPosition.collider.CompareTag("InsidePlatform") && inBlockCave || HitPosition.collider.CompareTag("PocketSectionPlatform") && inPocketSection))
            {
                groundState = GroundState.AIRPLANE;
                groundString = "AIRPLANE";
            }
            else if (HitPosition.collider.CompareTag("GroundItem"))
            {
                groundState = GroundState.GROUNDITEM;
                Vector3 point = HitPosition.point;
                jCharInterface.instance.groundY = point.y;
                // When GroundAngleDeg is between 90 and 270 the surface is upside down and the
                // camera state is left alone; otherwise a LOOP camera switches back to RUNNING.
                if (GroundAngleDeg > 90f && GroundAngleDeg < 270f)
                {
                    if (CameraManager.instance.cameraState == CameraState.RUNNING)
                    {
                    }
                }
                else if (CameraManager.instance.cameraState == CameraState.LOOP)
                {
                    CameraManager.instance.ChangeCamState(CameraState.RUNNING);
                }
            }
            else if (HitPosition.collider.CompareTag("LoopItem"))
            {
                groundState = GroundState.LOOPITEM;
                LoopColliderObject component = HitPosition.collider.GetComponent<LoopColliderObject>();
                if (component != null)
                {
                    deactivateCollider = component.LoopColliders;
                    if (m_bOnGround && CameraManager.instance.cameraState != CameraState.LOOP)
                    {
                        CameraManager.instance.ChangeCamState(CameraState.LOOP);
                    }
                }
            }
            else
            {
                groundState = GroundState.NOGROUND;
                groundString = "NOGROUND";
            }
        }
        else
        {
            groundState = GroundState.NOGROUND;
            groundString = "NOGROUND";
        }

        switch (movementMode)
        {
            case jBaseMovement.eMovementMode.OFF:
            case jBaseMovement.eMovementMode.PAUSE:
                return;
            case jBaseMovement.eMovementMode.DIVE:
                {
                    // The altimeter is updated only when a spawn manager exists.
                    if (diveState == eDiveState.DIVING)
                    {
                        if (jSpawnMangager.m_instance != null)
                        {
                            jUIControl.m_Instance.HUD.SetAltimeter(_transform.position.y);
                        }

                        // The first frame that finds SkydiveBox disabled starts a 5 s timer, and
                        // when the timer expires the box is turned back on.
                        if (!SkydiveBox.enabled && !bHaxTrip)
                        {
                            haxTimer = Time.time + 5f;
                            bHaxTrip = true;
                        }

                        if (bHaxTrip && Time.time > haxTimer)
                        {
                            SkydiveBox.enabled = true;
                            bHaxTrip = false;
                        }
                    }

                    break;
                }
            case jBaseMovement.eMovementMode.PREBOSS2:
                {
                    jCharInterface.instance.UpdateValues();
                    break;
                }
            case jBaseMovement.eMovementMode.RUN:
                {
                    jCharInterface.instance.UpdateValues();
                    // Jump counts as released only while grounded with neither jump nor Special A
                    // held, so holding jump through a landing does not trigger a new jump.
                    if (!m_bJump && !m_bSpecialA && m_bOnGround)
                    {
                        m_bJumpReleased = true;
                    }

                    break;
                }
        }

        // Air time accumulates only while airborne and unpaused, and the longest stretch is
        // recorded on jCharInterface; landing resets the counter.
        if (!m_bOnGround)
        {

            if (!jUIControl.m_Instance.bPause) {
                airTime += Time.deltaTime;
                if (airTime > jCharInterface.instance.maxAirTime) {
                    jCharInterface.instance.maxAirTime = airTime;
                }
            }
             
        }
        else
        {
            airTime = 0f;
        }

    }

    /// <summary>
    /// A negative playFromFrame means the clip plays from its start. The boot overlay is given the
    /// same clip and frame so it stays in step.
    /// </summary>
    public virtual void PlayAnim(string animName, int playFromFrame = -1)
    {
        if (playFromFrame >= 0) {
            charAnimation.PlayFromFrame(animName, playFromFrame);
            PlayBootsAnim(animName, playFromFrame);
        } else {
            charAnimation.Play(animName);
            PlayBootsAnim(animName);
        }
    }

    public abstract void FakeJumpAnims();

    public void SetSpeed(float speed)
    {
        currentSpeed = speed;
    }

    public void SetSpeedToMin()
    {
        currentSpeed = MinCharSpeed;
    }

    public abstract void SpeedToMax();

    public abstract void SlowToMin();

    public virtual bool AttackEnemy(jEnemy enemy)
    {
        return false;
    }

    public void SetHeadTarget(GameObject ht, Transform secondaryHT = null)
    {
        headTarget = ht;
        this.secondaryHT = secondaryHT;
    }

    /// <summary>
    /// Snaps the position onto the remembered targetObject. settargetobj replaces the remembered
    /// target, otherwise the previous one is reused, and nothing moves while no target has been
    /// set.
    /// </summary>
    public void MoveToTarget(GameObject TargObj, float speed, bool settargetobj = false)
    {
        if (settargetobj)
        {
            targetObject = TargObj;
        }

        if ((bool)targetObject)
        {
            _transform.position = targetObject.transform.position;
        }
    }

    public void ChangeDiveState(eDiveState _eNewState)
    {
        switch (_eNewState)
        {
            case eDiveState.DIVING:
                _rigidbody.useGravity = false;
                break;
            case eDiveState.TRANSITION:
                _rigidbody.useGravity = true;
                break;
        }
        diveState = _eNewState;
    }

    [HideInInspector]
    public LoopSortMode loopSortMode;

    /// <summary>
    /// A positive delay defers the layer change through Invoke; a zero or negative delay applies it
    /// now.
    /// </summary>
    public void EnterLoopBack(float delay = 0f) {
        if (delay > 0f) {
            Invoke("DoEnterLoopBack", delay);
        } else {
            DoEnterLoopBack();
        }
    }

    private void DoEnterLoopBack() {
        sortingGroup.sortingLayerName = loopBackSortingLayer;
        sortingGroup.sortingOrder = backLoopSortingOrder;
    }

    /// <summary>
    /// Changes only the sorting layer and keeps the current order.
    /// </summary>
    public void EnterLoopFront() {
        sortingGroup.sortingLayerName = loopFrontSortingLayer;
    }

    /// <summary>
    /// A positive delay defers the reset through Invoke, the same way EnterLoopBack works.
    /// </summary>
    public void ReturnToDefaultSorting(float delay = 0f) {
        if(delay > 0f) {
            Invoke("DoReturnToDefaultSorting", delay);
        } else {
            DoReturnToDefaultSorting();
        }
    }

    private void DoReturnToDefaultSorting() {
        sortingGroup.sortingLayerName = "Player";
        sortingGroup.sortingOrder = 0;
        loopSortMode = LoopSortMode.None;
    }

    protected float downSmashTimer;

    /// <summary>
    /// The base version only adds anchor hold time while airborne.
    /// </summary>
    public virtual void RunMode()
    {
        if (runState == eRunState.INAIR && m_bAnchor)
        {
            jCharInterface.instance.totalAnchorTime += Time.deltaTime;
        }
    }

    public bool WasOnPlatform()
    {
        return wasOnPlatform;
    }

    /// <summary>
    /// Does nothing while input is disabled. firstJumpVelocity ends up holding the raw (xvel, yvel)
    /// before rotation; the rigidbody receives the copy that TransformJump rotates by the bone's
    /// tilt. The character's own rotation is then reset to level.
    /// </summary>
    public virtual void FallOffJump(float xvel, float yvel, bool skipAnim = false)
    {
        if (m_bDisableInput)
        {
            return;
        }

        if (deactivateCollider != null)
        {
            deactivateCollider.TriggerIt(true);
        }
        wasOnPlatform = false;
        DesiredAngle = 0f;
        InAirAngle = 0f;
        jumpNumber++;
        StartJumpTime = 0f;
        GroundAngleDeg = 0f;
        runState = eRunState.INAIR;
        BoneCollider.DefaultBoneAngle = 0f;
        firstJumpVelocity = _rigidbody.velocity;
        Vector3 vector = new Vector3(xvel, yvel, 0f);
        firstJumpVelocity = vector;
        vector = TransformJump(vector);
        _rigidbody.velocity = vector;
        base.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Rotates a jump vector by a damped version of the bone tilt. After ResetBones the platform
    /// branch reads 0, so no tilt applies. Between 270 and 360 the bone moves halfway back toward
    /// level, for example 330 becomes 345. Between 5 and 90 it becomes 1.5 * angle - 45, for
    /// example 60 becomes 45. Any other angle keeps DefaultBoneAngle.
    /// </summary>
    protected virtual Vector3 TransformJump(Vector3 InJumpVec)
    {
        Vector3 direction;
        float num = BoneCollider.DefaultBoneAngle;
        if (wasOnPlatform)
        {
            ResetBones();
            num = rotationBoneTrans.transform.eulerAngles.z;
        }
        else
        {
            num = rotationBoneTrans.transform.eulerAngles.z;
        }
        rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, BoneCollider.DefaultBoneAngle));
        if (num < 360f && num > 270f)
        {
            float num2 = 360f - num;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, num + num2 * 0.5f));
            GroundObjTrans = rotationBoneTrans;
        }
        if (num > 5f && num < 90f)
        {
            float num3 = 90f - num;
            rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, num - num3 * 0.5f));
            GroundObjTrans = rotationBoneTrans;
        }
        // GroundObjTrans is rotationBoneTrans, so the direction uses the rotation just assigned
        // above.
        direction = GroundObjTrans.TransformDirection(InJumpVec);
        return direction;
    }

    /// <summary>
    /// StartJumpTime set to 10 acts as a far-past start time, and the jump must be released again
    /// before it can retrigger.
    /// </summary>
    protected virtual void ResetJumpVars()
    {
        StartJumpTime = 10f;
        m_bJumpReleased = false;
        runState = eRunState.INAIR;
    }

    /// <summary>
    /// Leaves the loop camera, switches off the loop colliders and plays the jump sound. Unlike
    /// FallOffJump, it sets no velocity.
    /// </summary>
    protected virtual void LoopJump()
    {
        if (m_bDisableInput)
        {
            return;
        }
        if (CameraManager.instance.cameraState == CameraState.LOOP)
        {
            CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        }
        if (deactivateCollider != null)
        {
            deactivateCollider.TriggerIt(true);
        }
        wasOnPlatform = false;
        DesiredAngle = 0f;
        InAirAngle = 0f;
        jumpNumber++;
        StartJumpTime = 0f;
        jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.JumpSFX);
    }

    /// <summary>
    /// Disables input until EndDownSmash or CancelDownSmash runs. During the drill top, the burst
    /// is a GameObject toggled on instead of a particle system.
    /// </summary>
    public void StartDownSmash()
    {
        doingDownSmash = true;
        DeactivateInput(true);

        LanteRia.Singleton<VibrationManager>.instance.Vibrate(0.25f, 0.25f);

        if (doingDrillTop) {
            downSmashBurstParticlesDrill.SetActive(true);
        }
        else {
            downSmashBurstParticles.Play();
        }      

        CameraManager.instance.StartShake(downSmashShakeParamsStart.shakeTime, downSmashShakeParamsStart.shakeStrength);

        jMusic.m_instance.StartDownSmashSFX();
    }

    /// <summary>
    /// Input stays disabled after a drill smash. The land particles move forward with horizontal
    /// speed: 15 gives 15 / 30 = 0.5 and an offset of 5 units, negative speed is treated as 0, and
    /// anything above 30 stays at 10 because Lerp clamps.
    /// </summary>
    protected void EndDownSmash(bool fromDrill = false)
    {
        jMusic.m_instance.StopDownSmashSFX();
        downSmashTimer = 0f;

        if (!doingDrillTop && !fromDrill) {
            DeactivateInput(false);
        }
            
        CameraManager.instance.StartShake(downSmashShakeParamsSmash.shakeTime, downSmashShakeParamsSmash.shakeStrength);
        LanteRia.Singleton<VibrationManager>.instance.Vibrate(0.5f, 0.5f);

        jMusic.m_instance.PlayDownSmashHitSFX();

        downSmashChargeParticleEm.rateOverTime = 0f;
        downSmashChargeParticles.Stop(true);

        if (doingDrillTop || fromDrill) {
            downSmashBurstParticlesDrill.SetActive(false);
        }
        else {
            downSmashBurstParticles.Stop();
        }  

        if (doingDrillTop || fromDrill) {
            downSmashLandParticlesDrill.SetActive(true);
        }
        else {
            Vector3 localPosition = downSmashLandParticles.transform.localPosition;

            float t = Mathf.Max(_rigidbody.velocity.x, 0f);
            localPosition.x = Mathf.Lerp(0f, 10f, t / MAX_DOWNSMASH_XSPEED);
            downSmashLandParticles.transform.localPosition = localPosition;

            downSmashLandParticles.Play();
        }

        // For a normal smash doingDownSmash is cleared when the collider pulse ends; for a drill
        // smash it is cleared right away.
        if (!doingDrillTop) {
            StartCoroutine(DoDownSmashCollider());
        } else {
            doingDownSmash = false;
        }

        StartCoroutine(HitPause(downSmashHitPauseSmash));
        SetSpeedToMin();
        doingDownSmashCam = false;
    }

    /// <summary>
    /// Does nothing during the drill top. The charge and burst particles are stopped only if the
    /// burst is still playing.
    /// </summary>
    public void CancelDownSmash()
    {
        if (doingDrillTop) {
            return;
        }
            
        DeactivateInput(false);
        doingDownSmash = false;
        downSmashTimer = 0f;
        downSmashChargeParticleEm.rateOverTime = 0f;
        jMusic.m_instance.StopDownSmashSFX();
        if (downSmashBurstParticles.isPlaying)
        {
            downSmashChargeParticles.Stop(true);
            downSmashBurstParticles.Stop();
        }
        doingDownSmashCam = false;
    }

    /// <summary>
    /// Counts scaled time, so a hit pause running at the same moment stretches the collider window
    /// in real seconds.
    /// </summary>
    private IEnumerator DoDownSmashCollider()
    {
        downSmashCollider.enabled = true;
        float t = 0f;
        while (t < downSmashColliderTime)
        {
            yield return null;
            t += Time.deltaTime;
        }
        downSmashCollider.enabled = false;
        doingDownSmash = false;
    }

    /// <summary>
    /// Counts unscaled time, so the ramps last real seconds. fixedDeltaTime follows 0.02 *
    /// timeScale, so physics keeps the same number of steps per real second; a timeScale of 0.1
    /// gives a step of 0.002. A slowTime of zero jumps straight to the held scale.
    /// </summary>
    private IEnumerator HitPause(HitPauseVals vals)
    {
        doingDownSmashHitPause = true;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseQueue;
        if (vals.slowTime > 0f)
        {
            float slowTimer = 0f;
            while (slowTimer < vals.slowTime)
            {
                yield return null;
                slowTimer += Time.unscaledDeltaTime;
                Time.timeScale = Mathf.Lerp(1f, vals.timeScale, slowTimer / vals.slowTime);
                Time.fixedDeltaTime = 0.02f * Time.timeScale;
            }
        }
        Time.timeScale = vals.timeScale;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        float t = 0f;
        while (t < vals.pauseTime)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }
        if (vals.speedTime > 0f)
        {
            float speedTimer = 0f;
            while (speedTimer < vals.speedTime)
            {
                yield return null;
                speedTimer += Time.unscaledDeltaTime;
                Time.timeScale = Mathf.Lerp(vals.timeScale, 1f, speedTimer / vals.speedTime);
                Time.fixedDeltaTime = 0.02f * Time.timeScale;
            }
        }
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        // Two more frames at normal speed pass before the flag clears and pausing is allowed
        // again. Pausing is not re-enabled during the ending run.
        yield return null;
        yield return null;
        doingDownSmashHitPause = false;
        if (!Ending.doingEndingRun)
        {
            jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;
        }
    }

    public void StartFirstLanding()
    {
        StartCoroutine(FirstLanding());
    }

    /// <summary>
    /// Ship jump-off sequence: wait 4/18 s (about 0.22 s), enter DIVE directly without
    /// ChangeMovmentState's side effects, push with a (50, 200) impulse, wait a short time, restore
    /// the sorting order, then hand over to the first-landing camera 0.33 s later.
    /// </summary>
    private IEnumerator FirstLanding()
    {
        doingFirstLanding = true;
        sortingGroup.sortingLayerName = "Player";
        sortingGroup.sortingOrder = behindShipSortingOrder;
        jUIControl.m_Instance.StartLevelUI();
        jUIControl.m_Instance.HUD.playerAnimator.SetTrigger("JumpOn");
        float t = 0f;
        while (t < 4f / 18f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        movementMode = eMovementMode.DIVE;
        _rigidbody.velocity = m_MinVel;
        DiveBox.enabled = true;
        StartCoroutine(jCharInterface.instance.LandingCatchAllTimer());

        jMusic.m_instance.PlayFalling();

        _rigidbody.velocity = new Vector3(0f, _rigidbody.velocity.y, 0f);
        _rigidbody.drag = 0.5f;
        ChangeDiveState(eDiveState.TRANSITION);
        jSpawnMangager.m_instance.SpawnFirstSegment();
        PlayAnim("Skydive-ShipJumpOff");
        // The one-shot delegate starts the looping clip, then clears itself so later clips are not
        // redirected.
        charAnimation.animationCompleteDelegate = delegate
        {
            PlayAnim("Skydive-ShipJumpOff-Loop");
            charAnimation.animationCompleteDelegate = null;
        };
        _rigidbody.AddForce(new Vector3(50f, 200f, 0f), ForceMode.Impulse);
        // Active character 0 waits 1.35/18 s (0.075 s); any other character waits 0.1 s.
        float waitTime = LanteRia.Singleton<SavedGameManager>.instance.GetActiveCharacter() == 0 ? 1.35f/18f : 0.1f;
        t = 0f;
        while (t < waitTime)
        {
            yield return null;
            t += Time.deltaTime;
        }
        sortingGroup.sortingOrder = 0;
        t = 0f;
        while (t < 0.33f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        CameraManager.instance.ChangeCamState(CameraState.FIRST_LANDING);
    }

    /// <summary>
    /// Enters DIVE directly, turns the skydiving buddy off over 3 s, and disables the next-world
    /// trigger so the landing cannot load the next world.
    /// </summary>
    public void StartLanding()
    {
        movementMode = eMovementMode.DIVE;
        SkydivingBuddie.TurnOn(false, 3f);
        StartCoroutine(CoveredLanding());
        LoadNextCollider.enabled = false;
    }

    /// <summary>
    /// Waits 1.25 s, then switches to TRANSITION so gravity applies and keeps only vertical
    /// velocity with light drag. It then either starts the drill sequence or plays the fall
    /// animation and levels the rotation over 1 s.
    /// </summary>
    public IEnumerator CoveredLanding()
    {
        bAltHax = false;
        if(LanteRia.Singleton<LoadingManager>.instance.currentWorld == 5) {
            jMusic.m_instance.PlayLevel(false);
        }
        jBGManager.m_instance.runBG.ToggleZoomZ(false);
        float t = 0f;
        while (t < 1.25f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        ChangeDiveState(eDiveState.TRANSITION);
        _rigidbody.velocity = new Vector3(0f, _rigidbody.velocity.y, 0f);
        _rigidbody.drag = 0.5f;

        if (doingDrillTop) {
            StartCoroutine(LerpRotation(_transform.rotation, Quaternion.identity, 1f));
            jMusic.m_instance.PlayLevel(true);

            t = 0f;
            while (t < 1.25f) {
                yield return null;
                t += Time.deltaTime;
            }

            jLevelManager.waitingForEarthsCore = false;

            jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
            _transform.rotation = Quaternion.identity;
            // forceAnchor makes CacheInput hold the JumpAnchor clip and skip all player input
            // until HitDragon clears it.
            forceAnchor = true;

            PlayAnim("JumpAnchor");
            jCharInterface.instance.StartDrill(false);
            t = 0f;
            while (t < 1.25f) {
                yield return null;
                t += Time.deltaTime;
            }
        } else {
            PlayAnim("SkydiveFrom-Fall");
            // SDTurnDel replays the same clip once, then clears the delegate.
            charAnimation.animationCompleteDelegate = new tk2dAnimatedSprite.AnimationCompleteDelegate(SDTurnDel);
            StartCoroutine(LerpRotation(_transform.rotation, Quaternion.identity, 1f));
            jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
            if (jLevelManager.waitingForEarthsCore) {
                jMusic.m_instance.PlayLevel(true);

                t = 0f;
                while (t < 1.25f) {
                    yield return null;
                    t += Time.deltaTime;
                }

                jLevelManager.waitingForEarthsCore = false;
            }
        }
    }

    private void SDTurnDel(tk2dAnimatedSprite sprite, int clipId)
    {
        PlayAnim("SkydiveFrom-Fall");
        charAnimation.animationCompleteDelegate = null;
    }

    public bool FastSpeedAnim()
    {
        return FastSpeedAnimation;
    }

    /// <summary>
    /// Parents to the bull while keeping the world position, then overrides the local placement.
    /// Being kinematic keeps physics from fighting the parent. ExitCaveSorting(true) forces default
    /// sorting even if a cave had set the cancel flag.
    /// </summary>
    public virtual void RideBull(jBullShitter bull)
    {
        ChuteClose();
        jCharInterface.instance.ResetCombo();
        bullRef = bull;
        _transform.SetParent(bullRef.transform, true);
        _transform.localPosition = bullRideOffset;
        _transform.localRotation = Quaternion.identity;
        _rigidbody.isKinematic = true;
        bull.currentlyRiding = true;
        runState = eRunState.ONPLATFORM;
        m_bOnPlatform = true;
        m_bJumpReleased = false;
        ExitCaveSorting(true);
        jCharInterface.instance.runPuffsControl.ToggleRunPuffs(false, 0f);
    }

    /// <summary>
    /// Unparents and restores physics, but sets no velocity; the run puffs come back after 0.06 s.
    /// </summary>
    public virtual void JumpOffBull()
    {
        if (bullRef != null)
        {
            bullRef.currentlyRiding = false;
        }
        _transform.SetParent(null, true);
        _transform.rotation = Quaternion.identity;
        _rigidbody.isKinematic = false;
        bullRef = null;
        jCharInterface.instance.runPuffsControl.ToggleRunPuffs(true, 0.06f);
    }

    /// <summary>
    /// Places the rider using the per-frame arrays picked by whether the bull plays "Bull-Run", so
    /// each array needs an entry for every frame of its clip.
    /// </summary>
    protected virtual void RideBullUpdate()
    {
        if (bullRef == null)
        {
            return;
        }
        int currentFrame = bullRef._animator.Animator.CurrentFrame;
        bool flag = bullRef._animator.CurrentClip.name == "Bull-Run";
        _transform.localPosition = (flag ? bullRideFastOffsets[currentFrame] : bullRideSlowOffsets[currentFrame]);
        _transform.localEulerAngles = new Vector3(0f, 0f, flag ? bullRideFastRotations[currentFrame] : bullRideSlowRotations[currentFrame]);
    }

    public void ResetSkyDiver(bool tf)
    {
        if ((bool)SkydivingBuddie)
        {
            SkydivingBuddie.ResetMe();
            SkydivingBuddie.TurnOn(tf, 0f);
        }
    }

    public virtual void ResetForceJump()
    {
    }

    public virtual void TriggerFire(Vector2 bounce)
    {
    }

    /// <summary>
    /// The base version blocks the left action for 0.35 s, levels the rotation bone, marks
    /// JUMPINGOFF, and stores the current velocity.
    /// </summary>
    public virtual void BulletFire(Vector2 bounce)
    {
        leftUseDelay = 0.35f;
        rotationBoneTrans.transform.rotation = Quaternion.identity;
        runState = eRunState.JUMPINGOFF;
        firstJumpVelocity = _rigidbody.velocity;
    }

    /// <summary>
    /// The flag makes the next LandedOnGround call SpeedToMax, so a shot launch lands at full
    /// speed.
    /// </summary>
    public void FireInDirection(Vector2 bounce)
    {
        shotFromRon = true;
        TriggerFire(bounce);
    }

    public virtual void ResetJumpCount()
    {
    }

    public abstract void TriggerBounce(Vector2 _BounceForce, jEnemy myenemy);

    protected abstract void FirstJump();

    /// <summary>
    /// Needs a fresh press: m_bJumpReleased becomes true only on a frame without jump held. The
    /// kick has a fixed (90, 120) size, goes away from the current facing, and flips both
    /// movementDir and the sprite.
    /// </summary>
    protected void OnTheWall()
    {
        if (m_bJump)
        {
            if (m_bJumpReleased || m_bSpecialA)
            {
                if (movementDir > 0f)
                {
                    _rigidbody.velocity = new Vector3(-90f, 120f, 0f);
                }
                else
                {
                    _rigidbody.velocity = new Vector3(90f, 120f, 0f);
                }
                m_bOnWall = false;
                movementDir *= -1f;
                Vector3 scale = charAnimation.scale;
                scale.x = movementDir;
                charAnimation.scale = scale;
                PlayAnim("WallJump");
                m_bJumpReleased = false;
            }
        }
        else
        {
            m_bJumpReleased = true;
        }
    }

    /// <summary>
    /// Only hurts while airborne and not on a wall or roof. Damage applies when the velocity
    /// component along spikedir, with z dropped, exceeds 20. For example, velocity (0, -30) against
    /// spikedir (0, -1) gives 30. spikedir is not normalized, so its length scales the test.
    /// </summary>
    public void HitSpikes(Vector3 spikedir)
    {
        if (m_bOnGround)
        {
            return;
        }
        if (m_bOnWall)
        {
            return;
        }
        if (onRoof)
        {
            return;
        }
        Vector3 velocity = _rigidbody.velocity;
        spikedir.z = 0f;
        float num = Vector3.Dot(velocity, spikedir);
        if (num > 20f)
        {
            jCharInterface.instance.DoDamage(100);
        }
    }

    /// <summary>
    /// Any size other than 1 doubles the hit box, and size 1 restores it. The hit box is left alone
    /// while dead.
    /// </summary>
    protected virtual void MakeBig(float size, float speed)
    {
        TargetScale = size;
        ScaleSpeed = speed;

        if (!jCharInterface.instance.dead && (bool)CharHitBox) {
            if (size != 1f) {
                CharHitBox.transform.localScale = new Vector3(2, 2, 2);
            } else {
                CharHitBox.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Steps linearly: at ScaleSpeed 2, growing from 1 to 3.4 takes 1.2 s. CurrentScale keeps
    /// moving while dead, but the transform is not touched then. canBreakBlocks turns on as soon as
    /// TargetScale exceeds 1, before the growth finishes.
    /// </summary>
    private void ChangeScale()
    {
        if (CurrentScale != TargetScale)
        {
            if (CurrentScale > TargetScale)
            {
                CurrentScale -= Time.deltaTime * ScaleSpeed;
                if (CurrentScale <= TargetScale)
                {
                    CurrentScale = TargetScale;
                }
                if (!jCharInterface.instance.dead)
                {
                    _transform.localScale = new Vector3(CurrentScale, CurrentScale, 1f);
                }
                if ((bool)Trail)
                {
                    Trail.SetTrailWidth(CurrentScale);
                }
            }
            else
            {
                CurrentScale += Time.deltaTime * ScaleSpeed;
                if (CurrentScale >= TargetScale)
                {
                    CurrentScale = TargetScale;
                }
                if (!jCharInterface.instance.dead)
                {
                    _transform.localScale = new Vector3(CurrentScale, CurrentScale, 1f);
                }
                if ((bool)Trail)
                {
                    Trail.SetTrailWidth(CurrentScale);
                }
            }
        }

        canBreakBlocks = TargetScale > 1f || CurrentScale > cookieScale * sizePercentToBreakBlocks;
    }

    /// <summary>
    /// Being on a roof forces anchor on. Any upward velocity while airborne becomes a -15 fall,
    /// with z zeroed.
    /// </summary>
    public void CheckForRoof()
    {
        if (onRoof)
        {
            m_bAnchor = true;
            if (_rigidbody.velocity.y > 0f && !m_bOnGround)
            {
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, -15f, 0f);
            }
        }
    }

    /// <summary>
    /// Uses the last HitPosition. It moves down local up by (distance - GroundHeight) * 0.8 + 0.9;
    /// a distance of 10 gives 1.4 * 0.8 + 0.9 = 2.02. It then sets velocity along local right at
    /// twice currentSpeed.
    /// </summary>
    public void StopOnSurface()
    {
        Vector3 normal = HitPosition.normal;
        MoveToBoneZ(1f);
        Vector3 position = _transform.position;
        float num = HitPosition.distance - GroundHeight;
        float num2 = num * 0.8f + 0.9f;
        _transform.position = position - _transform.up * num2;
        _rigidbody.velocity = _transform.right * currentSpeed * 2f * movementDir;
    }

    /// <summary>
    /// Returns false for a wall whose normal is (1, 0). Otherwise it builds the angle from the
    /// normal: (0, 1) gives 0, (-0.707, 0.707) gives 31.8 + 13.2 = 45, and (0.707, 0.707) gives
    /// 103.2 + 211.8 = 315, which is wrapped to -45. It then snaps onto the surface the same way
    /// StopOnSurface does.
    /// </summary>
    public bool RunOnSurface()
    {
        Vector3 position;
        Vector3 normal = HitPosition.normal;
        if (Mathf.Approximately(normal.x, 1f) && Mathf.Approximately(normal.y, 0f))
        {
            return false;
        }
        float b = 0f;
        float b2 = 0f;
        if (normal.y < 0f)
        {
            if (normal.x > 0f)
            {
                b = 90f - -normal.x * 45f;
                b2 = 90f + (1f + normal.y) * 45f;
            }
            else
            {
                b = 90f + normal.x * 45f;
                b2 = (1f - normal.y) * 45f;
            }
        }
        else if (normal.x > 0f)
        {
            b = 135f + -normal.x * 45f;
            b2 = 135f + (1f + normal.y) * 45f;
        }
        else
        {
            b = -normal.x * 45f;
            b2 = (1f - normal.y) * 45f;
        }
        DesiredAngle = b + b2;
        if (DesiredAngle < 360f && DesiredAngle > 270f)
        {
            DesiredAngle -= 360f;
        }
        // DrawAngle eases toward DesiredAngle at 10 times the frame time; the rotation applied
        // below uses DesiredAngle directly.
        float num = DrawAngle - DesiredAngle;
        DrawAngle -= num * Time.deltaTime * 10f;

        _transform.rotation = Quaternion.Euler(0f, 0f, DesiredAngle);

        MoveToBoneZ(1f);
        position = _transform.position;
        float num2 = HitPosition.distance - GroundHeight;
        float num3 = num2 * 0.8f + 0.9f;
        _transform.position = position - _transform.up * num3;
        _rigidbody.velocity = _transform.right * currentSpeed * 2f * movementDir;
        return true;
    }

    /// <summary>
    /// Airborne or on a platform, unless FollowDragonZEvenInAir, the target is dragonDefaultZ - 5
    /// at moveToDefaultZSpeed; otherwise it is the bone's desired z - 5 at maxspeed. The step is
    /// clamped to ±maxspeed and scaled by 40 times the frame time, so maxspeed 1 at 60 fps moves at
    /// most 0.67 units.
    /// </summary>
    public void MoveToBoneZ(float maxspeed)
    {
        bool is_not_on_ground = (!m_bOnGround || m_bOnPlatform) && !(loopSortMode == LoopSortMode.FollowDragonZEvenInAir);

        Vector3 position = _transform.position;
        float z = (!is_not_on_ground) ? (BoneCollider.DesiredZPosition - 5f) : (dragonDefaultZ - 5f);
        float num = z - position.z;

        if (is_not_on_ground) {
            maxspeed = moveToDefaultZSpeed;
        
            if (loopSortMode == LoopSortMode.BehindLoopZ) {
                num += behindBackLoopZOffset;
            }
        }

        if (num > maxspeed)
        {
            num = maxspeed;
        }
        if (num < -maxspeed)
        {
            num = -maxspeed;
        }
        position.z += num * Time.deltaTime * 40f;

        _transform.position = position;
    }

    /// <summary>
    /// The trail is activated before its length is set and deactivated only after the length is
    /// zeroed. Character.Stan also toggles the special trail.
    /// </summary>
    public void TrailsOn(bool tf)
    {
        if (tf)
        {
            Trail.gameObject.SetActive(true);
        }
        Trail.TrailLength(tf ? 0.5f : 0f);
        if (!tf)
        {
            Trail.gameObject.SetActive(false);
        }

        if (jCharInterface.instance.WhoAmI == Character.Stan)
        {
            jCharInterface.instance.TrailControl.SetSpecialTrail(tf);
        }
    }

    /// <summary>
    /// Maps a 0 to 255 intensity onto 0 to 1; 25 gives about 0.098.
    /// </summary>
    public void SetVibration(int value, bool on, float time)
    {
        if (on)
        {
            LanteRia.Singleton<VibrationManager>.instance.Vibrate(value / 255f, time);
        }
        else
        {
            LanteRia.Singleton<VibrationManager>.instance.StopVibration();
        }
    }

    /// <summary>
    /// Re-arms the head sequence: it stores the landing and jump vectors, restarts the 5.5 s
    /// pre-boss timer, and clears the missile and music flags.
    /// </summary>
    public virtual void ResetHeadStuff(Vector3 land, Vector3 jump)
    {
        landPosition = land;
        jumpVector = jump;
        PreBossTimer = 5.5f;
        missiletohead = false;
        startheadmusic = false;
    }

    private IEnumerator ComboResetDelayed(float time) {
        float t = 0;
        while(t < time) {
            yield return null;
            t += Time.deltaTime;
        }
        jCharInterface.instance.ResetCombo();
    }

    /// <summary>
    /// An active down smash ends with a delayed combo reset. Any other landing cancels the smash,
    /// resets the combo right away, and gives a heavy cookie landing shake unless the surface is
    /// one of the platform tags. DragonLoopCollider is re-enabled on every landing.
    /// </summary>
    protected virtual void LandedOnGround()
    {
        if (doingDownSmash)
        {
            EndDownSmash();
            StartCoroutine(ComboResetDelayed(downSmashComboResetDelay));
        }
        else
        {
            CancelDownSmash();
            jCharInterface.instance.ResetCombo();

            if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE) && hitString != "Airplane" && hitString != "InsidePlatform" && hitString != "PocketSectionPlatform" && canBreakBlocks) {
                CameraManager.instance.StartShake(0.5f, 1f);
                SetVibration(25, true, 0.25f);

                jMusic.m_instance.PlayBigLandingSFX();
            }
        }

        DragonLoopCollider.enabled = true;
        // Default sorting is forced back unless still in a cave or while the white flash is on.
        if (!inBlockCave && !jCharInterface.instance.whiteFlashOn)
        {
            ExitCaveSorting(true);
        }

        if (shotFromRon)
        {
            SpeedToMax();
        }
        shotFromRon = false;
    }

    /// <summary>
    /// Casts along the normalized velocity plus a 0.3 z bias, for 0.8 * DistanceToCheck. Only
    /// GroundItem counts as a hit. At zero velocity Normalize leaves zero, so the ray points along
    /// z only.
    /// </summary>
    private bool VelocityHitCheck()
    {
        Vector3 normalized = _rigidbody.velocity;
        normalized.Normalize();
        normalized += new Vector3(0f, 0f, 0.3f);
        Vector3 pos = _transform.position + _transform.up * 0.8f + _transform.right * 0.5f;
        if (Physics.Raycast(pos, normalized, out HitPosition, DistanceToCheck * 0.8f, (int)RayCastMask))
        {
            hitString = HitPosition.collider.gameObject.tag;
            if (!HitPosition.collider.CompareTag("GroundItem"))
            {
                return false;
            }
            if (!m_bOnGround)
            {
                SetupBones();
                LandedOnGround();
                m_bOnGround = true;
            }
            e_HitType = eHitType.HitVelocity;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Casts 6.8 units along world right from 0.9 up and 0.5 ahead. While grounded any hit returns
    /// true. While airborne the listed tags, a platform take-off or a LoopItem ground reject the
    /// landing. SetupBones runs before these checks, so the bone updates even when a landing is
    /// rejected.
    /// </summary>
    private bool RightCheck()
    {
        var pos = _transform.position + _transform.up * 0.9f + _transform.right * 0.5f;
        if (Physics.Raycast(pos, Vector3.right, out HitPosition, 6.8f, (int)RayCastMask))
        {
            hitString = HitPosition.collider.gameObject.tag;
            SetupBones();
            if (!m_bOnGround)
            {
                if (wasOnPlatform)
                {
                    return false;
                }
                if (hitString == "Airplane")
                {
                    return false;
                }
                if (hitString == "SlidePlatform")
                {
                    return false;
                }
                if(hitString == "InsidePlatform") {
                    return false;
                }
                if(hitString == "PocketSectionPlatform") {
                    return false;
                }
                if(hitString == "PocketSection") {
                    return false;
                }
                if (hitString == "Roof")
                {
                    return false;
                }
                if (hitString == "LoopItem")
                {
                    return false;
                }
                if (hitString == "PlatCaveExit")
                {
                    return false;
                }
                if (hitString == "PlatCaveEnter")
                {
                    return false;
                }
                if(hitString == "PlatCaveEnter2F") {
                    return false;
                }
                if (groundString == "LoopItem")
                {
                    return false;
                }
                LandedOnGround();
                e_HitType = eHitType.HitRight;
                m_bOnGround = true;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Levels the rotation bone and zeroes both angles, so the next TransformJump applies no tilt.
    /// </summary>
    protected void ResetBones()
    {
        GroundAngleDeg = 0f;
        rotationBoneTrans.rotation = Quaternion.identity;
        BoneCollider.DefaultBoneAngle = 0f;
        GroundObjTrans = rotationBoneTrans;
    }

    /// <summary>
    /// GroundAngleDeg first takes the hit transform's z angle. When the bone collider and its bone
    /// exist, it is then replaced by 0 on a platform, or by DefaultBoneAngle, which the bone is
    /// also rotated to.
    /// </summary>
    private void SetupBones()
    {
        GroundAngleDeg = HitPosition.transform.eulerAngles.z;
        if ((bool)BoneCollider && (bool)BoneCollider.BoneObject)
        {
            if (m_bOnPlatform)
            {
                GroundAngleDeg = 0f;
                rotationBoneTrans.rotation = Quaternion.identity;
                GroundObjTrans = rotationBoneTrans;
            }
            else
            {
                GroundAngleDeg = BoneCollider.DefaultBoneAngle;
                rotationBoneTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, BoneCollider.DefaultBoneAngle));
            }
        }
        GroundObjTrans = rotationBoneTrans;
    }
    public virtual void StartFall(bool roofhitfall = false, bool slamDown = false)
    {
    }

    /// <summary>
    /// InsidePlatform lands only while inBlockCave, and PocketSectionPlatform only while
    /// inPocketSection. Any hit still returns true, so IHitSomething stops probing there even when
    /// the landing is rejected.
    /// </summary>
    private bool RayDownCheck(Vector3 frontpos)
    {
        if (Physics.Raycast(frontpos, -_transform.up, out HitPosition, DistanceToCheck, (int)RayCastMask))
        {
            hitString = HitPosition.collider.gameObject.tag;
            SetupBones();
            if (!m_bOnGround)
            {
                if ((hitString != "InsidePlatform" && hitString != "PocketSectionPlatform") || (hitString == "InsidePlatform" && inBlockCave || hitString == "PocketSectionPlatform" && inPocketSection))
                {

                    LandedOnGround();
                    m_bOnGround = true;
                }
            }
            e_HitType = eHitType.HitBelow;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Probe order: an upward ray checks for a cave roof when COOKIE is inactive. Falling or
    /// grounded, it then tries the down, velocity, right and left probes. Rising, it tries only
    /// velocity and right. A false result clears m_bOnGround. When scaled, the origin drops by 3.8
    /// times CurrentScale, so scale 2 starts 6.6 units below the transform.
    /// </summary>
    protected bool IHitSomething(float DistCheck)
    {
        DistanceToCheck = DistCheck;
        Vector3 vector;
        if (CurrentScale == 1f)
        {
            vector = _transform.position + _transform.up * 1f;
        }
        else
        {
            Vector3 up = _transform.up;
            vector = _transform.position + up * 1f + up * (-CurrentScale * 3.8f);
        }
        if (Physics.Raycast(vector, _transform.up, out HitPosition, DistanceToCheck, (int)RayCastMask))
        {          
            hitString = HitPosition.collider.gameObject.tag;
            if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
            {
                if (HitPosition.collider.CompareTag("Roof") && inBlockCave)
                {
                    if (_rigidbody.velocity.y > 0f)
                    {
                        onRoof = true;
                        StartFall(true);
                        e_HitType = eHitType.HitAbove;
                        return true;
                    }
                    onRoof = false;
                }
            }
            else
            {
                // With COOKIE active, touching anything above ends a roof stay and replays the
                // fall clip if the character was on a roof.
                if (onRoof)
                {
                    PlayAnim("JumpStartFall5");
                }
                onRoof = false;
            }
        }
        // Every path that reaches here leaves onRoof false, so it stays true only for frames in
        // which the upward probe returned early.
        onRoof = false;
        if (_rigidbody.velocity.y <= 0f || m_bOnGround)
        {
            if (RayDownCheck(vector))
            {
                return true;
            }
            if (VelocityHitCheck())
            {
                return true;
            }
            if (RightCheck())
            {
                return true;
            }
            // The left probe starts 2 up and 4.5 ahead and casts back along world left, so it
            // finds surfaces just ahead of the character.
            vector = _transform.position + _transform.up * 2f + _transform.right * 4.5f;
            if (Physics.Raycast(vector, Vector3.left, out HitPosition, DistanceToCheck, (int)RayCastMask))
            {
                e_HitType = eHitType.HitLeft;
                hitString = HitPosition.collider.gameObject.tag;
                if (HitPosition.collider.CompareTag("DragonHead"))
                {
                    if (DisableBounceTimer <= 0f)
                    {
                        DisableBounceTimer = 0.8f;
                        groundState = GroundState.GROUNDITEM;
                        Vector3 velocity = _rigidbody.velocity;
                        velocity.y *= -1f;
                        _rigidbody.velocity = velocity;
                    }
                    e_HitType = eHitType.HitLeft;
                    return true;
                }
                if (HitPosition.collider.CompareTag("GroundItem"))
                {
                    SetupBones();
                    if (!m_bOnGround)
                    {
                        LandedOnGround();
                    }
                    e_HitType = eHitType.HitLeft;
                    return true;
                }
                if ((HitPosition.collider.CompareTag("Airplane") && !inPocketSection) || (HitPosition.collider.CompareTag("InsidePlatform") && inBlockCave || HitPosition.collider.CompareTag("PocketSectionPlatform") && inPocketSection))
                {
                    groundState = GroundState.AIRPLANE;
                    SetupBones();
                    if (!m_bOnGround)
                    {
                        LandedOnGround();
                    }
                    e_HitType = eHitType.HitLeft;
                    return true;
                }
            }
            m_bOnGround = false;
            return false;
        }
        if (_rigidbody.velocity.y >= 0f)
        {
            if (VelocityHitCheck())
            {
                return true;
            }
            if (RightCheck())
            {
                return true;
            }
        }
        m_bOnGround = false;
        return false;
    }

    /// <summary>
    /// A layerid of -1 keeps the current sorting layer and changes only the order.
    /// </summary>
    public void SetSpriteSorting(int order, int layerid = -1)
    {
        if (layerid != -1)
        {
            spriteRend.sortingLayerID = layerid;
        }
        spriteRend.sortingOrder = order;
    }

    public virtual void LockMeToHead()
    {
    }

    public virtual float JumpOnHead()
    {
        return 1f;
    }

    /// <summary>
    /// Base behaviour is a fixed (100, 100) launch.
    /// </summary>
    public virtual void JumpOffHead()
    {
        _rigidbody.velocity = new Vector3(100f, 100f, 0f);
    }

    protected virtual IEnumerator JumpOffSeq()
    {
        yield return null;
    }

    /// <summary>
    /// A request for OFF while HP is above zero only freezes the body and returns, so movementMode
    /// is not changed. Otherwise side effects are chosen by the current mode and the requested
    /// mode, and the new mode is stored at the end even when no case matched.
    /// </summary>
    public void ChangeMovmentState(eMovementMode _eNewState)
    {
        if (_eNewState == eMovementMode.OFF && jCharInterface.instance.myHP > 0) {
            _rigidbody.velocity = Vector3.zero;
            _rigidbody.isKinematic = true;
            return;
        }

        switch (movementMode)
        {
            case jBaseMovement.eMovementMode.OFF:
                // OFF to DIVE starts a fresh skydive; OFF to any other mode only stores the new
                // mode.
                if (_eNewState != jBaseMovement.eMovementMode.DIVE)
                {
                }
                else
                {
                    ChangeDiveState(eDiveState.DIVING);
                    _rigidbody.velocity = m_MinVel;

                    skydiveHitDragonStop = false;
                    _transform.rotation = Quaternion.identity;
                    StartCoroutine(JumpOffSeq());
                    DiveBox.enabled = true;
                    SkydiveBox.enabled = true;
                    jCharInterface.instance.ResetForNewDrag();
                    skydiveTime = 0f;
                    // World 6 skips the skydive music and skydive UI.
                    if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6) {
                        jMusic.m_instance.PlaySkydive();
                        jUIControl.m_Instance.HUD.StartSkydiveUI();
                    }
                    bootClinkCount = 0;
                    rainbowExtraClink = false;
                }
                break;

            // PAUSE to DIVE rebuilds the full skydive setup, including gravity and orientation,
            // and clears the first-hit flag so the next collision starts HitDragon again.
            case eMovementMode.PAUSE:

                switch (_eNewState)
                {
                    case eMovementMode.DIVE:
                        TrailsOn(false);
                        jCharInterface.instance.runPuffsControl.gameObject.SetActive(false);
                        if (this is jSydneyMovement)
                        {
                            ((jSydneyMovement)this).KillAura.AuraOff(true);
                        }
                        UglyHackFlagWhenHittingDragonForFirstTime = false;
                        Physics.gravity = new Vector3(0f, -120f, 0f);
                        PlayAnim(SKYDIVE_SLOW);
                        _rigidbody.velocity = m_MinVel;
                        sortingGroup.sortingLayerName = "Player";
                        sortingGroup.sortingOrder = 0;
                        ChangeDiveState(eDiveState.DIVING);
                        _transform.rotation = Quaternion.Euler(87f, -90f, 0f);
                        DiveBox.enabled = true;
                        skydiveHitDragonStop = false;
                        SkydiveBox.enabled = true;
                        jCharInterface.instance.ResetForNewDrag();
                        bootClinkCount = 0;
                        rainbowExtraClink = false;
                        skydiveTime = 0f;
                        if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6) {
                            jMusic.m_instance.PlaySkydive();
                            jUIControl.m_Instance.HUD.StartSkydiveUI();
                        }
                        jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Still);
                        LoadNextCollider.enabled = true;
                        if ((bool)jBGManager.m_instance)
                        {
                            jBGManager.m_instance.SetFallingBGObjs(false, false, true);
                        }
                        break;
                    case eMovementMode.RUN:
                        // PAUSE to RUN restores the velocities saved by PauseRigidbody.
                        UnpauseRigidbody();
                        break;
                }
                break;
            // DIVE to RUN is the landing. groundY is taken from the current height before
            // LandedOnGround runs.
            case eMovementMode.DIVE:
                switch (_eNewState)
                {
                    case eMovementMode.OFF:
                    case eMovementMode.PAUSE:
                        PlayAnim(SKYDIVE_SLOW);
                        break;
                    case eMovementMode.RUN:
                        SkydivingBuddie.TurnOn(false, 0f);
                        DiveBox.enabled = false;
                        _rigidbody.drag = 0.25f;
                        jCharInterface.instance.groundY = _transform.position.y;
                        LandedOnGround();

                        if (LoadingManager.CurrentGameState != GameState.LevelEditor) {
                            jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Running, 1f);
                        }
                        jCharInterface.instance.runPuffsControl.gameObject.SetActive(true);
                        TrailsOn(true);

                        if (jCharInterface.instance.WhoAmI == Character.Stan)
                        {
                            bool starWandNotActive;

                            // A missing power-up manager is treated as no star wand active, so the
                            // special trail is turned off.
                            if (LanteRia.Singleton<jPowerUpManager>.instance == null)
                            {
                                starWandNotActive = true;
                            }
                            else
                            {
                                starWandNotActive = LanteRia.Singleton<jPowerUpManager>.instance.GetSwordTimeRemaining() <= 0f;
                            }

                            if (starWandNotActive)
                            {
                                jCharInterface.instance.TrailControl.SetSpecialTrail(false);
                            }
                        }

                        break;
                }
                break;
            case jBaseMovement.eMovementMode.RUN:
                switch (_eNewState)
                {
                    // Leaving RUN for OFF or REVIVE destroys the bull if one is being ridden.
                    case jBaseMovement.eMovementMode.OFF:
                    case jBaseMovement.eMovementMode.REVIVE:
                        if ((bool)bullRef)
                        {
                            bullRef.Explode();
                        }
                        break;
                    case jBaseMovement.eMovementMode.PAUSE:
                        // RUN to PAUSE saves the velocities for UnpauseRigidbody.
                        PauseRigidbody();
                        break;
                    case jBaseMovement.eMovementMode.PREBOSS:
                        jSpawnMangager.m_instance.SetRunDragonCreated(false);
                        Physics.gravity = new Vector3(0f, -120f, 0f);
                        ChuteClose();

                        if (OnHeadSequenceStarted != null) {
                            OnHeadSequenceStarted();
                        }
                        break;
                    case jBaseMovement.eMovementMode.PREBOSS2:
                        break;
                }
                break;
            case jBaseMovement.eMovementMode.BOSS:
                switch (_eNewState)
                {
                    // BOSS to DIVE resets the skydive, and the next-world trigger is enabled again
                    // only after 3 s.
                    case eMovementMode.DIVE:
                        LanteRia.Singleton<LoadingManager>.instance.firstDragonThisWorld = false;
                        if (OnHeadSequenceEnded != null) {
                            OnHeadSequenceEnded();
                        }
                        _transform.rotation = Quaternion.identity;
                        ChangeDiveState(eDiveState.TRANSITION);
                        StartCoroutine(JumpOffSeq());
                        DiveBox.enabled = true;
                        skydiveHitDragonStop = false;
                        SkydiveBox.enabled = true;
                        jCharInterface.instance.ResetForNewDrag();
                        if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6) {
                            jMusic.m_instance.PlaySkydive();
                            jUIControl.m_Instance.HUD.StartSkydiveUI();
                        }
                        jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Still);
                        StartCoroutine(DelayLoadNext(3f));
                        skydiveTime = 0f;
                        bootClinkCount = 0;
                        rainbowExtraClink = false;
                        if (this is jSydneyMovement) {
                            ((jSydneyMovement)this).KillAura.AuraOff(true);
                        }
                        if ((bool)jBGManager.m_instance) {
                            jBGManager.m_instance.SetFallingBGObjs(false, false, true);
                        }
                        break;
                    case eMovementMode.RUN:
                        StartCoroutine(BossToRunRoutine());
                        break;
                    case eMovementMode.PAUSE:
                        _rigidbody.isKinematic = true;
                        break;
                }
                break;
        }
        movementMode = _eNewState;
    }

    /// <summary>
    /// Resets the jump state and calls FirstJump from a grounded, JUMPINGOFF state, then adds an
    /// upward impulse of 1, or 8 with GAUNTLET. After 2 s the default sorting is restored.
    /// </summary>
    private IEnumerator BossToRunRoutine()
    {
        if (jCharInterface.instance.WhoAmI == Character.Stan)
        {
            bool starWandNotActive;

            if (LanteRia.Singleton<jPowerUpManager>.instance == null)
            {
                starWandNotActive = true;
            }
            else
            {
                starWandNotActive = LanteRia.Singleton<jPowerUpManager>.instance.GetSwordTimeRemaining() <= 0f;
            }

            if (starWandNotActive)
            {
                jCharInterface.instance.TrailControl.SetSpecialTrail(false);
            }
        }
        _transform.rotation = Quaternion.identity;
        jCharInterface.instance.ResetForNewDrag();
        if (this is jSydneyMovement)
        {
            ((jSydneyMovement)this).KillAura.AuraOff(true);
        }
        _rigidbody.velocity = m_MinVel;
        DeactivateInput(false);
        ResetJumpVars();
        jumpNumber = 0;
        jumpForceOverTimeUpPower = jumpForceOverTimeVector.y;
        runState = eRunState.JUMPINGOFF;
        m_bOnGround = true;
        FirstJump();
        m_bJumpReleased = false;
        float force = 1f;
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.GAUNTLET))
        {
            force = 8f;
        }
        jCharInterface.instance._rigidbody.AddForce(Vector3.up * force, ForceMode.Impulse);
        float t = 0f;
        while (t < 2f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        sortingGroup.sortingLayerName = "Player";
        sortingGroup.sortingOrder = 0;
    }

    /// <summary>
    /// Counts scaled time, so a hit pause also stretches this delay.
    /// </summary>
    private IEnumerator DelayLoadNext(float _delay)
    {
        float t = 0f;
        while (t < _delay)
        {
            yield return null;
            t += Time.deltaTime;
        }
        LoadNextCollider.enabled = true;
    }

    /// <summary>
    /// Applies position and rotation now. The velocities are only stored, and the next
    /// UnpauseRigidbody applies them.
    /// </summary>
    public void ChangeCheckpoint(jLevelEditor.jCheckpointData data)
    {
        _transform.position = data.charPos;
        _transform.rotation = data.charRot;
        storeVel = data.charVel;
        storeAngVel = data.charAngVel;
    }

    public void DeactivateInput(bool tf)
    {
        m_bDisableInput = tf;
    }

    /// <summary>
    /// forceAnchor overrides all input. While input is disabled, paused or on the death screen,
    /// every cached value keeps last frame's value. cutsceneAutoRun forces full right, and a
    /// grounded loop forces horizontal 1.
    /// </summary>
    private void CacheInput()
    {
        if (forceAnchor) {
            if (!charAnimation.IsPlaying("JumpAnchor")) {
                PlayAnim("JumpAnchor");
                InAirAngle = 0f;
            }
            return;
        }

        if (!m_bDisableInput && !jUIControl.m_Instance.bPause && ! (jUIControl.m_Instance.deathScreen != null && jUIControl.m_Instance.deathScreen.deathScreenOn))
        {
            m_bJump = (rewiredPlayer.GetButton(JUMP) && !jumpBlockedFromPause && !cutsceneAutoRun);
            if(jumpBlockedFromPause && rewiredPlayer.GetButtonUp(JUMP)) {
                jumpBlockedFromPause = false;
            }

            if (cutsceneAutoRun) {
                m_bAnchor = false;
                m_VertAxis = 0f;
                m_HorzAxis = 1f;
                m_bSpecialB = false;
                m_bSpecialA = false;
            } else {
                m_bAnchor = rewiredPlayer.GetButton(ANCHOR);
                m_VertAxis = rewiredPlayer.GetAxis(MOVE_VERTICAL);
                m_HorzAxis = rewiredPlayer.GetAxis(MOVE_HORIZONTAL);

                if (groundState == GroundState.LOOPITEM && m_bOnGround) {
                    m_HorzAxis = 1f;
                }

                m_bSpecialB = rewiredPlayer.GetButton(SPECIAL_B);
                m_bSpecialA = rewiredPlayer.GetButton(SPECIAL_A);
            }
            if (m_VertAxis > SKYDIVE_TIME_TO_TRIGGER_TRANSITION)
            {
                m_bFloatButton = true;
            }
            else
            {
                m_bFloatButton = false;
            }
            // StickAngle is the signed angle of the stick from +x: (0, -1) gives -90 and (1, 0)
            // gives 0. Straight up is pinned to exactly 90.
            if (m_VertAxis > 0f)
            {
                StickAngle = Vector3.Angle(Vector3.right, new Vector3(m_HorzAxis, m_VertAxis, 0f));
            }
            else
            {
                StickAngle = -Vector3.Angle(Vector3.right, new Vector3(m_HorzAxis, m_VertAxis, 0f));
            }
            if (m_HorzAxis == 0f && m_VertAxis == 1f)
            {
                StickAngle = 90f;
            }
        }
    }

    /// <summary>
    /// Opens only when the chute exists, is not blocked and is not already shown. The open clip
    /// chains into the looping opened clip through the delegate.
    /// </summary>
    protected virtual void ChuteUp()
    {
        if (ChuteOverlay && !BlockParachute && !chuteRenderer.enabled)
        {           
            chuteRenderer.enabled = true;
            ChuteOverlay.color = Color.white;
            ChuteOverlay.Play("ChuteOpen");
            ChuteOverlay.animationCompleteDelegate = ChuteOpenDelegate;
            jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.HOVER, true);
        }
    }

    protected void ChuteOpenDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        ChuteOverlay.Play("ChuteOpened");
    }

    /// <summary>
    /// Skipped if the close clip is already playing. The renderer is hidden when the clip
    /// completes.
    /// </summary>
    public virtual void ChuteClose()
    {
        if (ChuteOverlay && !ChuteOverlay.IsPlaying("ChuteClose"))
        {
            ChuteOverlay.Play("ChuteClose");
            ChuteOverlay.animationCompleteDelegate = ChuteCloseDelegate;
            jUIPowerUpManager.m_instance.PowerupEndFeedback(PowerUpType.HOVER, 0.33f);
        }
    }

    protected void ChuteCloseDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        chuteRenderer.enabled = false;
    }

    /// <summary>
    /// Acts only with HOVER active in RUN. It pushes along local up plus a forward tilt of (h + 1)
    /// * 0.2: stick at 0 gives 0.2, full right gives 0.4, and full left gives 0.
    /// </summary>
    protected virtual void HoverUnit(float hoveramt)
    {
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.HOVER) && movementMode == jBaseMovement.eMovementMode.RUN)
        {
            Vector3 direction = _transform.up;
            ChuteUp();
            direction.x += (m_HorzAxis + 1f) * SKYDIVE_TIME_TO_TRIGGER_TRANSITION;
            _rigidbody.AddForce(direction * hoveramt);
        }
    }

    private void PlaySkydiveDelayed()
    {
        if (PlaySkydive > 0f)
        {
            PlaySkydive -= Time.deltaTime;
            if (PlaySkydive <= 0f)
            {
                PlaySkydive = 0f;
                jMusic.m_instance.PlaySkydive();
            }
        }
    }

    /// <summary>
    /// Triggers only when gravity is exactly +130 and the character is airborne. It flips the
    /// sprite and rotates 180 degrees once per airborne stretch; landing re-arms it.
    /// </summary>
    protected void DealWithGravity()
    {
        if (!m_bOnGround && Physics.gravity.y == 130f && !bGravityFlip)
        {
            Vector3 scale = charAnimation.scale;
            scale.x = -1f;
            charAnimation.scale = scale;
            InAirAngle = -180f;
            _transform.rotation = Quaternion.Euler(0f, 0f, InAirAngle);
            bGravityFlip = true;
        }
        if (m_bOnGround)
        {
            bGravityFlip = false;
        }
    }

    /// <summary>
    /// Shake by damage: 1 gives (0.7, 1), 2 gives (1, 2), and anything above 2 gives (2, 3). Other
    /// values such as 0.5 or 1.5 give no shake. Invulnerability is set in every case.
    /// </summary>
    public void GotHurt(float _invulnTime, float _damage)
    {
        if (_damage == 1f)
        {
            CameraManager.instance.StartShake(0.7f, 1f);
        }
        if (_damage == 2f)
        {
            CameraManager.instance.StartShake(1f, 2f);
        }
        if (_damage > 2f)
        {
            CameraManager.instance.StartShake(2f, 3f);
        }
        invulnTime = _invulnTime;
    }

    public void SetReviveInvuln()
    {
        invulnTime = jCharInterface.instance.reviveInvulnTime;
    }

    /// <summary>
    /// Calls made while a sort is pending are dropped.
    /// </summary>
    protected void SortForHeadSequence(float delay = 0f)
    {
        if (!doingHeadSequenceDelayedSort)
        {
            StartCoroutine(DoSortForHeadSequence(delay));
        }
    }

    private IEnumerator DoSortForHeadSequence(float delay = 0f)
    {
        doingHeadSequenceDelayedSort = true;
        float t = 0f;
        while (t < delay)
        {
            yield return null;
            t += Time.deltaTime;
        }
        // World 3 uses a different sorting layer from the other worlds.
        bool inChemo = LanteRia.Singleton<LoadingManager>.instance.currentWorld == 3;
        sortingGroup.sortingLayerName = inChemo ? "Foreground Objects" : "Dragon FG";
        sortingGroup.sortingOrder = 100;
        doingHeadSequenceDelayedSort = false;
    }

    /// <summary>
    /// Paired with UnpauseRigidbody. Velocities are saved before the body turns kinematic.
    /// </summary>
    protected void PauseRigidbody()
    {
        storeVel = _rigidbody.velocity;
        storeAngVel = _rigidbody.angularVelocity;
        _rigidbody.isKinematic = true;
    }

    protected void UnpauseRigidbody()
    {
        _rigidbody.isKinematic = false;
        _rigidbody.velocity = storeVel;
        _rigidbody.angularVelocity = storeAngVel;
        _rigidbody.WakeUp();
    }

    /// <summary>
    /// Bounds are strict, so points on the rectangle's edges count as outside.
    /// </summary>
    private bool CheckInRect(Vector3 touched, int x, int y, int width, int height)
    {
        if (touched.x < x + width && touched.x > x && touched.y < y + height && touched.y > y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Locks the default z to the bone's current depth and gives control back.
    /// </summary>
    protected void NewFirstGroundHit()
    {
        dragonDefaultZ = BoneCollider.DesiredZPosition;
        DeactivateInput(false);
    }

    protected Vector3 hitDragForce;

    protected float hitDragAnimWait;

    private const float IJEOMA_PACIFIST_DELAY = 3f;

    private const float fadeMultDelayTime = 0.4f;

    /// <summary>
    /// Landing sequence on the dragon. It resets UI, music and score fade, ends any drill in world
    /// 6, plays the landing clip, applies hitDragForce, waits hitDragAnimWait, then switches to RUN
    /// on the dragon. Both values default to zero, giving no impulse and no wait unless they are
    /// set.
    /// </summary>
    public virtual IEnumerator HitDragon()
    {
        jCharInterface.instance.waitingToLand = false;
        bAltHax = true;
        _rigidbody.velocity = Vector3.zero;
        CameraManager.instance.CloseSpeedLines(true);
        jCharInterface.instance.SetupStartValues();
        jUIControl.m_Instance.PlayLandingPassover();
        jUIControl.m_Instance.HUD.ProgressReset();
        jSpawnMangager.m_instance.SetCurrentDragonName();
        // The dragon named "1-1" fades the multiplier at once; every other dragon waits 0.4 s.
        LanteRia.Singleton<BillOfSale>.instance.WaitAndFadeMult(jSpawnMangager.m_instance.currentDragonName == "1-1" ? 0f : fadeMultDelayTime);
        int currentWorld = LanteRia.Singleton<LoadingManager>.instance.currentWorld;
        if (currentWorld < 5 || LoadingManager.CurrentGameState == GameState.LevelEditor)
        {
            jMusic.m_instance.PlayLevel(false);
        }
        NewFirstGroundHit();
        if ((bool)jCharInterface.instance.shieldEffectControl)
        {            
            jCharInterface.instance.shieldEffectControl.ShieldTempKill(false);
        }

        if (doingDrillTop && currentWorld == 6) {
            jCharInterface.instance.StopDrill();
            forceAnchor = false;
            EndDownSmash(true);
            doingDrillTop = false;
        }

        // The yielded frames separate the state resets, the landing clip and the impulse.
        yield return null;
        PlayAnim("SkydiveFrom-Land");
        InAirAngle = 0f;
        yield return null;
        _rigidbody.AddForce(hitDragForce, ForceMode.Impulse);
        CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        float t = 0f;
        while (t < hitDragAnimWait)
        {
            yield return null;
            t += Time.deltaTime;
        }
        currentSpeed = MAX_DOWNSMASH_XSPEED;
        if (LoadingManager.CurrentGameState != GameState.LevelEditor) {
            jBGManager.m_instance.runBG.ToggleZoomZ(true);
        }
        // Coming from DIVE, this runs the landing side effects; runState is set to ONDRAGON
        // afterwards so it is not overwritten.
        ChangeMovmentState(jBaseMovement.eMovementMode.RUN);
        runState = eRunState.ONDRAGON;

        PlayAnim("RunSlow");

        TrailsOn(true);

        if (jCharInterface.instance.WhoAmI == Character.Stan)
        {
            bool starWandNotActive;

            if (LanteRia.Singleton<jPowerUpManager>.instance == null)
            {
                starWandNotActive = true;
            }
            else
            {
                starWandNotActive = LanteRia.Singleton<jPowerUpManager>.instance.GetSwordTimeRemaining() <= 0f;
            }

            if (starWandNotActive)
            {
                jCharInterface.instance.TrailControl.SetSpecialTrail(false);
            }
        }

        DiveBox.enabled = false;
        SkydiveBox.enabled = false;

        if (LoadingManager.CurrentGameState != GameState.LevelEditor) {
            if (currentWorld == 2 || currentWorld == 4) {
                jBGManager.m_instance.SetFGObjs(true);
            }
        }
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;
        if (currentWorld >= 5) {           
            jUIControl.m_Instance.ShowWorldName(currentWorld, 2f);
        }
        // World 6 unlocks an achievement and, when pacifist, spawns a pooled object 500 units
        // ahead after 3 s.
        if (currentWorld == 6) {           
            if (ServicesInterface.Instance != null) {
                ServicesInterface.Instance.UnlockAchievement(Achievement.EARTHS_CORE);
            }
            if (jCharInterface.instance.pacifist) {
                t = 0f;
                while (t < IJEOMA_PACIFIST_DELAY) {
                    yield return null;
                    t += Time.deltaTime;
                }
                PoolManager.Pools["World-6"].Spawn("Ijeoma EarthsCore", jCharInterface.instance._transform.position + Vector3.right * 500f, Quaternion.identity);
            }
        }
        // Runs at the end of every landing, which clears the cave and pocket flags and restores
        // default sorting.
        ExitPocketSection();
    }

    [HideInInspector]
    public bool skydiveHitDragonStop;

    [HideInInspector]
    public bool skydiveHoldingJump;

    [HideInInspector]
    public bool preventSkydiveInput;

    private float fastSkydiveTimer;

    [HideInInspector]
    public bool endOfWorldSpeedBoostOn;

    private const float CHECK_BG_OBJECTS_EVERY = 3f;

    private const float CHECK_BG_OBJECTS_HACK_TIME = 10f;

    private float skydiveTime;

    private float checkBGObjsTimer;

    public const float WORLD_3_HACK_DIST = 4000f;

    [HideInInspector]
    public float distanceToNextWorld;

    /// <summary>
    /// For the first 10 s of a skydive, it rechecks background objects every 3 s. Holding jump
    /// shows speed lines after speedLinesTime, lowers drag to myDrag and scales steering by
    /// LateralScaler. Otherwise brakeDrag applies. After a dragon hit only the animation updates.
    /// </summary>
    protected void SkydiveMovement()
    {
        checkBGObjsTimer += Time.deltaTime;
        if (skydiveTime < CHECK_BG_OBJECTS_HACK_TIME)
        {
            skydiveTime += Time.deltaTime;
            if(checkBGObjsTimer >= CHECK_BG_OBJECTS_EVERY) {
                jBGManager.m_instance.DoubleCheckAnimatingOff();
                checkBGObjsTimer = 0f;
            }
        }
        skydiveHoldingJump = skydiveHitDragonStop || preventSkydiveInput ? false : m_bJump;

        if (skydiveHoldingJump)
        {
            fastSkydiveTimer += Time.deltaTime;

            if (fastSkydiveTimer >= speedLinesTime)
            {
                CameraManager.instance.ShowSpeedLines();
            }
        }
        else
        {
            fastSkydiveTimer = 0f;
            CameraManager.instance.CloseSpeedLines();
        }

        SkydiveAnimation();
        if (skydiveHitDragonStop)
        {
            return;
        }
        moveForce = lateralAclForce;
        if (skydiveHoldingJump || endOfWorldSpeedBoostOn)
        {
            if (_rigidbody.drag != myDrag)
            {
                _rigidbody.drag = myDrag;
            }
            moveForce *= LateralScaler;
        }
        else if (_rigidbody.drag != brakeDrag)
        {
            _rigidbody.drag = brakeDrag;
        }
        _rigidbody.AddRelativeForce(Vector3.forward * aclforce);
        // With input blocked, brakeDrag and a steady push along local down replace the stick
        // steering.
        if (preventSkydiveInput)
        {
            _rigidbody.drag = brakeDrag;
            _rigidbody.AddRelativeForce(Vector3.down * moveForce);
        }
        else
        {
            if (m_HorzAxis != 0f)
            {
                _rigidbody.AddRelativeForce(Vector3.right * m_HorzAxis * moveForce);
            }
            if (m_VertAxis != 0f)
            {
                _rigidbody.AddRelativeForce(Vector3.up * m_VertAxis * moveForce);
            }
        }
        DirtyClampXZ();
        UpdateDistanceToNextWorld();
        // In world 3 within 4000 units of the next-world trigger, vertical velocity is zeroed
        // while the listed conditions hold, which halts the descent.
        if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 3 && distanceToNextWorld < WORLD_3_HACK_DIST)
        {
            if (!LanteRia.Singleton<SkyManager>.instance.andrettiJumped && !LanteRia.Singleton<SkyManager>.instance.andrettiKilled || (LanteRia.Singleton<DebugControlManager>.instance != null && LanteRia.Singleton<DebugControlManager>.instance.ignoreSkydiveDragons))
            {
                Vector3 v = _rigidbody.velocity;
                v.y = 0f;
                _rigidbody.velocity = v;
            }
        }
    }

    /// <summary>
    /// Includes trigger colliders. Only a hit tagged NextWorld counts; any miss or other tag gives
    /// float.MaxValue.
    /// </summary>
    public void UpdateDistanceToNextWorld() {
        RaycastHit hit;

        Physics.Raycast(this.transform.position, Vector3.down, out hit, Mathf.Infinity, loadNextWorldLayer, QueryTriggerInteraction.Collide);

        if(hit.collider != null && hit.collider.CompareTag("NextWorld")) {
            distanceToNextWorld = hit.distance;
            Debug.DrawRay(this.transform.position, this.transform.forward * hit.distance, Color.magenta, 10f);
        } else {
            distanceToNextWorld = float.MaxValue;
        }
    }

    /// <summary>
    /// Reacts only on the frame jump is pressed or released. If the last change was at least 0.2 s
    /// ago, it plays the transition clip, entering a reversed transition partway: frame 0 becomes 2
    /// and frame 1 stays 1. Faster toggling jumps straight to the looping clip.
    /// </summary>
    private void SkydiveAnimation()
    {
        CheckSkydiveBootsClink();
        timeSinceLastSkydiveButton += Time.deltaTime;

        bool animButtonDown = false;

        if (skydiveHoldingJump) {
            if (!wasPressingSkydiveButton) {
                wasPressingSkydiveButton = true;
                animButtonDown = true;
            }
            if (animButtonDown) {
                if (timeSinceLastSkydiveButton >= SKYDIVE_TIME_TO_TRIGGER_TRANSITION)
                {
                    if (!charAnimation.IsPlaying(SKYDIVE_FAST) && !charAnimation.IsPlaying(SKYDIVE_TRANS_TO_FAST))
                    {
                        int startFrame = 0;
                        if (charAnimation.IsPlaying(SKYDIVE_TRANS_TO_SLOW))
                        {
                            int currentFrame = charAnimation.Animator.CurrentFrame;
                            if (currentFrame == 0)
                            {
                                startFrame = 2;
                            }
                            else if (currentFrame == 1)
                            {
                                startFrame = 1;
                            }
                        }
                        PlayAnim(SKYDIVE_TRANS_TO_FAST, startFrame);
                        charAnimation.animationCompleteDelegate = delegate
                        {
                            PlayAnim(SKYDIVE_FAST);
                            charAnimation.animationCompleteDelegate = null;
                        };
                    }
                }
                else if (!charAnimation.IsPlaying(SKYDIVE_FAST) && !charAnimation.IsPlaying(SKYDIVE_TRANS_TO_FAST))
                {
                    PlayAnim(SKYDIVE_FAST);
                    charAnimation.animationCompleteDelegate = null;
                }
                timeSinceLastSkydiveButton = 0f;
            }
        } else {
            if (wasPressingSkydiveButton) {
                wasPressingSkydiveButton = false;
                animButtonDown = true;
            }
            if (animButtonDown) {
                if (timeSinceLastSkydiveButton >= SKYDIVE_TIME_TO_TRIGGER_TRANSITION) {
                    if (!charAnimation.IsPlaying(SKYDIVE_SLOW) && !charAnimation.IsPlaying(SKYDIVE_TRANS_TO_SLOW)) {
                        int startFrame = 0;
                        if (charAnimation.IsPlaying(SKYDIVE_TRANS_TO_FAST)) {
                            int currentFrame = charAnimation.Animator.CurrentFrame;
                            if (currentFrame == 0) {
                                startFrame = 2;
                            } else if (currentFrame == 1) {
                                startFrame = 1;
                            }
                        }
                        PlayAnim(SKYDIVE_TRANS_TO_SLOW, startFrame);
                        charAnimation.animationCompleteDelegate = delegate {
                            PlayAnim(SKYDIVE_SLOW);
                            charAnimation.animationCompleteDelegate = null;
                        };
                    }
                } else if (!charAnimation.IsPlaying(SKYDIVE_SLOW) && !charAnimation.IsPlaying(SKYDIVE_TRANS_TO_SLOW)) {
                    PlayAnim(SKYDIVE_SLOW);
                    charAnimation.animationCompleteDelegate = null;
                }
                timeSinceLastSkydiveButton = 0f;
            }
        }
    }

    private int bootClinkCount;

    private bool canClink = false;

    private bool rainbowExtraClink = false;

    private const string SKYDIVE_SLOW = "SkydiveSlow";

    private const string SKYDIVE_FAST = "SkydiveFast";

    private const string SKYDIVE_TRANS_TO_SLOW = "SkydiveTransitionToSlow";

    private const string SKYDIVE_TRANS_TO_FAST = "SkydiveTransitionToFast";

    /// <summary>
    /// Only with boots. A slow pose arms one clink, and reaching the fast pose plays it. At
    /// clinkNumToReward the player regains HP, or scores 1,000,000 at full HP. Rainbow boots
    /// restart the count once for a second reward, and the count is clamped to the last sound.
    /// </summary>
    private void CheckSkydiveBootsClink() {
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckAnyBoots())  {
            if (canClink) {
                if (charAnimation.IsPlaying(SKYDIVE_FAST) || (charAnimation.IsPlaying(SKYDIVE_TRANS_TO_FAST) && charAnimation.Animator.CurrentFrame > 1)) {
                    canClink = false;
                    jCharInterface.instance._audioSource.PlayOneShot(bootClinkSFX[bootClinkCount]);

                    if (bootClinkCount == clinkNumToReward) {
                        if (jCharInterface.instance.myHP < jCharInterface.instance.maxHP) {
                            jCharInterface.instance.RegainHP(true);
                        } else {
                            LanteRia.Singleton<BillOfSale>.instance.AddToScore(1000000, false, true);
                        }
                    }

                    if (bootClinkCount == clinkNumToReward && !rainbowExtraClink && LanteRia.Singleton<jPowerUpManager>.instance.CheckRainbowBoots()) {
                        bootClinkCount = 0;
                        rainbowExtraClink = true;
                    } else {
                        bootClinkCount++;
                        if (bootClinkCount >= bootClinkSFX.Length) {
                            bootClinkCount = bootClinkSFX.Length - 1;
                        }
                    }
                }
            } else {
                if (charAnimation.IsPlaying(SKYDIVE_SLOW) || (charAnimation.IsPlaying(SKYDIVE_TRANS_TO_SLOW) && charAnimation.Animator.CurrentFrame > 0) || (charAnimation.IsPlaying(SKYDIVE_TRANS_TO_FAST) && charAnimation.Animator.CurrentFrame < 2)) {
                    canClink = true;
                }
            }
        }
    }

    /// <summary>
    /// SkydiveMovement then stops applying forces after the animation step, and the end-of-world
    /// boost is cancelled.
    /// </summary>
    public void HitSkydiveDragon()
    {
        endOfWorldSpeedBoostOn = false;
        skydiveHitDragonStop = true;
    }

    /// <summary>
    /// Clamps only the x and z magnitudes: an x of 150 becomes 120, and y is untouched.
    /// </summary>
    private void DirtyClampXZ()
    {
        float x = _rigidbody.velocity.x;
        float z = _rigidbody.velocity.z;
        if (Mathf.Abs(x) > MaxLateralVel)
        {
            x = ((!(x > 0f)) ? (-MaxLateralVel) : MaxLateralVel);
        }
        if (Mathf.Abs(z) > MaxLateralVel)
        {
            z = ((!(z > 0f)) ? (-MaxLateralVel) : MaxLateralVel);
        }
        _rigidbody.velocity = new Vector3(x, _rigidbody.velocity.y, z);
    }

    /// <summary>
    /// With the defaults and mass 1: 150 / 130 = 1.154, then 1.154 / (1.154 * 0.02 + 1) = 1.128 for
    /// myDrag, and 1.128 * 1.5 = 1.692 for brakeDrag.
    /// </summary>
    private void CalcDrag()
    {
        float num = aclforce / (_rigidbody.mass * terminalVel);
        myDrag = num / (num * Time.fixedDeltaTime + 1f);
        brakeDrag = myDrag * dragMod;
    }

    /// <summary>
    /// Builds the downward starting velocity from minVel, for example (0, -100, 0).
    /// </summary>
    private void CalcDownForce()
    {
        m_MinVel = -Vector3.up * minVel;
    }

    /// <summary>
    /// Time advances before each Slerp, so the last step reaches or passes 1, and Slerp clamps it
    /// to the end rotation. It writes the rotation every frame, so any other rotation change made
    /// meanwhile is overwritten.
    /// </summary>
    protected IEnumerator LerpRotation(Quaternion _startRot, Quaternion _endRot, float _lerpTime)
    {
        float transTime = 0f;
        while (transTime <= _lerpTime)
        {
            transTime += Time.deltaTime;
            float lerp = transTime / _lerpTime;

            _transform.rotation = Quaternion.Slerp(_startRot, _endRot, lerp);

            yield return null;
        }
    }

    public BootEquip currentBootEquip { get; private set; }

    /// <summary>
    /// Refreshes the boots first. With under 6 s of HOVER left and the chute fully open, alpha
    /// swings between 1 and 0.6 at about 1.26 s per cycle. When HOVER ends, the chute fades out
    /// once.
    /// </summary>
    protected virtual void UpdatePowerupOverlays()
    {
        CheckForBoots();

        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.HOVER))
        {
            updatingChuteFlash = true;
            float powerupTimeRemaining = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerupTime(PowerUpType.HOVER);
            if (ChuteOverlay.IsPlaying("ChuteOpened") && powerupTimeRemaining < 6f)
            {
                float alpha = Mathf.Lerp(1f, 0.6f, (Mathf.Sin(Time.time * 5f) + 1f) / 2f);
                ChuteOverlay.color = new Color(1f, 1f, 1f, alpha);
            }
        }
        else if (updatingChuteFlash)
        {            
            ChuteOverlay.DOFade(0f, 0.5f);
            updatingChuteFlash = false;
        }
    }

    private bool updatingBootsFlash;

    private bool updatingChuteFlash;

    /// <summary>
    /// Boots are hidden while the drill spins and during the ship jump-off and death clips. They
    /// flash under 6 s remaining. After having been shown, they are lost once when the time runs
    /// out.
    /// </summary>
    private void CheckForBoots()
    {
        if (jCharInterface.instance.drillSpinning) {
            if (currentBootEquip != null) {
                currentBootEquip.renderer.enabled = false;
            }
        } else {
            if (currentBootEquip == null) {
                return;
            }

            float powerupTimeRemaining = LanteRia.Singleton<jPowerUpManager>.instance.GetBootsTimeRemaining();
            if (powerupTimeRemaining > 0f) {
                updatingBootsFlash = true;

                string currentClip = charAnimation.CurrentClip.name;

                if (currentClip == "Skydive-ShipJumpOff" || currentClip == "Skydive-ShipJumpOff-Loop" || currentClip == "Death" || currentClip == "DeathFallStart" || currentClip == "DeathFallStart_Backwards" || currentClip == "DeathFallLoop" ||
                    currentClip == "DeathBubbleStart" || currentClip == "DeathBubbleStart_Backwards" || currentClip == "DeathBubbleLoop") {
                    currentBootEquip.renderer.enabled = false;
                    return;
                }

                currentBootEquip.renderer.enabled = true;

                if (powerupTimeRemaining < 6f) {
                    float alpha = Mathf.Lerp(1f, 0.6f, (Mathf.Sin(Time.time * 5f) + 1f) / 2f);
                    currentBootEquip.sprite.color = new Color(1f, 1f, 1f, alpha);
                } else {
                    currentBootEquip.sprite.color = Color.white;
                }
            } else if (updatingBootsFlash) {
                LoseBoots();
                updatingBootsFlash = false;
            }
        }
    }

    /// <summary>
    /// Fades the boots, then hides the renderer, and spawns puffs parented to the character except
    /// in DIVE. currentBootEquip stays assigned; the updatingBootsFlash flag in CheckForBoots is
    /// what stops this from repeating.
    /// </summary>
    public void LoseBoots() {
        if (currentBootEquip != null) {          
            currentBootEquip.sprite.DOFade(0f, 0.5f).OnComplete(() => {
                currentBootEquip.renderer.enabled = false;
            });
            if (movementMode != eMovementMode.DIVE)
            {
                PoolManager.Pools["Persistent"].Spawn(currentBootEquip.equipPuffsName, currentBootEquip.animator.transform.position, Quaternion.identity, transform);
            }
        }
    }

    /// <summary>
    /// Turns all collider components in the hierarchy on or off; GetComponentsInChildren by default
    /// skips inactive objects.
    /// </summary>
    public void SetDeathColliders(bool on = false)
    {
        Collider[] componentsInChildren = GetComponentsInChildren<Collider>();
        foreach (Collider collider in componentsInChildren)
        {
            collider.enabled = on;
        }
    }

    /// <summary>
    /// Deactivates every boot and activates the matching one, synced to the character's current
    /// clip and frame. With no match all boots stay inactive and currentBootEquip is unchanged.
    /// </summary>
    public void EquipBoots(PowerUpType powerupType)
    {
        foreach (BootEquip bootEquip in bootEquips)
        {
            bootEquip.animator.gameObject.SetActive(false);

            BootEquip thisBootEquip = bootEquip;

            if (bootEquip.powerupTpe == powerupType)
            {
                currentBootEquip = thisBootEquip;

                thisBootEquip.animator.gameObject.SetActive(true);
                thisBootEquip.renderer.enabled = true;
                thisBootEquip.sprite.color = Color.white;

                PlayBootsAnim(charAnimation.CurrentClip.name, charAnimation.Animator.CurrentFrame);

                if (movementMode != eMovementMode.DIVE) {
                    PoolManager.Pools["Persistent"].Spawn(thisBootEquip.equipPuffsName, thisBootEquip.animator.transform.position, Quaternion.identity, transform);
                }
            }
        }
    }

    /// <summary>
    /// Plays and immediately pauses, so the boot clip never advances on its own; UpdateBootsAnim
    /// drives its frame. Death clips are skipped.
    /// </summary>
    public virtual void PlayBootsAnim(string animName, int playFromFrame = -1) {
        if (currentBootEquip == null) {
            return;
        }

        if (animName == "Death" || animName == "DeathFallStart" || animName == "DeathFallStart_Backwards" || animName == "DeathFallLoop" ||
            animName == "DeathBubbleStart" || animName == "DeathBubbleStart_Backwards" || animName == "DeathBubbleLoop") {
            return;
        }

        if (playFromFrame >= 0) {
            currentBootEquip.animator.PlayFromFrame(animName, playFromFrame);
        } else {
            currentBootEquip.animator.Play(animName);
        }

        currentBootEquip.animator.Pause();
    }

    /// <summary>
    /// Copies the character's current frame index to the boots every Update, so the overlay stays
    /// on the same frame as the character.
    /// </summary>
    public virtual void UpdateBootsAnim() {
        if(currentBootEquip == null) {
            return;
        }

        if(charAnimation.CurrentClip == null) {
            return;
        }

        string currentClip = charAnimation.CurrentClip.name;

        if(currentClip == "Death" || currentClip == "DeathFallStart" || currentClip == "DeathFallLoop" ||
            currentClip == "DeathBubbleStart" || currentClip == "DeathBubbleLoop") {
            return;
        }

        currentBootEquip.animator.SetFrame(charAnimation.Animator.CurrentFrame); 
	}

    /// <summary>
    /// While set, CacheInput replays JumpAnchor and ignores all player input.
    /// </summary>
    [HideInInspector]
    public bool forceAnchor;

    /// <summary>
    /// Selects the drill variants of the down smash effects and changes how CoveredLanding and
    /// HitDragon proceed.
    /// </summary>
    [HideInInspector]
    public bool doingDrillTop;
}
