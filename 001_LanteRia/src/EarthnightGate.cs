/*
 * Plays a scripted, time-frozen cutscene that opens a gate when the player enters its trigger
 * while holding the city key power-up. OnSpawned reads the key state and turns the zoom helper and
 * camera-event trigger on or off to match. Init, run from Awake and again on the first OnSpawned
 * after a despawn, puts the particles, door, ball and cave blocker back in their closed state.
 * OnTriggerEnter starts OpenGateSequence once per Init. That sequence ramps timeScale down to
 * zero, runs DOTween shakes and moves on unscaled time, ramps time back up and then unlocks the
 * pocket section and cave blocker.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EarthnightGate : MonoBehaviour
{
    /// <summary>
    /// Name of the camera event removed from CameraManager once the door has finished opening.
    /// </summary>
    private const string CAM_EVENT = "EARTHNIGHT GATE";

    [Header("Refs")]
    [SerializeField]
    private Transform underTransform;
    [SerializeField]
    private Transform doorMoveTransform;
    [SerializeField]
    private Transform doorShakeTransform;
    [SerializeField]
    private Transform ballTransform;

    [SerializeField]
    private MeshRenderer topDoorRenderer;
    [SerializeField]
    private MeshRenderer topBallRenderer;

    [SerializeField]
    private ParticleSystem particlesTop;
    [SerializeField]
    private ParticleSystem particlesBottom;
    [SerializeField]
    private ParticleSystem particlesInitialOpen;

    [SerializeField]
    private PocketSection pocketSection;
    [SerializeField]
    private Collider blockCaveEntrance;

    [SerializeField]
    private DistanceToZoom distToZoom;
    [SerializeField]
    private CameraEventTrigger camEventTrig;

    /// <summary>
    /// Played at the start of the open sequence; the pause and unpause handlers pause and resume
    /// it.
    /// </summary>
    private AudioSource _audioSource;

    // Emission modules
    private ParticleSystem.EmissionModule particlesTopEmission;
    private ParticleSystem.EmissionModule particlesBottomEmission;

    /// <summary>
    /// Set by Init and cleared by OnDespawned, so the next OnSpawned runs Init again.
    /// </summary>
    private bool ready = false;
    /// <summary>
    /// Guards OnTriggerEnter so only one open sequence starts per Init.
    /// </summary>
    private bool gateOpen = false;

    // Closed state captured at Awake so a reused gate can be put back
    private Vector3 doorMoveStartPos;
    private Vector3 ballStartPos;

    // Is player allowed to open the gate?
    private bool playerHasKey = false;

    [Header("Settings")]
    [SerializeField]
    private int shakeVib = 40;
    [SerializeField]
    private float timeChangeTime = 1f;
    [SerializeField]
    private Ease shakeEase = Ease.InQuint;

    [Header("Initial Crack")]
    [SerializeField]
    private float crackOpenBuildUpTime = 2f;
    [SerializeField]
    private float crackOpenShakePos = 0.33f;
    [SerializeField]
    private float crackOpenShakeRot = 0.2f;

    [SerializeField]
    private float crackCamShakePosAmt = 2f;
    [SerializeField]
    private float crackCamShakeTime = 0.2f;

    // Time to beat after the buildup to the crack
    [SerializeField]
    private float preCrackOpenBeat = 0.05f;
    // Crack Point where door opens a bit
    [SerializeField]
    private Vector3 crackOpenPos = new Vector3(-9f, 1f, 0f);
    [SerializeField]
    private float crackOpenTime = 0.1f;
    // Time to beat after the crack
    [SerializeField]
    private float postCrackOpenBeat = 0.5f;

    [Header("Open Sequence")]
    [SerializeField]
    private float openShakePos = 0.33f;
    [SerializeField]
    private float openShakeRot = 0.2f;
    [SerializeField]
    private float camShakePos = 0.25f;
    [SerializeField]
    private float camShakeRot = 0.1f;
    [SerializeField]
    private float particlesEmissionRate = 100f;
    /// <summary>
    /// Length of the final phase, in which the door and the ball both tween to local zero.
    /// </summary>
    [SerializeField]
    private float openTime = 5f;
    [SerializeField]
    private Ease openEase = Ease.InOutSine;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();

        // Read before Init runs, because Init writes these positions back onto the transforms.
        doorMoveStartPos = doorMoveTransform.localPosition;
        ballStartPos = ballTransform.localPosition;

        Init();
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the handlers last exactly as long as
        // the object.
        jUIControl.OnPause += OnPause;
        jUIControl.OnUnpause += OnUnPause;
    }

    private void OnDestroy()
    {
        jUIControl.OnPause -= OnPause;
        jUIControl.OnUnpause -= OnUnPause;
    }
    
    private void OnPause()
    {
        _audioSource.Pause();
    }

    private void OnUnPause()
    {
        _audioSource.UnPause();
    }

    private void OnSpawned()
    {
        if (!ready)
            Init();
        
        // This is the only place the key flag is refreshed, so getting the key after spawning has
        // no effect until the next OnSpawned.
        playerHasKey = jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.CITY_KEY);

        // Deactive distance to zoom if player doesnt' have key
        if (!playerHasKey)
        {
            distToZoom.turnedOff = true;

            // Without the key both the BoxCollider and the CameraEventTrigger component are
            // disabled, so the camera event cannot fire on approach.
            Collider camEventCollider = camEventTrig.GetComponent<BoxCollider>();
            camEventCollider.enabled = false;
            camEventTrig.enabled = false;
        }
        else
        {
            distToZoom.turnedOff = false;

            Collider camEventCollider = camEventTrig.GetComponent<BoxCollider>();
            camEventCollider.enabled = true;
            camEventTrig.enabled = true;
        }
    }

    private void OnDespawned()
    {
        ready = false;
    }

    void Init()
    {
        particlesTopEmission = particlesTop.emission;
        particlesBottomEmission = particlesBottom.emission;
        // The emission modules write through to their particle systems, so a zero multiplier stops
        // emission without stopping the systems.
        particlesTopEmission.rateOverTimeMultiplier = 0f;
        particlesBottomEmission.rateOverTimeMultiplier = 0f;
        particlesInitialOpen.gameObject.SetActive(false);
        
        ready = true;

        gateOpen = false;

        doorMoveTransform.localPosition = doorMoveStartPos;
        ballTransform.localPosition = ballStartPos;

        // The cave blocker collider stays off while closed and is only enabled on the last line of
        // the open sequence.
        blockCaveEntrance.enabled = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!playerHasKey)
            return;

        // Requires the key, a closed gate and the Player tag, in that order.
        if (!gateOpen && other.CompareTag("Player"))
        {
            // Set before the coroutine starts so further trigger entries during the sequence do
            // not start a second copy.
            gateOpen = true;
            StartCoroutine(OpenGateSequence());
        }
    }

    private IEnumerator OpenGateSequence()
    {
        // Stop everything
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        // Collisions are blocked and the scrape sound paused for the whole cutscene; collisions
        // are only unblocked after time is restored.
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAll;
        jCharInterface.instance.PauseScrapSoundFX();

        yield return null;

        float t = 0f;

        // Actually sets time being paused
        while (t < timeChangeTime)
        {
            yield return null;

            // Time advances only while the game is unpaused, so pausing mid-ramp holds timeScale
            // where it is. With timeChangeTime 1, after 0.25 s t/timeChangeTime is 0.25, giving
            // timeScale 0.75 and fixedDeltaTime 0.015.
            if (!jUIControl.m_Instance.bPause)
                t += Time.unscaledDeltaTime;

            Time.timeScale = Mathf.Lerp(1f, 0f, t / timeChangeTime);
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }

        // If timeChangeTime is zero or less the loop never runs, so these lines still force the
        // frozen state.
        Time.timeScale = 0f;
        Time.fixedDeltaTime = 0f;

        yield return null;

        // With the defaults this is 2 + 0.05 + 0.1 + 0.2 + 0.5 + 5 = 7.85 s. It covers the phases
        // between the two ramps and becomes the key's drain length.
        float totalTime = crackOpenBuildUpTime + preCrackOpenBeat + crackOpenTime + crackCamShakeTime + postCrackOpenBeat + openTime;

        jUIPowerUpSlot keyPowerup = jUIPowerUpManager.m_instance.PowerUpSlots[PowerUpType.CITY_KEY];
        jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.CITY_KEY, true);
        StartCoroutine(keyPowerup.ManualDrain(totalTime, true, true));

        _audioSource.Play();

        // Buildup to crack        
        underTransform.DOShakePosition(
            crackOpenBuildUpTime, new Vector3(1f, 1f) * crackOpenShakePos,
            shakeVib, 90f, false, true).SetUpdate(true).SetEase(shakeEase);

        // Every tween here uses SetUpdate(true) so it runs on unscaled time; with timeScale at 0 a
        // scaled tween would not advance.
        underTransform.DOShakeRotation(
            crackOpenBuildUpTime, Vector3.forward * crackOpenShakeRot,
            shakeVib, 90f, true).SetUpdate(true).SetEase(shakeEase);

        doorShakeTransform.DOShakePosition(
            crackOpenBuildUpTime, new Vector3(1f, 1f) * crackOpenShakePos,
            shakeVib, 90f, false, true).SetUpdate(true).SetEase(shakeEase);

        // Only this tween is awaited; the other build-up shakes have the same duration, so all
        // four end together.
        yield return doorMoveTransform.DOShakeRotation(
            crackOpenBuildUpTime, Vector3.forward * crackOpenShakeRot,
            10, 90f, true).SetUpdate(true).SetEase(shakeEase).WaitForCompletion();

        t = 0;

        // The beats count unscaled, unpaused time just like the ramps.
        while (t < preCrackOpenBeat)
        {
            yield return null;

            if (!jUIControl.m_Instance.bPause)
                t += Time.unscaledDeltaTime;
        }

        // Actually crack open door
        particlesInitialOpen.gameObject.SetActive(true);

        // The door snaps to crackOpenPos with a bounce, and only after that finishes does the
        // camera shake run, so these steps play one after another.
        yield return doorMoveTransform.DOLocalMove(crackOpenPos, crackOpenTime).SetUpdate(true).SetEase(Ease.OutBounce).WaitForCompletion();

        yield return CameraManager.instance.transform.DOShakePosition(crackCamShakeTime, new Vector3(1f, 1f) * crackCamShakePosAmt,
            shakeVib, 90f, false, true).SetUpdate(true).WaitForCompletion();

        t = 0;

        while (t < postCrackOpenBeat)
        {
            yield return null;

            if (!jUIControl.m_Instance.bPause)
                t += Time.unscaledDeltaTime;
        }

        // Opening sequence
        underTransform.DOShakePosition(
            openTime, new Vector3(1f, 1f) * openShakePos,
            shakeVib, 90f, false, true).SetUpdate(true).SetEase(shakeEase);

        // The open-phase shakes are fired without waiting; only the door move below is awaited,
        // and every one of them lasts openTime.
        underTransform.DOShakeRotation(
            openTime, Vector3.forward * openShakeRot,
            shakeVib, 90f, true).SetUpdate(true).SetEase(shakeEase);

        doorShakeTransform.DOShakePosition(
            openTime, new Vector3(1f, 1f) * openShakePos,
            shakeVib, 90f, false, true).SetUpdate(true).SetEase(shakeEase);

        doorShakeTransform.DOShakeRotation(
            openTime, Vector3.forward * openShakeRot,
            10, 90f, true).SetUpdate(true).SetEase(shakeEase);

        CameraManager.instance.transform.DOShakeRotation(
            openTime, Vector3.forward * camShakePos,
            shakeVib, 90f, true).SetEase(shakeEase).SetUpdate(true);

        CameraManager.instance.transform.DOShakePosition(
            openTime, new Vector3(1f, 1f) * camShakeRot,
            shakeVib, 90f, false, true).SetEase(shakeEase).SetUpdate(true);

        particlesTopEmission.rateOverTimeMultiplier = particlesEmissionRate;
        particlesBottomEmission.rateOverTimeMultiplier = particlesEmissionRate;

        // The ball uses the default ease and is not awaited; it ends at the same moment as the
        // door because the durations match.
        ballTransform.DOLocalMove(Vector3.zero, openTime).SetUpdate(true);

        yield return doorMoveTransform.DOLocalMove(Vector3.zero, openTime).SetEase(openEase).SetUpdate(true).WaitForCompletion();

        particlesTopEmission.rateOverTimeMultiplier = 0f;
        particlesBottomEmission.rateOverTimeMultiplier = 0f;

        // Runs before time comes back, while the scene is still frozen.
        CameraManager.instance.RemoveCameraEvent(CAM_EVENT);

        t = 0f;

        while (t < timeChangeTime)
        {
            yield return null;

            if (!jUIControl.m_Instance.bPause)
                t += Time.unscaledDeltaTime;

            // Mirror of the first ramp, lerping timeScale from 0 back to 1.
            Time.timeScale = Mathf.Lerp(0f, 1f, t / timeChangeTime);
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }

        Time.timeScale = 1f;
        // After this line fixedDeltaTime is back at its 0.02 base.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;

        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

        // The gate is marked open when the sequence starts, so a second trigger entry does not
        // start it again. The pocket and cave entrance unlock only at the very end.
        gateOpen = true;
        // The pocket section is unlocked only once the door has fully opened and time has been
        // restored.
        pocketSection.locked = false;
        blockCaveEntrance.enabled = true;
    }
}
