/*
 * Runs a character that idles with randomly timed scratch animations. When the player enters its
 * trigger while FABERGE_COMPLETE is active, it plays a timed sequence: time scale eases to zero
 * and level music fades out, a song plays while the three fabDude groups start at set times and
 * the portal opens, then time eases back to one and the cave section unlocks. Because timeScale is
 * zero meanwhile, Update advances the started animators by hand with unscaled time, guided by
 * flags the coroutine sets. OnSpawned and OnDespawned reset state and choose which fabDudes and
 * camera triggers are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bernice : MonoBehaviour
{
    #region Serialized Variables:

    [Header("Assign Child Refs")]
    [SerializeField] private GameObject fabDudeA;
    [SerializeField] private GameObject fabDudeB;
    [SerializeField] private GameObject fabDudeC;

    [SerializeField] private tk2dSpriteAnimator berniceAnimator;
    [SerializeField] private tk2dSpriteAnimator topArmAnimator;

    [SerializeField] private PocketSection pocketSection;
    [SerializeField] private Collider blockCaveEntrance;

    [SerializeField] private CameraEventTrigger camEventTrig;
    [SerializeField] private DistanceToZoom distToZoom;

    [Header("Settings")]
    [SerializeField] private float additionalKillDist = 300;

    [SerializeField] private float timeChangeTime = 0.6f;
    [SerializeField] private float timeChangeTimeEnd = 1.33f;
    [SerializeField] private float musicFadeOutTime = 2f;

    [SerializeField] private float sequenceStartDist = 175;
    [SerializeField] private float slowDownTime = 1;

    /// <summary>
    /// Song position, in seconds into the audio clip, at which the closing animation begins.
    /// </summary>
    [SerializeField] private float totalSongTime = 13.7f;
    [SerializeField] private float fabEggAStartAnimTime;
    /// <summary>
    /// Unscaled, unpaused seconds after the song starts; openPortalStartAnimTime also ends the
    /// frozen-time stage.
    /// </summary>
    [SerializeField] private float fabEggBStartAnimTime = 2.75f;
    [SerializeField] private float fabEggCStartAnimTime = 5.525f;
    [SerializeField] private float openPortalStartAnimTime = 8.156f;

    [Header("Anim Settings")]
    [SerializeField] private float timeBetweenScratchesMin = 1f;
    [SerializeField] private float timeBetweenScratchesMax = 3f;

    [Header("Anim Names")]
    [SerializeField] private string animIdle = "PortalLadyIdle";
    [SerializeField] private string animScratch = "PortalLadyScratch";
    [SerializeField] private string animOpen = "PortalLadyOpen";
    [SerializeField] private string animOpenTop = "PortalLadyOpenTop";
    [SerializeField] private string animOpening = "PortalLadyOpening";
    [SerializeField] private string animClosing = "PortalLadyClosing";
    #endregion

    #region Private Variables:
    private AudioSource audioSource;

    private tk2dSprite[] fabEggASprites;
    private tk2dSprite[] fabEggBSprites;
    private tk2dSprite[] fabEggCSprites;

    private tk2dSpriteAnimator[] fabEggAAnimators;
    private tk2dSpriteAnimator[] fabEggBAnimators;
    private tk2dSpriteAnimator[] fabEggCAnimators;

    /// <summary>
    /// Set by Init and cleared on despawn, so the next spawn reruns Init. Awake already calls Init,
    /// so the first spawn does not repeat it.
    /// </summary>
    private bool ready;
    private bool sequenceDone;
    private bool playerHasFabEgg;
    private bool doingSequence;

    private float scratchTimer;
    private float nextScratchTime;

    /// <summary>
    /// Tell Update which animators to advance by hand during the sequence.
    /// </summary>
    private bool aStarted;
    private bool bStarted;
    private bool cStarted;
    private bool portalOpened;
    private bool closingPortal;
    #endregion

    #region MonoBehaviour Functions:

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();

        fabEggASprites = fabDudeA.GetComponentsInChildren<tk2dSprite>();
        fabEggBSprites = fabDudeB.GetComponentsInChildren<tk2dSprite>();
        fabEggCSprites = fabDudeC.GetComponentsInChildren<tk2dSprite>();

        fabEggAAnimators = fabDudeA.GetComponentsInChildren<tk2dSpriteAnimator>();
        fabEggBAnimators = fabDudeB.GetComponentsInChildren<tk2dSpriteAnimator>();
        fabEggCAnimators = fabDudeC.GetComponentsInChildren<tk2dSpriteAnimator>();

        // The upper arm stays hidden until the portal-opening clip completes.
        topArmAnimator.GetComponent<MeshRenderer>().enabled = false;

        Init();
    }

    void Start()
    {
        // Pause Events
        jUIControl.OnPause += OnPause;
        jUIControl.OnUnpause += OnUnPause;
    }

    /// <summary>
    /// Removes the handlers added in Start, since the events are static and would otherwise keep
    /// calling this destroyed object.
    /// </summary>
    void OnDestroy()
    {
        // Pause Events
        jUIControl.OnPause -= OnPause;
        jUIControl.OnUnpause -= OnUnPause;
    }

    /// <summary>
    /// Pauses and resumes the sequence song along with the game's pause menu.
    /// </summary>
    void OnPause () { audioSource.Pause(); }
    void OnUnPause () { audioSource.UnPause(); }

    void OnSpawned()
    {
        // Hands this object's extra distance to TempKill while spawned; OnDespawned sets it back
        // to 0.
        TempKill.additionalKillDist = this.additionalKillDist;

        if (!ready) { Init(); }

        // With FABERGE_COMPLETE the zoom and camera trigger are on and all three fabDudes show.
        // Without it the camera effects are off and each fabDude shows only if its own piece is
        // active.
        playerHasFabEgg = LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE_COMPLETE);
        if (!playerHasFabEgg)
        {
            distToZoom.turnedOff = true;
            camEventTrig.GetComponent<BoxCollider>().enabled = false;
            camEventTrig.enabled = false;
        }
        else
        {
            distToZoom.turnedOff = false;
            camEventTrig.GetComponent<BoxCollider>().enabled = true;
            camEventTrig.enabled = true;
        }
        

        // Reactivated first because a previous spawn may have hidden some of them.
        fabDudeA.SetActive(true);
        fabDudeB.SetActive(true);
        fabDudeC.SetActive(true);
        if (!playerHasFabEgg)
        {
            if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE1))
            {
                fabDudeA.SetActive(false);
            }
            if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE2))
            {
                fabDudeB.SetActive(false);
            }
            if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE3))
            {
                fabDudeC.SetActive(false);
            }
        }
    }

    void OnDespawned() { ready = false; TempKill.additionalKillDist = 0; }

    private void Init()
    {
        ready = true;
        sequenceDone = false;
        doingSequence = false;

        blockCaveEntrance.enabled = false;

        berniceAnimator.enabled = true;
        berniceAnimator.Play(animIdle);

        // With the defaults, the first scratch comes 1 to 3 seconds after idle starts.
        nextScratchTime = Random.Range(timeBetweenScratchesMin, timeBetweenScratchesMax);
    }

    void OnTriggerEnter(Collider other)
    {
        // sequenceDone blocks a second run and doingSequence blocks overlapping starts; Init
        // clears both for the next spawn.
        if (!sequenceDone && !doingSequence && playerHasFabEgg && other.CompareTag("Player")) { StartCoroutine(BerniceOpenSequence()); }
    }

    void Update()
    {
        if (!doingSequence)
        {
            ScratchesUpdate();
            return;
        }

        // The started animators were disabled so they do not tick themselves. They are advanced
        // here by unscaled time, because timeScale falls to zero, and they hold still while
        // paused.
        if (jUIControl.m_Instance.bPause) { return; }

        berniceAnimator.UpdateAnimation(Time.unscaledDeltaTime);

        if (aStarted)
        {
            foreach (tk2dSpriteAnimator anim in fabEggAAnimators) { anim.UpdateAnimation(Time.unscaledDeltaTime); }
        }

        if (bStarted)
        {
            foreach (tk2dSpriteAnimator anim in fabEggBAnimators) { anim.UpdateAnimation(Time.unscaledDeltaTime); }
        }

        if (cStarted)
        {
            foreach (tk2dSpriteAnimator anim in fabEggCAnimators) { anim.UpdateAnimation(Time.unscaledDeltaTime); }
        }

        if (portalOpened) { topArmAnimator.UpdateAnimation(Time.unscaledDeltaTime); }
    }
    #endregion

    #region Functions:

    private void ScratchesUpdate()
    {
        // Counts scaled time only while idle. The scratch clip's completion callback returns to
        // idle and clears itself, so later clips do not re-trigger it.
        if (berniceAnimator.IsPlaying(animIdle))
        {
            scratchTimer += Time.deltaTime;

            if (scratchTimer >= nextScratchTime)
            {
                berniceAnimator.Play(animScratch);
                berniceAnimator.AnimationCompleted = (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) =>
                {
                    berniceAnimator.Play(animIdle);
                    berniceAnimator.AnimationCompleted = null;
                };

                scratchTimer = 0;
                nextScratchTime = Random.Range(timeBetweenScratchesMin, timeBetweenScratchesMax);
            }
        }
    }
    #endregion

    #region Coroutines:

    private IEnumerator BerniceOpenSequence()
    {
        // Mark seen bernice
        if (LoadingManager.CurrentGameState != GameState.LevelEditor)
        { LanteRia.Singleton<SavedGameManager>.instance.StoreHasSeenBernice(true); }

        // Disable Hamburger Menu
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;

        // Dissallow player from collecting scrap during sequence
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAll;
        // The seen flag above is saved only outside the level editor; scrap pickups and their
        // sounds stop for the length of the sequence.
        jCharInterface.instance.PauseScrapSoundFX();

        // Change Time
        doingSequence = true;
        // Fades level music from full to silent over 2 unscaled seconds, in parallel with the time
        // ramp below.
        StartCoroutine(FadeMusic(false, 2));

        yield return null;

        // Eases timeScale from 1 to 0 over timeChangeTime unscaled seconds, not counting paused
        // frames. fixedDeltaTime follows from the 0.02 base, so halfway through, timeScale 0.5
        // gives 0.01.
        float t = 0;
        while (t < timeChangeTime)
        {
            yield return null;
            if (!jUIControl.m_Instance.bPause) { t += Time.unscaledDeltaTime; }

            Time.timeScale = Mathf.Lerp(1f, 0, t / timeChangeTime);
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }

        Time.timeScale = 0;
        Time.fixedDeltaTime = 0;
        yield return null;

        // Start Animations
        foreach (tk2dSpriteAnimator anim in fabEggAAnimators)
        {
            // Play starts each clip. Disabling the component stops it ticking itself, so Update
            // advances it by hand.
            anim.Play();
            anim.enabled = false;
        }
        // Only group A runs at first; the other flags are cleared so Update ignores those groups
        // until their times arrive.
        aStarted = true;
        bStarted = false;
        cStarted = false;
        portalOpened = false;
        closingPortal = false;

        // Start Music
        audioSource.Play();

        // Timer
        jUIPowerUpSlot fabEggPowerupSlot = jUIPowerUpManager.m_instance.PowerUpSlots[PowerUpType.FABERGE_COMPLETE];
        jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.FABERGE_COMPLETE, true);

        // Drains the FABERGE_COMPLETE slot over the portal time plus one second, 9.156 seconds
        // with the defaults.
        StartCoroutine(fabEggPowerupSlot.ManualDrain(openPortalStartAnimTime + 1f, true, true));

        float timer = 0;
        // timer counts unscaled time and skips paused frames. Each stage fires once when timer
        // passes its mark, which with the defaults is B at 2.75 s, C at 5.525 s and the portal at
        // 8.156 s, after which the loop ends.
        while (timer <= openPortalStartAnimTime)
        {
            yield return null;
            if (!jUIControl.m_Instance.bPause) { timer += Time.unscaledDeltaTime; }

            if (!bStarted && timer >= fabEggBStartAnimTime)
            {
                bStarted = true;
                foreach (tk2dSpriteAnimator anim in fabEggBAnimators)
                {
                    anim.Play();
                    anim.enabled = false;
                }
            }

            if (!cStarted && timer >= fabEggCStartAnimTime)
            {
                cStarted = true;
                foreach (tk2dSpriteAnimator anim in fabEggCAnimators)
                {
                    anim.Play();
                    anim.enabled = false;
                }
            }

            if (!portalOpened && timer >= openPortalStartAnimTime)
            {
                portalOpened = true;
                berniceAnimator.Play(animOpening);
                // When the opening clip finishes, Bernice switches to the held open clip and the
                // top arm appears with its own clip. Both animators are disabled so only Update's
                // manual ticking drives them.
                berniceAnimator.AnimationCompleted = (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) =>
                {
                    berniceAnimator.Play(animOpen);
                    berniceAnimator.enabled = false;

                    topArmAnimator.GetComponent<MeshRenderer>().enabled = true;
                    topArmAnimator.Play(animOpenTop);
                    topArmAnimator.enabled = false;
                };
            }
        }

        
        // Reverses the earlier ramp, easing timeScale from 0 back to 1 over timeChangeTimeEnd
        // unpaused seconds.
        t = 0;
        while (t < timeChangeTimeEnd)
        {
            yield return null;
            if (!jUIControl.m_Instance.bPause) { t += Time.unscaledDeltaTime; }

            Time.timeScale = Mathf.Lerp(0f, 1f, t / timeChangeTimeEnd);
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }

        // Pins the exact normal values after the ramp: timeScale 1 and fixedDeltaTime 0.02.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;

        // Allow player to pickup scrap
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;

        // Enable Hamburger Menu
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

        // Slow Down Player
        jCharInterface.instance.movement.SlowToMin();

        // Unlocks the pocket section and enables the cave-blocking collider that Init turned off.
        pocketSection.locked = false;
        blockCaveEntrance.enabled = true;

        // Waits on the song's own playback position rather than on a game timer.
        while (audioSource.time < totalSongTime) { yield return null; }

        // Close
        berniceAnimator.GetComponent<MeshRenderer>().sortingOrder = 9999;
        // The raised sorting order draws the closing Bernice in front of other sprites on its
        // layer, and the top arm hides as the portal closes.
        berniceAnimator.Play(animClosing);
        topArmAnimator.GetComponent<MeshRenderer>().enabled = false;
        berniceAnimator.AnimationCompleted = (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) =>
        {
            berniceAnimator.Play(animIdle);
        };

        // Stops every fabDude group's animators.
        foreach (tk2dSpriteAnimator anim in fabEggAAnimators)
        {
            anim.Stop();
        }
        foreach (tk2dSpriteAnimator anim in fabEggBAnimators)
        {
            anim.Stop();
        }
        foreach (tk2dSpriteAnimator anim in fabEggCAnimators)
        {
            anim.Stop();
        }

        // Fades the level music back to full over 2 seconds.
        StartCoroutine(FadeMusic(true, 2));

        sequenceDone = true;
    }

    /// <summary>
    /// Lerps level music volume between 0 and 1 over the given unscaled seconds, so it keeps
    /// running while timeScale is zero. Unlike the sequence timers, it also counts paused frames.
    /// </summary>
    private IEnumerator FadeMusic (bool fadeIn, float time)
    {
        float t = 0;
        while (t < time)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
            float v = Mathf.Lerp(fadeIn ? 0 : 1f, fadeIn ? 1f : 0f, t / time);
            jMusic.m_instance.SetLevelMusicVolumePercent(v);
        }
        // Sets the exact end volume, since the last lerp step may stop short of t == time.
        jMusic.m_instance.SetLevelMusicVolumePercent(fadeIn ? 1f : 0f);
    }
    #endregion
}
