using DG.Tweening;
using Rewired;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class jCharInterface : MonoBehaviour
{
    public static jCharInterface instance = null;

    [SerializeField]
    private LayerMask boneLayer;

    [Tooltip("How much damage the player deals to the dragon over time in terms of total dragon health (0-100). x axis should be as long as the corresponding animation")]
    public AnimationCurve HeadSequenceDamageDealt;

    //refs
    [Header("Assign Refs")]
    //where the particle system for stabing the dragon in the eye will spawn
    public Transform stabParticlesOrigin;
    public PlayerTrailMatControl TrailControl;
    public TrailRenderer editorTrailRenderer;
    public RunPuffsPlayer runPuffsControl;
    [SerializeField]
    private AudioSource ScrapAudio; //scrape audio
    [SerializeField]
    private AudioSource singleScrapAudio; //single scrape audio
    [SerializeField]
    private SpriteRenderer whiteOverlayWorld;
    [SerializeField]
    private SpriteRenderer pacifistHeart;
    [SerializeField]
    private GameObject drillTop;
    [Header("DEATH")]
    [SerializeField]
    private Animator deathBubbleAnimator;
    [SerializeField]
    private SpriteRenderer deathBubbleSpriteRend;
    [SerializeField]
    private SpriteRenderer deathRingFront, deathRingBack;
    [SerializeField]
    private AudioSource deathBubbleSource;

    //SFX Clips
    [Header("Assign SFX Clips")]
    public AudioClip JumpSFX; //generic jump audio clip
    public AudioClip HurtSFX; //when the player gets hurt
    public AudioClip SFXBootsJump; //boot jump audio clip
    public AudioClip SFXPunchDragon; //sword stab audio clip
    public AudioClip SFXSydDashJump; //syd's dash jump audio clip
    public AudioClip SFXShieldOff; //shield dash ended audio clip
    public AudioClip SFXShieldHit; //shield hit audio clip

    public const float DEAD_SCALE_SYD = 1.3f;
    public const float DEAD_SCALE_STAN = 1.25f;

    //global properties
    [HideInInspector]
    public int maxHP = 10;
    [Header("Character Settings")]
    public float invulnTime = 1f; //for regular hit, in sec
    public float reviveInvulnTime = 2f; //after revived, in sec
    [HideInInspector]
    public ParticleSystem.MinMaxGradient lightEnergyColor = new ParticleSystem.MinMaxGradient();
    [HideInInspector]
    public ParticleSystem.MinMaxGradient darkEnergyColor = new ParticleSystem.MinMaxGradient();
    [HideInInspector]
    public ParticleSystem.MinMaxGradient twilightEnergyColor = new ParticleSystem.MinMaxGradient();
    //where game starts in the editor
    [SerializeField]
    private Vector3 levelEditorStartPosition = new Vector3(99.9533f, 533.9264f);

    //death properties
    [Header("Death")]
    [SerializeField]
    private float deathFallTimeAboveDragon = 3f;
    [SerializeField]
    private float deathFallTimeOnDragon = 2.6f;
    [SerializeField]
    private Vector3 deathKnockbackForce = new Vector3(-100f, 2f, 0f);
    [SerializeField]
    float deathSlowdownTime = 1.5f, deathSlowestTime = 0.1f;

    [Header("Weapon Highlights")]
    public Color lightEnergyMinColor = Color.white;
    public Color lightEnergyMaxColor = Color.white;
    public Color darkEnergyMinColor = Color.black;
    public Color darkEnergyMaxColor = Color.black;
    public Color twilightEnergyMinColor = Color.cyan;
    public Color twilightEnergyMaxColor = Color.cyan;

    private Color CLEAR = new Color(1f, 1f, 1f, 0f);

    //run score properties
    [HideInInspector]
    public bool pacifist = false;
    [HideInInspector]
    public bool driller = false;
    [HideInInspector]
    public Transform _transform = null;
    [HideInInspector]
    public Rigidbody _rigidbody = null;
    [HideInInspector]
    public jBaseMovement movement = null;
    [HideInInspector]
    public AudioSource _audioSource = null;
    [HideInInspector]
    public tk2dAnimatedSprite charAnimation = null;
    [HideInInspector]
    public SortingGroup sortingGroup;
    [HideInInspector]
    public jSwordCollider swordCollider = null;
    [HideInInspector]
    public Shield shieldEffectControl = null;
    [HideInInspector]
    public jCharHitbox charHitBox = null;
    [HideInInspector]
    public Renderer _renderer = null;
    [HideInInspector]
    public int myHP = 0;
    [HideInInspector]
    public BlockCollisionsType blockCollisionsType = BlockCollisionsType.None; //if blocking player from taking hits or not
    [HideInInspector]
    public int maxCombo = 0; //how many times combo meter refilled in one jump
    [HideInInspector]
    public int bestCombo = 0; //best combo from any jump
    [HideInInspector]
    public int comboBoost = 0; //combo value always at start (for some vids)
    [HideInInspector]
    public bool comboDisable = false; //disables combo completely
    [HideInInspector]
    public int water = 0;
    [HideInInspector]
    public int enemyKills = 0;
    [HideInInspector]
    public int eggsHeld = 0;
    [HideInInspector]
    public int totalEggs = 0;
    [HideInInspector]
    public int dragsKilled = 0;
    [HideInInspector]
    public int dragsPacifisted = 0;
    [HideInInspector]
    public float totalDist = 0;
    [HideInInspector]
    public float runTime = 0; //record their running(as opposed to flying) time
    [HideInInspector]
    public float totalTime = 0; //total time for level
    //used to prevent player from going below dragon
    [HideInInspector]
    public float groundY = 0;
    [HideInInspector]
    public float startTime = 0;
    [HideInInspector]
    public Vector3 startPosition = Vector3.zero;
    [HideInInspector]
    public int comboCounter = 0;
    [HideInInspector]
    public bool fabEggHeld;
    [HideInInspector]
    public float totalAnchorTime = 0f; //how much time the player spends with the anchor held
    [HideInInspector]
    public float boneAngle = 0f; //angle between bone and player
    [HideInInspector]
    public int waterAtStartOfRun = 0; //count of water before the run started
    [HideInInspector]
    public float maxAirTime = 0f; //maximum air time between landings
    [HideInInspector]
    public Character WhoAmI = 0;

    //logic properties
    [HideInInspector]
    public float timeThisDragon = 0;
    [HideInInspector]
    public float distFromStart = 0;
    [HideInInspector]
    public bool whiteFlashOn = false;
    [HideInInspector]
    public bool dead = false;
    [HideInInspector]
    public bool deadCuzQuit = false;
    [HideInInspector]
    public bool deathCamOn = false;
    [HideInInspector]
    public float runStopwatch = 0f;
    [HideInInspector]
    public float timeOfDeath = 0f;
    [HideInInspector]
    public bool stopwatchRunning = false;

    //under dragon values
    private const float UNDER_DRAGON_DIST_THRESH = -150f; //if below this, do under dragon sequence
    private const float UNDER_DRAGON_POP_UP_DIST = 150f; //distance above searchable ground to appear at (to avoid going into the ground)
    private bool doingUnderDragonSeq = false;

    private bool cancelScrapSFX = false;

    public bool isSliding { get { return charAnimation.IsPlaying("Slide"); } }

    [HideInInspector]
    public bool waitingToLand = false;
    private Vector3 startLandingPos = Vector3.zero;

    public float distanceToDragon
    {
        get { return _transform.position.y - groundY; }
    }

    private const float LANDING_CATCH_TIMER = 8f; //how long player has after a landing to do an under dragon sequence to catch early landings that miss reverse attack hitbox
    private const float UNDER_DRAGON_WAIT_FOR_TELEPORT = 0.34f;
    private const float UNDER_DRAGON_WAIT_FOR_FALL = 1.25f;
    /// <summary>
    /// The three waits share one timer t, so each limit is measured from the start of the teleport
    /// wait, not from the end of the step before it.
    /// </summary>
    private const float UNDER_DRAGON_WAIT_FOR_CONTROL = 3f; //amount of time from beginning of under dragon sequence to giving player control (ie it should always be UNDER_DRAGON_WAIT_FOR_TELEPORT + UNDER_DRAGON_WAIT_FOR_FALL + the duration of the "land and get up" animation
    private const string UNDER_DRAGON_FALL_ANIM_SYD = "Fall";
    private const string UNDER_DRAGON_FALL_ANIM_STAN = "JumpFalling6";

    private void Awake()
    {
        //single instance
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        //gather component references
        _transform = transform;
        _rigidbody = GetComponent<Rigidbody>();
        _audioSource = GetComponent<AudioSource>();
        charAnimation = GetComponent<tk2dAnimatedSprite>();
        sortingGroup = GetComponent<SortingGroup>();
        shieldEffectControl = GetComponentInChildren<Shield>();
        charHitBox = GetComponentInChildren<jCharHitbox>();
        _renderer = GetComponent<Renderer>();
        editorTrailRenderer.enabled = false;
        whiteOverlayWorld.gameObject.SetActive(false);

        movement = GetComponent<jBaseMovement>();

        // The character is picked by the movement component type; any other type leaves WhoAmI at
        // its default of 0.
        if (movement is jCharacterMovement)
        {
            WhoAmI = Character.Stan;
        }
        else if (movement is jSydneyMovement)
        {
            WhoAmI = Character.Syd;
        }

        if (WhoAmI == Character.Stan)
        {
            swordCollider = GetComponentInChildren<jSwordCollider>();
        }

        //create weapon highlight gradients
        lightEnergyColor = new ParticleSystem.MinMaxGradient(lightEnergyMinColor, lightEnergyMaxColor);
        darkEnergyColor = new ParticleSystem.MinMaxGradient(darkEnergyMinColor, darkEnergyMaxColor);
        twilightEnergyColor = new ParticleSystem.MinMaxGradient(twilightEnergyMinColor, twilightEnergyMaxColor);

        //set dead FX to transparent and invisible
        deathBubbleSpriteRend.color = CLEAR;
        deathRingFront.color = CLEAR;
        deathRingBack.color = CLEAR;
        deathBubbleSpriteRend.gameObject.SetActive(false);

        //init falling path list (for revives)
        fallPath = new List<Vector3>();

        //set player health
        maxHP = 10;
        // The base HP is 10, with 5 in hard mode and 20 in assist mode; myHP starts full.
        if (OptionsSettings.gameMode == GameMode.HardMode)
        {
            maxHP = 5;
        }
        else if (OptionsSettings.gameMode == GameMode.AssistMode)
        {
            maxHP = 20;
        }

        myHP = maxHP;

        // Every run starts as pacifist.
        pacifist = true;
    }

    // Use this for initialization
    void Start ()
    {
        // Start uses the half-second window for the first scrape reset; later scrapes use the
        // quarter-second window.
        fScrapTime = Time.time + FSCRAPTIME_ON_HALF_SEC;
        runStopwatch = 0;
        totalAnchorTime = 0;
	}

    //events for other scripts
    public static event System.Action OnRemoveBoss;
    public static event System.Action OnCaveEnder;
    public static event System.Action OnDeathScreen;

    // Update is called once per frame
    void Update ()
    {
        if(stopwatchRunning)
        {
            runStopwatch += Time.unscaledDeltaTime;
        }
        
        //handle under dragon sequence
        if (movement.movementMode == jBaseMovement.eMovementMode.RUN && distanceToDragon < UNDER_DRAGON_DIST_THRESH && !doingUnderDragonSeq)
        {
            if (!Ending.doingEndingRun)
            {
                StartCoroutine(UnderDragonSequence());
            }
        }
        
        //update HUD with score data
        jUIControl.m_Instance.HUD.SetScore(water, maxCombo);
        jUIControl.m_Instance.HUD.ProgressBarUpdate(distFromStart);

        //reset scrape sfx counter
        if(Time.time > fScrapTime)
        {
            nScrapCounter = 0;
            // Setting fScrapTime to 0 keeps this branch true every frame until the next scrape, so
            // a loop that is still playing gets a fade-out started each frame it plays.
            fScrapTime = 0;

            if(ScrapAudio.isPlaying)
            {
                StartCoroutine(ScrapSFX(false));
            }
        }

        //zero out combo at all times if combo disabled some how (ie: MegaGemLoss line causing disable)
        if(comboDisable)
        {
            comboCounter = 0;
        }
    }

    //start waiting for landing catch, and set up state parameters while waiting
    public IEnumerator LandingCatchAllTimer()
    {
        waitingToLand = true;
        startLandingPos = transform.position;

        float t = 0f;
        while (t < LANDING_CATCH_TIMER)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // waitingToLand is expected to be cleared elsewhere on a proper landing; if it is still
        // set after 8 s, the under-dragon recovery runs from the saved landing spot.
        if(waitingToLand)
        {
            StartCoroutine(UnderDragonSequence( true ));
        }
    }

    //move the player to the underside of the dragon for an attack from below
    private IEnumerator UnderDragonSequence(bool fromLanding = false )
    {
        //cancel diving
        movement.CancelDownSmash();
        doingUnderDragonSeq = true;
        yield return null;

        //flash screen white (which turns out to be pretty helpful (probably more of a sticker shock/you didn't fail surprise mitigation than an obfuscation of the controller jank))
        FlashWhiteWorld(1f, 0.33f, 0.33f);

        //move player under below dragon, not hitting the ground
        movement.DeactivateInput(true); //deactivate input but keep movement (needed to stop super fast falling)
        // Kinematic during the teleport wait stops gravity and collisions from moving the player
        // before the position is set.
        _rigidbody.isKinematic = true;
        float t = 0f;
        while (t < UNDER_DRAGON_WAIT_FOR_TELEPORT)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //stop trails
        runPuffsControl.ToggleRunPuffs(false, 0f);

        // setup attack
        transform.rotation = Quaternion.identity;

        if (fromLanding)
        {
            // On the landing path the player is put back at the position saved when the catch
            // timer started, not lifted above the ground.
            transform.position = startLandingPos;
            movement.DiveBox.enabled = true;
        }
        else
        {
            // Lifts by the depth below groundY plus 150, leaving the player 150 above groundY; for
            // example at distanceToDragon -200 the lift is 350.
            transform.position = transform.position + Vector3.up * (Mathf.Abs(distanceToDragon) + UNDER_DRAGON_POP_UP_DIST);
        }

        //play fall animation, and start falling to ground (and check for ground under dragon to react well)
        if(!fromLanding)
        {
            movement.PlayAnim(((int)WhoAmI == (int)Character.Syd) ? UNDER_DRAGON_FALL_ANIM_SYD : UNDER_DRAGON_FALL_ANIM_STAN);
        }

        //do fall
        while (t < UNDER_DRAGON_WAIT_FOR_FALL)
        {
            yield return null;
            t += Time.deltaTime;
        }
        // Physics is turned back on only once 1.25 s have passed since the sequence began, so the
        // player falls from the pop-up point.
        _rigidbody.isKinematic = false;

        //wait for player to be standing up and running normally (can do this by checking timer, which may or may not be accurate depending on ground)
        while (t < UNDER_DRAGON_WAIT_FOR_CONTROL)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //give player control back
        movement.DeactivateInput(false);

        //reactivate trails
        runPuffsControl.ToggleRunPuffs(true, 0f);

        doingUnderDragonSeq = false;
        movement.ResetJumpCount();

        movement.FireInDirection(new Vector3(1f, 0.75f, 0f) * 130f); //RIGHT-DIAGONAL-UP force
        if (WhoAmI == Character.Syd)
        {
            ((jSydneyMovement)movement).KillAura.AuraOff(true);
            ((jSydneyMovement)movement).queuedDownDash = false;
        }
        movement.MoveToBoneZ(100f);
    }

    private const float fScrapTimeOnQuarterSec = 0.25f;
    private int nScrapCounter = 0;
    private float fScrapTime = 0f;
    public void ScrapSound(AudioClip clip, bool specialSFX = false, float vol = 1f)
    {
        if(specialSFX)
        {
            singleScrapAudio.PlayOneShot(clip, vol);
        }
        else
        {
            // Each scrape moves the window forward, so Update only resets the counter and fades
            // the loop after 0.25 s with no scrapes.
            fScrapTime = Time.time + fScrapTimeOnQuarterSec;
            ++nScrapCounter;

            // The first two scrapes inside a 0.25 s window play single sounds; a third or later
            // one inside the window starts the fading loop.
            if (nScrapCounter > 2)
            {
                if (!ScrapAudio.isPlaying)
                {
                    cancelScrapSFX = false;
                    StartCoroutine(ScrapSFX(true));
                }
            }
            else
            {
                jMusic.m_instance.sound.sfxScrap.Play(singleScrapAudio);
            }
        }
    }

    //make stan pause the scrape SFX
    public void PauseScrapSoundFX()
    {
        if (ScrapAudio.isPlaying)
        {
            cancelScrapSFX = true;
            ScrapAudio.Stop();
        }
    }

    //general fx for quick white flash and vibrate
    public void NonDamageHit( float vibeAmt = 0.5f, float vibeTime = 0.5f, float flashIn = 0.06f, float flashTime = 0.02f, float flashOut = 0.04f )
    {
        _audioSource.PlayOneShot(HurtSFX);
        LanteRia.Singleton<VibrationManager>.instance.Vibrate(vibeAmt, vibeTime);
        FlashWhiteWorld(flashIn, flashTime, flashOut);
    }

    //used outside the cam for resetting run Start values in the cam's Start()
    public void UpdateValues()
    {
        distFromStart = _transform.position.x - startPosition.x;
        timeThisDragon = Time.time - startTime;
    }

    //each time player crossed gate and dragon changes
    public void ResetForNewDrag()
    {
        // Per-dragon distance and time are added into the run totals before they are zeroed.
        totalDist += distFromStart;
        runTime += timeThisDragon;
        distFromStart = 0;
        timeThisDragon = 0;
		eggsHeld = 0;

        // With the juicepixel power-up the combo boost and max combo carry over into the next
        // dragon.
        if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckJuicePixel()) //unless juicepixel is on
        {
            comboBoost = 0;
            maxCombo = 0;
        }

        if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckJuiceBW()) //unless juiceBW is on
        {
            comboDisable = false;
        }
    }

    //setup needed values for new dragon
    public void SetupStartValues()
    {
        startPosition = _transform.position;
        startTime = Time.time;

        if(FabEgg.allFabEggsCollected)
        {
            fabEggHeld = true;
        }
        else
        {
            fabEggHeld = false;
        }
    }

    //restore full health
    public void FullHealth()
    {
        myHP = maxHP;
        jUIControl.m_Instance.HUD.SetHP(myHP);
        jUIControl.m_Instance.HUD.StopBeatingHeart();
    }

    //hurt the player
    public void DoDamage(int damage)
    {
        // Hits are ignored once HP is 0 or less, so a second hit during the death sequence cannot
        // start a second PlayerDeath.
        if (myHP > 0)
        {
            if (blockCollisionsType == BlockCollisionsType.None)
            {
                _audioSource.PlayOneShot(HurtSFX);

                movement.GotHurt(invulnTime, damage);

                if (!((LanteRia.Singleton<DebugControlManager>.instance != null) && LanteRia.Singleton<DebugControlManager>.instance.godModeOn))
                {
                    // In god mode the hurt sound, knockback and HUD updates still happen, but HP
                    // is not lowered.
                    myHP -= damage;
                }

                // HP goes to 1 for the beating heart and below 1 for death; a large hit can go
                // from above 1 straight to death without the heart starting.
                if (myHP == 1)
                {
                    jUIControl.m_Instance.HUD.StartBeatingHeart();
                }
                else if (myHP < 1)
                {
                    jUIControl.m_Instance.HUD.StopBeatingHeart();
                    // Having a LEAF power-up turns the death into a revive; the LEAF is used up
                    // later in Revive.
                    if (LanteRia.Singleton<jPowerUpManager>.instance.CheckPowerUps(PowerUpType.LEAF) > 0)
                    {
                        StartCoroutine(PlayerDeath(jBaseMovement.eMovementMode.REVIVE));
                    }
                    else
                    {
                        StartCoroutine(PlayerDeath());
                    }
                }

                LanteRia.Singleton<VibrationManager>.instance.Vibrate(0.5f, 0.5f);

                if (myHP > 0)
                {
                    jUIControl.m_Instance.HUD.FlashHurt();
                }
                jUIControl.m_Instance.HUD.SetHP(myHP);
            }
        }
    }

    /// <summary>
    /// Plays the hurt SFX, but doesn't create damage. Useful for cases where we want to bounce the player but don't want to deal damage
    /// </summary>
    public void PlayHurtSFX()
    {
        _audioSource.PlayOneShot(HurtSFX);
    }

    //events
    public void FlashWhiteWorld(float autoOffTime = 1f, float flashFadeInTime = .2f, float flashFadeOutTime = 1f, bool timeScaleIndependent = false, bool alsoDoBloom = false, bool pushPlayerInFront = false, Renderer[] otherRenderersToPushInFront = null, float pushBackWorldZ = 0f, System.Action onWhite = null, Color color = default(Color))
    {
        StartCoroutine(DoFlashWhiteWorld(autoOffTime, flashFadeInTime, flashFadeOutTime, timeScaleIndependent, alsoDoBloom, pushPlayerInFront, otherRenderersToPushInFront, pushBackWorldZ, onWhite, color));
    }

    private IEnumerator DoFlashWhiteWorld(float autoOffTime = 1f, float flashFadeInTime = 1f, float flashFadeOutTime = 2f, bool timeScaleIndependent = false, bool alsoDoBloom = false, bool pushPlayerInFront = false, Renderer[] otherRenderersToPushInFront = null, float pushBackWorldZ = 0f, System.Action onWhite = null, Color color = default(Color))
    {
        whiteFlashOn = true;

        // The sorting values are saved before any change so they can be put back once the flash
        // ends.
        string oldLayer = sortingGroup.sortingLayerName;
        int oldOrder = sortingGroup.sortingOrder;

        if (pushPlayerInFront)
        {
            sortingGroup.sortingLayerName = "Foreground Objects";
            sortingGroup.sortingOrder += 2100;
            yield return null;
        }

        if (otherRenderersToPushInFront != null && otherRenderersToPushInFront.Length > 0)
        {
            foreach (Renderer r in otherRenderersToPushInFront)
            {
                r.sortingLayerName = "Foreground Objects";
                r.sortingOrder += 2100;
            }
        }

        whiteOverlayWorld.gameObject.SetActive(true);
        Transform overlayTransform = whiteOverlayWorld.transform;
        // The overlay is unparented so it stays in place in the world during the flash, and is
        // then moved 10 units toward the camera, less pushBackWorldZ.
        overlayTransform.SetParent(null, true);
        overlayTransform.position += Vector3.back * (10f - pushBackWorldZ);
        // Only the alpha of the color argument is used for the starting value; the fade loops
        // below always draw white.
        Color startConstantColor = color;
        startConstantColor.a = 0f;
        whiteOverlayWorld.color = startConstantColor;
        overlayTransform.localRotation = Quaternion.identity;

        //If we want a solid bloom
        if (alsoDoBloom)
        {
            CameraManager.instance.BloomEffect(2f, autoOffTime, flashFadeInTime, flashFadeOutTime, timeScaleIndependent);
        }

        //instantly appear
        float t = 0f;
        while (t < flashFadeInTime)
        {
            float alpha = Mathf.Lerp(0f, 1f, t / flashFadeInTime);
            whiteOverlayWorld.color = new Color(1f, 1f, 1f, alpha);
            // While paused, the fade timers stop but the loop still yields each frame, so a flash
            // holds its state through a pause.
            if (!jUIControl.m_Instance.bPause)
                t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }

        //once white...
        whiteOverlayWorld.color = Color.white;
        if (onWhite != null) onWhite();

        //stay on forever or for an amount of time
        t = 0f;
        // With autoOffTime at 0 or less the flash stays white until FlashOff clears whiteFlashOn.
        while (whiteFlashOn)
        {
            if (autoOffTime > 0f && t >= autoOffTime)
            {
                whiteFlashOn = false;
            }
            if (!jUIControl.m_Instance.bPause)
                t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }

        // begin fade away
        t = 0f;
        while (t < flashFadeOutTime)
        {
            float alpha = Mathf.Lerp(1f, 0f, t / flashFadeOutTime);
            whiteOverlayWorld.color = new Color(1f, 1f, 1f, alpha);
            if (!jUIControl.m_Instance.bPause)
                t += timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }
        whiteOverlayWorld.color = CLEAR;
        yield return null;

        // Reparenting without keeping world position, then zeroing it, puts the overlay back on
        // the player for the next flash.
        overlayTransform.SetParent(_transform, false);
        overlayTransform.localPosition = Vector3.zero;
        whiteOverlayWorld.gameObject.SetActive(false);
        // Only the player's sorting is put back; renderers in otherRenderersToPushInFront keep
        // their +2100 order and foreground layer.
        if (pushPlayerInFront)
        {
            sortingGroup.sortingLayerName = oldLayer;
            sortingGroup.sortingOrder = oldOrder;
        }
    }

    public void FlashOff(bool alsoDoBloom = false)
    {
        whiteFlashOn = false;

        if (alsoDoBloom)
        {
            CameraManager.instance.EndBloomEffect();
        }
    }

    public void PlayerDeathIjeoma()
    {
        StartCoroutine(PlayerDeath(jBaseMovement.eMovementMode.OFF, false, true));
    }

    const float FSCRAPTIME_ON_HALF_SEC = 0.5f;

    public IEnumerator PlayerDeath(jBaseMovement.eMovementMode mode = jBaseMovement.eMovementMode.OFF, bool playerQuitting = false, bool ijeoma = false)
    {
        //do this first to cancel animation queueing 
        charAnimation.animationCompleteDelegate = null;

        if ((int)WhoAmI == (int)Character.Syd)
        {
            ((jSydneyMovement)movement).KillAura.AuraOff(true);
        }

        ChangeMovementState(mode);

        dead = true;

        if (!ijeoma)
        {
            deathCamOn = true;
        }

        blockCollisionsType = BlockCollisionsType.BlockAll;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        runPuffsControl.ToggleRunPuffs(false);
        movement.TrailsOn(false);

        jMusic.m_instance.PlayDead(); //play the death sound

        // Revive deaths keep the run going: the stopwatch, rank scores, sale fade and quit
        // handling are skipped.
        if (mode != jBaseMovement.eMovementMode.REVIVE)
        {
            deadCuzQuit = playerQuitting;

            //fade out current SFX in scrap stock market
            LanteRia.Singleton<BillOfSale>.instance.FadeMult(false, playerQuitting);

            //shutdown stopwatch
            EndRunTimer();

            //update rank
            if (LoadingManager.CurrentGameState != GameState.LevelEditor && (ServicesInterface.Instance != null) && SteamManager.UseSteam && SteamManager.Initialized)
            {
                int totalDragKills = 0;
                SteamUserStats.GetStat("TotalDragonKills", out totalDragKills);
                // Rank uses water in hundreds (water / 100 with a long divisor), the kills this
                // run and the all-time kill stat read from Steam.
                ServicesInterface.Instance.AddRankScores(water / 100L, dragsKilled, totalDragKills);
            }

            //player quit, so skip the death bubble sequence
            if (playerQuitting)
            {
                _rigidbody.velocity = Vector3.zero;
                _rigidbody.isKinematic = true;
                if (LoadingManager.CurrentGameState != GameState.LevelEditor)
                {
                    jUIControl.m_Instance.StartDeathScreen(true);
                    if (OnDeathScreen != null) OnDeathScreen();
                }

                // Quitting ends here, so no bubble is shown and time scale is never changed.
                yield break; //don't run any of the below
            }
        }

        //player died through Ijeoma (nothing lost besides game)
        if (ijeoma)
        {
            jUIControl.m_Instance.StartDeathScreen(false, true);
            if (OnDeathScreen != null) OnDeathScreen();

            // An Ijeoma death also ends here, after the stopwatch and rank handling but before any
            // fall or time slowdown.
            yield break; //don't run any of the below
        }

        //start of death value prep for revived if possible
        fallPath.Clear();
        Vector3 deathPos = transform.position;
        fallPath.Add(deathPos + Vector3.up * FALL_PATH_OFFSET_Y);

        // The death animations are drawn at a larger scale for each character; Revive resets the
        // scale to one.
        transform.localScale = Vector3.one * ((int)WhoAmI == (int)Character.Syd ? DEAD_SCALE_SYD : DEAD_SCALE_STAN);
        CameraManager.instance.ChangeCamState(CameraState.CENTER);
        StartCoroutine(AnimQueue("DeathFallStart", "DeathFallLoop"));
        sortingGroup.sortingLayerName = "Foreground Objects";
        movement.TrailsOn(false);

        //kill vel
        _rigidbody.velocity = Vector3.zero;
        // The velocity reset and the knockback are a frame apart, so any push applied in the same
        // frame is cleared before the VelocityChange is added.
        yield return null; //give a chance for exterior forces (pushback from dragon warp) to be removed before adding back in deathback velocity

        //knockback
        _rigidbody.AddForce(deathKnockbackForce, ForceMode.VelocityChange);
        yield return null;

        //slow time for camera transitions
        Time.timeScale = deathSlowestTime;
        // Physics steps are scaled with timeScale so the slowed fall stays smooth; 0.02 is the
        // unscaled fixed step, so at timeScale 0.1 physics runs every 0.002 s.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        Vector3 viewPos = CameraManager.instance._camera.WorldToViewportPoint(deathPos);
        // A death in the top half of the viewport gets the longer fall, giving the player room to
        // drop into view before the bubble appears.
        float fallTime = viewPos.y > 0.5f ? deathFallTimeAboveDragon : deathFallTimeOnDragon;

        //actively slow time. wait for zoom out and for the fall animation to complete, but deactivate the slow time logic once both are complete
        bool bubbleGate = false; //only do once
        float fallPathTimer = 0f; //timer for keeping track of current position for revive path
        float t = 0f;
        // Loops until both the slowdown ramp and the fall time have elapsed; with defaults of 1.5
        // s slowdown and 2.6 or 3 s fall, the fall time decides the length.
        while (t < deathSlowdownTime || t < fallTime)
        {
            yield return null;

            //lerp time slow back up to normal time
            Time.timeScale = Mathf.Lerp(deathSlowestTime, 1f, (t / deathSlowdownTime));
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            // Unscaled time is used because timeScale itself is being changed here; scaled time
            // would stretch the ramp roughly tenfold at the slowest point.
            t += Time.unscaledDeltaTime;

            //record path for revive
            fallPathTimer += Time.unscaledDeltaTime;
            if (fallPathTimer > FALL_PATH_TIME)
            {
                fallPath.Add(transform.position + (Vector3.up * FALL_PATH_OFFSET_Y));
                fallPathTimer = 0f;
            }

            if (!bubbleGate)
            {
                if (t >= fallTime)
                {
                    //appear death bubble
                    DOTween.To(() => _rigidbody.velocity, x => _rigidbody.velocity = x, Vector3.zero, 0.48f).OnComplete(DeathKnockbackComplete);
                    bubbleGate = true;
                    DeathBubble();

                    //if player can revive, do revive coroutine. else just display game over or ending
                    if (mode == jBaseMovement.eMovementMode.REVIVE)
                    {
                        // Waits for the whole revive, including its invulnerability time, inside
                        // the loop; time scale and fallPath are only reset after it returns.
                        yield return StartCoroutine(Revive());
                    }
                    else if (LoadingManager.CurrentGameState != GameState.LevelEditor)
                    {
                        jUIControl.m_Instance.StartDeathScreen(playerQuitting);
                        if (OnDeathScreen != null) OnDeathScreen();
                    }
                }
            }
        }

        // The path is cleared only after Revive has finished using it, so revive must not run
        // after this point.
        fallPath.Clear();
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }

    IEnumerator AnimQueue(string firstAnim, string nextAnim)
    {
        movement.PlayAnim(firstAnim);
        yield return null;

        float t = 0f;
        // Waits the length of the current clip in scaled time after one frame, so during slowed
        // time the next animation starts later in real time.
        while (t < charAnimation.ClipTimeSeconds)
        {
            t += Time.deltaTime;
            yield return null;
        }

        movement.PlayAnim(nextAnim);
    }

    private const float FALL_PATH_TIME = 0.1f;
    private List<Vector3> fallPath = null;
    private const float FALL_PATH_OFFSET_Y = 30f;

    private const float TIME_BEFORE_REVIVE = 0.2f;
    private const float REVIVE_TIME = 2.5f;
    private const float TIME_TO_REVIVE_ANIMS = 1.5f;
    private const float REVIVE_VEL_X = 40f;
    private const float REVIVE_VEL_Y = 30f;

    [HideInInspector]
    public bool reviving = false;

    //revive the player in place
    IEnumerator Revive()
    {
        yield return null;

        reviving = true;
        
        while (!charAnimation.IsPlaying("DeathBubbleLoop")) yield return null;

        //wait for time before start revive sequence
        float t = 0f;
        while (t < TIME_BEFORE_REVIVE)
        {
            yield return null;
            t += Time.deltaTime;
        }

        //bubble and player fall out of bubble animations
        StartCoroutine(AnimQueue("DeathBubbleStart_Backwards", "DeathFallStart_Backwards"));
        StartCoroutine(ReverseBubble());
        yield return null;

        transform.rotation = Quaternion.identity;

        //power up stuff
        jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.LEAF, true);
        StartCoroutine(jUIPowerUpManager.m_instance.PowerUpSlots[PowerUpType.LEAF].ManualDrain(REVIVE_TIME, false, false));

        //unpause sound
        jMusic.m_instance.PauseMusic( false, false);
        jMusic.m_instance.PlayRevive();

        //cam to revive mode but blocked from viewing falling area (looks cool)
        deathCamOn = false;
        CameraManager.instance.SetTransSoftener(0.1f, 0.1f, 0.1f);
        CameraManager.instance.ChangeCamState(CameraState.RUNNING);

        //start pulling up the player
        _rigidbody.isKinematic = true; //stop falling to move player too
        // Points were added from death onward, so reversing makes the tween start at the player's
        // current position and end 30 units above the death spot.
        fallPath.Reverse(); //path from death is currently in death to current order. flip it, so runs from death bubble to current
        // The tween runs on fixed update while the rigidbody is kinematic, so physics does not
        // fight the path motion.
        Tween reviveTween = _transform.DOLocalPath(fallPath.ToArray(), REVIVE_TIME, PathType.Linear, PathMode.Full3D, 10).SetEase(Ease.InSine).SetUpdate(UpdateType.Fixed);

        //flash white to mask animation swap
        t = 0f;
        while (t < TIME_TO_REVIVE_ANIMS)
        {
            yield return null;
            t += Time.deltaTime;
        }
        // The flash is independent of time scale so it still plays its set length if time is
        // slowed.
        FlashWhiteWorld(.15f, 0.02f, 0.2f, timeScaleIndependent: true);

        //regular syd/cat
        transform.localScale = Vector3.one;
        if ((int)WhoAmI == (int)Character.Syd)
        {
            StartCoroutine(AnimQueue("Jump2", "Fall"));
        }
        else
        {
            movement.PlayAnim("JumpUp2");
        }

        //reconfigure values for regular movement
        reviveTween.Kill(false); //happens naturally because of timerPower use, but do it explicitly to ensure there's no weirdness with the player leaving the tween
        LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(PowerUpType.LEAF, false, 0f);
        deathBubbleSpriteRend.color = CLEAR;
        deathBubbleSpriteRend.gameObject.SetActive(false);
        _rigidbody.isKinematic = false;
        dead = false;
        FullHealth();
        blockCollisionsType = BlockCollisionsType.None;
        sortingGroup.sortingLayerName = "Player";
        
        //end powerup VFX / gameplay
        jUIPowerUpManager.m_instance.PowerupEndFeedback( PowerUpType.LEAF, 0.33f );

        //set back to regular run
        ChangeMovementState(jBaseMovement.eMovementMode.RUN);
        movement.ResetJumpCount();
        movement.currentSpeed = 20f;
        movement.TriggerFire((new Vector2(REVIVE_VEL_X, REVIVE_VEL_Y) ));
        runPuffsControl.ToggleRunPuffs(true, 0f);
        movement.TrailsOn(true);
        transform.localScale = Vector3.one;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

        //turn on invuln time with flashing (just like during a hit) for a second
        charHitBox.SetReviveInvuln();
        movement.SetReviveInvuln();
        t = 0f;
        while (t < reviveInvulnTime)
        {
            yield return null;
            t += Time.deltaTime;
        }
        reviving = false;
    }

    private void DeathKnockbackComplete()
    {
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.isKinematic = true;
    }

    private static readonly int Start1 = Animator.StringToHash("Start");
    private static readonly int Backwards = Animator.StringToHash("Backwards");

    private void DeathBubble()
    {
        deathBubbleSpriteRend.gameObject.SetActive(true);
        deathBubbleSpriteRend.transform.rotation = Quaternion.identity;
        deathBubbleSpriteRend.color = Color.white;
        deathBubbleAnimator.SetTrigger(Start1);
        StartCoroutine(AnimQueue("DeathBubbleStart", "DeathBubbleLoop"));

        deathBubbleSource.volume = 1f;
        deathBubbleSource.Play();

    }

    public void StopBubbleSFX(float fadeTime)
    {
        deathBubbleSource.DOFade(0f, fadeTime);
    }

    private IEnumerator ReverseBubble()
    {
        //Fade out bubble SFX while the reverse bubble animation plays
        deathBubbleSource.DOFade(0f, 1f);

        deathBubbleAnimator.SetTrigger(Backwards);
        yield return null;

        // Waits for 90% of the reverse state so the bubble is hidden just before the clip ends.
        while (deathBubbleAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.9f)
        {
            yield return null;
        }
        deathBubbleSpriteRend.color = CLEAR;
        yield return null;
        deathBubbleSpriteRend.gameObject.SetActive(false);
    }

    public void DeathRing(float onTime)
    {
        deathRingBack.transform.rotation = Quaternion.identity;
        deathRingFront.transform.rotation = Quaternion.identity;
        // The InFlash ease with 21 flashes makes the ring blink as it fades in over onTime.
        deathRingFront.DOFade(1f, onTime).SetEase(Ease.InFlash, 21f, 1f);
        deathRingBack.DOFade(1f, onTime).SetEase(Ease.InFlash, 21f, 1f);
    }

    //========================================================================
    // EGG
    //========================================================================

    /// <summary>
    /// Called when player picks up an egg. Stores in save game and updates UI;
    /// </summary>
    /// <param name="_nEggNum"></param>
    /// <param name="eggType"></param>
    public void PickUpEgg(int _nEggNum, string eggType)
    {
        eggsHeld++;
        totalEggs++;

        //update egg UI
        string spriteName = jEgg.EggTypeToSpriteName(eggType);
        jUIControl.m_Instance.HUD.PickupEgg(_nEggNum, spriteName);

        //save
        if (!string.IsNullOrEmpty(eggType) && LoadingManager.CurrentGameState != GameState.LevelEditor)
        {
            // The saved egg counts are copied into a new dictionary, changed, and stored back as a
            // whole.
            Dictionary<string, int> dict = new Dictionary<string, int>(LanteRia.Singleton<SavedGameManager>.instance.GetEggs());
            if (dict.ContainsKey(eggType))
            {
                dict[eggType] = dict[eggType] + 1;
            }
            else
            {
                dict.Add(eggType, 1);
            }
            LanteRia.Singleton<SavedGameManager>.instance.StoreEggs(dict);
        }

        //give money egg is worth today
        int eggMoney;
        // Eggs in the level editor are worth a fixed 1000 instead of the day's market value.
        if (LoadingManager.CurrentGameState == GameState.LevelEditor)
        {
            eggMoney = 1000;
        }
        else
        {
            eggMoney = LanteRia.Singleton<ScrapStockMarket>.instance.GetEggValueToday(eggType);
        }

        LanteRia.Singleton<BillOfSale>.instance.AddToScore(eggMoney, false, false);

        //inventory handling
        LanteRia.Singleton<Inventory>.instance.AddToInventory(spriteName, eggMoney, InventoryItemType.Egg);

        //Achievement Check
        if (ServicesInterface.Instance != null && LanteRia.Singleton<LoadingManager>.instance.currentWorld == 1
            && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE1)
            && LanteRia.Singleton<Inventory>.instance.eggs.TryGetValue("PU_Egg-Space", out InventoryItemData eggData) && eggData.numberCollected >= 3)
        {
            ServicesInterface.Instance.UnlockAchievement(Achievement.ALL_4_EGGS);
        }
    }

    //========================================================================
    // COMBO
    //========================================================================

    //if it's combo time, increment combo with a twist of combo lime (optional)
    public void ComboLogic()
    {
        //combo can't do stuff (dead or shadow music)
        if (myHP <= 0)
        {
        }
        else if (comboDisable)
        {
            jMusic.m_instance.PlayShadowComboSFX();
        }
        else
        {
            ++comboCounter;
            jUIControl.m_Instance.HUD.SetComboDisplay(comboCounter);

            //gain hp if get 5 or more combo
            if (comboCounter >= 5)
            {
                // Every combo step at 5 or above heals one HP, up to maxHP.
                RegainHP(false);
            }

            //max combo
            if (comboCounter > maxCombo)
            {
                maxCombo = comboCounter;
                if (maxCombo > bestCombo)
                {
                    bestCombo = maxCombo;
                }
            }

            jMusic.m_instance.PlayComboSFX(comboCounter);

            if(ServicesInterface.Instance != null && comboCounter >= 55)
            {
                ServicesInterface.Instance.UnlockAchievement(Achievement.MULT_55);
            }
        }
    }

    /// <summary>
    /// Stops timer for run
    /// </summary>
    public void EndRunTimer()
    {
        stopwatchRunning = false;
        timeOfDeath = runStopwatch; //stop timer at death
    }

    /// <summary>
    /// Heals player if under max hp
    /// </summary>
    public void RegainHP(bool hideComboMeter = false)
    {
        if(myHP < maxHP)
        {
            jMusic.m_instance.PlayHealSFX();
            ++myHP;
            jUIControl.m_Instance.HUD.SetHP(myHP);
            jUIControl.m_Instance.HUD.GainHP(hideComboMeter);
            // The beating heart only stops once HP is above 1, matching the rule in DoDamage that
            // starts it at exactly 1.
            if (myHP > 1)
            {
                jUIControl.m_Instance.HUD.StopBeatingHeart();
            }
        }
    }

    public void ResetCombo()
    {
        jUIControl.m_Instance.HUD.SetComboDisplay(comboBoost);
        comboCounter = comboBoost;
        jMusic.m_instance.ResetShadowCounter();
    }

    public void SpeedToMax()
    {
        movement.SpeedToMax();
    }

    public void StartLanding()
    {
        movement.StartLanding();
    }

    //first landing from cat drop, or after respawn at checkpoint
    public void StartFirstLanding()
    {
        waterAtStartOfRun = LanteRia.Singleton<SavedGameManager>.instance.GetWater();
        movement.StartFirstLanding();
    }

    public void ChangeMovementState(jBaseMovement.eMovementMode _eNewState)
    {
        movement.ChangeMovmentState(_eNewState);
    }

    public void ChangeDiveState(jBaseMovement.eDiveState _eNewState)
    {
        movement.ChangeDiveState(_eNewState);
    }

    //========================================================================
    // BOUNCING
    //========================================================================

    public void TriggerBounce(Vector2 _BounceForce, jEnemy myenemy)
    {
        movement.TriggerBounce(_BounceForce, myenemy);
    }

    //========================================================================
    // ENEMY KILLING
    //========================================================================

    //audiosource plays somewhere in char movement during the animation, and once again directly in dragon fight right
    //after pop-up dragon head reveal animation fades in
    public void HitDragon()
    {
        StartCoroutine(movement.HitDragon());
    }

    public void HitSkydiveDragon()
    {
        StartCoroutine(LandingCatchAllTimer());
        movement.HitSkydiveDragon();
    }

    public void TriggerCaveEnder()
    {
        if (OnCaveEnder != null) OnCaveEnder();
    }

    public void TriggerRemoveBoss()
    {
        if(OnRemoveBoss != null) OnRemoveBoss();
    }


    //========================================================================
    // FX
    //========================================================================

    /// <summary>
    /// Controls SFX clip used when you're in a dragon fight (but when you're not the one attacking)
    /// Lerps the currently playing clip down / quiet and begins another one louder instantly
    /// </summary>
    /// <returns></returns>
    IEnumerator ScrapSFX(bool _toggle)
    {
        float start = Time.time;
        float lerp = .25f;

        float from, to;
        if (_toggle)
        {
            from = 0f;
            to = jMusic.m_instance.sound.scrapLoopVolume;
        }
        else
        {
            from = jMusic.m_instance.sound.scrapLoopVolume;
            to = 0f;
        }

        ScrapAudio.volume = from;
        if (_toggle) ScrapAudio.Play();

        // The fade is 0.25 s with the delta scaled by 4, so the lerp factor reaches 1 exactly at
        // the end; PauseScrapSoundFX can cut it off early.
        while (Time.time - start < lerp && !cancelScrapSFX)
        {
            float delta = (Time.time - start) * 4.0f;
            ScrapAudio.volume = Mathf.Lerp(from, to, delta);
            yield return null;
        }

        if (cancelScrapSFX)
        {
            ScrapAudio.volume = 0f;
        }
        else
        {
            ScrapAudio.volume = to;
        }

        // A fade-in that was cancelled also stops the loop, so it does not stay playing at zero
        // volume.
        if (!_toggle || cancelScrapSFX)
        {
            ScrapAudio.Stop();
        }
    }

    //used at the start of dragon spawn as comboBoost will exist and then be removed upon beginning the dragon fight
    //does some extra comboCounter stuff sometimes depending on signs
    public void SetComboBoost(int boost)
    {
        if (boost > 0) SetComboEnable(true);

        // Only the change in boost is applied to the running combo; going from a boost of 3 to 0
        // takes 3 off comboCounter, with a floor of 0.
        int comboBoostDiff = boost - comboBoost;
        comboBoost = boost;
        comboCounter += comboBoostDiff;

        if(comboCounter < 0) comboCounter = 0;

        // maxCombo is raised to at least the boost, so a boosted start counts as a combo reached.
        maxCombo = Mathf.Max(maxCombo, comboBoost);
    }

    //players can never disable combo through the editor if combo boost > 0 (for example with R1 and special mission arrows 2 and 5)
    public void SetComboEnable(bool enable)
    {
        // Any positive boost forces combo on and ignores the request to disable.
        if (comboBoost > 0)
        {
            comboDisable = false;
            return;
        }

        if (!comboDisable && !enable)
        {
            jMusic.m_instance.ResetShadowCounter();
        }

        // ResetShadowCounter runs only on a change from enabled to disabled, not when combo is
        // already disabled.
        comboDisable = !enable; //presumes comboDisable is false unless otherwise specified in the editor
    }

    /// <summary>
    /// Turns on/off the whole drill routine, including particles, depending on arg bool
    /// </summary>
    public void StartDrill(bool moveDown = true)
    {
        StartCoroutine(DrillSpin(moveDown));
    }

    [HideInInspector]
    public bool drillSpinning = false;
    public const float DRILL_SPEED = 2000f;
    public const float DRILL_ACCEL = 25f;
    public const float DRILL_MOVE_SPEED = 10f;
    public const float DRILL_MOVE_ACCELL = .1f;

    private IEnumerator DrillSpin(bool moveDown = true)
    {
        _renderer.enabled = false;
        drillTop.SetActive(true);
        Transform drillTrans = drillTop.transform;
        Transform fakeCharTrans = drillTrans.GetChild(0);

        movement.TrailsOn(false);

        drillTrans.localPosition = Vector3.zero;
        drillTrans.rotation = Quaternion.identity;
        fakeCharTrans.rotation = Quaternion.identity;
        jMusic.m_instance.StartDrillSFX();

        float drillSpd = 0f;
        float drillMoveSpd = 0f;
        drillSpinning = true;
        while (drillSpinning)
        {
            yield return null;
            // Fall speed grows by 0.1 per frame up to 10 units/s, so it takes 100 frames to reach
            // full speed whatever the frame rate.
            if(moveDown)
            {
                drillTrans.localPosition += Vector3.down * drillMoveSpd * Time.deltaTime;

                drillMoveSpd += DRILL_MOVE_ACCELL;
                if (drillMoveSpd > DRILL_MOVE_SPEED)
                {
                    drillMoveSpd = DRILL_MOVE_SPEED;
                }
            }

            

            fakeCharTrans.Rotate(Vector3.up * drillSpd * Time.deltaTime);

            // Spin grows by 25 degrees/s each frame up to 2000, reached after 80 frames.
            drillSpd += DRILL_ACCEL;
            if (drillSpd > DRILL_SPEED)
            {
                drillSpd = DRILL_SPEED;
            }
        }
    }

    public void StopDrill()
    {
        // The guard makes StopDrill do nothing when called with no drill running; the spin
        // coroutine exits on its next frame.
        if (drillSpinning)
        {
            drillSpinning = false;
            _renderer.enabled = true;
            drillTop.SetActive(false);
            movement.TrailsOn(true);
            jMusic.m_instance.StopDrillSFX();
        }
    }

    public void WaitForWhiteFadeAndDoOnWarp()
    {
        StartCoroutine(WaitAndWarp());
    }

    IEnumerator WaitAndWarp()
    {
        float t = 0f;
        // Waits one second of real time so the warp happens after the white fade, even while time
        // is slowed.
        while (t < 1f)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        transform.localScale = Vector3.one;
        jMusic.m_instance.ExitSnapshots(0.5f);
        CameraManager.instance.totalCamFreeze = false;
        movement.ExitPocketSection();
        movement.CancelDownSmash();
        // Restores normal time and the 0.02 physics step, in case a death slowdown or another
        // effect changed them.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }
}
