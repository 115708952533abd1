/*
 * Runs the main-menu scene: a title screen with splash screens and an intro comic, then
 * camera-animated moves into a lobby where the player steps between options, two characters and an
 * appraiser room, with glowing lights and drifting physics scraps around them. Start launches
 * either the title intro or the return-to-lobby intro, and both poll the camera animator's
 * normalized time to trigger scene changes before handing off to DoLobbyBegin. Update only routes
 * input while currentState is Lobby or Options, and each transition coroutine first sets
 * Transition so input is ignored until it finishes. Every stored tween is killed before it is
 * replaced.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Ink.Runtime;
using LanteRia;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Trigger names set on cameraAnimator to start the two intro camera moves and the move back to
    /// the title.
    /// </summary>
    private const string CAM_ANIM_INTRO_RETURNING = "Intro Returning";
    private const string CAM_ANIM_INTRO = "Intro";
    private const string CAM_ANIM_EXIT_LOBBY = "Exit Lobby";

    /// <summary>
    /// Rewired action names read from player 0.
    /// </summary>
    private const string CONFIRM = "Confirm";
    private const string CANCEL = "Cancel";
    private const string MOVE_HORIZONTAL = "Move Horizontal";
    private const string PAUSE = "Pause";

    /// <summary>
    /// Set to Syd or Stan whenever one of those entries becomes the current selection, both in
    /// Lobby_Update and in MoveSelectorTo.
    /// </summary>
    public Character lastSelectedCharacter { get; private set; }

    [SerializeField]
    private LobbyCharacter[] lobbyCharacters;

    [SerializeField]
    private LogoAnim logo;

    /// <summary>
    /// World positions the selector overlay moves to for each selection; MoveSelectorTo replaces
    /// their z with the overlay's own z.
    /// </summary>
    [SerializeField]
    private Vector2 optionsSelectPos;
    [SerializeField]
    private Vector2 sydSelectPos;
    [SerializeField]
    private Vector2 stanSelectPos;
    [SerializeField]
    private Vector2 appraiserSelectPos;
    /// <summary>
    /// Alpha is driven every frame by OptionsLightFlicker.
    /// </summary>
    [SerializeField]
    private tk2dSprite optionsGlow;
    /// <summary>
    /// Faded in and pulsed while Syd or Stan is selected, faded out otherwise.
    /// </summary>
    [SerializeField]
    private tk2dSprite hatchGlow;

    [Header("Physics Scraps")]
    [SerializeField]
    private ScrapTable scrapTable;
    [SerializeField]
    private GameObject physicsScrapPrefab;
    [SerializeField]
    private Transform scrapContainer;

    [Header("Assign Refs")]
    [SerializeField]
    private Animator cameraAnimator;
    /// <summary>
    /// Selector highlight; FadeOverlay always fades it together with the two pads.
    /// </summary>
    [SerializeField]
    private SpriteRenderer overlay;
    [SerializeField]
    private SpriteRenderer overlayPadL;
    [SerializeField]
    private SpriteRenderer overlayPadR;
    [SerializeField]
    private Transform exitDoorBottom;
    [SerializeField]
    private Transform exitDoorTop;
    /// <summary>
    /// Disabled in Awake and enabled only while the hatch opens.
    /// </summary>
    [SerializeField]
    private GameObject[] exitSteamParticles;
    [SerializeField]
    private Transform appraiserDoor;
    [SerializeField]
    private tk2dSprite appraiserLight;

    [SerializeField]
    private AppraiserRoom appraiserRoom;
    [SerializeField]
    private OptionsScreen optionsScreen;
    [SerializeField]
    private MainMenuPause mainMenuPause;
    [Header("PC ONLY - Remove for PS4 and Switch")]
    [SerializeField]
    private Image controlsHint;
    [Header("Sound")]
    [SerializeField]
    private SoundSettings sound;

    [Header("Intro Splashes and Comic")]
    [SerializeField]
    private SplashScreens splashScreens;
    [SerializeField]
    private Comic introComic;

    /// <summary>
    /// Player 0 is the only input source the menu reads.
    /// </summary>
    private Rewired.Player rewiredPlayer;

    private MainMenuState currentState;
    private LobbySelection currentSelection;
    /// <summary>
    /// Previous frame's selection, compared in Lobby_Update so the selector move, sound and hatch
    /// glow only react to a real change.
    /// </summary>
    private LobbySelection lastSelection;

    private AppraiserShelves appraiserShelves;
    private AudioSource sfxAudioSource;
    /// <summary>
    /// True only if the horizontal axis was zero on the previous Lobby_Update, so holding the stick
    /// moves one step per push; it starts false, so the first lobby frame can't move the selection.
    /// </summary>
    private bool canSelect;

    /// <summary>
    /// Every scrap spawned by AddLobbyScrap, nudged once a second by PushLobbyScraps; rebuilt each
    /// time PopulateLobbyScraps spawns scraps.
    /// </summary>
    private HashSet<Rigidbody> lobbyScrapRigidbodies;

    /// <summary>
    /// The hint appears after CONTROL_HINT_TIME seconds without a selection move while keyboard
    /// icons are active, and any move or Cancel hides it.
    /// </summary>
    private bool controlHintShowing;
    private const float CONTROL_HINT_TIME = 10f;
    private const float CONTROL_HINT_FADE_TIME = 1f;
    private bool firstLobbyEnter;
    private float controlHintTimer;

    #region Hatch
    private const float HATCH_GLOW_FADE_TIME = 0.5f;
    private const float HATCH_PULSE_MIN = 0.75f;
    /// <summary>
    /// While pulsing, alpha is 0.85 + sin(t * 4) * 0.1, so it swings between 0.75 and 0.95.
    /// </summary>
    private const float HATCH_PULSE_MED = 0.85f;
    private const float HATCH_PULSE_FREQ = 4f;
    private const float HATCH_PULSE_AMP = 0.1f;

    private bool hatchGlowOn = false;
    /// <summary>
    /// Accumulates unscaled time only while the pulse runs, so the pulse resumes from its last
    /// phase.
    /// </summary>
    private float hatchGlowSineTime;
    private Tween hatchGlowFadeTween;
    private Color hatchGlowColor;
    #endregion

    #region "Title Screen"
    /// <summary>
    /// Seconds of idle title screen before the intro comic replays.
    /// </summary>
    private const float TIME_BEFORE_RETURN_TO_COMIC = 300f;

    private Tween lightTween;
    private Tween lightPulseTween;

    /// <summary>
    /// New scraps start at this drag and are tweened to scrapDrag over SCRAP_DRAG_TWEEN_TIME
    /// seconds.
    /// </summary>
    private const float SCRAP_STARTING_DRAG = 10f;
    private const float SCRAP_DRAG_TWEEN_TIME = 1f;
    private float scrapDrag;
    #endregion Title Screen

    #region Lobby
    [Header("Selector")]
    [SerializeField]
    private float selectorMoveTime = 0.33f;
    [SerializeField]
    private float overlayFadeTime = 0.33f;
    [SerializeField]
    private float camRotTime = 0.5f;
    /// <summary>
    /// Camera Y rotations, in degrees, applied when each entry is selected.
    /// </summary>
    [SerializeField]
    private float optionsSelectRot = -3.6f;
    [SerializeField]
    private float sydSelectRot = -1.81f;
    [SerializeField]
    private float stanSelectRot = 1.81f;
    [SerializeField]
    private float appraiserSelectRot = 3.5f;

    const float OPTIONS_FLICKER_TIME_MIN = 0.8f;
    const float OPTIONS_FLICKER_TIME_MAX = 1.6f;
    const int OPTIONS_FLASHINESS_MIN = 11;
    const int OPTIONS_FLASHINESS_MAX = 41;
    const float OPTIONS_FLICKER_EVERY_MIN = 2f;
    const float OPTIONS_FLICKER_EVERY_MAX = 6f;
    /// <summary>
    /// Baseline options glow is 0.7 + sin(t * 2) * 0.3, ranging from 0.4 to 1.0.
    /// </summary>
    const float OPTIONS_GLOW_MED = 0.7f;
    const float OPTIONS_GLOW_FREQ = 2f;
    const float OPTIONS_GLOW_AMP = 0.3f;

    [Header("Hatch Exit Sequence")]
    [SerializeField]
    private float exitTimeBeforeHide = 0.5f;
    /// <summary>
    /// Passed as the overshoot argument of each door's ease.
    /// </summary>
    [SerializeField]
    private float exitDoorOvershoot = 0.5f;

    [SerializeField]
    private float exitDoorTopOpenDistance = 4.2f;
    [SerializeField]
    private float exitDoorTopOpenTime = 2.75f;
    [SerializeField]
    private Ease exitDoorTopEase = Ease.InOutSine;
    [SerializeField]
    private float exitTimeBetweenDoors = 0.33f;
    [SerializeField]
    private float exitDoorBottomOpenDistance = 3.5f;
    [SerializeField]
    private float exitDoorBottomOpenTime = 3.0f;
    [SerializeField]
    private Ease exitDoorBottomEase = Ease.InOutSine;
    [SerializeField]
    private float exitTimeAfterDoors = 1.0f;

    [Header("Appraiser Room Sequence")]
    [SerializeField]
    private float appraiserDoorDistance = 4.2f;
    [SerializeField]
    private float appraiserDoorTime = 2.0f;
    [SerializeField]
    private Ease appraiserDoorEase = Ease.InOutSine;

    Tween optionsFlickerTween;
    [Header("Appraiser Light")]
    public float appraiserLightOnTime = 1f;
    /// <summary>
    /// Awake raises an even value by one so the InFlash ease ends dark.
    /// </summary>
    public int appraiserLightFlashiness = 21;

    Tween selectorMoveTween;
    Tween camRotTween;
    Sequence overlayFadeTween;

    /// <summary>
    /// Camera rig position set before the returning intro animation plays.
    /// </summary>
    [SerializeField]
    private Vector3 camStartPosReturningToLobby = new Vector3(0f, 0f, -200f);

    /// <summary>
    /// Scraps are scattered up to this distance in x and half of it in y from the prefab's local
    /// spawn point.
    /// </summary>
    [SerializeField]
    private float scrapRandomnessDist = 8f;
    [SerializeField]
    private float lobbyScrapsPhysForce = 2f;
    [SerializeField]
    private float lobbyScrapMoveForwardDist = 5f;
    [SerializeField]
    private float lobbyScrapMoveTime = 1f;

    bool lobbyScrapsCreated = false;
    /// <summary>
    /// Used as the next scrap's sorting order; wraps to 0 once it passes 1000.
    /// </summary>
    int lobbyScrapCount = 0;

    /// <summary>
    /// Volumes for the pause-menu one-shot sounds.
    /// </summary>
    [SerializeField]
    private float selectSFXVol = 0.5f;
    [SerializeField]
    private float confirmSFXVol = 0.75f;

    /// <summary>
    /// White with zero alpha, used to hide sprites without changing their tint.
    /// </summary>
    private Color CLEAR = new Color(1f, 1f, 1f, 0f);
    #endregion Lobby

    /// <summary>
    /// When true, the next title-to-lobby pass rebuilds the shelves and force-rebuilds the scraps;
    /// DoTitleScreenIntro clears it once the camera move ends.
    /// </summary>
    public static bool doingDataReset;

    /// <summary>
    /// Resets input, platform, state and visuals before any coroutine runs; the scene starts in
    /// Transition with nothing selected.
    /// </summary>
    void Awake()
    {
        Cursor.visible = false;
        tk2dSystem.CurrentPlatform = "4x";
        this.rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
        sfxAudioSource = GetComponent<AudioSource>();
        currentState = MainMenuState.Transition;
        currentSelection = lastSelection = LobbySelection.None;

        foreach (GameObject go in exitSteamParticles)
        {
            go.SetActive(false);
        }

        if (appraiserLightFlashiness % 2 == 0) //flashiness must be odd so it ends dark
            appraiserLightFlashiness++;
        // A zero-duration fade makes the appraiser light invisible at once.
        appraiserLight.DOFade(0, 0);
        // Hides the selector overlay and its pads until something is selected.
        FadeOverlay(false);

        hatchGlow.color = CLEAR;
        // Shelves are found once here and later built by both intro paths.
        appraiserShelves = appraiserRoom.GetComponentInChildren<AppraiserShelves>();
        lobbyScrapsCreated = false;

        if (controlsHint != null)
            controlsHint.color = CLEAR;
    }

    /// <summary>
    /// The options flicker starts for the object's lifetime; coming back from the main loader skips
    /// the title screen and goes straight to the lobby.
    /// </summary>
    void Start()
    {
        StartCoroutine(OptionsLightFlicker());
        if (LoadingManager.instance.comingFromMainLoader)
        {
            StartCoroutine(DoReturnToLobbyIntro());
        }
        else
        {
            StartCoroutine(DoTitleScreenIntro());
        }
    }

    /// <summary>
    /// Transition and Appraiser states read no input here.
    /// </summary>
    void Update()
    {
        switch (currentState)
        {
            case MainMenuState.Lobby: Lobby_Update(); break;
            case MainMenuState.Options: Options_Update(); break;
        }
    }

    public void SetState(MainMenuState state)
    {
        currentState = state;
    }

	#region Lobby
	/// <summary>
	/// Handles one lobby frame: horizontal moves, auto-selection, the hatch glow pulse, the
	/// keyboard hint timer, Confirm, Cancel and Pause. Nothing runs while the pause screen is open.
	/// </summary>
	private void Lobby_Update()
    {
        if (mainMenuPause != null && mainMenuPause.pauseScreenOpen)
            return;

        // True when nothing is selected, despite the name.
        bool alreadySelected = currentSelection == LobbySelection.None;
        bool checkConfirm = true;
        float hor = this.rewiredPlayer.GetAxisRaw(MOVE_HORIZONTAL);

        //auto-select
        if (alreadySelected && hor == 0f)
        {
            if (this.rewiredPlayer.GetButtonDown(CONFIRM))
            {
                if (mainMenuPause == null || !mainMenuPause.pauseScreenOpen)
                {
                    int player = SavedGameManager.instance.GetActiveCharacter();

                    //active character on left, select character on left
                    if (player == 0)
                    {
                        hor = -1f;
                    }
                    //active character on right, select character on right
                    else
                    {
                        hor = 1f;
                    }
                    checkConfirm = false;
                }
            }
        }

        if (canSelect && hor != 0)
        {
            if (controlHintShowing)
            {
                controlHintShowing = false;
                controlsHint.DOFade(0, CONTROL_HINT_FADE_TIME);
            }

            // From no selection, left goes straight to Syd and right to Stan, skipping Options and
            // Appraiser.
            if (alreadySelected)
            {
                if (hor < 0)
                {
                    currentSelection = LobbySelection.Syd;
                    lastSelectedCharacter = Character.Syd;
                }
                else if (hor > 0)
                {
                    currentSelection = LobbySelection.Stan;
                    lastSelectedCharacter = Character.Stan;
                }
            }
            else
            {
                // Steps one entry left or right and clamps to Options through the last enum value.
                // Example: Stan (3) plus right gives 4, Appraiser; Appraiser plus right gives 5,
                // clamped to 4; Options (1) plus left gives 0, clamped to 1, so stepping can never
                // reach None.
                int selectionInt = (int)currentSelection + (int)Mathf.Sign(hor);
                selectionInt = Mathf.Clamp(selectionInt, (int)LobbySelection.Options, System.Enum.GetNames(typeof(LobbySelection)).Length - 1);
                currentSelection = (LobbySelection)selectionInt;
            }

            if (currentSelection != lastSelection)
            {
                // Coming from no selection the overlay jumps instead of sliding.
                MoveSelectorTo(currentSelection, alreadySelected);
                // The glow fades in only when moving onto a character from a non-character entry,
                // so moving between Syd and Stan keeps it lit without restarting the fade.
                if ((currentSelection == LobbySelection.Syd || currentSelection == LobbySelection.Stan) && lastSelection != LobbySelection.Syd && lastSelection != LobbySelection.Stan)
                {
                    if (hatchGlowFadeTween != null && hatchGlowFadeTween.IsPlaying())
                    {
                        hatchGlowFadeTween.Kill();
                    }
                    hatchGlowOn = true;
                    hatchGlowFadeTween = hatchGlow.DOFade(HATCH_PULSE_MED, HATCH_GLOW_FADE_TIME).SetEase(Ease.OutSine);
                }
                else if (hatchGlowOn && (currentSelection != LobbySelection.Syd && currentSelection != LobbySelection.Stan))
                {
                    if (hatchGlowFadeTween != null && hatchGlowFadeTween.IsPlaying())
                    {
                        hatchGlowFadeTween.Kill();
                    }
                    hatchGlowOn = false;
                    hatchGlowFadeTween = hatchGlow.DOFade(0, HATCH_GLOW_FADE_TIME).SetEase(Ease.OutSine);
                }
            }
            lastSelection = currentSelection;

            // Any move with keyboard icons restarts the hint countdown.
            if (LoadingManager.controlsIconSet == ControlsIconSet.Keyboard)
            {
                controlHintTimer = 0f;
            }
        }

        // The sine pulse only takes over once the fade-in tween has finished; until then the tween
        // owns the alpha.
        if (hatchGlowOn && (hatchGlowFadeTween == null || !hatchGlowFadeTween.IsPlaying()))
        {
            hatchGlowSineTime += Time.unscaledDeltaTime;
            hatchGlowColor = hatchGlow.color;
            hatchGlowColor.a = HATCH_PULSE_MED + Mathf.Sin(hatchGlowSineTime * HATCH_PULSE_FREQ) * HATCH_PULSE_AMP;

            hatchGlow.color = hatchGlowColor;
        }

        else if (LoadingManager.controlsIconSet == ControlsIconSet.Keyboard && !controlHintShowing)
        {
            controlHintTimer += Time.deltaTime;
            if (controlHintTimer >= CONTROL_HINT_TIME)
            {
                controlHintShowing = true;
                controlsHint.DOFade(1, CONTROL_HINT_FADE_TIME);
                controlHintTimer = 0;
            }
        }

        // Set after the auto-select above, so an auto-selection also blocks the next frame's move.
        canSelect = hor == 0;

        //confirm
        if (checkConfirm && this.rewiredPlayer.GetButtonDown(CONFIRM))
        {
            // With nothing selected, Confirm only resets the camera rotation below.
            switch (currentSelection)
            {
                case LobbySelection.Options:
                    if (!optionsScreen.isOpen)
                    {
                        Options_Enter();
                    }
                    break;
                case LobbySelection.Syd:
                case LobbySelection.Stan:
                    FadeOverlay(false);
                    // Syd is stored as 0 and Stan as 1, matching the auto-select mapping above.
                    SavedGameManager.instance.StoreActiveCharacter(currentSelection == LobbySelection.Syd ? 0 : 1);

                    if (currentSelection == LobbySelection.Syd)
                    {
                        SavedGameManager.instance.StoreSydQueueAnimatedLobby(false);
                    }
                    else
                    {
                        SavedGameManager.instance.StoreStanQueueAnimatedLobby(false);
                    }

                    // The hatch coroutine sets Transition, so no further lobby input is read.
                    StartCoroutine(DoOpenHatchAndStartGame());

                    if (controlHintShowing)
                    {
                        controlHintShowing = false;
                        controlsHint.DOFade(0, CONTROL_HINT_FADE_TIME);
                    }

                    break;
                case LobbySelection.Appraiser:
                    FadeOverlay(false);
                    StartCoroutine(DoEnterAppraiserRoom());
                    break;
            }
            // Every Confirm except on Options turns the camera back to facing forward.
            if (currentSelection != LobbySelection.Options)
            {
                if (camRotTween != null && camRotTween.IsPlaying())
                {
                    camRotTween.Kill();
                }
                camRotTween = Camera.main.transform.DORotate(new Vector3(0f, 0f, 0f), camRotTime);
            }
        }

        if (this.rewiredPlayer.GetButtonDown(CANCEL))
        {
            // Cancel with nothing selected goes back to the title; otherwise it only clears the
            // selection, the overlay, the camera turn and the hatch glow.
            if (currentSelection == LobbySelection.None)
            {
                StartCoroutine(DoExitLobby());
            }
            else
            {
                if (camRotTween != null && camRotTween.IsPlaying())
                {
                    camRotTween.Kill();
                }
                camRotTween = Camera.main.transform.DORotate(Vector3.zero, camRotTime);
                FadeOverlay(false);

                currentSelection = LobbySelection.None;
                lastSelection = LobbySelection.None;

                if (hatchGlowOn)
                {
                    if (hatchGlowFadeTween != null && hatchGlowFadeTween.IsPlaying())
                    {
                        hatchGlowFadeTween.Kill();
                    }
                    hatchGlowOn = false;
                    hatchGlowFadeTween = hatchGlow.DOFade(0, HATCH_GLOW_FADE_TIME).SetEase(Ease.OutSine);
                }
            }

            if(controlHintShowing)
            {
                controlHintShowing = false;
                controlsHint.DOFade(0, CONTROL_HINT_FADE_TIME);
            }
        }
        else if (this.rewiredPlayer.GetButtonDown(PAUSE) && !AppraiserRoom.inAppraiserRoom)
        {
            mainMenuPause.Pause(true);
        }
    }

    /// <summary>
    /// Switching the state makes Update run Options_Update instead of Lobby_Update from the next
    /// frame.
    /// </summary>
    public void Options_Enter(int toOption = 0)
    {
        currentState = MainMenuState.Options;
        optionsScreen.Open();
    }

    private void Options_Update()
    {
        if (mainMenuPause != null && mainMenuPause.pauseScreenOpen)
            return;

        // Cancel or Pause closes the options screen only when no sub-menu is open; otherwise the
        // press is not handled here.
        if (this.rewiredPlayer.GetButtonDown(CANCEL) || this.rewiredPlayer.GetButtonDown(PAUSE))
        {
            if (!optionsScreen.isSubMenuOpen)
            {
                optionsScreen.Close();
                currentState = MainMenuState.Lobby;
            }
        }
    }
    #endregion

    #region "Title Screen and Transitions"

    /// <summary>
    /// Plays splashes and the intro comic (unless returning from the lobby), waits on the title for
    /// Confirm, then prepares the lobby and drives the intro camera move. Cancel or 300 idle
    /// seconds replay the comic and return to the title loop.
    /// </summary>
    private IEnumerator DoTitleScreenIntro(bool returningFromLobby = false)
    {
        currentState = MainMenuState.Transition;
        yield return null;
        // The first visit waits two extra frames before reading the controller and starting the
        // splashes.
        if (!returningFromLobby)
        {
            yield return null;
            yield return null;
        }
        LoadingManager.instance.DetermineCurrentController();
        if (!returningFromLobby)
        {
            yield return StartCoroutine(splashScreens.DoSplashScreens());
            yield return StartCoroutine(introComic.StartComic());
        }
        LoadingManager.instance.ShowConfirmButton(true, 0.2f);
        logo.ToggleAnim();
        // Returning from the lobby leaves the title music already started by DoExitLobby.
        if (!returningFromLobby)
        {
            LoadingManager.instance.mainMenuAudioSource.loop = true;
            LoadingManager.instance.mainMenuAudioSource.clip = sound.bgmTitle;
            LoadingManager.instance.mainMenuAudioSource.volume = 1;
            LoadingManager.instance.mainMenuAudioSource.Play();
        }
        yield return null;
        bool toLobby = false;
        float timeSinceTitleStarted = 0f;
        // The idle timer is reset on Confirm and on each comic replay, so 300 seconds count from
        // the last replay.
        while (!toLobby)
        {
            timeSinceTitleStarted += Time.deltaTime;
            yield return null;
            if (rewiredPlayer.GetButtonDown(CONFIRM))
            {
                yield return StartCoroutine(LoadingManager.instance.PressButton(true));
                toLobby = true;
                timeSinceTitleStarted = 0f;
            }
            else if (rewiredPlayer.GetButtonDown(CANCEL) || timeSinceTitleStarted >= TIME_BEFORE_RETURN_TO_COMIC)
            {
                timeSinceTitleStarted = 0f;
                LoadingManager.instance.ShowConfirmButton(false, 0.33f);
                LoadingManager.instance.mainMenuAudioSource.DOFade(0f, 0.98f);
                yield return StartCoroutine(introComic.FadeCanvas(true));
                yield return null;
                logo.ToggleAnim(false);
                yield return StartCoroutine(introComic.StartComic(true));
                logo.ToggleAnim(true);
                LoadingManager.instance.ShowConfirmButton(true, 0.2f);
                LoadingManager.instance.mainMenuAudioSource.volume = 1;
                LoadingManager.instance.mainMenuAudioSource.Play();
            }
        }

        yield return null;
        SavedGameManager.instance.SaveGameData();  //do last minute save check ONLY if moving forward from title screen
        yield return null;

        appraiserRoom.HideRoom();
        appraiserRoom.HideAppraiserRoomPorthole();
        // Shelves are built before new content is checked, because DetermineNewContent follows
        // them in order.
        yield return StartCoroutine(appraiserShelves.BuildShelves(doingDataReset));
        appraiserRoom.DetermineNewContent();
        SavedGameManager.instance.DetermineHardMode();
        SavedGameManager.instance.DeterminePlayerNoob();

        yield return null;
        foreach (LobbyCharacter player in lobbyCharacters)
        {
            player.SetSprite(); //reset character sprites
        }
        yield return null;
        // Not awaited: scraps keep spawning one per frame while the camera move plays.
        StartCoroutine(PopulateLobbyScraps(doingDataReset));

        LoadingManager.instance.ShowConfirmButton(false, 0.5f);
        StartCoroutine(DoTitleToLobbySound());
        cameraAnimator.SetTrigger(CAM_ANIM_INTRO);
        yield return null;

        // Steps keyed to the intro clip's progress: the logo stops at half way, the appraiser room
        // appears at 93.5 percent, and the lobby starts at 98 percent.
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.5f)
        {
            yield return null;
        }
        logo.ToggleAnim(false);
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.935f)
        {
            yield return null;
        }

        appraiserRoom.ShowRoom();

        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.98f)
        {
            yield return null;
        }
        doingDataReset = false;
        yield return StartCoroutine(DoLobbyBegin());
    }

    /// <summary>
    /// Entered when coming back from the game scene: skips the title, builds the lobby, waits for
    /// loading to complete, then plays the returning camera move and starts the lobby.
    /// </summary>
    private IEnumerator DoReturnToLobbyIntro()
    {
        currentState = MainMenuState.Transition;
        cameraAnimator.gameObject.transform.position = camStartPosReturningToLobby;
        LoadingManager.instance.ShowConfirmButton(false, 0);
        yield return null;
        yield return StartCoroutine(introComic.FadeCanvas(false));

        appraiserRoom.HideRoom();
        appraiserRoom.HideAppraiserRoomPorthole();
        foreach (LobbyCharacter player in lobbyCharacters)
        {
            player.SetSprite();
        }

        yield return null;

        // Awaited here, unlike the title path, so all scraps exist before the loading wait begins.
        yield return StartCoroutine(PopulateLobbyScraps());
        yield return null;

        while (!LoadingManager.instance.loadingComplete)
        {
            yield return null;
        }

        // The camera position is set again after loading, just before the returning trigger fires.
        cameraAnimator.gameObject.transform.position = camStartPosReturningToLobby;
        yield return null;

        cameraAnimator.SetTrigger(CAM_ANIM_INTRO_RETURNING);

        yield return StartCoroutine(appraiserShelves.BuildShelves());
        appraiserRoom.DetermineNewContent();
        SavedGameManager.instance.DetermineHardMode();
        SavedGameManager.instance.DeterminePlayerNoob();

        LoadingManager.instance.FadeAndQueueBGM(sound.bgmLobby, 0.5f);

        // The room appears at 85 percent of this clip rather than the title clip's 93.5.
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.85f)
        {
            yield return null;
        }
        appraiserRoom.ShowRoom();
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.98f)
        {
            yield return null;
        }
        yield return StartCoroutine(DoLobbyBegin());
    }

    /// <summary>
    /// Starts lobby control. With new appraiser content the light turns on after half a second; if
    /// the room forces entry, the appraiser is selected and entered once the light finishes, and
    /// the Lobby state is never set here.
    /// </summary>
    private IEnumerator DoLobbyBegin()
    {
        if (appraiserRoom.hasNewContent)
        {
            float t = 0;
            while (t < 0.5f)
            {
                yield return null;
                t += Time.deltaTime;
            }
            TurnOnLight();
            if (appraiserRoom.forceIn)
            {
                currentSelection = LobbySelection.Appraiser;
                yield return lightTween.WaitForCompletion();
                StartCoroutine(DoEnterAppraiserRoom());
                yield break;
            }
        }

        // With keyboard icons the hint shows immediately on lobby entry, not after the countdown.
        if (LoadingManager.controlsIconSet == ControlsIconSet.Keyboard)
        {
            controlHintShowing = true;
            controlsHint.DOFade(1, CONTROL_HINT_FADE_TIME);
            controlHintTimer = 0;
        }

        currentState = MainMenuState.Lobby;
        yield return null;
    }

    /// <summary>
    /// Flashes the light on with an odd flash count, then LightOnComplete starts the pulse.
    /// </summary>
    private void TurnOnLight()
    {
        sound.sfxAppraiserLightOn.Play(sfxAudioSource, 1f);
        lightTween = appraiserLight.DOFade(1f, appraiserLightOnTime).SetEase(Ease.InFlash, appraiserLightFlashiness, 1).OnComplete(LightOnComplete);
    }

    private void LightOnComplete()
    {
        // Loops forever, yo-yoing alpha between 1 and 0.7 each second, until TurnOffLight kills
        // it.
        lightPulseTween = appraiserLight.DOFade(OPTIONS_GLOW_MED, 1f).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Kills the pulse and fades the light out, at once when instant is true or over
    /// appraiserLightOnTime otherwise.
    /// </summary>
    public void TurnOffLight(bool instant = false)
    {
        if (lightPulseTween != null && lightPulseTween.IsPlaying())
        {
            lightPulseTween.Kill();
        }
        if (instant)
            appraiserLight.DOFade(0, 0);
        else
            appraiserLight.DOFade(0, instant ? 0 : appraiserLightOnTime).SetEase(Ease.OutSine);
    }

    /// <summary>
    /// When the pulse is running, alpha first returns to full over 0.33 seconds so the fade out
    /// starts from a lit light.
    /// </summary>
    private IEnumerator TurnOffLightCo()
    {
        if (lightPulseTween != null && lightPulseTween.IsPlaying())
        {
            lightPulseTween.Kill();
            yield return appraiserLight.DOFade(1f, 0.33f).WaitForCompletion();
        }

        appraiserLight.DOFade(0f, appraiserLightOnTime).SetEase(Ease.OutSine);
    }

    /// <summary>
    /// Plays the exit camera move back to the title while fading out the lobby music, then restarts
    /// the title loop with returningFromLobby set.
    /// </summary>
    private IEnumerator DoExitLobby()
    {
        currentState = MainMenuState.Transition;

        cameraAnimator.SetTrigger(CAM_ANIM_EXIT_LOBBY);
        yield return null;

        AnimatorStateInfo state;
        // Waits until the animator is actually in the exit state, so the clip length read below
        // belongs to that clip.
        do
        {
            yield return null;
            state = cameraAnimator.GetCurrentAnimatorStateInfo(0);
        } while (!state.IsName("MenuExitLobby"));

        float transitionTime = cameraAnimator.GetCurrentAnimatorStateInfo(0).length;
        // The music fade takes 90 percent of the clip length; a 4 second clip gives a 3.6 second
        // fade.
        float fadeTime = transitionTime - (transitionTime * 0.1f);
        LoadingManager.instance.mainMenuAudioSource.DOFade(0f, fadeTime).SetEase(Ease.OutQuad);

        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.055f)
        {
            yield return null;
        }
        // At 5.5 percent the room and porthole hide and the logo animation toggles back on.
        appraiserRoom.HideRoom();
        appraiserRoom.HideAppraiserRoomPorthole();
        logo.ToggleAnim();
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.95f)
        {
            yield return null;
        }

        LoadingManager.instance.mainMenuAudioSource.clip = sound.bgmTitle;
        LoadingManager.instance.mainMenuAudioSource.volume = 1;
        LoadingManager.instance.mainMenuAudioSource.Play();
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.99f)
        {
            yield return null;
        }
        yield return LoadingManager.instance.ShowConfirmButtonCo(true, 0.5f);

        // Started, not awaited, so this coroutine ends while the title loop runs on its own.
        StartCoroutine(DoTitleScreenIntro(true));
    }

    /// <summary>
    /// Stops the title music, plays the start sound, and starts the lobby music once the sound's
    /// clip length has passed.
    /// </summary>
    private IEnumerator DoTitleToLobbySound()
    {
        LoadingManager.instance.mainMenuAudioSource.Stop();
        sound.sfxStartGame.Play(sfxAudioSource, 1.0f);

        float t = 0;
        while (t < sound.sfxStartGame.clip.length)
        {
            yield return null;
            t += Time.deltaTime;
        }
        LoadingManager.instance.mainMenuAudioSource.clip = sound.bgmLobby;
        LoadingManager.instance.mainMenuAudioSource.Play();
    }
    #endregion

    /// <summary>
    /// Turns the camera forward at double speed, then opens the hatch: room hidden, top door up,
    /// steam on, scraps pushed toward the camera, bottom door down, then loads scene 1. With
    /// default field values the steps after the turn take about 0.5 + 0.33 + 3.0 + 1.0 = 4.83
    /// seconds.
    /// </summary>
    private IEnumerator DoOpenHatchAndStartGame()
    {
        currentState = MainMenuState.Transition;

        if (camRotTween != null && camRotTween.IsPlaying())
        {
            camRotTween.Kill();
        }
        camRotTween = Camera.main.transform.DORotate(Vector3.zero, camRotTime / 2f);
        yield return camRotTween.WaitForCompletion();

        yield return null;

        cameraAnimator.SetTrigger("Zoom");
        float t = 0;
        while (t < exitTimeBeforeHide)
        {
            yield return null;
            t += Time.deltaTime;
        }
        appraiserRoom.HideRoom();

        sound.sfxLobbyHatch.Play(sfxAudioSource, 1f);
        // Not awaited, so the bottom door starts while the top door is still moving.
        exitDoorTop.DOLocalMoveY(exitDoorTopOpenDistance, exitDoorTopOpenTime).SetRelative(true).SetEase(exitDoorTopEase, exitDoorOvershoot);

        t = 0;
        while (t < exitTimeBetweenDoors)
        {
            yield return null;
            t += Time.deltaTime;
        }

        foreach (GameObject go in exitSteamParticles)
        {
            go.SetActive(true);
        }

        //do scraps flying toward the screen
        scrapContainer.DOMoveZ(-lobbyScrapMoveForwardDist, lobbyScrapMoveTime)
            .SetRelative(true)
            .SetEase(Ease.InSine);

        // Only the bottom door's tween is awaited before the final pause.
        yield return exitDoorBottom.DOLocalMoveY(-exitDoorBottomOpenDistance, exitDoorBottomOpenTime).SetRelative(true).SetEase(exitDoorBottomEase, exitDoorOvershoot).WaitForCompletion();

        t = 0;
        while (t < exitTimeAfterDoors)
        {
            yield return null;
            t += Time.deltaTime;
        }
        sfxAudioSource.DOFade(0f, 1f);
        LoadingManager.instance.LoadToScene(1, true);
    }
    #region Scrap Parents
    /// <summary>
    /// Spawns a physics scrap for each saved scrap type whose count is above zero and at least the
    /// table's numForLobby, one per frame. When scraps already exist it returns at once unless
    /// forceRebuild is set, in which case it destroys them and starts over.
    /// </summary>
    public IEnumerator PopulateLobbyScraps(bool forceRebuild = false)
    {
        if (lobbyScrapsCreated)
        {
            if (forceRebuild)
            {
                for (int i = scrapContainer.childCount - 1; i >= 0; i--)
                {
                    Destroy(scrapContainer.GetChild(i).gameObject);
                }
                lobbyScrapsCreated = false;
                yield return null;
            }
            else
            {
                yield break;
            }
        }
        lobbyScrapRigidbodies = new HashSet<Rigidbody>();
        // Saved names absent from the scrap table are skipped without error.
        Dictionary<string, int> scrapsDict = SavedGameManager.instance.GetScraps();
        if (scrapsDict.Count > 0)
        {
            foreach (KeyValuePair<string, int> pair in scrapsDict)
            {
                if (scrapTable.scrapDataBySpriteName.TryGetValue(pair.Key, out ScrapData scrapData))
                {
                    if (scrapData.IGNORE)
                        continue;

                    if (pair.Value > 0 && pair.Value >= scrapData.numForLobby)
                    {
                        AddLobbyScrap(pair.Key);
                        lobbyScrapCount++;//0-1000 loops
                        if (lobbyScrapCount > 1000)
                        {
                            lobbyScrapCount = 0;
                        }
                        yield return null;
                    }
                }
            }
            // Pushing only starts when the save holds at least one scrap entry: first after 0.25
            // seconds, then every second.
            InvokeRepeating("PushLobbyScraps", 0.25f, 1.0f);
        }
        // Set even when nothing was spawned, so later calls without forceRebuild return
        // immediately.
        lobbyScrapsCreated = true;
    }
    /// <summary>
    /// Spawns one scrap under scrapContainer with the named sprite; the listed chunk sprites never
    /// appear in the lobby.
    /// </summary>
    public void AddLobbyScrap(string spriteName)
    {
        if (spriteName == ("SCR_BlackChunks") ||
        spriteName == ("SCR_BlueChunks") ||
        spriteName == ("SCR_GreenChunks") ||
        spriteName == ("SCR_PurpleChunks") ||
        spriteName == ("SCR_RedChunks") ||
        spriteName == ("SCR_WhiteChunks") ||
        spriteName == ("SCR_YellowChunks"))
            return;

        GameObject scrap = Instantiate(physicsScrapPrefab);
        scrap.name = spriteName;
        // Parented without keeping world position, so the scrap starts at the prefab's local
        // position inside the container before the random offset.
        scrap.transform.SetParent(scrapContainer, false);
        Vector3 pos = scrap.transform.position;
        // With the default distance of 8, the offset is up to 8 in x and 4 in y.
        pos.x += Random.Range(-1f, 1f) * scrapRandomnessDist;
        pos.y += Random.Range(-1f, 1f) * (scrapRandomnessDist / 2f);
        scrap.transform.position = pos;
        tk2dSprite sprite = scrap.GetComponent<tk2dSprite>();
        sprite.SetSprite(spriteName);
        sprite.SortingOrder = lobbyScrapCount;
        lobbyScrapCount++;
        if (lobbyScrapCount > 1000)
        {
            lobbyScrapCount = 0;
        }

        Rigidbody rb = scrap.GetComponent<Rigidbody>();
        rb.drag = SCRAP_STARTING_DRAG;
        // The drag tween eases the scrap from heavy damping to scrapDrag over one second.
        DOTween.To(() => rb.drag, x => rb.drag = x, scrapDrag, SCRAP_DRAG_TWEEN_TIME);
        lobbyScrapRigidbodies.Add(rb);
    }

    /// <summary>
    /// Entries Unity reports as null are skipped.
    /// </summary>
    private void PushLobbyScraps()
    {
        foreach (Rigidbody rb in lobbyScrapRigidbodies)
        {
            if (rb != null)
                rb.AddForce(UnityEngine.Random.insideUnitCircle * lobbyScrapsPhysForce, ForceMode.Force);
        }
    }

    #endregion

    /// <summary>
    /// Reads currentSelection rather than the parameter. Plays that entry's sound, moves the
    /// overlay and turns the camera to that entry's Y rotation, fading the overlay in if it isn't
    /// fully opaque. With None selected every value stays zero, so no sound plays and the camera
    /// faces forward.
    /// </summary>
    private void MoveSelectorTo(LobbySelection selection, bool instant = false)
    {
        Vector3 selectPos = Vector3.zero;
        SoundSettings.SFX sfxSelect = null;
        float cameraRotY = 0;

        // This check stands on its own; for Syd none of the following branches match, so Syd's
        // values are kept.
        if (currentSelection == LobbySelection.Syd)
        {
            selectPos = sydSelectPos;
            sfxSelect = sound.sfxSelectSyd;
            cameraRotY = sydSelectRot;
            lastSelectedCharacter = Character.Syd;
        }
        if (currentSelection == LobbySelection.Stan)
        {
            selectPos = stanSelectPos;
            sfxSelect = sound.sfxSelectStan;
            cameraRotY = stanSelectRot;
            lastSelectedCharacter = Character.Stan;
        }
        else if (currentSelection == LobbySelection.Appraiser)
        {
            selectPos = appraiserSelectPos;
            sfxSelect = sound.sfxSelectAppraiser;
            cameraRotY = appraiserSelectRot;
        }
        else if (currentSelection == LobbySelection.Options)
        {
            selectPos = optionsSelectPos;
            sfxSelect = sound.sfxSelectOptions;
            cameraRotY = optionsSelectRot;
        }

        if (sfxSelect != null)
            sfxSelect.Play(sfxAudioSource, 1f);

        if (selectorMoveTween != null && selectorMoveTween.IsPlaying())
        {
            selectorMoveTween.Kill();
        }
        selectPos.z = overlay.transform.position.z;
        if (instant)
            overlay.transform.position = selectPos;
        else
            selectorMoveTween = overlay.transform.DOMove(selectPos, selectorMoveTime);

        if (camRotTween != null && camRotTween.IsPlaying())
        {
            camRotTween.Kill();
        }
        camRotTween = Camera.main.transform.DORotate(new Vector3(0f, cameraRotY, 0f), camRotTime);

        if (overlay.color.a < 1f)
        {
            FadeOverlay(true);
        }
    }

    /// <summary>
    /// Fades the overlay and both pads in parallel from time zero, replacing any fade still
    /// running.
    /// </summary>
    private void FadeOverlay(bool fadeIn)
    {
        if (overlayFadeTween != null && overlayFadeTween.IsPlaying())
        {
            overlayFadeTween.Kill();
        }
        overlayFadeTween = DOTween.Sequence()
            .Append(overlay.DOFade(fadeIn ? 1f : 0f, overlayFadeTime))
            .Insert(0f, overlayPadL.DOFade(fadeIn ? 1f : 0f, overlayFadeTime))
            .Insert(0f, overlayPadR.DOFade(fadeIn ? 1f : 0f, overlayFadeTime));
    }

    /// <summary>
    /// Opens the appraiser room: music fades out, the door slides left, the camera moves, the
    /// porthole appears at half way and the room takes over at 95 percent. The Appraiser state
    /// leaves Update idle until ExitAppraiserRoom returns control.
    /// </summary>
    private IEnumerator DoEnterAppraiserRoom()
    {
        currentState = MainMenuState.Transition;

        appraiserRoom.InitScreen();
        LoadingManager.instance.mainMenuAudioSource.DOFade(0f, 2f);
        appraiserDoor.DOLocalMoveX(-appraiserDoorDistance, appraiserDoorTime).SetRelative(true).SetEase(appraiserDoorEase);

        cameraAnimator.SetTrigger("Appraiser");
        yield return null;
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.5f)
        {
            yield return null;
        }
        appraiserRoom.ShowAppraiserRoomPorthole();
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.95f)
        {
            yield return null;
        }

        appraiserRoom.EnterAppraiserRoom();
        currentState = MainMenuState.Appraiser;
    }

    public void ExitAppraiserRoom()
    {
        StartCoroutine(DoExitAppraiserRoom());
    }

    /// <summary>
    /// Reverses the appraiser entry with the same trigger, refreshes weapon sprites and light and
    /// hard-mode checks, then returns to the lobby with nothing selected.
    /// </summary>
    private IEnumerator DoExitAppraiserRoom()
    {
        foreach (LobbyCharacter player in lobbyCharacters)
        {
            player.CheckAndSetWeaponSprite();
        }
        currentState = MainMenuState.Transition;

        cameraAnimator.SetTrigger("Appraiser");
        yield return null;

        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.4f)
        {
            yield return null;
        }
        appraiserRoom.HideAppraiserRoomPorthole();
        LoadingManager.instance.mainMenuAudioSource.DOFade(1f, 2f);

        appraiserRoom.DetermineNewContent();
        if (appraiserRoom.hasNewContent)
        {
            // The light is only restarted when fully dark, so a light already on or pulsing isn't
            // flashed again.
            if (appraiserLight.color.a == 0)
                TurnOnLight();
        }
        else
        {
            TurnOffLight();
        }
        SavedGameManager.instance.DetermineHardMode();
        SavedGameManager.instance.DeterminePlayerNoob();

        // Moves the door back to local x 0 in absolute terms, undoing the relative slide in
        // DoEnterAppraiserRoom.
        yield return appraiserDoor.DOLocalMoveX(0f, appraiserDoorTime).SetRelative(false).SetEase(appraiserDoorEase).WaitForCompletion();
        // Checked only after the door finishes, so the wait may already be over.
        while (cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.95f)
        {
            yield return null;
        }

        currentState = MainMenuState.Lobby;
        currentSelection = LobbySelection.None;
        lastSelection = LobbySelection.None;
    }

    public void PlaySFX(SoundSettings.SFX sfx)
    {
        sfx.Play(sfxAudioSource, 1.0f);
    }

    public void PlayPauseMenuSelectSFX()
    {
        // One-shots play over any current sound on the shared source.
        sfxAudioSource.PlayOneShot(sound.sfxPauseSelector.clip, selectSFXVol);
    }

    public void PlayPauseMenuConfirmSFX()
    {
        sfxAudioSource.PlayOneShot(sound.sfxPauseConfirm.clip, confirmSFXVol);
    }

    public void ForceExitLobby()
    {
        StartCoroutine(ForceExitLobbyCo());
    }

    /// <summary>
    /// Clears the selection, overlay and camera turn, rebuilds the options layout, then runs the
    /// normal exit to the title.
    /// </summary>
    private IEnumerator ForceExitLobbyCo()
    {
        if (camRotTween != null && camRotTween.IsPlaying())
        {
            camRotTween.Kill();
        }
        camRotTween = Camera.main.transform.DORotate(new Vector3(0f, 0f, 0f), camRotTime);
        FadeOverlay(false);

        currentSelection = LobbySelection.None;
        lastSelection = LobbySelection.None;

        yield return null; //wait a frame for update to occur before rebuilding options

        optionsScreen.SetupLayout();
        StartCoroutine(DoExitLobby());
    }

    /// <summary>
    /// Pulses the options glow along a sine wave and, at intervals, replaces the pulse with a
    /// random flicker burst. The first burst comes after 6 seconds, later ones after a random 2 to
    /// 6.
    /// </summary>
    IEnumerator OptionsLightFlicker()
    {
        float nextFlicker = OPTIONS_FLICKER_EVERY_MAX;

        float t = 0f;
        while (gameObject.activeInHierarchy)
        {
            yield return null;
            t += Time.deltaTime;
            Color c = optionsGlow.color;
            c.a = OPTIONS_GLOW_MED + Mathf.Sin(t * OPTIONS_GLOW_FREQ) * OPTIONS_GLOW_AMP;
            optionsGlow.color = c;

            // While the burst tweens play, t doesn't advance, and after them it restarts at 0, so
            // the sine pulse resumes from 0.7.
            if (t > nextFlicker)
            {
                // A tween still playing is jumped to its end before the next burst starts.
                if (optionsFlickerTween != null && optionsFlickerTween.IsPlaying())
                {
                    optionsFlickerTween.Complete();
                    yield return null;
                }

                // Burst length is random between 0.8 and 1.6 seconds; the glow starts clear and
                // flashes up to full, then settles to 0.7 over one second.
                float time = UnityEngine.Random.Range(OPTIONS_FLICKER_TIME_MIN, OPTIONS_FLICKER_TIME_MAX);
                int flashiness = (int)Mathf.Lerp(OPTIONS_FLASHINESS_MIN, OPTIONS_FLASHINESS_MAX, time / OPTIONS_FLICKER_TIME_MIN);

                optionsGlow.color = CLEAR;
                optionsFlickerTween = optionsGlow.DOFade(1, time).SetEase(Ease.Flash, flashiness, 1);
                yield return optionsFlickerTween.WaitForCompletion();

                optionsFlickerTween = optionsGlow.DOFade(OPTIONS_GLOW_MED, 1f);
                yield return optionsFlickerTween.WaitForCompletion();

                nextFlicker = UnityEngine.Random.Range(OPTIONS_FLICKER_EVERY_MIN, OPTIONS_FLICKER_EVERY_MAX);

                t = 0;
            }
        }
    }

    #region Enums
    /// <summary>
    /// Only Lobby and Options handle input in Update; Transition blocks input during scripted
    /// moves.
    /// </summary>
    public enum MainMenuState
    {
        Transition,
        Lobby,
        Appraiser,
        Options,
    }

    /// <summary>
    /// Lobby_Update steps through these by integer value and clamps to Options through Appraiser,
    /// so the order must match the left-to-right layout and None must stay below Options.
    /// </summary>
    public enum LobbySelection
    {
        None,
        Options,
        Syd,
        Stan,
        Appraiser
    }

    #endregion
}
