/*
 * Drives the end-of-run cutscenes. StartEnding raises the static doingEndingRun flag and runs
 * EndingRunSequence. That sequence records wins and achievements, saves, fades the HUD, sets the
 * character running under a locked camera event, and then takes one of three paths. With
 * doYagaSpeech it spawns the Yaga and stops; otherwise it shows the ending stats and follows
 * either the comic path or the ship path, chosen by doECEnding. Both of those paths time their
 * steps against endingMusicAudio.time and then load the credits. StartDrillTopEnding runs a
 * separate chain of smash, drill, loading screen and warp to world 6.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Ending : MonoBehaviour
{
    [SerializeField]
    private Text theEndText;
    /// <summary>
    /// White at zero alpha; used to hide the end text on the doECEnding path.
    /// </summary>
    private readonly Color CLEAR = new Color(1f, 1f, 1f, 0f);
    [SerializeField]
    private CameraEvent camEvent;

    [Header("World 5 Stuff")]
    [SerializeField]
    private Animator shipAnimator;
    [SerializeField]
    private Transform shipJumpTarget;
    [SerializeField]
    private CameraEvent drillTopCamEvent;
    [SerializeField]
    private DrillLoad drillLoad;
    [SerializeField]
    private SuperTextMesh theEndPunctuation;

    [Header("World 6 Stuff")]
    [SerializeField]
    private bool doECEnding;
    [SerializeField]
    private GameObject yagaPrefab;
    [SerializeField]
    private EndingComic endingComicPacifist;
    [SerializeField]
    private EndingComic endingComicDriller;

    /// <summary>
    /// Static so other code can read it; raised in StartEnding and lowered just before the credits
    /// load, a step the Yaga path does not reach.
    /// </summary>
    public static bool doingEndingRun;

    /// <summary>
    /// Taken from LoadingManager in Awake; its playback time gates the later waits in
    /// EndingRunSequence.
    /// </summary>
    private AudioSource endingMusicAudio;

    private const float PRE_ENDING_RUN_TIME = 3f;
    /// <summary>
    /// The SONGTIME constants are positions in endingMusicAudio, not durations; the sequence waits
    /// until playback passes them.
    /// </summary>
    private const float CAM_STOP_SONGTIME_EC = 40f;
    private const float POST_STATS_SONGTIME = 35f;
    private const float ENDING_PAN_TIME = 13.5f;
    private const float SHIP_FLYBY_START_TIME = 0.8f;
    private const float TO_CREDITS_SONGTIME = 65f;

    private const string THE_END_ELLIPSIS = "...?";

    // World 6 timings
    private const float ENDING_NON_PAN_TIME_EC = 3f;

    // World 5 timings
    private const float JUMP_SHIP_NO_CONTROL_TIME = 3f;
    private const float TIME_TO_JUMP = 3f;
    /// <summary>
    /// Height and duration passed to DOTween's DOJump for the leap into the ship.
    /// </summary>
    private const float FAKE_JUMP_HEIGHT = 60f;
    private const float FAKE_JUMP_TIME = 2f;
    private const Ease FAKE_JUMP_EASE = Ease.Linear;
    private const float POST_JUMP_TIME = 3.5f;
    /// <summary>
    /// Offset of the ship's spawn point from the character's position.
    /// </summary>
    private const float SHIP_SPAWN_OFFSET_X = 500f;
    private const float SHIP_SPAWN_OFFSET_Y = 30f;
    private const float DRILLTOP_TIME_TO_SMASH = 1f;
    private const float DRILLTOP_DRILL_TIME = 2f;
    /// <summary>
    /// Public; the gauntlet drain in DrillTopEnding runs for one second less than this, 11 s.
    /// </summary>
    public const float DRILL_LOAD_TIME = 12f;

    /// <summary>
    /// doECEnding decides which element is blanked: the end text colour on the comic path, the
    /// punctuation text on the ship path.
    /// </summary>
    void Awake()
    {
        // Init hidden at start
        if (doECEnding)
            theEndText.color = CLEAR;
        else
            theEndPunctuation.Text = string.Empty;

        theEndText.transform.parent.gameObject.SetActive(false);

        // The ship exists only on the ship path, hence the null check.
        if (shipAnimator != null)
            shipAnimator.gameObject.SetActive(false);

        endingMusicAudio = LoadingManager.instance.endingsAudioSource;
    }

    /// <summary>
    /// data is read only when doYagaSpeech is true, so it must be supplied in that case.
    /// </summary>
    public void StartEnding(bool doYagaSpeech = false, DragonHeadSequenceData data = null)
    {
        doingEndingRun = true;

        StartCoroutine(EndingRunSequence(doYagaSpeech, data));
    }

    private IEnumerator EndingRunSequence(bool doYagaSpeech = false, DragonHeadSequenceData data = null)
    {
        theEndText.transform.parent.gameObject.SetActive(true);

        // Turn off stats
        jSpawnMangager.moonSecretAccess = false;
        // The run timer is ended before SetAchievements, which reports runStopwatch to the
        // leaderboard.
        jCharInterface.instance.EndRunTimer();
        SetAchievements();
        // Saving happens right after SetAchievements so the incremented win count is written.
        SavedGameManager.instance.SaveGameAll();

        // Fade UI stuff out
        BillOfSale.instance.FadeMult(false, true);
        jUIControl.m_Instance.HUD.FadeScore(false, 0f);
        StartCoroutine(UIFabEggManager.instance.HideFabEggs());
        jUIControl.m_Instance.FadeOffHeart();
        jUIPowerUpManager.m_instance.FadeOutAllPowerups();

        // Run in BGs
        if (doECEnding)
        {
            jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Running, 1f);
        }
        else
        {
            // For world 5, need special Ending 'running' background functions
            EarthNightBG.instance.StartEndingRun();
        }
        
        // Make sure on the ground so snaps right to leftover location
        jCharInterface.instance._rigidbody.isKinematic = false;
        // Detaching the character from any parent lets it run freely in world space.
        jCharInterface.instance._transform.parent = null;
        jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.RUN);

        // Make/allow camera to reach the position it will end
        CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        // Pausing stays disabled from here on; this sequence does not turn it back on.
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        
        // Find camera lock, have the camera event verticalily offset it properly
        if (jSpawnMangager.m_instance.currentDragonName == "6-2")
        {
            // Special circumstances for World 6 EC 2 the EC itself is a semi scripted event
            camEvent.lockToTransform = GameObject.FindGameObjectWithTag("GroundItem").transform;
        }
        else
        {
            // For other dragons the lock target is the CAM_LOCK-tagged object, with the event's
            // lock Y lowered by 120 from its current value.
            camEvent.lockToTransform = GameObject.FindGameObjectWithTag("CAM_LOCK").transform;
            camEvent.lockYPos -= 120f;
        }

        CameraManager.instance.AddCameraEvent("Ending", camEvent);
        // Set right after adding the event so the camera eases toward the new lock.
        CameraManager.instance.SetTransSoftener(1f, 0f, 0f);

        jUIControl.m_Instance.ShowWholeUI();
        
        float t = 0f;

        // Three seconds of scaled time before the branch below.
        while (t < PRE_ENDING_RUN_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // Dragon win / Yaga hit
        if (doYagaSpeech)
        {
            // Make her sine wave a little for dramatic effect
            jSineWave.mInstance.SetAmp(data.SineAmp, data.SineAmpTime);
            // Amplitude and speed each take their own transition time from data.
            jSineWave.mInstance.SetSpeed(data.SineSpeed, data.SineSpeedTime);

            // Spawns the Yaga 100 units left of the character from the pool named after the level,
            // using the prefab's name as the pool item key.
            PathologicalGames.PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(yagaPrefab.name, jCharInterface.instance._transform.position + Vector3.left * 100f, Quaternion.identity);

            // This path ends here with no stats screen and no credits load.
            yield break;
        }
        
        yield return null;

        // Show regular ending 'stats', END, fade out BG
        yield return StartCoroutine(jUIControl.m_Instance.deathScreen.EndingScreenSequence());

        // Both paths wait on song position, so the cutscene stays in step with the music
        // regardless of frame rate.
        if (doECEnding)
        {
            // Wait for timing of the ending credits
            while (endingMusicAudio.time < CAM_STOP_SONGTIME_EC)
                yield return null;

            // ok stop moving
            CameraManager.instance.ChangeCamState(CameraState.ENDING);
            // The camera is stopped first, then the scrolling background is set to still.
            jBGManager.m_instance.runBG.SetScrollState(RunBGScrollState.Still, 1f);
            jUIControl.m_Instance.deathScreen.EndingScreenOff(true);

            t = 0f;
           
            while (t < ENDING_NON_PAN_TIME_EC)
            {
                yield return null;
                t += Time.deltaTime;
            }

            // The pacifist flag chooses which comic plays.
            if (jCharInterface.instance.pacifist)
                yield return StartCoroutine(endingComicPacifist.DoComic());
            else
                yield return StartCoroutine(endingComicDriller.DoComic());
        }
        else
        {
            // Wait for timing of the ship run
            while (endingMusicAudio.time < POST_STATS_SONGTIME)
                yield return null;

            // The stats screen is turned off before the ship sequence begins.
            jUIControl.m_Instance.deathScreen.EndingScreenOff(true);

            yield return StartCoroutine(EnterShipSequence());

            // Start going upwards
            shipAnimator.transform.DOMoveY(1000f, ENDING_PAN_TIME, false).SetRelative(true).SetEase(Ease.InSine);

            // Start text moving from around halfway
            theEndText.transform.DOLocalMoveY(0f, ENDING_PAN_TIME, false).SetEase(Ease.OutSine);

            // Waits out the camera pan while the ship climb and text move run alongside over the
            // same 13.5 s.
            yield return StartCoroutine(CameraManager.instance.EndingCam(ENDING_PAN_TIME));

            // This is so hacky...but jeesh
            theEndPunctuation.Text = THE_END_ELLIPSIS;

            // Wait before > spawning ship, if it is world 5 ending
            t = 0f;

            // A short scaled-time pause, 0.8 s, between the end of the pan and the ship flyby.
            while (t < SHIP_FLYBY_START_TIME)
            {
                yield return null;
                t += Time.deltaTime;
            }

            // Not awaited; the song-time wait below runs while the flyby plays.
            StartCoroutine(jUIControl.m_Instance.deathScreen.ShipFlyby());

            // Wait for timing of the credits
            while (endingMusicAudio.time < TO_CREDITS_SONGTIME)
                yield return null;
        }

        // Whatever happens, stop 'lucky catch' run music so when get back home (to pause screen) not catching-ey
        jMusic.m_instance.ExitChemoCave(0.1f);
        // Lowered just before the credits load.
        doingEndingRun = false;

        // Go to the credits scene (loaded by screen fade listener)
        LoadingManager.instance.LoadToCredits(doECEnding);
    }

    /// <summary>
    /// Lets the character auto-run for 3 s, spawns the ship at the offset, waits another 3 s, then
    /// freezes the camera and background and fakes a jump into the ship.
    /// </summary>
    private IEnumerator EnterShipSequence()
    {
        jCharInterface.instance.movement.cutsceneAutoRun = true;

        float t = 0f;

        while (t < TIME_TO_JUMP)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // For example, with the character at (100, 0) the ship appears at (600, 30).
        shipAnimator.transform.position = jCharInterface.instance.transform.position + new Vector3(SHIP_SPAWN_OFFSET_X, SHIP_SPAWN_OFFSET_Y);
        shipAnimator.gameObject.SetActive(true);

        t = 0f;

        while (t < JUMP_SHIP_NO_CONTROL_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // Stop camera so it stays focused on the ship
        CameraManager.instance.ChangeCamState(CameraState.ENDING);

        // Pans the camera along with the coming plunge
        CameraManager.instance._transform.DOMoveX(80f, 1f, false).SetRelative(true).SetEase(Ease.OutSine);

        // Stop scrolling BG, prep the 'end of run' fast scroll
        EarthNightBG.instance.EndingStopScrolling();

        // Enable anims/move code to pretend to jump, Stop player physics
        jCharInterface.instance.movement.FakeJumpAnims();
        // Kinematic so the DOJump tween moves the transform without physics pushing against it.
        jCharInterface.instance._rigidbody.isKinematic = true;

        // Jump into ship
        Sequence jump = jCharInterface.instance.transform.DOJump(shipJumpTarget.position, FAKE_JUMP_HEIGHT, 1, FAKE_JUMP_TIME).SetEase(FAKE_JUMP_EASE);

        yield return null;

        // When close to jump, hide goat
        bool sortingDone = false;

        // Polled every frame; near the end of the jump the character is moved behind the ship
        // once.
        while (jump.IsPlaying())
        {
            yield return null;

            // At 94% of the jump, with loops counted in the percentage, the sorting group moves to
            // "Playfield BG" order -23 so the character appears to enter the ship.
            if (!sortingDone && jump.ElapsedPercentage(true) >= 0.94f)
            {
                jCharInterface.instance.sortingGroup.sortingLayerName = "Playfield BG";
                jCharInterface.instance.sortingGroup.sortingOrder = -23;
                sortingDone = true;
            }
        }

        // The hatch closes only after the jump tween has stopped playing.
        shipAnimator.Play("CloseHatch");

        t = 0f;

        while (t < POST_JUMP_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        yield return null;
    }

    /// <summary>
    /// Increments the win count for the current character, then, only if ServicesInterface exists,
    /// reports leaderboard scores and unlocks achievements.
    /// </summary>
    private void SetAchievements()
    {
        // Update stats
        if (jCharInterface.instance.WhoAmI == Character.Syd)
        {
            int sydWins = SavedGameManager.instance.GetSydWins();
            // Pre-increment, so the stored value is the old count plus one.
            SavedGameManager.instance.StoreSydWins(++sydWins);
        }
        else
        {
            int stanWins = SavedGameManager.instance.GetStanWins();
            SavedGameManager.instance.StoreStanWins(++stanWins);
        }

        // Send Unity Services stuffs
        if (ServicesInterface.Instance == null)
            return;

        // Assist mode skips the leaderboards but still allows achievements.
        if (OptionsSettings.gameMode != GameMode.AssistMode)
        {
            long totalDragsKilled = 0;
            totalDragsKilled = SavedGameManager.instance.GetTotalDragonKills();
            // Water is passed divided by 100, with this run's kills and the saved total.
            ServicesInterface.Instance.AddRankScores(jCharInterface.instance.water / 100L, jCharInterface.instance.dragsKilled, totalDragsKilled);
            ServicesInterface.Instance.AddRankScore(LeaderBoard.Complete_RunTime, (long)jCharInterface.instance.runStopwatch);
        }

        ServicesInterface.Instance.UnlockAchievement((jCharInterface.instance.WhoAmI == Character.Syd ? Achievement.WIN_SYD : Achievement.WIN_STAN));
        
        // UNITY SERVICES!!!!!! -----------------------

        if (jCharInterface.instance.timeOfDeath <= 480f)
            ServicesInterface.Instance.UnlockAchievement(Achievement.WIN_UNDER_8_MIN);

        // Starts true; the loop clears it if any owned power-up outside the default and combo sets
        // is at BASE or UPGRADED tier. In PowerupsLocked mode the loop is skipped, so the
        // no-power-ups achievement unlocks.
        bool noDefaultAndDidntGetNewUpgrades = true;

        if (OptionsSettings.gameMode != GameMode.PowerupsLocked)
        {
            // NO POWERUP upgrades
            foreach (PowerUpType pu in SavedGameManager.instance.GetPowerUps().Keys)
            {
                if (!(SavedGameManager.instance.defaultPUs.Contains(pu) || SavedGameManager.instance.comboPUs.Contains(pu)) &&
                     (SavedGameManager.instance.GetPowerUps()[pu].ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.BASE ||
                     SavedGameManager.instance.GetPowerUps()[pu].ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED))
                {
                    noDefaultAndDidntGetNewUpgrades = false;
                    break;
                }
            }
        }

        if (noDefaultAndDidntGetNewUpgrades)
        {
            ServicesInterface.Instance.UnlockAchievement(Achievement.WIN_NO_POWERUPS);
        }

        // FINAL TIER
        if (OptionsSettings.gameMode == GameMode.HardMode)
        {
            ServicesInterface.Instance.UnlockAchievement(Achievement.WIN_HARD_MODE);
        }

        if (jCharInterface.instance.pacifist)
        {
            ServicesInterface.Instance.UnlockAchievement(Achievement.WIN_PACIFIST);
        }
    }

    public void StartDrillTopEnding(Transform groundCrashRef)
    {
        StartCoroutine(DrillTopEnding(groundCrashRef));
    }

    /// <summary>
    /// Drives the character into a down smash at the crash point, starts the drill, shows the
    /// loading screen, warps to world 6 and then ends the loading screen.
    /// </summary>
    private IEnumerator DrillTopEnding(Transform groundCrashRef)
    {
        jCharInterface.instance.movement.doingDrillTop = true;
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;

        // Make camera look at smash
        drillTopCamEvent.lockToTransform = groundCrashRef.Find("CAM_LOCK");

        // Make sure on the ground so snaps right to leftover location
        jCharInterface.instance._rigidbody.isKinematic = false;
        // Detaching the character lets it run freely in world space.
        jCharInterface.instance._transform.parent = null;
        jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.RUN);

        // Make/allow camera to reach the position it will end
        CameraManager.instance.ChangeCamState(CameraState.RUNNING);

        // One frame passes before the camera event is added, so the lock from the crash transform
        // is in place first.
        yield return null;

        // Make sure cam lock is accurate before changing camera
        CameraManager.instance.AddCameraEvent("Ending", drillTopCamEvent);

        float t = 0f;

        // Ok lookin' decent, do the smash
        while (t < DRILLTOP_TIME_TO_SMASH)
        {
            yield return null;
            t += Time.deltaTime;

            // After 0.5 s of the 1 s wait, forceAnchor is set on each frame.
            if (t > 0.5f)
                jCharInterface.instance.movement.forceAnchor = true;
        }

        jCharInterface.instance.movement.StartDownSmash();

        // A frame passes before doingDownSmash is polled.
        yield return null;

        while (jCharInterface.instance.movement.doingDownSmash)
            yield return null;

        // Once the smash ends, physics and movement are turned off for the drill.
        jCharInterface.instance._rigidbody.isKinematic = true;
        jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.OFF);
        jCharInterface.instance.movement.forceAnchor = false;

        // Start drill
        jCharInterface.instance.StartDrill(true);
        jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.GAUNTLET, true);
        
        t = 0f;
        
        while (t < DRILLTOP_DRILL_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        yield return null;

        // Do loading screen
        drillLoad.StartDrillLoad();

        // Drains the gauntlet slot over 11 s, one second less than the 12 s loading wait.
        StartCoroutine(jUIPowerUpManager.m_instance.PowerUpSlots[PowerUpType.GAUNTLET].ManualDrain(DRILL_LOAD_TIME - 1f, true, true));

        t = 0f;

        while (t < DRILL_LOAD_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // After the warp, 2 more seconds pass before the loading screen ends and the camera event
        // is removed.
        jLevelManager.m_Instance.WarpToWorld(6, true);

        t = 0f;

        while (t < DRILLTOP_DRILL_TIME)
        {
            yield return null;
            t += Time.deltaTime;
        }

        drillLoad.EndDrillLoad();
        CameraManager.instance.RemoveCameraEvent("Ending");
    }
}
