/*
 * Runs an in-game options panel that reads input from a Rewired player. Init picks one of three
 * layouts and gives each OptionsGroup, OptionSlider and OptionButton a setter callback. It then
 * links every Option to its up, down, left and right neighbours and loads the stored settings into
 * the widgets. Update dispatches on currentState: the Open state reads the stick and Confirm to
 * move the cursor, step sliders or press buttons. The gallery, remapper and leaderboard states
 * each run their own small loop until a cancel release or a close flag returns to Open. Setters
 * write into OptionsSettings and push volumes to the AudioMixer, and Close stores the settings and
 * fades the CanvasGroup out.
 */
using System;
using System.Collections.Generic;
using Rewired;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class OptionsScreen : MonoBehaviour
{
    [Header("Options")]
    [SerializeField]
    private string defaultDescription = "From here you can change all sorts of things. Click around and I'll tell you about it.";

	/// <summary>
	/// Rewired action names looked up by string on every read, so they have to match the actions
	/// defined for the player.
	/// </summary>
	private const string HORIZONTAL = "Move Horizontal";
	private const string VERTICAL = "Move Vertical";
	private const string CONFIRM = "Confirm";
	private const string CANCEL = "Cancel";
    /// <summary>
    /// The two thresholds form a hysteresis pair: a stick must pass 0.5 to move anything, and both
    /// axes must fall under 0.2 before the next single press is accepted. INPUT_REPEAT_TIME is how
    /// long a held direction waits between repeats.
    /// </summary>
    private const float ANALOG_THRESH_ON = 0.5f;
	private const float ANALOG_THRESH_OFF = 0.2f;
	private const float INPUT_REPEAT_TIME = 0.2f;

    /// <summary>
    /// Drives the dispatch in Update. Closed means no input is read, and each sub-screen state
    /// hands input to its own update method until something sets the state back to Open.
    /// </summary>
    private enum OptionsState
    {
        Closed,
        Open,
        ControlsGallery,
        TipsGallery,
        Remapper,
        Leaderboards,
    }

    /// <summary>
    /// Chosen in SetupLayout: Pause whenever isMainLoader is set, otherwise Full if hard mode is
    /// unlocked and Noob if not. Pause has no music style, game mode or leaderboard rows.
    /// </summary>
    private enum OptionsLayout
    {
        Full,
        Noob,
        Pause
    }

    [Header("Layout")]
    [SerializeField]
    private bool isMainLoader = false;
    [SerializeField]
    private OptionsGroup musicStyle;
    [SerializeField]
    private OptionsGroup hudStyle;
    [SerializeField]
    private OptionsGroup gameModeFull;
    [SerializeField]
    private OptionsGroup gameModeNoob;
    [SerializeField]
    private OptionSlider musicVol;
    [SerializeField]
    private OptionSlider sfxVol;
    [SerializeField]
    private OptionButton controlsFull;
    [SerializeField]
    private OptionButton controlsNoob;
    [SerializeField]
    private OptionButton tipsFull;
    [SerializeField]
    private OptionButton tipsNoob;
    [SerializeField]
    private OptionButton leaderboardConsole;
    [SerializeField]
    private OptionButton leaderboardPC;
    [SerializeField]
    private OptionButton defaultsConsole;
    [SerializeField]
    private OptionButton defaultsPC;
    [SerializeField]
    private OptionButton quitGame;
    [SerializeField]
    private OptionButton remap;

    [Header("Sub-screens Refs")]
    [SerializeField]
    private Rewired.UI.ControlMapper.ControlMapper controlMapper;
    [SerializeField]
    private LeaderboardScreen leaderboardScreen;

    [Header("Navigation Refs")]
    [SerializeField]
    private RectTransform cursorTrans;

    [Header("Layout Refs")]
    [SerializeField]
    private GameObject noobGroup;
    [SerializeField]
    private GameObject noobUnder;
    [SerializeField]
    private GameObject fullGroup;
    [SerializeField]
    private GameObject fullUnder;
    [SerializeField]
    private GameObject consoleButtons;
    [SerializeField]
    private GameObject pcButtons;

    [Header("Rashad + Description")]
    [SerializeField]
    private Image rashad;
    [SerializeField]
    private Sprite[] rashadSprites;
    [SerializeField]
    private Text descriptionText;

    [Header("Sound Refs")]
    [SerializeField]
    private AudioMixer mixer;
    [SerializeField]
    private AudioSource sfxSource;
    [SerializeField]
    private AudioClip sfxTester;
    [SerializeField]
    private AudioClip sfxClick;

    [Header("Extra")]
    [SerializeField]
    private GameObject leaderboardButton;
    [SerializeField]
    private GameObject leaderboardButtonShadow;

    /// <summary>
    /// Stays false during the fade-in started by Open, because currentState only leaves Closed in
    /// that tween's completion callback. It turns false at once on Close, while the fade-out is
    /// still playing.
    /// </summary>
    public bool isOpen
    {
        get
        {
            return currentState != OptionsState.Closed;
        }
    }

    /// <summary>
    /// True for every state except Closed and Open.
    /// </summary>
    public bool isSubMenuOpen
    {
        get
        {
            return currentState == OptionsState.ControlsGallery
                || currentState == OptionsState.TipsGallery
                || currentState == OptionsState.Remapper
                || currentState == OptionsState.Leaderboards;
        }
    }

    private CanvasGroup canvasGroup;
    private Player rewiredPlayer;

    /// <summary>
    /// Aliases assigned by SetupLayout from the Full, Noob, PC and console variants above. In the
    /// Pause layout gameMode is not assigned, and leaderboard is only assigned when isMainLoader is
    /// false.
    /// </summary>
    private OptionsGroup gameMode;
    private OptionButton controls;
    private OptionButton tips;
    private OptionButton defaults;
    private OptionButton leaderboard;
    /// <summary>
    /// Rebuilt on every Init. On Confirm, Options_Update searches them in this order to find which
    /// widget owns selectedOption; an Option in none of them can hold the cursor, but Confirm does
    /// nothing there.
    /// </summary>
    private List<OptionsGroup> groups;
    private List<OptionSlider> sliders;
    private List<OptionButton> buttons;
    private OptionsLayout layout;

    private OptionsState currentState;
    /// <summary>
    /// The Option under the cursor. SelectOption replaces it, and navigation follows its sel links.
    /// </summary>
    private Option selectedOption;
    /// <summary>
    /// Set on Confirm down and cleared on Confirm up, so a button's action runs on release.
    /// Navigation is blocked while Confirm is held, so the button released is the one that was
    /// pressed.
    /// </summary>
    private OptionButton pressedButton;

    /// <summary>
    /// Index into rashadSprites, advanced by one on each description change.
    /// </summary>
    private int currentRashadSprite;
    /// <summary>
    /// Unscaled seconds that a direction has been held past ANALOG_THRESH_ON. It is reset on every
    /// move, so the next repeat waits a full INPUT_REPEAT_TIME again.
    /// </summary>
    private float inputRepeatTimer;
    /// <summary>
    /// Armed once both axes drop below ANALOG_THRESH_OFF and cleared by each move. A fresh push
    /// therefore acts at once, while a held push must wait for inputRepeatTimer.
    /// </summary>
    private bool analogCanSel;

    private const string NP_UNAVAILABLE_TEXT = "Network features are restricted.";
    private const string NETWORK_NOT_CONNECTED_TEXT = "A network error has occurred.";

    public void SetLeaderboardAvailability()
    {
    }

    /// <summary>
    /// Starts the panel fully transparent; Open fades alpha back to 1.
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// All input reads go through rewiredPlayer, so player 0 is fetched before Init runs.
    /// </summary>
    void Start()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);

        Init();
    }

    /// <summary>
    /// Runs from Start and again on every Open, so callbacks, lists and navigation links are
    /// rebuilt each time the panel opens. SetupLayout must come first because everything after it
    /// uses the gameMode, controls, tips, defaults and leaderboard aliases it assigns.
    /// </summary>
    private void Init()
    {
        SetupLayout();

        // The Pause layout lacks the music style, game mode and leaderboard rows, so those widgets
        // get no callback there.
        if (layout != OptionsLayout.Pause)
        {
            musicStyle.Init(SetMusicStyle);
        }
        musicVol.Init(SetMusicVol);
        sfxVol.Init(SetSFXVol);
        hudStyle.Init(SetHUDStyle);
        if (layout != OptionsLayout.Pause)
        {
            gameMode.Init(SetGameMode);
        }
        controls.Init(SelectControls);
        tips.Init(SelectTips);
        if (layout != OptionsLayout.Pause)
        {
            leaderboard.Init(SelectLeaderboard);
        }
        defaults.Init(SelectDefaults);

        if (layout == OptionsLayout.Pause)
        {
            groups = new List<OptionsGroup>() { hudStyle };
            sliders = new List<OptionSlider>() { musicVol, sfxVol };
            buttons = new List<OptionButton>() { controls, tips, defaults };
        }
        else
        {
            groups = new List<OptionsGroup>() { musicStyle, hudStyle, gameMode };
            sliders = new List<OptionSlider>() { musicVol, sfxVol };
            buttons = new List<OptionButton>() { controls, tips, leaderboard, defaults };
        }

        // The quit and remap buttons only exist outside the loader; they are appended after the
        // other buttons, so Confirm checks them last.
        if (!isMainLoader)
        {
            quitGame.Init(SelectQuit);
            buttons.Add(quitGame);

            remap.Init(SelectRemap);
            buttons.Add(remap);
        }

        // Navigation splits on isMainLoader rather than on layout. SetupLayout maps isMainLoader
        // straight to Pause, so the two splits match.
        if (isMainLoader)
        {
            SetupNavigation_Pause();
        }
        else
        {
            SetupNavigation_PC();
        }

        // Runs after every callback is set, so applying the stored values also fires the setters
        // and pushes the volumes to the mixer.
        LoadOptions();

        // The remapper stays inactive until SelectRemap turns it on.
        if (controlMapper != null)
        {
            controlMapper.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Closed has no case, so a closed or fading-in panel reads no input.
        switch (currentState)
        {
            case OptionsState.Open:
                Options_Update();
                break;
            case OptionsState.ControlsGallery:
            case OptionsState.TipsGallery:
                Gallery_Update();
                break;
            case OptionsState.Remapper:
                Remapper_Update();
                break;
            case OptionsState.Leaderboards:
                LeaderboardUpdate();
                break;
        }
    }

    public void SetupLayout()
    {
        if (isMainLoader)
        {
            layout = OptionsLayout.Pause;
        }
        else
        {
            // DetermineHardMode runs before hardModeUnlocked is read, so the layout follows the
            // current save state.
            SavedGameManager.instance.DetermineHardMode();

            layout = SavedGameManager.hardModeUnlocked ? OptionsLayout.Full : OptionsLayout.Noob;
        }

        switch (layout)
        {
            case OptionsLayout.Full:
                fullGroup.SetActive(true);
                fullUnder.SetActive(true);
                noobGroup.SetActive(false);
                noobUnder.SetActive(false);
                gameMode = gameModeFull;
                controls = controlsFull;
                tips = tipsFull;
                break;
            case OptionsLayout.Noob:
                fullGroup.SetActive(false);
                fullUnder.SetActive(false);
                noobGroup.SetActive(true);
                noobUnder.SetActive(true);
                gameMode = gameModeNoob;
                controls = controlsNoob;
                tips = tipsNoob;
                break;
            // Pause leaves the Full and Noob objects in whatever active state they already have
            // and leaves gameMode unassigned.
            case OptionsLayout.Pause:
                controls = controlsFull;
                tips = tipsFull;
                break;
        }

        // Outside the loader the PC button row is shown and the console row hidden. Defaults uses
        // the PC variant in every layout.
        if (!isMainLoader)
        {
            consoleButtons.SetActive(false);
            pcButtons.SetActive(true);
            leaderboard = leaderboardPC;
        }
        defaults = defaultsPC;
    }

    private void Options_Update()
    {
        Vector2 analogInput = rewiredPlayer.GetAxis2DRaw(HORIZONTAL, VERTICAL);
        Vector2 prevAnalogInput = rewiredPlayer.GetAxis2DRawPrev(HORIZONTAL, VERTICAL);

        bool confirming = rewiredPlayer.GetButton(CONFIRM);

        float magX = Mathf.Abs(analogInput.x);
        float magY = Mathf.Abs(analogInput.y);
        // The repeat timer only runs while an axis is past ANALOG_THRESH_ON and points the same
        // way as last frame; reversing or easing off restarts it. It uses unscaled time, so it
        // still counts when Time.timeScale is zero.
        if ((magX > ANALOG_THRESH_ON && Mathf.Sign(analogInput.x) == Mathf.Sign(prevAnalogInput.x))
            || (magY > ANALOG_THRESH_ON && Mathf.Sign(analogInput.y) == Mathf.Sign(prevAnalogInput.y)))
        {
            inputRepeatTimer += Time.unscaledDeltaTime;
        }
        else
        {
            inputRepeatTimer = 0;
        }

        // Horizontal wins only when its magnitude is strictly larger, so an exact diagonal such as
        // (0.7, 0.7) takes the vertical branch. Holding Confirm blocks all stick navigation.
        if (analogInput != Vector2.zero
            && magX > magY)
        {
            if (!confirming
                && magX >= ANALOG_THRESH_ON)
            {
                if (analogCanSel || inputRepeatTimer >= INPUT_REPEAT_TIME)
                {
                    analogCanSel = false;

                    // On a slider, left and right step its value first and only move the cursor
                    // once the slider is at that end. At 0.3 a push right steps to 0.4, while at 1
                    // it falls through to selRight.
                    foreach (OptionSlider slider in sliders)
                    {
                        if (slider.option == selectedOption)
                        {
                            if ((analogInput.x < 0 && slider.value > 0)
                                || (analogInput.x > 0 && slider.value < 1))
                            {
                                inputRepeatTimer = 0;
                                slider.Increment((int)Mathf.Sign(analogInput.x));
                                return;
                            }
                        }
                    }

                    // analogCanSel is already cleared at this point, so a push toward a null link
                    // does nothing but still uses up the single press.
                    if (analogInput.x > 0)
                    {
                        inputRepeatTimer = 0;
                        SelectOption(selectedOption.selRight);
                        return;
                    }
                    else if (analogInput.x < 0)
                    {
                        inputRepeatTimer = 0;
                        SelectOption(selectedOption.selLeft);
                        return;
                    }
                }
            }
        }
        else if(magY > 0
            && !confirming
            && magY >= ANALOG_THRESH_ON)
        {
            if(analogCanSel || inputRepeatTimer >= INPUT_REPEAT_TIME)
            {
                analogCanSel = false;
            
                if (analogInput.y > 0)
                {
                    inputRepeatTimer = 0;
                    SelectOption(selectedOption.selUp);
                    return;
                }
                else if (analogInput.y < 0)
                {
                    inputRepeatTimer = 0;
                    SelectOption(selectedOption.selDown);
                    return;
                }
            }
        }

        // Single presses are re-armed only once both axes are inside the dead zone, for example
        // 0.15 and 0.1. A stick resting at 0.3 neither moves the cursor nor re-arms.
        if (magX < ANALOG_THRESH_OFF
            && magY < ANALOG_THRESH_OFF)
        {
            analogCanSel = true;
        }

        // Stops at the first owner of selectedOption. On a group it picks that entry; on a slider
        // it steps up one tenth, wrapping from 10 to 0; on a button it only plays the press
        // animation.
        if (rewiredPlayer.GetButtonDown(CONFIRM))
        {
            foreach (OptionsGroup group in groups)
            {
                for (int i = 0; i < group.options.Length; i++)
                {
                    if (group.options[i] == selectedOption)
                    {
                        group.SelectOption(i);
                        return;
                    }
                }
            }

            foreach (OptionSlider slider in sliders)
            {
                if (slider.option == selectedOption)
                {
                    slider.Increment(1, true);
                    return;
                }
            }

            foreach (OptionButton button in buttons)
            {
                if (selectedOption == button.option)
                {
                    pressedButton = button;
                    button.ButtonDown();
                    return;
                }
            }
        }
        else if (rewiredPlayer.GetButtonUp(CONFIRM)
            && pressedButton != null)
        {
            // The button is raised back before its action runs, and that action may switch
            // currentState to a sub-screen.
            pressedButton.ButtonUp();
            pressedButton.Select();
            pressedButton = null;
        }
    }

    /// <summary>
    /// Confirm counts as a rightward push for the frame it goes down, so it advances the gallery as
    /// well as animating the next button. Closing happens on release of Cancel or Pause: it shuts
    /// whichever gallery matches the state and returns to Open.
    /// </summary>
    public void Gallery_Update()
    {
        bool confirming = rewiredPlayer.GetButtonDown(CONFIRM);
        bool closing = rewiredPlayer.GetButtonDown(CANCEL) || rewiredPlayer.GetButtonDown("Pause");
        bool closeReleased = rewiredPlayer.GetButtonUp(CANCEL) || rewiredPlayer.GetButtonUp("Pause");
        float stickDir = rewiredPlayer.GetAxisRaw(HORIZONTAL);

        if (confirming)
        {
            stickDir = 1;
        }

        if (confirming)
        {
            StartCoroutine(LoadingManager.instance.PressNextButton());
        }
        else if (rewiredPlayer.GetButtonUp(CONFIRM))
        {
            StartCoroutine(LoadingManager.instance.ReleaseNextButton());
        }

        if (closing)
        {
            StartCoroutine(LoadingManager.instance.PressButton());
        }
        else if (closeReleased)
        {
            StartCoroutine(LoadingManager.instance.ReleaseButton());

            switch (currentState)
            {
                case OptionsState.ControlsGallery:
                    LoadingManager.instance.CloseControlsGallery();
                    break;
                case OptionsState.TipsGallery:
                    LoadingManager.instance.CloseTipsGallery();
                    break;
            }

            currentState = OptionsState.Open;
        }

        // analogDirGate makes each push fire once. It latches on a move past ANALOG_THRESH_ON and
        // clears only when the raw horizontal axis reads exactly 0. The controls gallery always
        // advances, while tips step in the sign of the push.
        if (!analogDirGate
            && Mathf.Abs(stickDir) > ANALOG_THRESH_ON)
        {
            analogDirGate = true;

            if(currentState == OptionsState.ControlsGallery)
            {
                LoadingManager.instance.AdvanceControlsGallery();
            }
            else if(currentState == OptionsState.TipsGallery)
            {
                LoadingManager.instance.NextTip((int)Mathf.Sign(stickDir));
            }
        }
        else if(analogDirGate
            && stickDir == 0)
        {
            analogDirGate = false;
        }
    }

    /// <summary>
    /// Polls the flag set by OnRemapperClosed, so the return to Open happens on the first Update
    /// after the mapper closes.
    /// </summary>
    private void Remapper_Update()
    {
        if(remapperClosed)
        {
            currentState = OptionsState.Open;
        }
    }

    /// <summary>
    /// On release of Cancel or Pause the leaderboard closes and the cursor goes back to the
    /// leaderboard button. SelectOption also plays the click and updates the description.
    /// </summary>
    private void LeaderboardUpdate()
    {
        bool closing = rewiredPlayer.GetButtonDown(CANCEL) || rewiredPlayer.GetButtonDown("Pause");
        bool closeReleased = rewiredPlayer.GetButtonUp(CANCEL) || rewiredPlayer.GetButtonUp("Pause");

        if (closing)
        {
            StartCoroutine(LoadingManager.instance.PressButton());
        }
        else if (closeReleased)
        {
            StartCoroutine(LoadingManager.instance.ReleaseButton());

            CloseLeaderboard();

            SelectOption(leaderboard.option);
        }
    }

    /// <summary>
    /// Reinitialises the panel and puts the cursor on the layout's first row: the music volume
    /// slider in Pause, the first music style entry otherwise. Input stays off until the 0.3 s fade
    /// completes and sets the state to Open.
    /// </summary>
    public void Open()
    {
        Init();

        if (layout == OptionsLayout.Pause)
        {
            selectedOption = musicVol.option;
            cursorTrans.position = musicVol.option.cursorPos.position;
        }
        else
        {
            selectedOption = musicStyle.options[0];
            cursorTrans.position = musicStyle.options[0].cursorPos.position;
        }

        if (layout == OptionsLayout.Pause)
        {
            descriptionText.text = musicVol.option.description;
        }
        else
        {
            descriptionText.text = musicStyle.options[0].description;
        }

        // The cancel prompt stays up while the panel is open; Close and SelectRemap hide it.
        LoadingManager.instance.ShowCancelButton(true);

        // Killing a running fade lets an Open during a Close fade-out start from the current
        // alpha. SetUpdate(true) makes the fade ignore Time.timeScale.
        if (fadeTween != null && fadeTween.IsPlaying())
        {
            fadeTween.Kill();
        }

        fadeTween = canvasGroup.DOFade(1f, FADE_TIME).SetUpdate(true).OnComplete(delegate
        {
            currentState = OptionsState.Open;
        });
    }

    /// <summary>
    /// The state goes to Closed first, so Update stops reading input during the fade-out. Settings
    /// are stored every time, but the full game save only runs outside the loader.
    /// </summary>
    public void Close()
    {
        currentState = OptionsState.Closed;

        OptionsSettings.StoreOptions();
        if(!isMainLoader)
        {
            SavedGameManager.instance.SaveGameAll();
        }

        if (fadeTween != null && fadeTween.IsPlaying())
        {
            fadeTween.Kill();
        }

        LoadingManager.instance.ShowCancelButton(false);

        fadeTween = canvasGroup.DOFade(0f, FADE_TIME).SetUpdate(true);
    }

    /// <summary>
    /// Each call advances the sprite index and wraps it. With three sprites and the index at 0,
    /// successive calls show sprites 1, 2, 0, 1.
    /// </summary>
    private void SetDescription(string description)
    {
        descriptionText.text = description;
        currentRashadSprite++;
        if (currentRashadSprite >= rashadSprites.Length)
        {
            currentRashadSprite = 0;
        }

        rashad.sprite = rashadSprites[currentRashadSprite];
    }

    /// <summary>
    /// A navigation node. The four sel links are auto-properties, which Unity does not serialize,
    /// so they are only set by the SetupNavigation methods, and a null link makes that direction do
    /// nothing. cursorPos is where the cursor is placed; touchRect is where a group's highlight
    /// moves.
    /// </summary>
    [Serializable]
    public class Option
    {
        public Option selUp { get; set; }
        public Option selDown { get; set; }
        public Option selLeft { get; set; }
        public Option selRight { get; set; }
        public RectTransform touchRect;
        public RectTransform cursorPos;
        public Text text;
        
        [TextAreaAttribute(1, 10)]
        public string description;
    }

    /// <summary>
    /// A row of exclusive Options with one moving highlight. The chosen index is cast straight to a
    /// settings enum by the setters, and LoadOptions casts the enum back to an index, so the order
    /// of options has to follow the enum's values.
    /// </summary>
    [Serializable]
    public class OptionsGroup
    {
        [SerializeField]
        private RectTransform highlight;
        public Option[] options;

        public int currentSelection { get; private set; }

        private Action<int> onSelect;

        private const float SELECT_TWEEN_TIME = 0.2f;

        private Tween selectTween;

        public void Init(Action<int> action)
        {
            onSelect = action;
        }

        /// <summary>
        /// Recolours every entry to the unselected colour, whitens the chosen one, moves the
        /// highlight over 0.2 s, then calls onSelect. sel is not range-checked, so it must be a
        /// valid index into options.
        /// </summary>
        public void SelectOption(int sel)
        {
            currentSelection = sel;

            foreach (Option option in options)
            {
                if (option.text != null)
                {
                    option.text.color = new Color32(180, 200, 173, byte.MaxValue);
                }
            }

            if (options[sel].text != null)
            {
                options[sel].text.color = Color.white;
            }


            // Killing the previous tween lets a quick second selection start from wherever the
            // highlight currently is.
            if (selectTween != null && selectTween.IsPlaying())
            {
                selectTween.Kill();
            }

            selectTween = highlight.DOMove(options[sel].touchRect.position, SELECT_TWEEN_TIME).SetEase(Ease.OutQuad).SetUpdate(true);

            if (onSelect != null)
            {
                onSelect(sel);
            }
        }
    }

    /// <summary>
    /// A 0 to 1 value shown as an Image fill amount and as a whole number from 0 to 10 in the
    /// option text.
    /// </summary>
    [Serializable]
    public class OptionSlider
    {
        public float value { get; private set; }

        public Option option;
        [SerializeField]
        private Image sliderImage;

        private Action<float, int> onSelect;

        private float width;
        private float leftAnchor;
        private float firstTouchPos;
        private float firstTouchFillAmt;

        /// <summary>
        /// Takes width and left edge from the image's RectTransform for touch dragging, and the
        /// starting value from the current fill amount.
        /// </summary>
        public void Init(Action<float, int> action)
        {
            width = sliderImage.rectTransform.sizeDelta.x;
            leftAnchor = sliderImage.rectTransform.anchoredPosition.x;

            value = sliderImage.fillAmount;

            onSelect = action;
        }

        /// <summary>
        /// Records the touch position relative to leftAnchor and the fill at touch start.
        /// TouchUpdate then moves the value by the drag distance instead of jumping to the finger.
        /// </summary>
        public void TouchDown(float touchPos)
        {
            firstTouchPos = touchPos - leftAnchor;
            firstTouchFillAmt = sliderImage.fillAmount;
        }

        /// <summary>
        /// The fill changes by drag distance over width. With leftAnchor 100 and width 200, a touch
        /// at 150 on fill 0.3 that moves to 190 gives 40 / 200 = 0.2, so the value becomes 0.5; the
        /// result is clamped to 0..1.
        /// </summary>
        public void TouchUpdate(float touchPos)
        {
            float newDistFromCenter = touchPos - leftAnchor;
            float dif = newDistFromCenter - firstTouchPos;

            float touchDif = dif / width;

            Set(Mathf.Clamp01(firstTouchFillAmt + touchDif));
        }

        /// <summary>
        /// Stores val as given but shows and reports a rounded tenth: Set(0.73) leaves the fill at
        /// 0.73 and shows 7.
        /// </summary>
        public void Set(float val)
        {
            value = val;
            int valInt = Mathf.RoundToInt(value * 10);
            sliderImage.fillAmount = value;
            option.text.text = valInt.ToString();

            if (onSelect != null)
            {
                onSelect(value, valInt);
            }
        }

        /// <summary>
        /// Steps on the 0 to 10 grid after rounding the current value, so 0.73 plus one becomes
        /// 0.8. Without wrap the step clamps at 0 and 10; with wrap, 10 plus one becomes 0 and 0
        /// minus one becomes 10.
        /// </summary>
        public void Increment(int dir, bool wrap = false)
        {
            int val = Mathf.RoundToInt(value * 10);
            val += dir;

            if (wrap)
            {
                if (val > 10)
                {
                    val = 0;
                }
                else if (val < 0)
                {
                    val = 10;
                }
            }
            else
            {
                val = Mathf.Clamp(val, 0, 10);
            }

            value = val / 10f;
            sliderImage.fillAmount = value;
            option.text.text = val.ToString();

            if (onSelect != null)
            {
                onSelect(value, val);
            }
        }
    }

    /// <summary>
    /// A pressable button. ButtonDown slides its RectTransform down by PRESS_DIST, ButtonUp slides
    /// it back, each over PRESS_TIME, and Select runs the action given to Init.
    /// </summary>
    [Serializable]
    public class OptionButton
    {
        public RectTransform button;
        public Option option;

        private Action onSelect;

        public void Init(Action action)
        {
            // The rest height is read from the button's anchored position at the moment Init runs,
            // and both press tweens are measured from it.
            defaultButtonY = button.anchoredPosition.y;
            onSelect = action;
        }

        private const float PRESS_DIST = 6f;
        private const float PRESS_TIME = 0.1f;

        private float defaultButtonY;
        private Tween pressTween;

        public void ButtonDown()
        {
            if (pressTween != null && pressTween.IsPlaying())
            {
                pressTween.Kill();
            }

            pressTween = button.DOAnchorPosY(defaultButtonY - PRESS_DIST, PRESS_TIME).SetUpdate(true);
        }

        public void ButtonUp()
        {
            if (pressTween != null && pressTween.IsPlaying())
            {
                pressTween.Kill();
            }

            pressTween = button.DOAnchorPosY(defaultButtonY, PRESS_TIME).SetUpdate(true);
        }

        public void Select()
        {
            if (onSelect != null)
            {
                onSelect();
            }
        }
    }

    /// <summary>
    /// Duration in seconds of both the fade-in in Open and the fade-out in Close.
    /// </summary>
    private const float FADE_TIME = 0.3f;

    private Tween fadeTween;
    private Tween cursorPunchTween;

    /// <summary>
    /// Moves the cursor to the option, plays a small scale punch and the click sound, and shows the
    /// option's description. A null option, meaning an unlinked direction, is ignored.
    /// </summary>
    private void SelectOption(Option option)
    {
        if (option == null)
        {
            return;
        }

        cursorTrans.SetParent(this.transform, false);
        cursorTrans.position = option.cursorPos.position;

        // Completing the previous punch first returns the cursor to its base scale, so rapid moves
        // do not stack scale offsets.
        if (cursorPunchTween != null && cursorPunchTween.IsPlaying())
        {
            cursorPunchTween.Complete();
        }
        cursorPunchTween = cursorTrans.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1f).SetUpdate(true);

        selectedOption = option;

        sfxSource.PlayOneShot(sfxClick);

        SetDescription(option.description);
    }

    /// <summary>
    /// Last rounded sfx step that was heard, so the tester sound only plays when the shown number
    /// changes.
    /// </summary>
    private int sfxLastVol;
    
    /// <summary>
    /// The group index is cast straight to the enum; the HUD and game mode setters below work the
    /// same way.
    /// </summary>
    private void SetMusicStyle(int style)
    {
        OptionsSettings.musicStyle = (MusicStyle)style;
    }

    private void SetMusicVol(float vol, int roundedVal)
    {
        OptionsSettings.musicVol = vol;
        MatchMixerFadersToOptions();
    }

    /// <summary>
    /// Dragging within one tenth, for example from 0.61 to 0.64, keeps the step at 6 and stays
    /// silent. Crossing to 0.66 makes it 7 and plays the tester clip at 0.6 volume.
    /// </summary>
    private void SetSFXVol(float vol, int roundedVal)
    {
        OptionsSettings.sfxVol = vol;
        MatchMixerFadersToOptions();

        if (roundedVal != sfxLastVol)
        {
            sfxSource.PlayOneShot(sfxTester, 0.6f);
        }

        sfxLastVol = roundedVal;
    }

    /// <summary>
    /// Maps each 0..1 volume linearly onto -24..0 on the exposed mixer parameters, so 0.5 gives
    /// -12. An exact zero is set to -80 instead of the -24 the mapping would give. While a game is
    /// running, jMusic.m_instance is also asked to match its faders.
    /// </summary>
    public void MatchMixerFadersToOptions()
    {
        if (OptionsSettings.musicVol == 0)
        {
            mixer.SetFloat(FADER_MUSIC, -80);
        }
        else
        {
            mixer.SetFloat(FADER_MUSIC, Mathf.Lerp(-24, 0, OptionsSettings.musicVol));
        }

        if (OptionsSettings.sfxVol == 0)
        {
            mixer.SetFloat(FADER_SFX, -80);
        }
        else
        {
            mixer.SetFloat(FADER_SFX, Mathf.Lerp(-24, 0, OptionsSettings.sfxVol));
        }

        if (LoadingManager.CurrentGameState == GameState.Running)
        {
            jMusic.m_instance.MatchFadersToSettings();
        }
    }

    private void SetHUDStyle(int style)
    {
        OptionsSettings.hudStyle = (HUDStyle)style;
    }

    private void SetGameMode(int mode)
    {
        OptionsSettings.gameMode = (GameMode)mode;
    }

    /// <summary>
    /// Loads the stored settings and applies them through the widgets, which also calls each setter
    /// and writes the same values back. sfxLastVol is primed before sfxVol.Set, so loading does not
    /// play the tester sound.
    /// </summary>
    private void LoadOptions()
    {
        OptionsSettings.LoadOptions();

        if (layout != OptionsLayout.Pause)
        {
            musicStyle.SelectOption((int)OptionsSettings.musicStyle);
            gameMode.SelectOption((int)OptionsSettings.gameMode);
        }
        hudStyle.SelectOption((int)OptionsSettings.hudStyle);
        musicVol.Set(OptionsSettings.musicVol);
        
        sfxLastVol = Mathf.RoundToInt(OptionsSettings.sfxVol * 10);
        sfxVol.Set(OptionsSettings.sfxVol);

        MatchMixerFadersToOptions();
    }

    /// <summary>
    /// Neighbour map for a layout with a leaderboard but no remap or quit buttons. Columns wrap
    /// vertically through leaderboard and defaults. gameMode entries 2 and 3 are only linked when
    /// hard mode is unlocked; otherwise the links route around them through controls.
    /// </summary>
    private void SetupNavigation()
    {
        musicStyle.options[0].selUp = leaderboard.option;
        musicStyle.options[0].selDown = musicStyle.options[1];
        musicStyle.options[0].selLeft = gameMode.options[0];
        musicStyle.options[0].selRight = hudStyle.options[0];

        musicStyle.options[1].selUp = musicStyle.options[0];
        musicStyle.options[1].selDown = musicStyle.options[2];
        musicStyle.options[1].selLeft = gameMode.options[0];
        musicStyle.options[1].selRight = hudStyle.options[0];

        musicStyle.options[2].selUp = musicStyle.options[1];
        musicStyle.options[2].selDown = musicVol.option;
        musicStyle.options[2].selLeft = gameMode.options[0];
        musicStyle.options[2].selRight = hudStyle.options[1];

        musicVol.option.selUp = musicStyle.options[2];
        musicVol.option.selDown = sfxVol.option;
        musicVol.option.selLeft = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : controls.option;
        musicVol.option.selRight = hudStyle.options[2];

        sfxVol.option.selUp = musicVol.option;
        sfxVol.option.selDown = leaderboard.option;
        sfxVol.option.selLeft = SavedGameManager.hardModeUnlocked ? tips.option : controls.option;
        sfxVol.option.selRight = hudStyle.options[2];

        hudStyle.options[0].selUp = hudStyle.options[2];
        hudStyle.options[0].selDown = hudStyle.options[1];
        hudStyle.options[0].selLeft = musicStyle.options[0];
        hudStyle.options[0].selRight = gameMode.options[0];

        hudStyle.options[1].selUp = hudStyle.options[0];
        hudStyle.options[1].selDown = hudStyle.options[2];
        hudStyle.options[1].selLeft = musicStyle.options[2];
        hudStyle.options[1].selRight = gameMode.options[1];

        hudStyle.options[2].selUp = hudStyle.options[1];
        hudStyle.options[2].selDown = leaderboard.option;
        hudStyle.options[2].selLeft = musicVol.option;
        hudStyle.options[2].selRight = controls.option;

        gameMode.options[0].selUp = defaults.option;
        gameMode.options[0].selDown = gameMode.options[1];
        gameMode.options[0].selLeft = hudStyle.options[0];
        gameMode.options[0].selRight = musicStyle.options[0];

        gameMode.options[1].selUp = gameMode.options[0];
        gameMode.options[1].selDown = SavedGameManager.hardModeUnlocked ? gameMode.options[2] : controls.option;
        gameMode.options[1].selLeft = hudStyle.options[1];
        gameMode.options[1].selRight = musicStyle.options[2];

        if (SavedGameManager.hardModeUnlocked)
        {
            gameMode.options[2].selUp = gameMode.options[1];
            gameMode.options[2].selDown = gameMode.options[3];
            gameMode.options[2].selLeft = hudStyle.options[1];
            gameMode.options[2].selRight = musicVol.option;

            gameMode.options[3].selUp = gameMode.options[2];
            gameMode.options[3].selDown = controls.option;
            gameMode.options[3].selLeft = hudStyle.options[2];
            gameMode.options[3].selRight = musicVol.option;
        }

        controls.option.selUp = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : gameMode.options[1];
        controls.option.selDown = SavedGameManager.hardModeUnlocked ? defaults.option : tips.option;
        controls.option.selLeft = hudStyle.options[2];
        controls.option.selRight = SavedGameManager.hardModeUnlocked ? tips.option : musicVol.option;

        tips.option.selUp = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : controls.option;
        tips.option.selDown = defaults.option;
        tips.option.selLeft = SavedGameManager.hardModeUnlocked ? controls.option : hudStyle.options[2];
        tips.option.selRight = sfxVol.option;

        leaderboard.option.selUp = sfxVol.option;
        leaderboard.option.selDown = musicStyle.options[0];
        leaderboard.option.selLeft = defaults.option;
        leaderboard.option.selRight = defaults.option;

        defaults.option.selUp = SavedGameManager.hardModeUnlocked ? controls.option : tips.option;
        defaults.option.selDown = gameMode.options[0];
        defaults.option.selLeft = leaderboard.option;
        defaults.option.selRight = leaderboard.option;

    }

    /// <summary>
    /// Same neighbour map as SetupNavigation, except the HUD column and bottom row pass through
    /// remap and quitGame. HUD entry 2 goes down to remap, remap and leaderboard lead down to the
    /// top of the music style column, and quitGame sits between remap and defaults.
    /// </summary>
    private void SetupNavigation_PC()
    {
        musicStyle.options[0].selUp = leaderboard.option;
        musicStyle.options[0].selDown = musicStyle.options[1];
        musicStyle.options[0].selLeft = gameMode.options[0];
        musicStyle.options[0].selRight = hudStyle.options[0];

        musicStyle.options[1].selUp = musicStyle.options[0];
        musicStyle.options[1].selDown = musicStyle.options[2];
        musicStyle.options[1].selLeft = gameMode.options[0];
        musicStyle.options[1].selRight = hudStyle.options[0];

        musicStyle.options[2].selUp = musicStyle.options[1];
        musicStyle.options[2].selDown = musicVol.option;
        musicStyle.options[2].selLeft = gameMode.options[0];
        musicStyle.options[2].selRight = hudStyle.options[1];

        musicVol.option.selUp = musicStyle.options[2];
        musicVol.option.selDown = sfxVol.option;
        musicVol.option.selLeft = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : controls.option;
        musicVol.option.selRight = hudStyle.options[2];

        sfxVol.option.selUp = musicVol.option;
        sfxVol.option.selDown = leaderboard.option;
        sfxVol.option.selLeft = SavedGameManager.hardModeUnlocked ? tips.option : controls.option;
        sfxVol.option.selRight = hudStyle.options[2];

        hudStyle.options[0].selUp = remap.option;
        hudStyle.options[0].selDown = hudStyle.options[1];
        hudStyle.options[0].selLeft = musicStyle.options[0];
        hudStyle.options[0].selRight = gameMode.options[0];

        hudStyle.options[1].selUp = hudStyle.options[0];
        hudStyle.options[1].selDown = hudStyle.options[2];
        hudStyle.options[1].selLeft = musicStyle.options[2];
        hudStyle.options[1].selRight = gameMode.options[1];

        hudStyle.options[2].selUp = hudStyle.options[1];
        hudStyle.options[2].selDown = remap.option;
        hudStyle.options[2].selLeft = musicVol.option;
        hudStyle.options[2].selRight = controls.option;

        gameMode.options[0].selUp = defaults.option;
        gameMode.options[0].selDown = gameMode.options[1];
        gameMode.options[0].selLeft = hudStyle.options[0];
        gameMode.options[0].selRight = musicStyle.options[0];

        gameMode.options[1].selUp = gameMode.options[0];
        gameMode.options[1].selDown = SavedGameManager.hardModeUnlocked ? gameMode.options[2] : controls.option;
        gameMode.options[1].selLeft = hudStyle.options[1];
        gameMode.options[1].selRight = musicStyle.options[2];

        if (SavedGameManager.hardModeUnlocked)
        {
            gameMode.options[2].selUp = gameMode.options[1];
            gameMode.options[2].selDown = gameMode.options[3];
            gameMode.options[2].selLeft = hudStyle.options[1];
            gameMode.options[2].selRight = musicVol.option;

            gameMode.options[3].selUp = gameMode.options[2];
            gameMode.options[3].selDown = controls.option;
            gameMode.options[3].selLeft = hudStyle.options[2];
            gameMode.options[3].selRight = musicVol.option;
        }

        controls.option.selUp = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : gameMode.options[1];
        controls.option.selDown = SavedGameManager.hardModeUnlocked ? quitGame.option : tips.option;
        controls.option.selLeft = hudStyle.options[2];
        controls.option.selRight = SavedGameManager.hardModeUnlocked ? tips.option : musicVol.option;

        tips.option.selUp = SavedGameManager.hardModeUnlocked ? gameMode.options[3] : controls.option;
        tips.option.selDown = defaults.option;
        tips.option.selLeft = SavedGameManager.hardModeUnlocked ? controls.option : hudStyle.options[2];
        tips.option.selRight = sfxVol.option;

        leaderboard.option.selUp = sfxVol.option;
        leaderboard.option.selDown = musicStyle.options[0];
        leaderboard.option.selLeft = defaults.option;
        leaderboard.option.selRight = remap.option;

        remap.option.selUp = sfxVol.option;
        remap.option.selDown = musicStyle.options[0];
        remap.option.selLeft = leaderboard.option;
        remap.option.selRight = quitGame.option;

        quitGame.option.selUp = hudStyle.options[2];
        quitGame.option.selDown = hudStyle.options[0];
        quitGame.option.selLeft = remap.option;
        quitGame.option.selRight = defaults.option;

        defaults.option.selUp = SavedGameManager.hardModeUnlocked ? controls.option : tips.option;
        defaults.option.selDown = gameMode.options[0];
        defaults.option.selLeft = quitGame.option;
        defaults.option.selRight = leaderboard.option;
    }

    /// <summary>
    /// Two-column map for the Pause layout: volumes, controls, tips and defaults on one side, the
    /// three HUD entries on the other. Both columns wrap vertically, defaults down to musicVol and
    /// HUD entry 2 down to entry 0. Left and right lead to the same neighbour, since there are only
    /// two columns.
    /// </summary>
    private void SetupNavigation_Pause()
    {
        musicVol.option.selUp = defaults.option;
        musicVol.option.selDown = sfxVol.option;
        musicVol.option.selLeft = hudStyle.options[0];
        musicVol.option.selRight = hudStyle.options[0];

        sfxVol.option.selUp = musicVol.option;
        sfxVol.option.selDown = controls.option;
        sfxVol.option.selLeft = hudStyle.options[0];
        sfxVol.option.selRight = hudStyle.options[0];

        hudStyle.options[0].selUp = hudStyle.options[2];
        hudStyle.options[0].selDown = hudStyle.options[1];
        hudStyle.options[0].selLeft = musicVol.option;
        hudStyle.options[0].selRight = musicVol.option;

        hudStyle.options[1].selUp = hudStyle.options[0];
        hudStyle.options[1].selDown = hudStyle.options[2];
        hudStyle.options[1].selLeft = controls.option;
        hudStyle.options[1].selRight = controls.option;

        hudStyle.options[2].selUp = hudStyle.options[1];
        hudStyle.options[2].selDown = hudStyle.options[0];
        hudStyle.options[2].selLeft = tips.option;
        hudStyle.options[2].selRight = tips.option;

        controls.option.selUp = sfxVol.option;
        controls.option.selDown = tips.option;
        controls.option.selLeft = hudStyle.options[1];
        controls.option.selRight = hudStyle.options[1];

        tips.option.selUp = controls.option;
        tips.option.selDown = defaults.option;
        tips.option.selLeft = hudStyle.options[1];
        tips.option.selRight = hudStyle.options[1];

        defaults.option.selUp = tips.option;
        defaults.option.selDown = musicVol.option;
        defaults.option.selLeft = hudStyle.options[2];
        defaults.option.selRight = hudStyle.options[2];
    }

    /// <summary>
    /// Opens LoadingManager's controls gallery and switches state, so Gallery_Update takes over
    /// input until Cancel or Pause is released.
    /// </summary>
    private void SelectControls()
    {
        LoadingManager.instance.ShowControlsGallery(-1);
        currentState = OptionsState.ControlsGallery;
    }

    /// <summary>
    /// Closes the gallery directly and returns to Open; Gallery_Update does the same itself on a
    /// cancel release.
    /// </summary>
    private void CloseControls()
    {
        LoadingManager.instance.CloseControlsGallery();
        currentState = OptionsState.Open;
    }

    private void SelectTips()
    {
        LoadingManager.instance.ShowTipsGallery(-1);
        currentState = OptionsState.TipsGallery;
    }

    private void CloseTips()
    {
        LoadingManager.instance.CloseTipsGallery();
        currentState = OptionsState.Open;
    }

    /// <summary>
    /// Starts the leaderboard's activation coroutine and routes input to LeaderboardUpdate at once,
    /// without waiting for the coroutine to finish.
    /// </summary>
    private void SelectLeaderboard()
    {
        StartCoroutine(leaderboardScreen.Activate());
        currentState = OptionsState.Leaderboards;
    }

    /// <summary>
    /// Deactivates the leaderboard screen and returns input to the options loop.
    /// </summary>
    public void CloseLeaderboard()
    {
        leaderboardScreen.Deactivate();
        currentState = OptionsState.Open;
    }

    /// <summary>
    /// Resets each shown group to index 0 and both volumes to full through the widgets, so every
    /// setter runs. The sfx tester sound plays unless the sfx step was already 10.
    /// </summary>
    private void SelectDefaults()
    {
        if (layout != OptionsLayout.Pause)
        {
            musicStyle.SelectOption(0);
            gameMode.SelectOption(0);
        }
        hudStyle.SelectOption(0);
        musicVol.Set(1f);
        sfxVol.Set(1f);
        MatchMixerFadersToOptions();
    }

    /// <summary>
    /// Exposed AudioMixer parameter names written by MatchMixerFadersToOptions.
    /// </summary>
    private const string FADER_MUSIC = "MENU MUSIC";
    private const string FADER_SFX = "MENU SFX";

    /// <summary>
    /// Saves all game data first, because quitting this way never passes through Close.
    /// </summary>
    private void SelectQuit()
    {
        SavedGameManager.instance.SaveGameAll();

        Application.Quit();
    }

    /// <summary>
    /// Opens only when the mapper is neither active nor already open, so a repeated Confirm does
    /// not reopen it. remapperClosed is cleared so Remapper_Update waits for OnRemapperClosed, and
    /// the cancel prompt is hidden while the mapper is up.
    /// </summary>
    private void SelectRemap()
    {
        if(!controlMapper.gameObject.activeInHierarchy && !controlMapper.isOpen)
        {
            currentState = OptionsState.Remapper;

            remapperClosed = false;

            LoadingManager.instance.ShowCancelButton(false);

            controlMapper.gameObject.SetActive(true);

            controlMapper.Open();
        }
    }

    private bool analogDirGate
    {
        get; set;
    }

    private bool remapperClosed;

    /// <summary>
    /// Sets the flag that Remapper_Update polls, restores the cancel prompt and deactivates the
    /// mapper object.
    /// </summary>
    public void OnRemapperClosed()
    {
        remapperClosed = true;

        LoadingManager.instance.ShowCancelButton(true);

        controlMapper.gameObject.SetActive(false);
    }
}
