/*
 * Drives a singleton Unity camera that follows the player through several modes held in
 * cameraState: running, loop, pocket, boss, skydive, landing, level editor and a death centering
 * pan. FixedUpdate works out the shake offset and calls the update method for the current mode.
 * Update runs the death pan, and it also runs the running mode while time is stopped and the
 * camera must keep moving. ChangeCamState does transition work keyed on both the old and new mode
 * before it stores the new one. Most modes build a desired position and move currentCameraPosition
 * a per-axis fraction of the gap each step, scaled by transSoftener. Named camera events stack on
 * top of this, with the newest one setting zoom, side offset, axis locks and time scaling, while
 * coroutines drive the skydive hand-off, landing zooms, bloom and speed-line fades.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LanteRia;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it as it is, and OnDestroy clears
    /// it.
    /// </summary>
    public static CameraManager instance = null;

    [Header("Camera Settings")]
    public Camera uiCam;

    #region Variables
    /// <summary>
    /// Seconds for the world 4 framing offset to blend in after the camera returns to running; zero
    /// or less skips the offset.
    /// </summary>
    [SerializeField]
    private float world4OffsetTime;
    #endregion

    [Header("Assign Child Refs")]
    public tk2dAnimatedSprite speedLinesSprite;
    [SerializeField]
    private Camera bgCam;
    [SerializeField]
    private float offsetYUphillMin = 0f;

    [HideInInspector]
    public PUCameraEffectManager camFX;
    /// <summary>
    /// Extra z zoom added to the running camera each step; camera events set it to the negated
    /// event zoom through SetZoom, so a positive event zoom pulls the camera back.
    /// </summary>
    [HideInInspector]
    public float zoomOut = 0;
    /// <summary>
    /// Target for moreXOffset, which moves toward it at 110 units per second in RunCam_Update
    /// rather than jumping.
    /// </summary>
    [HideInInspector]
    public float desiredXOffset = 0;
    /// <summary>
    /// When true the running camera may zoom out past the current world's zoom limit.
    /// </summary>
    [HideInInspector]
    public bool disableZoomLimit = false;

    /// <summary>
    /// The active mode; assign it through ChangeCamState, because transition setup such as clearing
    /// the death offset or starting the skydive sequence happens there.
    /// </summary>
    [HideInInspector]
    public CameraState cameraState;
    /// <summary>
    /// Copied from the active camera event; it is one of the three conditions folded into
    /// actualTimeScaleIndependent each Update.
    /// </summary>
    private bool timeScaleIndependent = false;
    /// <summary>
    /// While true the running camera's desired x is xLockVal instead of following the player; LockX
    /// only arms the lock, and DetermineDesiredCamPos engages it once the player is close enough.
    /// </summary>
    private bool xLocked = false;
    private float xLockVal;
    /// <summary>
    /// Same as xLocked but for the desired y and yLockVal.
    /// </summary>
    private bool yLocked = false;
    private float yLockVal;
    #region Vector3s
    /// <summary>
    /// Smoothed position that the running, loop, pocket and boss modes move toward
    /// desiredCameraPosition each step; the transform is set from it.
    /// </summary>
    private Vector3 currentCameraPosition;
    private Vector3 desiredCameraPosition;
    /// <summary>
    /// Extra distance behind the player for the head cam: 0 after ResetHeadCam, 80 after
    /// PullBackHeadCam.
    /// </summary>
    private float pullBackCam = 0;
    /// <summary>
    /// Offset from the player used by the skydive and landing modes; coroutines lerp it, and
    /// MatchCurrentCamPos rebuilds it from the live camera position.
    /// </summary>
    private Vector3 followOffset;
    /// <summary>
    /// Smoothed point that the skydive and landing cameras sit skydiveZoomDist away from.
    /// </summary>
    private Vector3 followPoint;
    /// <summary>
    /// Tilt applied to the skydive offset direction; eased toward divingTiltAngle and zeroed during
    /// dive transitions.
    /// </summary>
    private Vector3 rotationOffsetEulers;
    #endregion

    /// <summary>
    /// SmoothDamp velocity state for the skydive and landing follow point.
    /// </summary>
    private Vector3 followVel;
    /// <summary>
    /// SmoothDamp velocity state for DampZoom.
    /// </summary>
    private float zoomVel;

    /// <summary>
    /// Vertical framing offset that moves toward the hill- and distance-dependent target at
    /// offsetYSpeed units per second.
    /// </summary>
    private float currentOffsetY = 0;
    private float moreXOffset = 0;

    /// <summary>
    /// Width over height, read once in Start; it scales offsetX so wider screens look farther
    /// ahead, e.g. 16:9 gives 1.78 × 15 ≈ 26.7 units.
    /// </summary>
    private float screenRatio;
    /// <summary>
    /// Roll in degrees applied by the running, loop, pocket and boss modes; it also shifts the
    /// running camera's desired x and y.
    /// </summary>
    [HideInInspector]
    public float zRot;

    /// <summary>
    /// Read by DetermineDesiredCamPos, which treats values between 0 and 90 and between 270 and 360
    /// as the two slope directions.
    /// </summary>
    private float surfaceAngle = 0;
    /// <summary>
    /// Height correction subtracted from the desired y, kept between -25 and 20.
    /// </summary>
    private float surfaceHeightAdjustment = 0;
    /// <summary>
    /// Ground reference y minus player y, recomputed each running step; it is negative when the
    /// player is above groundY.
    /// </summary>
    private float distanceToDragon = 0;

    /// <summary>
    /// When true the running and boss modes leave the camera where it is.
    /// </summary>
    [HideInInspector]
    public bool totalCamFreeze = false;
    /// <summary>
    /// Shifts the boss camera's x by -0.8 × bossStartZoom × bossPan during its intro zoom.
    /// </summary>
    private float bossPan = 0;

    private bool isHeadCam = false;

    /// <summary>
    /// Seconds spent in boss mode, capped at 22; set to zero when boss mode leads into a skydive
    /// and on each step while the head cam is active in running mode.
    /// </summary>
    private float bossCamTimer = 0;

    /// <summary>
    /// Distance below which the player counts as close to the ground reference; it is also the
    /// clamp range for the running camera's distance input.
    /// </summary>
    [SerializeField]
    private float distToDragonThreshold = 30;
    /// <summary>
    /// Overall rate of the running camera's proportional approach.
    /// </summary>
    [SerializeField]
    private float cameraMovementSpeed = 9.2f;
    /// <summary>
    /// Zoom per unit of ground distance: the close value applies only when both axes are locked and
    /// the player is under the threshold.
    /// </summary>
    [SerializeField]
    private float speedZoomMultiplierCloseToDragon = .7f, speedZoomMultiplierFarFromDragon = .8f;

    [Header("Down Smash Cam")]
    [SerializeField]
    private bool doDownSmashCam = true;
    /// <summary>
    /// Per-character down smash values: WhoAmI 0 takes the Syd set and every other value takes the
    /// Stan set.
    /// </summary>
    [SerializeField]
    private float downSmashTransSoftSyd = .9f;
    [SerializeField]
    private float downSmashYAmtSyd = 90;
    [SerializeField]
    private float downSmashZoomSyd = 10;
    [SerializeField]
    private float downSmashTransSoftStan = .9f;
    [SerializeField]
    private float downSmashYAmtStan = 70;
    [SerializeField]
    private float downSmashZoomStan = 10;

    /// <summary>
    /// Below this ground distance the down smash drop is cut to the distance itself. maxDistSyd
    /// also serves as the world 5 landing zoom, and maxDistStan as the shake oscillation rate.
    /// </summary>
    private const float maxDistSyd = 45f, maxDistStan = 50f;

    [Header("FOVs")]
    [SerializeField]
    private float fovTweenTimeToSkydive = 10;
    [SerializeField]
    private float fovTweenTimeToDefault = 1;
    /// <summary>
    /// Also assigned to the main camera in Awake.
    /// </summary>
    [SerializeField]
    private float defaultFOV = 80;
    [SerializeField]
    private float skydiveFOV = 60;

    /// <summary>
    /// Added to the distance threshold after a world 5 landing, widening the close zone from 30 to
    /// 55 units with the default threshold.
    /// </summary>
    private const float WORLD_5_ZONE2_BUFFER = 25f;

    #region World Zoom Limits
    [Header("Level Zooms")]
    [SerializeField]
    private float zoomLimit = -145;
    [SerializeField]
    private float world4ZoomLimit = -300;
    [SerializeField]
    private float world4Zoom = -30;

    [SerializeField]
    private Vector2 world4Offset = new Vector2();
    [SerializeField]
    private float world5ZoomLimit = -400;
    [SerializeField]
    private float world5Zoom = -100;
    [SerializeField]
    private Vector2 world5Offset = new Vector2(-35, -20);
    [SerializeField]
    private float world5OffsetTime = 4f;
    [SerializeField]
    private float world6Zoom = 10;
    [SerializeField]
    private Vector2 world6Offset = new Vector2(0, 10);
    [SerializeField]
    private float world6OffsetTime = 4f;
    [SerializeField]
    private float world6ZoomLimit = -300;
    #endregion

    #region Offsets
    [Header("Offsets")]
    [SerializeField]
    private float offsetX = 15.0f;   // How much ahead of the player we look
    [SerializeField]
    private float offsetYSpeed = 20;
    /// <summary>
    /// Base vertical offsets for the near and far zones; hill amounts are added to the base of the
    /// current zone.
    /// </summary>
    [SerializeField]
    private float offsetYCloseToDragon = 11;
    [SerializeField]
    private float offsetYFarFromDragon = 30;
    /// <summary>
    /// Hill offsets at the steepest angle; the Min values apply at the starting angle, and slopes
    /// in between blend linearly.
    /// </summary>
    [SerializeField]
    private float offsetYDownhill = -40;
    [SerializeField]
    private float offsetYUphill = -40;
    [SerializeField]
    private float offsetYDownhillMin = -20;

    /// <summary>
    /// Distance EndingCam moves the camera upward.
    /// </summary>
    private const float ENDING_PAN_Y = 4370;
    /// <summary>
    /// Extra z shift at full downhill slope, scaled the same way as the vertical hill offset.
    /// </summary>
    [SerializeField]
    private float offsetZDownhill = -20;
    [HideInInspector]
    public Transform _transform;
    [SerializeField]
    private float offsetZUphill = -20;
    /// <summary>
    /// Hill offsets apply only while the distance to the ground reference is within this many
    /// thresholds, 60 units with the defaults.
    /// </summary>
    [SerializeField]
    private float distToDragonMultiplierForHillAdjust = 2;

    [Tooltip("At what ground angle should we start applying the hill offset?")]
    [SerializeField]
    private float minGroundAngleThreshold = 10f;

    [Tooltip("At what ground angle should the hill offset be at max?")]
    [SerializeField]
    private float maxGroundAngleThreshold = 45f;

    private const float W5FLOOR_ABOVE_FLOOR_DEFAULT = 85f;
    /// <summary>
    /// Also used as the world 6 landing zoom distance.
    /// </summary>
    private const float W5FLOOR_ABOVE_FLOOR_CLOSE = 60f;
    private const float W5FLOOR_DEFAULT_ZOOM = 160f;
    private const float W5FLOOR_BUFFER = -200f;
    private float w5groundPosY = W5FLOOR_DEFAULT_ZOOM;
    #endregion

    private Vector3 transSoftener = Vector3.one;
    // Trans Softener -------------------------------------
    //        Why?
    // For lerps, smooth damps, ets.
    // Allows camera to act like we are on a slide when moving slow
    // --------------------------------------------------

    [Header("Old Stuff That Could Ruin Everything")]
    [SerializeField]
    private float diffModifierX = .25f;
    [SerializeField]
    private float diffModifierY = .62f;
    [SerializeField]
    private float diffModifierZ = .09f;

    /// <summary>
    /// Added to each step's zoom to form the pull on the running camera's x, which is scaled by
    /// -0.35.
    /// </summary>
    [SerializeField]
    private float pullLeftAmount = 84;

    /// <summary>
    /// Starting extra distance of the boss intro zoom and how fast it shrinks per second;
    /// SetBossStartZoom resets both.
    /// </summary>
    private float bossStartZoomPlace = 120;
    private float bossStartZoomSpeed = 4.5f;

    /// <summary>
    /// Pending lock requests, turned into xLocked and yLocked once the player is within distToLock.
    /// </summary>
    private bool toLockX = false;
    private bool toLockY = false;
    /// <summary>
    /// Shared by both axes, so a later LockX or LockY overrides the earlier distance; zero engages
    /// a lock at once.
    /// </summary>
    private float distToLock = 0;
    /// <summary>
    /// Added to the boss camera's desired position; set through SetAdditionalBossOffset.
    /// </summary>
    private Vector3 bossAdditionalOffset = Vector3.zero;
    /// <summary>
    /// Hold flag for DoBloomEffect; clearing it ends the hold and starts the fade out.
    /// </summary>
    private bool bloomOn = false;

    [Header("Skydive & Landing Cam Settings")]
    [SerializeField]
    private Vector3 divingTiltAngle = new Vector3(-20f, 0f, 0f);
    /// <summary>
    /// SmoothDamp time for the diving follow point; sdDampFirstLanding is the much shorter time
    /// used by the landing modes.
    /// </summary>
    [SerializeField]
    private float sdDampTime = .06f;
    [SerializeField]
    private float sdDampFirstLanding = 0.01f;
    /// <summary>
    /// Distance between the follow point and the camera in skydive and landing modes, changed by
    /// DampZoom and MatchCurrentCamPos.
    /// </summary>
    private float skydiveZoomDist = 30f;

    [HideInInspector]
    public Camera _camera;
    private Transform playerTransform;

    private AudioSource speedLinesAudio;
    /// <summary>
    /// Kept so that later show or close calls can stop or finish fades that are still running.
    /// </summary>
    private Tween speedLinesTween, speedLinesVolTween;
    /// <summary>
    /// speedLinesAllowed is set by InitSpeedLines and cleared by a blocking close; ShowSpeedLines
    /// does nothing without it.
    /// </summary>
    private bool speedLinesOn = false, speedLinesAllowed = false;
    private const float speedLinesFadeTime = 1, speedLinesVol = .25f;

    [Header("Level Editor Cam Settings")]
    [SerializeField]
    private float editorZoomSpeed = 1200;
    [SerializeField]
    private float edtiorPanSpeed = 40;

    private Bloom bloomEffect;

    /// <summary>
    /// shakeSpeed damps the oscillation: StartShake sets it to 1 and it falls by one per second of
    /// shake.
    /// </summary>
    private float shakeSpeed = 40.0f;
    private float shakeAmplitude = 1.0f;
    /// <summary>
    /// Added to the running and boss camera positions; zero when no shake is active.
    /// </summary>
    private Vector3 shakeVector;
    private float shakeTime = 0;
    private float totalShakeTime = 0;

    /// <summary>
    /// Length of the death pan in seconds, after which the camera switches to OFF.
    /// </summary>
    private const float deathCamTime = 2f;
    private float deathTimer = 0f;
    /// <summary>
    /// Player position minus camera position, captured on the first frame of the death pan; null
    /// means it has not been captured yet.
    /// </summary>
    private Vector3? deathOffset = null;
    private float deathYPos = 0;

    /// <summary>
    /// Fixed camera x, z offset from the player, and the x range around the center that keeps
    /// pocket mode.
    /// </summary>
    private float PocketCenterX = 0;
    private float PocketZoom = 0;
    private float PocketResetRange = 0;

    private Ease endingPanEase = Ease.InOutSine;

    /// <summary>
    /// Active camera events by name; camEventsList keeps their order, and its last entry is the one
    /// applied.
    /// </summary>
    private Dictionary<string, CameraEvent> camEventsDict;
    private List<string> camEventsList;

    /// <summary>
    /// Recomputed each Update; when true, the smoothing, shake and lerps step with unscaled time.
    /// </summary>
    private bool actualTimeScaleIndependent = false;

    private float PixelateSpeed = 1, PixelateTarget = 1, CurrentPixelateValue = 1;

    /// <summary>
    /// Set by a world 5 landing and cleared when a skydive starts; it widens the distance
    /// threshold.
    /// </summary>
    private bool inWorld5 = false;
    /// <summary>
    /// Previous desired z, used to keep the camera from moving closer while the death cam is on.
    /// </summary>
    private float lastZ = 0f;
    /// <summary>
    /// True when the clamped ground distance reaches the threshold, meaning the player is at least
    /// that far from the ground reference.
    /// </summary>
    public bool camZone2 { get; private set; }

    // Use this for initialization
    private void Awake()
    {
        // Caches components and hides the speed lines and bloom until they are asked for; starting
        // in OFF means the first ChangeCamState goes through the OFF transitions.
        _transform = transform;

        _camera = GetComponent<Camera>();
        camFX = GetComponent<PUCameraEffectManager>();
        if (instance == null)
        {
            instance = this;
        }
        cameraState = CameraState.OFF;

        // speedLinesSprite must be assigned and carry an AudioSource.
        speedLinesAudio = speedLinesSprite.GetComponent<AudioSource>();
        speedLinesSprite.color = new Color(1, 1, 1, 0);
        speedLinesSprite.gameObject.SetActive(false);

        camEventsDict = new Dictionary<string, CameraEvent>();
        camEventsList = new List<string>();

        _camera.fieldOfView = defaultFOV;

        bloomEffect = GetComponent<Bloom>();
        bloomEffect.bloomIntensity = 0;
        bloomEffect.enabled = false;
    }
    private void OnDestroy()
    {
        instance = null;
    }
    void Start()
    {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
        // Requires jCharInterface.instance to exist by the time this Start runs.
        playerTransform = jCharInterface.instance._transform;
        currentCameraPosition = playerTransform.position;
        followPoint = playerTransform.position;
        screenRatio = (float)Screen.width / (float)Screen.height;
        zRot = 0f;
        // The level editor starts in landing mode, which from OFF runs LandingSequence.
        if (LoadingManager.CurrentGameState == GameState.LevelEditor)
        {
            ChangeCamState(CameraState.LANDING);
        }
    }
    void Update()
    {
        // Camera timing ignores Time.timeScale when an event asks for it, when the player died
        // without quitting, or during a down smash hit pause.
        actualTimeScaleIndependent = timeScaleIndependent || (jCharInterface.instance.dead == true && jCharInterface.instance.deadCuzQuit == false) || (doDownSmashCam && jCharInterface.instance.movement.doingDownSmash && jCharInterface.instance.movement.doingDownSmashHitPause);
        // FixedUpdate is not called while Time.timeScale is 0, so in that case the running camera
        // is stepped here instead.
        if (actualTimeScaleIndependent && Time.timeScale == 0 && cameraState == CameraState.RUNNING)
        {
            RunCam_Update();
        }
        // The death pan runs here; FixedUpdate does nothing for CENTER.
        if (cameraState == CameraState.CENTER)
        {
            CenterCamDeath_Update();
        }
    }

    void FixedUpdate()
    {
        // we are in a loading screen, cancel
        if (LoadingManager.instance != null && LoadingManager.instance.isLoading)
            return;

        if (shakeTime > 0)
        {
            shakeTime -= actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            shakeSpeed -= actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            if (shakeSpeed < 0)
            {
                shakeSpeed = 0;
            }

            // Shake grows with z distance: mod is 1 at the player's depth and 2 at 145 units or
            // more, e.g. 72.5 gives 1.5.
            float distancePercent01 = (Mathf.Abs(transform.position.z - playerTransform.position.z) / 145f);
            float mod = Mathf.Lerp(1f, 2f, distancePercent01);

            // Only x shakes: (1 - sin(elapsed × 50) × 2 × shakeSpeed) × amplitude × mod, where 50
            // is the value of maxDistStan.
            shakeVector = new Vector3(1.0f - Mathf.Sin((totalShakeTime - shakeTime) * maxDistStan) * 2.0f * shakeSpeed, 0, 0) * shakeAmplitude * mod;
        }
        else
        {
            shakeVector = Vector3.zero;
        }

        switch (cameraState)
        {
            case CameraState.CENTER:
                break;
            case CameraState.POCKET:
                PocketCam_Update();
                break;
            case CameraState.EDITOR:
                // Editor depth is -120 plus editorZ, which EditorCam_Update keeps at or below
                // zero; a change made by the scroll wheel shows on the next step.
                _transform.position = new Vector3(transform.position.x, transform.position.y, -120f + editorZ);
                EditorCam_Update();
                break;
            case CameraState.RUNNING:
                RunCam_Update();
                break;
            case CameraState.SKYDIVE:
                SkyDiveCam_Update();
                break;
            case CameraState.BOSS:
                BossCam_Update();
                break;
            case CameraState.LANDING:
                LandingCam_Update();
                break;
            // First landing shares the landing update; only the transition into it differs.
            case CameraState.FIRST_LANDING:
                LandingCam_Update();
                break;
            case CameraState.LOOP:
                LoopCam_Update();
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Transition work depends on both the old and new mode and runs before cameraState is
    /// replaced; pairs with no case, such as leaving POCKET, only switch the mode.
    /// </summary>
    public void ChangeCamState(CameraState _eMode)
    {
        switch (cameraState)
        {
            case CameraState.RUNNING:
                switch (_eMode)
                {
                    case CameraState.SKYDIVE:
                        InitSpeedLines();
                        StartCoroutine(JumpOffSeq());
                        break;
                    case CameraState.LOOP:
                        // SOFTEN!!!!!
                        transSoftener.x = 0f;
                        transSoftener.y = 0f;
                        break;
                    case CameraState.BOSS:
                        // GLIDE!!!!
                        SetCamPos(_transform.position);
                        break;
                    case CameraState.CENTER:
                        // Clearing deathOffset makes CenterCamDeath_Update capture a new offset on
                        // its first frame.
                        deathOffset = null;
                        deathTimer = 0;
                        break;
                    case CameraState.ENDING:
                        break;
                }
                break;
            case CameraState.LOOP:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        // SOFTEN!!!!!
                        transSoftener.x = .5f;
                        transSoftener.y = .5f;
                        break;
                }
                break;
            case CameraState.SKYDIVE:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        // Entering running from skydive, boss or landing drops the head cam,
                        // restarts the world offset blend and anchors the smoothed position at the
                        // live transform so the camera does not jump.
                        isHeadCam = false;
                        headCamAngle = 0;
                        SetCamPos(_transform.position);
                        // The landing height becomes the new ground reference for
                        // distanceToDragon.
                        jCharInterface.instance.groundY = playerTransform.position.y;
                        worldOffsetTimer = 0f;
                        break;
                    case CameraState.LANDING:
                        LandingSequence();
                        break;
                }
                break;
            case CameraState.BOSS:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        isHeadCam = false;
                        headCamAngle = 0;
                        SetCamPos(_transform.position);
                        worldOffsetTimer = 0f;
                        break;
                    case CameraState.SKYDIVE:
                        bossCamTimer = 0;
                        StartCoroutine(JumpOffSeq());
                        InitSpeedLines();
                        break;
                }
                break;
            case CameraState.LANDING:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        isHeadCam = false;
                        headCamAngle = 0;
                        SetCamPos(_transform.position);
                        worldOffsetTimer = 0f;
                        break;
                }
                break;
            case CameraState.OFF:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        SetCamPos(_transform.position);
                        worldOffsetTimer = 0f;
                        break;
                    case CameraState.LANDING:
                        LandingSequence();
                        break;
                    case CameraState.FIRST_LANDING:
                        FirstLanding();
                        break;
                }
                break;
            case CameraState.FIRST_LANDING:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        isHeadCam = false;
                        headCamAngle = 0;
                        SetCamPos(_transform.position);
                        worldOffsetTimer = 0f;
                        break;
                }
                break;
            case CameraState.CENTER:
                switch (_eMode)
                {
                    case CameraState.RUNNING:
                        SetCamPos(_transform.position);
                        worldOffsetTimer = 0f;
                        break;
                }
                break;
        }

        cameraState = _eMode;
    }

    /// <summary>
    /// Places the camera skydiveZoomDist behind the follow point along the player's rotated, tilted
    /// forward direction; with no tilt, identity rotation and distance 30 it sits 30 units down z
    /// from the point.
    /// </summary>
    private void SkyDiveCam_Update()
    {
        UpdateFollowPoint();

        if (jCharInterface.instance.movement.diveState == jBaseMovement.eDiveState.TRANSITION)
        {
            // fix the rotation when transitioning a dive
            _transform.rotation = playerTransform.rotation;
            rotationOffsetEulers = Vector3.zero;
        }
        else
        {
            // Eases 20% of the way to the dive tilt each step while iTween turns the camera toward
            // the player.
            rotationOffsetEulers = Vector3.Lerp(rotationOffsetEulers, divingTiltAngle, .2f);

            iTween.LookUpdate(gameObject, jCharInterface.instance._transform.position, 20);
        }

        Vector3 offset = Quaternion.Euler(rotationOffsetEulers) * Vector3.forward;
        _transform.position = followPoint - playerTransform.rotation * offset * skydiveZoomDist;
    }

    /// <summary>
    /// Only DIVING and TRANSITION move the follow point; other dive states leave it where it was.
    /// In DIVING, x and z are smoothed but y snaps, so the vertical fall is not lagged.
    /// </summary>
    private void UpdateFollowPoint()
    {
        Vector3 goalPoint = playerTransform.position + followOffset;
        switch (jCharInterface.instance.movement.diveState)
        {
            case jBaseMovement.eDiveState.DIVING:
                followPoint = Vector3.SmoothDamp(followPoint, goalPoint, ref followVel, sdDampTime);
                followPoint.y = goalPoint.y;
                break;
            case jBaseMovement.eDiveState.TRANSITION:
                followPoint = goalPoint;
                break;
        }
    }

    /// <summary>
    /// Almost snaps to the player plus offset, since sdDampFirstLanding defaults to 0.01 s, and
    /// backs off along the camera's own forward axis rather than the player's rotation.
    /// </summary>
    private void LandingCam_Update()
    {
        Vector3 goalPoint = playerTransform.position + followOffset;
        followPoint = Vector3.SmoothDamp(followPoint, goalPoint, ref followVel, sdDampFirstLanding);

        _transform.position = followPoint - _transform.rotation * Vector3.forward * skydiveZoomDist;
    }

    /// <summary>
    /// Updates the side offset, measures the distance to the ground reference, gets a target from
    /// DetermineDesiredCamPos, then closes a per-axis fraction of the gap. With an x gap of 100,
    /// modifier 0.25, softener 1, speed 9.2 and a 0.02 s step, the camera moves 4.6 units.
    /// </summary>
    private void RunCam_Update()
    {
        if (totalCamFreeze)
        {
            return;
        }

        //This is for arachnomancer powerup
        if (moreXOffset < desiredXOffset)
        {
            // Ramps at 110 units per second and stops exactly on the target, e.g. going from 0 to
            // 55 takes 0.5 s.
            moreXOffset += (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * 110;
            if (moreXOffset >= desiredXOffset)
            {
                moreXOffset = desiredXOffset;
            }
        }
        else if (moreXOffset > desiredXOffset)
        {
            moreXOffset -= (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * 110;
            if (moreXOffset <= desiredXOffset)
            {
                moreXOffset = desiredXOffset;
            }
        }

        // Positive when the player is below groundY; the clamp keeps only the above-ground part,
        // down to minus the threshold, e.g. 50 units above with threshold 30 gives -30.
        distanceToDragon = jCharInterface.instance.groundY - playerTransform.position.y;
        float clampedDistToDragon = distToDragonThreshold;
        if (inWorld5)
        {
            clampedDistToDragon += WORLD_5_ZONE2_BUFFER;
        }
        float clampDist = Mathf.Clamp(distanceToDragon, -clampedDistToDragon, 0);

        DetermineDesiredCamPos(clampDist);

        // The change in position since last frame
        Vector3 posDiff = currentCameraPosition - desiredCameraPosition;

        // Camera smoothing modifiers
        posDiff.z *= diffModifierZ * transSoftener.z;
        posDiff.x *= diffModifierX * transSoftener.x;

        // When a forced zoom is far out and the camera is more than 30 units ahead of its target
        // in z, the scaled x and z gaps are capped so that the catch-up step stays bounded.
        if (forceCamZoomVal < -80 && (currentCameraPosition.z - desiredCameraPosition.z) > 30)
        {
            if (posDiff.x < -9)
            {
                posDiff.x = -9;
            }
            if (posDiff.z > 4)
            {
                posDiff.z = 4;
            }
        }

        float pullLeft = 0;

        posDiff.y *= diffModifierY * transSoftener.y;

        // Move camera
        currentCameraPosition -= (posDiff)    * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * cameraMovementSpeed + new Vector3(0, -pullLeft, 0);

        // Shake goes onto the transform only, so it never builds up in the smoothed position.
        _transform.position = currentCameraPosition + shakeVector;
        if (!isHeadCam)
        {
            // In head cam mode the rotation is left as it is.
            _transform.rotation = Quaternion.Euler(_transform.rotation.x, _transform.rotation.y, zRot);
        }
    }

    /// <summary>
    /// Seconds since entering running; it drives the world framing offset blend and is reset by
    /// ChangeCamState.
    /// </summary>
    private float worldOffsetTimer = 0f;

    /// <summary>
    /// Builds desiredCameraPosition from the clamped ground distance: a head cam offset in worlds
    /// below 5, otherwise speed zoom, slope and hill offsets, power-up and world adjustments,
    /// pending axis locks and the down smash drop. It also raises transSoftener toward 1 and
    /// updates camZone2 and lastZ, so it must run once per running step.
    /// </summary>
    void DetermineDesiredCamPos(float distToGround)
    {
        // The softener recovers toward 1 by the unscaled delta when time independent, otherwise by
        // 0.3 of the scaled delta, so from 0.01 it takes about 3.3 s of scaled time.
        transSoftener.x += (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * .3f);
        transSoftener.y += (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * .3f);
        transSoftener.z += (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * .3f);

        if (transSoftener.x > 1.0f)
        {
            transSoftener.x = 1.0f;
        }
        if (transSoftener.y > 1.0f)
        {
            transSoftener.y = 1.0f;
        }
        if (transSoftener.z > 1.0f)
        {
            transSoftener.z = 1.0f;
        }

        // Head cam: a fixed offset 65 units ahead, 5 below and 40 back, or 120 back after
        // PullBackHeadCam.
        if (isHeadCam && LoadingManager.instance.currentWorld < 5)
        {
            bossCamTimer = 0;
            desiredCameraPosition = new Vector3(-10f + playerTransform.position.x + 75, playerTransform.position.y - 5.0f, playerTransform.position.z + (-40f - pullBackCam));
            // Keeps the head cam angle at 11 or less; BossCam_Update later turns it back down to
            // 0.
            if (headCamAngle > 11)
            {
                headCamAngle = 11;
            }
        }
        else
        {
            float dist = Mathf.Abs(distToGround);

            // the camera should zoom out at high speeds
            float zoomout = jCharInterface.instance._rigidbody.velocity.x * .4f;
            if ((bool)jCharInterface.instance.movement.bullRef)
            {
                transSoftener.x = .9f;
                zoomout = jCharInterface.instance.movement.bullRef._enemyWalker.m_MyRigidbody.velocity.x * .4f;
            }

            // how zoomed in should the camera be overall? variable with distance to ground
            float zoomToDragon = -zoomout + distToGround * ((dist < distToDragonThreshold && xLocked && yLocked) ? speedZoomMultiplierCloseToDragon : speedZoomMultiplierFarFromDragon) + -46f;

            zoomToDragon = Mathf.Clamp(zoomToDragon, -110, -20);


            // Below -100 the distance becomes minus the threshold minus 1.2 times the excess,
            // capped at -7; e.g. -110 with threshold 110 gives -110 + 12 = -98.
            if (distToGround < -100)
            {
                float extraDist = distToGround + 100;
                distToGround = -distToDragonThreshold - (extraDist) * 1.2f;
                if (distToGround > -7f)
                {
                    distToGround = -7f;
                }
            }

            // Values between 0 and 90 lower the adjustment by half the angle per second, down to
            // -25; values between 270 and 360 raise it by 360 minus the angle per second, up to
            // 20.
            if ((surfaceAngle > 0) && (surfaceAngle < 90))
            {
                surfaceHeightAdjustment -= (surfaceAngle) * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * .5f;
                if (surfaceHeightAdjustment < -25)
                {
                    surfaceHeightAdjustment = -25;
                }
            }

            if ((surfaceAngle > 270) && (surfaceAngle < 360))
            {
                surfaceHeightAdjustment += (360 - surfaceAngle) * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime);
                if (surfaceHeightAdjustment > 20)
                {
                    surfaceHeightAdjustment = 20;
                }
            }

            // On near-level ground the adjustment drifts back to zero at 12 units per scaled
            // second.
            if (surfaceAngle < 5 && surfaceAngle > -5)
            {
                if (surfaceHeightAdjustment > 0)
                {
                    surfaceHeightAdjustment -= (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * 12);
                    if (surfaceHeightAdjustment <= 0)
                    {
                        surfaceHeightAdjustment = 0;
                    }
                }

                if (surfaceHeightAdjustment < 0)
                {
                    surfaceHeightAdjustment += (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * 12);

                    if (surfaceHeightAdjustment >= 0)
                    {
                        surfaceHeightAdjustment = 0;
                    }
                }
            }

            float heightAdjustment = -8;

            // Binoculars raise the view by 30, but only while neither axis is locked.
            if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BINOCULARS) && !xLocked && !yLocked)
            {
                heightAdjustment = -30;
                if (LanteRia.Singleton<jPowerUpManager>.instance.GetPowerupCountdown(PowerUpType.BINOCULARS) == true)
                {
                    float countDownTimer = LanteRia.Singleton<jPowerUpManager>.instance.GetPowerupTime(PowerUpType.BINOCULARS);
                    // Mathf.Lerp clamps, so a countdown value of 3 or more keeps -30 and a value
                    // of 1.5 gives -15.
                    heightAdjustment = Mathf.Lerp(-30, 0, (3 - countDownTimer) / 3);
                }
            }


            Vector2 worldOffset = new Vector2();
            float worldzoom = 0;
            float zoomLimitToApply = zoomLimit;
            float offsetTime = 0;
            // Worlds 4, 5 and 6 each swap in their own framing offset, blend time, extra zoom and
            // zoom limit; other worlds keep zoomLimit and no offset.
            if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 4)
            {
                worldOffset = world4Offset;
                offsetTime = world4OffsetTime;
                worldzoom = world4Zoom;
                zoomLimitToApply = world4ZoomLimit;
            }
            else if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 5)
            {
                worldOffset = world5Offset;
                offsetTime = this.world5OffsetTime;
                worldzoom = world5Zoom;
                zoomLimitToApply = world5ZoomLimit;
            }
            else if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 6)
            {
                worldOffset = world6Offset;
                offsetTime = this.world6OffsetTime;
                worldzoom = world6Zoom;
                zoomLimitToApply = world6ZoomLimit;
            }

            Vector2 offsetToApply = Vector2.zero;
            if (offsetTime > 0f)
            {
                // Vector2.Lerp clamps, so the offset grows from zero to the world offset and then
                // holds; e.g. world 5 after 2 of 4 s gives (-17.5, -10). The timer always uses
                // scaled time.
                offsetToApply = Vector2.Lerp(Vector2.zero, worldOffset, worldOffsetTimer / offsetTime);
                worldOffsetTimer += Time.deltaTime;
            }

            // Example outside worlds 4 to 6: speed zoom -90, zoomOut -40 and height -8 give -138,
            // inside the default limit of -145; zoomOut -60 would give -158, raised to -145.
            float zoomThisFrame = zoomToDragon + zoomOut + heightAdjustment + worldzoom;

            if (!disableZoomLimit)
            {
                // don't zoom out past this point
                if (zoomThisFrame < zoomLimitToApply)
                {
                    zoomThisFrame = zoomLimitToApply;
                }
            }

            // The pull follows the zoom, so the farther out the camera is, the more its x is
            // shifted by the -0.35 factor below.
            float pullLeftThisFrame = pullLeftAmount + zoomThisFrame;

            float desiredOffsetY = currentOffsetY;
            float desiredAdditionalOffsetZ = 0;
            float bullAngle = jCharInterface.instance.movement.BoneCollider.defaultBoneAngleAlwaysUpdated;
            float actualDistThreshold = distToDragonThreshold;

            if (inWorld5)
            {
                actualDistThreshold += WORLD_5_ZONE2_BUFFER;
            }

            camZone2 = dist >= actualDistThreshold;

            float offsetYCamera = camZone2 ? offsetYFarFromDragon : offsetYCloseToDragon;

            // Adjust height offset if dragon is close or far away
            if (Mathf.Abs(distanceToDragon) <= actualDistThreshold * distToDragonMultiplierForHillAdjust)
            {
                if ((bullAngle > 180) && (bullAngle < (360 - minGroundAngleThreshold)))
                {
                    // Going downhill

                    float bullAnglePercent01 = Mathf.Clamp01((360 - bullAngle - minGroundAngleThreshold) / (maxGroundAngleThreshold - minGroundAngleThreshold));

                    desiredOffsetY = offsetYCamera + Mathf.Lerp(offsetYDownhillMin, offsetYDownhill, bullAnglePercent01);
                    desiredAdditionalOffsetZ = Mathf.Lerp(0f, offsetZDownhill, bullAnglePercent01);
                }
                else if ((bullAngle < 180) && (bullAngle > (minGroundAngleThreshold)))
                {
                    // Going uphill


                    float bullAnglePercent01 = Mathf.Clamp01((bullAngle - minGroundAngleThreshold) / (maxGroundAngleThreshold - minGroundAngleThreshold));

                    desiredOffsetY = (offsetYCamera + Mathf.Lerp(offsetYUphillMin, offsetYUphill, bullAnglePercent01));
                    desiredAdditionalOffsetZ = Mathf.Lerp(0f, offsetZUphill, bullAnglePercent01);

                }
                else
                {
                    desiredOffsetY = offsetYCamera;
                }
            }
            else
            {
                desiredOffsetY = offsetYFarFromDragon;
            }

            // slowly offset the camera so that it doesn't go directly to looking up or down a hill
            if (currentOffsetY < desiredOffsetY)
            {
                currentOffsetY += offsetYSpeed * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime);
                if (currentOffsetY > desiredOffsetY)
                {
                    currentOffsetY = desiredOffsetY;
                }
            }
            else if (currentOffsetY > desiredOffsetY)
            {
                currentOffsetY -= offsetYSpeed * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime);
                if (currentOffsetY < desiredOffsetY)
                {
                    currentOffsetY = desiredOffsetY;
                }
            }

            // A pending lock engages when the player is within distToLock of the lock value, or at
            // once if that distance is zero; dropping the softener to 0.01 makes the camera glide
            // onto the lock as the softener recovers.
            if (toLockX)
            {
                if (distToLock == 0 || Mathf.Abs(jCharInterface.instance._transform.position.x - xLockVal) < distToLock)
                {
                    xLocked = true;

                    transSoftener.x = .01f;
                    toLockX = false;
                }
            }
            if (toLockY)
            {
                if (distToLock == 0 || Mathf.Abs(jCharInterface.instance._transform.position.y - yLockVal) < distToLock)
                {
                    yLocked = true;
                    transSoftener.y = .01f;
                    toLockY = false;
                }
            }

            float additionalY = 0;
            float additionalZ = 0;

            if (doDownSmashCam && jCharInterface.instance.movement.doingDownSmashCam)
            {
                // The down smash sets the y softener outright and adds a drop and zoom that depend
                // on the character.
                transSoftener.y = ((int)jCharInterface.instance.WhoAmI == 0) ? downSmashTransSoftSyd : downSmashTransSoftStan;
                additionalY = ((int)jCharInterface.instance.WhoAmI == 0) ? downSmashYAmtSyd : downSmashYAmtStan;
                additionalZ = ((int)jCharInterface.instance.WhoAmI == 0) ? downSmashZoomSyd : downSmashZoomStan;

                // Near the ground the drop shrinks to the ground distance: additionalY -
                // (additionalY - dist) equals dist, e.g. 20 for a Syd smash 20 units up instead of
                // 90.
                var diff = additionalY - dist;

                if (dist < ((int)jCharInterface.instance.WhoAmI == 0 ? maxDistSyd : maxDistStan))
                {
                    additionalY -= diff;
                }
            }

            // A locked axis uses its lock value as it stands, but the world offset below is still
            // added to it.
            float desiredPositionX = xLocked ? xLockVal : -pullLeftThisFrame * .35f + playerTransform.position.x - zoomToDragon * .37f + zoomout * (1.0f) + offsetX * screenRatio - distToGround * .3f - Mathf.Abs(-zRot * .2f) + moreXOffset + forceCamZoomOffsetX;
            desiredPositionX += offsetToApply.x;

            float desiredPositionY = yLocked ? yLockVal : forceCamZoomOffsetY + playerTransform.position.y + 10f + distToGround + currentOffsetY + zRot * .99f - surfaceHeightAdjustment - additionalY;
            desiredPositionY += offsetToApply.y;

            // More negative values place the camera farther from the player along z.
            float desiredPositionZ = playerTransform.position.z + zoomThisFrame + forceCamZoomVal + desiredAdditionalOffsetZ - additionalZ;

            // While the death cam is on, the desired z cannot rise above the previous step's
            // value.
            if (jCharInterface.instance.deathCamOn)
            {
                if (desiredPositionZ > lastZ)
                    desiredPositionZ = lastZ;
            }

            lastZ = desiredPositionZ;

            desiredCameraPosition = new Vector3(desiredPositionX, desiredPositionY, desiredPositionZ);
        }
    }

    /// <summary>
    /// Leads the player by 0.7 of its velocity, e.g. velocity (50, 20) puts the target 35 ahead and
    /// 14 above, 110 units back or 170 with binoculars, and closes the gap with fixed factors and
    /// no shake.
    /// </summary>
    private void LoopCam_Update()
    {
        // SOFTEN!!!!!
        transSoftener.x = .5f;
        transSoftener.y = .5f;
        transSoftener.z = 1;

        float smooth = 9.2f;

        float lookBackCompensation = 0;
        if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.BINOCULARS))
        {
            lookBackCompensation = -60;
        }

        float pullBackAmt = -110 + lookBackCompensation;
        desiredCameraPosition = new Vector3(playerTransform.position.x + jCharInterface.instance._rigidbody.velocity.x * .7f, playerTransform.position.y + jCharInterface.instance._rigidbody.velocity.y * .7f, playerTransform.position.z + pullBackAmt);
        Vector3 positionDifference = currentCameraPosition - desiredCameraPosition;

        positionDifference.z *= .09f * transSoftener.z;
        positionDifference.x *= .15f * transSoftener.x;
        positionDifference.y *= .32f * transSoftener.y;
        currentCameraPosition -= (positionDifference) * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * smooth;

        _transform.position = currentCameraPosition;
        _transform.rotation = Quaternion.Euler(_transform.rotation.x, _transform.rotation.y, zRot);
    }

    private float headCamAngle = 0;

    /// <summary>
    /// Frames the boss fight at a depth taken from the player's start position, with an intro zoom
    /// that shrinks as bossCamTimer grows.
    /// </summary>
    private void BossCam_Update()
    {
        if (!playerTransform)
        {
            return;
        }
        if (totalCamFreeze)
        {
            return;
        }

        bossCamTimer += actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
        if (bossCamTimer > 22)
        {
            bossCamTimer = 22;
        }

        // From world 5 on this overwrites the zoom speed, and the value stays until
        // SetBossStartZoom sets it again.
        if (LoadingManager.instance.currentWorld >= 5)
        {
            bossStartZoomSpeed = .5f;
        }

        // With the defaults 120 and 4.5, the 22 s cap leaves 21 units; at speed 0.5 it leaves 109.
        float bossStartZoom = bossStartZoomPlace - (bossCamTimer * bossStartZoomSpeed);

        if (bossStartZoom < 0)
        {
            bossStartZoom = 0;
        }

        // Base depth is 44 units in front of the start position's z, or 64 in world 3.
        var zOffset = -44f;
        if (LoadingManager.instance.currentWorld == 3)
            zOffset -= 20f;

        // cconstant offset
        desiredCameraPosition = new Vector3(playerTransform.position.x + 15 - (bossStartZoom * .8f) * bossPan + forceCamZoomOffsetX, playerTransform.position.y - 10 + forceCamZoomOffsetY, jCharInterface.instance.startPosition.z + (zOffset - bossStartZoom));
        // bossAdditionalOffset could be changed sometimes.
        desiredCameraPosition += bossAdditionalOffset;
        Vector3 positionDifference = currentCameraPosition - desiredCameraPosition;
        const float damping = 9.2f;

        positionDifference.z *= .09f;
        positionDifference.x *= .25f;
        positionDifference.y *= .62f;

        currentCameraPosition -= (positionDifference) * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * damping;

        _transform.position = currentCameraPosition + shakeVector;

        // Turns back at 10 degrees per scaled second, or by the raw unscaled delta when time
        // independent.
        headCamAngle -= (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * 10);
        if (headCamAngle < 0)
        {
            headCamAngle = 0;
        }

        _transform.rotation = Quaternion.Euler(0, headCamAngle, zRot);
    }

    /// <summary>
    /// Editor zoom offset added to a base depth of -120; kept at or below zero.
    /// </summary>
    private float editorZ = 0;

    /// <summary>
    /// Pans with the arrow or WASD keys and zooms with the scroll wheel, only in the level editor
    /// state. Pan speed rises as the view zooms out: editorZ -20 gives 40 + 100 = 140 units per
    /// second.
    /// </summary>
    private void EditorCam_Update()
    {
        if (editorZ > 0)
        {
            editorZ = 0f;
        }
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            return;
        }

        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            var pos = transform.position;
            pos.x += (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (edtiorPanSpeed - (editorZ * 5)));
            transform.position = pos;
        }

        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            var pos = transform.position;
            pos.x -= (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (edtiorPanSpeed - (editorZ * 5)));
            transform.position = pos;
        }

        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
        {
            var pos = transform.position;
            pos.y += (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (edtiorPanSpeed - (editorZ * 5)));
            transform.position = pos;
        }

        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
        {
            var pos = transform.position;
            pos.y -= (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (edtiorPanSpeed - (editorZ * 5)));
            transform.position = pos;
        }

        // Scrolling down makes editorZ more negative, which moves the camera back.
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            var pos = transform.position;
            editorZ -= (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (editorZoomSpeed));
            transform.position = pos;
        }

        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            var pos = transform.position;
            editorZ += (timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime * (editorZoomSpeed));
            transform.position = pos;
        }
    }

    /// <summary>
    /// Pins camera x to PocketCenterX and follows y with a velocity lead until the player strays
    /// past PocketResetRange; e.g. center 100, range 40 and player x 145 gives -45, which switches
    /// to running.
    /// </summary>
    private void PocketCam_Update()
    {
        // SOFTEN!!!!!
        transSoftener.x = .5f;
        transSoftener.y = .5f;
        transSoftener.z = 1;

        float smooth = 9.2f;

        float distToPlayer = PocketCenterX - playerTransform.position.x;

        if (distToPlayer > PocketResetRange || distToPlayer < -PocketResetRange)
        {
            // The rest of this step still runs after the switch, so the pocket target is applied
            // one last time.
            ChangeCamState(CameraState.RUNNING);
        }

        desiredCameraPosition = new Vector3(PocketCenterX, playerTransform.position.y + jCharInterface.instance._rigidbody.velocity.y * .7f, playerTransform.position.z + PocketZoom);
        Vector3 positionDifference = currentCameraPosition - desiredCameraPosition;

        positionDifference.z *= .09f * transSoftener.z;
        positionDifference.x *= .15f * transSoftener.x;
        positionDifference.y *= .32f * transSoftener.y;
        currentCameraPosition -= (positionDifference) * (actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime) * smooth;

        _transform.position = currentCameraPosition;
        _transform.rotation = Quaternion.Euler(_transform.rotation.x, _transform.rotation.y, zRot);
    }

    /// <summary>
    /// Blends over two seconds from following the player at the captured offset to centering on the
    /// player's x at the starting height, then turns the camera OFF.
    /// </summary>
    private void CenterCamDeath_Update()
    {
        if (!deathOffset.HasValue)
        {
            deathOffset = jCharInterface.instance.transform.position - transform.position;
            deathYPos = transform.position.y;
        }

        deathTimer += Time.deltaTime;

        transform.position = Vector3.Lerp(jCharInterface.instance.transform.position - deathOffset.Value,
                                        new Vector3(jCharInterface.instance.transform.position.x, deathYPos, transform.position.z),
                                        deathTimer / deathCamTime);

        if (deathTimer >= deathCamTime)
        {
            ChangeCamState(CameraState.OFF);
        }
    }

    /// <summary>
    /// Callers can yield on this to wait until the upward DOTween pan finishes.
    /// </summary>
    public IEnumerator EndingCam(float panTime)
    {
        yield return transform.DOMoveY(transform.position.y + ENDING_PAN_Y, panTime).SetEase(endingPanEase).WaitForCompletion();
    }

    /// <summary>
    /// Hands the camera from its current spot to the skydive: matches offset and distance to the
    /// live position, centers the offset over 0.728 s, starts a zoom to 20, waits 2.408 s of scaled
    /// time, then starts a zoom to 30.
    /// </summary>
    IEnumerator JumpOffSeq()
    {
        inWorld5 = false;
        // Without matching first, SkyDiveCam_Update would snap the camera to the old followOffset
        // and distance.
        MatchCurrentCamPos();
        yield return StartCoroutine(LerpToCenter(.728f));
        StartCoroutine(DampZoom(20, .392f));

        float t = 0f;
        while (t < 2.408f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        StartCoroutine(DampZoom(30f, .75f));
    }

    /// <summary>
    /// Starts 120 units away with the follow point 80 below the player, lerps the offset up to y 0
    /// over 3 s, and zooms in to 45 in world 5, 60 in world 6 or 30 elsewhere.
    /// </summary>
    void LandingSequence()
    {
        _transform.rotation = Quaternion.identity;
        followOffset = new Vector3(30f, -80f, followOffset.z);

        if (LoadingManager.instance.currentWorld == 6)
        {
            // World 6 moves the offset 20 further along -z from its current value.
            followOffset.z -= 20f;
        }
        skydiveZoomDist = 120f;

        StartCoroutine(LerpOffset(new Vector3(30f, 0f, followOffset.z), 3f));

        if (LoadingManager.instance.currentWorld == 5)
        {
            StartCoroutine(DampZoom(maxDistSyd, 2.5f));
            inWorld5 = true;
        }
        else if (LoadingManager.instance.currentWorld == 6)
        {
            StartCoroutine(DampZoom(W5FLOOR_ABOVE_FLOOR_CLOSE, 1f));
        }
        else
        {
            StartCoroutine(DampZoom(30f, 2.5f));
        }
    }

    /// <summary>
    /// Starts from the live camera position, then runs the same offset lerp as LandingSequence and
    /// zooms to 40.
    /// </summary>
    private void FirstLanding()
    {
        MatchCurrentCamPos();

        StartCoroutine(LerpOffset(new Vector3(30f, 0f, followOffset.z), 3f));
        StartCoroutine(DampZoom(40f, 2.5f));
    }

    /// <summary>
    /// Rebuilds skydiveZoomDist and followOffset from the live camera, so the landing and skydive
    /// modes start from its current spot; the z difference becomes the distance, and the offset
    /// keeps only x and y.
    /// </summary>
    private void MatchCurrentCamPos()
    {
        skydiveZoomDist = Mathf.Abs(_transform.position.z - playerTransform.position.z);
        followOffset = new Vector3(_transform.position.x - playerTransform.position.x, _transform.position.y - playerTransform.position.y, 0f);

    }

    /// <summary>
    /// Runs once per frame and stops when the rounded distance equals the rounded target, leaving
    /// any fraction behind, e.g. 30.4 counts as done for a target of 30.
    /// </summary>
    IEnumerator DampZoom(float _toZoom, float _zoomTime)
    {
        bool bRun = true;
        while (bRun)
        {
            var temp = Mathf.SmoothDamp(skydiveZoomDist, _toZoom, ref zoomVel, _zoomTime);
            skydiveZoomDist = temp;
            if (Mathf.Round(skydiveZoomDist) == Mathf.Round(_toZoom))
            {
                bRun = false;
            }
            yield return null;
        }
    }

    /// <summary>
    /// The timer advances before each lerp and the loop runs once past the end; Vector3.Lerp
    /// clamps, so the last step lands exactly on the target.
    /// </summary>
    IEnumerator LerpToCenter(float _lerpTime)
    {
        var startOffset = followOffset;
        var myTimer = 0f;
        while (myTimer <= _lerpTime)
        {
            myTimer += actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            followOffset = Vector3.Lerp(startOffset, Vector3.zero, myTimer / _lerpTime);
            yield return null;
        }
    }

    /// <summary>
    /// Same timing as LerpToCenter, but toward a given offset.
    /// </summary>
    IEnumerator LerpOffset(Vector3 toOffset, float _lerpTime)
    {
        var startOffset = followOffset;
        var myTimer = 0f;
        while (myTimer <= _lerpTime)
        {
            myTimer += actualTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            followOffset = Vector3.Lerp(startOffset, toOffset, myTimer / _lerpTime);
            yield return null;
        }
    }


    /// <summary>
    /// Tweens only the background camera; the main camera's field of view is not touched here.
    /// </summary>
    public void ChangeFOV(bool toSkydive)
    {
        bgCam.DOFieldOfView(toSkydive ? skydiveFOV : defaultFOV, toSkydive ? fovTweenTimeToSkydive : fovTweenTimeToDefault);
    }

    /// <summary>
    /// Arms a lock rather than applying it; DetermineDesiredCamPos engages it once the player is
    /// within distToLock of lockPos.
    /// </summary>
    public void LockX(float lockPos, float distToLock)
    {
        xLockVal = lockPos;
        toLockX = true;
        this.distToLock = distToLock;
    }
    public void LockY(float lockPos, float distToLock)
    {
        yLockVal = lockPos;
        toLockY = true;
        this.distToLock = distToLock;
    }

    /// <summary>
    /// Dropping the softener makes the camera glide back to following; distToLock is cleared for
    /// both axes.
    /// </summary>
    public void UnlockX(bool setTransSoftener = true)
    {
        if (setTransSoftener)
        {
            transSoftener.x = .01f;
        }
        xLocked = false;
        distToLock = 0;
    }
    public void UnlockY(bool setTransSoftener = true)
    {
        if (setTransSoftener)
        {
            transSoftener.y = .01f;
        }
        yLocked = false;
        distToLock = 0;
    }

    public void SetBossPan(float bosspan)
    {
        bossPan = bosspan;
    }

    /// <summary>
    /// Turns on the head cam at its near distance; a later transition to running turns it off.
    /// </summary>
    public void ResetHeadCam()
    {
        isHeadCam = true;
        pullBackCam = 0;
    }

    public void PullBackHeadCam()
    {
        isHeadCam = true;
        pullBackCam = 80;
    }


    /// <summary>
    /// Set only by ForceCamZoom and kept until the next call; the running mode adds the zoom to z,
    /// and both the running and boss modes add the x and y offsets.
    /// </summary>
    private float forceCamZoomVal = 0f;
    private float forceCamZoomOffsetX;
    private float forceCamZoomOffsetY;

    public void ForceCamZoom(float val, float xOffset = 0f, float yOffset = 0f)
    {
        forceCamZoomVal = val;
        forceCamZoomOffsetX = xOffset;
        forceCamZoomOffsetY = yOffset;
    }

    public void SetAdditionalBossOffset(Vector3 offset)
    {
        bossAdditionalOffset = offset;
    }

    /// <summary>
    /// zoomval feeds the running zoom directly and xoffset becomes the target that moreXOffset
    /// ramps toward.
    /// </summary>
    public void SetZoom(float zoomval, float xoffset)
    {
        desiredXOffset = xoffset;
        zoomOut = zoomval;
    }

    public void SetBossStartZoom(float zoom = 120, float zoomspeed = 4.5f)
    {
        bossStartZoomPlace = zoom;
        bossStartZoomSpeed = zoomspeed;
    }

    /// <summary>
    /// Setting both makes the gap zero, so the next smoothing step does not move the camera.
    /// </summary>
    public void SetCamPos(Vector3 newpos)
    {
        currentCameraPosition = newpos;
        desiredCameraPosition = newpos;
    }

    /// <summary>
    /// shakeSpeed restarts at 1 and falls to 0 after one second of shake time.
    /// </summary>
    public void StartShake(float shaketime, float shakeAmplitude = 1.0f)
    {
        totalShakeTime = shaketime;
        shakeTime = totalShakeTime;
        shakeSpeed = 1.0f;
        this.shakeAmplitude = shakeAmplitude;
    }

    /// <summary>
    /// Configure this before switching to POCKET; the values persist across pocket sessions.
    /// </summary>
    public void SetupPocketCam(float offset, float zoom, float resetrange)
    {
        PocketCenterX = offset;
        PocketZoom = zoom;
        PocketResetRange = resetrange;
    }

    public void BloomEffect(float maxIntensity = 2f, float autoOffTime = 1f, float fadeInTime = .2f, float fadeOutTime = 1f, bool timeScaleIndependent = false)
    {
        StartCoroutine(DoBloomEffect(maxIntensity, autoOffTime, fadeInTime, fadeOutTime, timeScaleIndependent));
    }

    /// <summary>
    /// The effect fades in, holds while bloomOn is true, then fades out, and time does not advance
    /// while the UI is paused.
    /// </summary>
    IEnumerator DoBloomEffect(float maxIntensity = 2f, float autoOffTime = 1f, float fadeInTime = .2f, float fadeOutTime = 1f, bool timeScaleIndependent = false)
    {
        bloomOn = true;
        bloomEffect.enabled = true;
        bloomEffect.bloomIntensity = 0f;
        float t = 0f;
        // Intensity is set before time advances, so the first frame of the fade shows 0.
        while (t <= fadeInTime)
        {
            bloomEffect.bloomIntensity = Mathf.Lerp(0, maxIntensity, t / fadeInTime);
            if (!jUIControl.m_Instance.bPause)
            {
                t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            yield return null;
        }
        bloomEffect.bloomIntensity = maxIntensity;
        yield return new WaitForEndOfFrame();

        t = 0f;

        // An autoOffTime of zero or less holds the bloom until EndBloomEffect clears bloomOn.
        while (bloomOn == true)
        {
            if (autoOffTime > 0)
            {
                if (!jUIControl.m_Instance.bPause)
                {
                    t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
                }
                if (t >= autoOffTime)
                {
                    bloomOn = false;
                }
            }
            yield return null;
        }

        t = 0f;
        while (t <= fadeOutTime)
        {
            bloomEffect.bloomIntensity = Mathf.Lerp(maxIntensity, 0, t / fadeOutTime);
            if (!jUIControl.m_Instance.bPause)
            {
                t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            yield return null;
        }
        bloomEffect.bloomIntensity = 0f;

        // Disabling waits for the end of the frame after the intensity reaches 0.
        yield return new WaitForEndOfFrame();
        bloomEffect.enabled = false;
    }

    /// <summary>
    /// Ends the hold phase of a running bloom, which then fades out.
    /// </summary>
    public void EndBloomEffect()
    {
        bloomOn = false;
    }

    public void PixelateCamera(float speed, float target)
    {
        PixelateSpeed = speed;
        PixelateTarget = target;
    }

    /// <summary>
    /// Events form a stack keyed by name: a new name is pushed and applied at once, a name already
    /// present is ignored, and BULL is refused while either ENSIGN event is active.
    /// </summary>
    public void AddCameraEvent(string eventName, CameraEvent camEvent)
    {
        if (eventName == "BULL")
        {
            if (camEventsList.Contains("ENSIGN INSULTING") || camEventsList.Contains("ENSIGN ATTACKING"))
            {
                return;
            }
        }
        if (!camEventsDict.ContainsKey(eventName))
        {
            camEventsDict.Add(eventName, camEvent);
            camEventsList.Add(eventName);

            ImplementCamEvent(camEvent);
        }
    }

    /// <summary>
    /// Walks from the newest so each removal is the top of the stack; once it is empty, zoom,
    /// offsets and locks return to their defaults.
    /// </summary>
    public void ClearAllCameraEvents()
    {
        for (int i = camEventsList.Count - 1; i >= 0; i--)
        {
            RemoveCameraEvent(camEventsList[i]);
        }
    }

    public bool CameraEventExists(string camEventName)
    {
        return camEventsList.Contains(camEventName);
    }

    /// <summary>
    /// Only removing the top event changes the camera: its locks are released, after unlockDelay
    /// seconds if positive, and the next event is reapplied or the defaults are restored. Removing
    /// a lower event only drops it from the stack.
    /// </summary>
    public void RemoveCameraEvent(string eventName)
    {
        CameraEvent tempCamEvent;
        if (camEventsDict.TryGetValue(eventName, out tempCamEvent))
        {
            bool wasFront = eventName == camEventsList.Last();

            if (wasFront)
            {
                if (tempCamEvent.lockX)
                {
                    if (tempCamEvent.unlockDelay > 0)
                    {
                        // Invoke calls UnlockX by its name later, so renaming the method breaks
                        // this call.
                        Invoke("UnlockX", tempCamEvent.unlockDelay);
                    }
                    else
                    {
                        UnlockX();
                    }
                }
                if (tempCamEvent.lockY)
                {
                    if (tempCamEvent.unlockDelay > 0)
                    {
                        Invoke("UnlockY", tempCamEvent.unlockDelay);
                    }
                    else
                    {
                        UnlockY();
                    }
                }
                timeScaleIndependent = false;
            }
            camEventsList.Remove(eventName);
            camEventsDict.Remove(eventName);

            if (wasFront)
            {
                if (camEventsList.Count > 0)
                {
                    if (camEventsDict.TryGetValue(camEventsList.Last(), out tempCamEvent))
                    {
                        ImplementCamEvent(tempCamEvent);
                    }
                }
                else
                {
                    SetZoom(0, 0);
                    UnlockX(false);
                    UnlockY(false);
                    timeScaleIndependent = false;

                    disableZoomLimit = false;
                }
            }

            camEventsDict.Remove(eventName);
        }
    }
    private void ImplementCamEvent(CameraEvent camEvent)
    {
        disableZoomLimit = camEvent.disableZoomLimit;
        if (!camEvent.dontDoZoomOrOffset)
        {
            // The event zoom is negated into zoomOut, so an event zoom of 40 pulls the running
            // camera 40 units back.
            SetZoom(-camEvent.zoom, camEvent.xOffset);
        }

        if (camEvent.lockToTransform != null)
        {
            // The lock positions are stored as offsets from the transform. camEvent is a copy, so
            // they are resolved against its current position each time the event is applied.
            camEvent.lockXPos += camEvent.lockToTransform.position.x;
            camEvent.lockYPos += camEvent.lockToTransform.position.y;
        }

        if (camEvent.lockX)
        {
            LockX(camEvent.lockXPos, camEvent.lockWithinDistance);
        }
        else
        {
            UnlockX();
        }
        if (camEvent.lockY)
        {
            LockY(camEvent.lockYPos, camEvent.lockWithinDistance);
        }
        else
        {
            // UnlockY clears the shared distToLock, so it is restored here for a pending x lock.
            UnlockY();
            if (camEvent.lockX)
            {
                distToLock = camEvent.lockWithinDistance;
            }
        }
        timeScaleIndependent = camEvent.timeScaleIndependent;
    }

    /// <summary>
    /// Must run before ShowSpeedLines has any effect; starts the sprite and audio invisible and
    /// silent.
    /// </summary>
    private void InitSpeedLines()
    {
        speedLinesSprite.gameObject.SetActive(true);
        speedLinesSprite.color = new Color(1, 1, 1, 0);
        speedLinesAudio.volume = 0;
        speedLinesAudio.Play();
        speedLinesAllowed = true;
    }
    /// <summary>
    /// Fades the lines to full alpha and the audio to 0.25 over one second; calls while they are
    /// already showing are ignored.
    /// </summary>
    public void ShowSpeedLines()
    {
        if (speedLinesOn || !speedLinesAllowed)
        {
            return;
        }

        if (speedLinesTween != null && speedLinesTween.IsPlaying())
        {
            speedLinesTween.Kill();
        }

        // A running volume fade is completed rather than killed, so it jumps to its end value
        // before the new fade starts.
        if (speedLinesVolTween != null && speedLinesVolTween.IsPlaying())
        {
            speedLinesVolTween.Complete();
        }

        speedLinesTween = speedLinesSprite.DOFade(1, speedLinesFadeTime);
        speedLinesVolTween = speedLinesAudio.DOFade(speedLinesVol, speedLinesFadeTime);

        speedLinesOn = true;
    }
    /// <summary>
    /// Fades both out over 0.5 s; with blockSpeedLines the audio is stopped and the sprite disabled
    /// when the fade ends, and ShowSpeedLines is refused until InitSpeedLines runs again.
    /// </summary>
    public void CloseSpeedLines(bool blockSpeedLines = false)
    {
        if (!speedLinesOn)
        {
            // Already hidden: a block finalizes at once.
            if (blockSpeedLines)
            {
                CloseSpeedLinesFinalize();
                speedLinesAllowed = false;
            }
            return;
        }

        if (speedLinesTween != null && speedLinesTween.IsPlaying())
        {
            speedLinesTween.Kill();
        }

        if (speedLinesVolTween != null && speedLinesVolTween.IsPlaying())
        {
            speedLinesVolTween.Kill();
        }

        speedLinesTween = speedLinesSprite.DOFade(0f, .5f);
        speedLinesVolTween = speedLinesAudio.DOFade(0, .5f);

        if (blockSpeedLines)
        {
            speedLinesTween.OnComplete(CloseSpeedLinesFinalize);
            speedLinesAllowed = false;
        }

        speedLinesOn = false;
    }

    private void CloseSpeedLinesFinalize()
    {
        speedLinesAudio.Stop();
        speedLinesAudio.volume = 0;
        speedLinesSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only positive arguments apply, so 0 leaves an axis as it is; DetermineDesiredCamPos then
    /// raises each axis back toward 1.
    /// </summary>
    public void SetTransSoftener(float x = 0 , float y = 0, float z = 0)
    { 
        if (x > 0)
        {
            transSoftener.x = x;
        }
        if (y > 0)
        {
            transSoftener.y = y;
        }
        if (z > 0)
        {
            transSoftener.z = z;
        }
    }
}
