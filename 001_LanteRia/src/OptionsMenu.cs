/*
 * Runs a pausable options screen where one Rewired player moves a selector over rows that change
 * stored settings or open sub-screens such as controls, tips and a leaderboard. SetupLayout builds
 * the ordered row list and hooks each row's callback. OpenOptions and CloseOptions run coroutines
 * that fade the canvas, show or hide the row texts and toggle inputAllowed. Update reads input
 * only while the menu is open and input is allowed, and sends it to whichever sub-screen flag is
 * set, or else to the row list. Row changes flow through OptionRow.SetValue into OptionsSettings,
 * the audio mixer and the description text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Rewired;
using UnityEngine.UI;
using UnityEngine.Audio;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// SetupLayout sets InGame when mainLoader is on and Full otherwise; the Console value only
    /// matters there, where it adds consoleLayoutPadding to the top padding.
    /// </summary>
    public enum OptionsLayout
    {
        Full,
        Console,
        InGame
    }
    private OptionsLayout layout;

    [Header("Switch Text Toggle")]
    [SerializeField] private bool _useNativeText = false;
    /// <summary>
    /// Static, so the nested row classes read it in UpdateDisplay without a menu reference; Start
    /// copies the serialized value here before SetupLayout draws any row, so the first draw uses
    /// the right text system.
    /// </summary>
    public static bool useNativeText = false;
    [Header("Options Options")]
    [SerializeField] private bool mainLoader;
    [SerializeField] private Transform selector;
    [SerializeField] private Transform selectorPulseTrans;
    [SerializeField] private SoundSettings.SFX sfxTester;
    [SerializeField] private float fadeTime = 0.25f;
    /// <summary>
    /// Seconds, in unscaled time, before a held stick moves again; for example with 0.3 a held
    /// stick steps about three times per second.
    /// </summary>
    [SerializeField] private float selectRepeatTime = 0.3f;
    [SerializeField] private Vector3 selectorOffset = new Vector3();
    [SerializeField] private float selectorPulseAmt = 1.1f;
    [SerializeField] private float selectorPulseTime = 2.0f;
    [SerializeField] private int consoleLayoutPadding = 40;
    [SerializeField] private bool hideLeaderboards = true;
    /// <summary>
    /// Added to the layout group's top padding when the leaderboard row is hidden.
    /// </summary>
    [SerializeField] private int leaderboardsHiddenPadding = 18;
    
    [Header("Options")]
    [SerializeField] private OptionRowString musicOption;
    [SerializeField] private OptionRowNum volOption;
    [SerializeField] private OptionRowNum sfxOption;
    [SerializeField] private OptionRowString hudOption;
    [SerializeField] private OptionRowString gameModeOption;
    [SerializeField] private Option controlsOption;
    [SerializeField] private Option tipsOption;
    [SerializeField] private Option leaderboardOption;
    [SerializeField] private Option restoreDefaultsOption;

    [Header("Refs")]
    [SerializeField] private SuperTextMesh descriptionText;
    [SerializeField] private Text descriptionTextNative = null;
    [SerializeField] private GameObject optionsParent;
    [SerializeField] private LeaderboardScreen leaderboard;
    [SerializeField] private UnityEngine.Audio.AudioMixer menuMixer;
    [SerializeField] private MainMenu mainMenu;
    [SerializeField] private SuperTextMesh versionText;
    [SerializeField] private Text versionTextNative = null;
    [SerializeField] private UnityEngine.UI.VerticalLayoutGroup optionsLayoutGroup;
    [SerializeField] private SuperTextMesh[] additionalTextMeshes;
    [SerializeField] private UnityEngine.UI.Text[] additionalTextsNative;

    /// <summary>
    /// False while the menu is closed and during every show or hide coroutine, so Update ignores
    /// input until a transition has finished.
    /// </summary>
    private bool inputAllowed;
    private bool leaderboardOn;
    private bool controlsScreenOn;
    private bool tipsScreenOn;
    private CanvasGroup canvasGroup;
    private UnityEngine.UI.Image selectorImg;

    private List<Option> options;
    /// <summary>
    /// Index into options, not into the inspector fields; it is set at the start of SelectOptionCo
    /// before that coroutine's first yield.
    /// </summary>
    private int currentOption;

    private Player rewiredPlayer;
    private float inputTimer;
    public bool optionsMenuOpen { get; private set; }
    public bool controlsTipsOn { get { return controlsScreenOn || tipsScreenOn; } }
    /// <summary>
    /// True whenever input is blocked, which includes the closed menu and every transition, or when
    /// the controls or tips gallery is up; leaderboardOn is not part of it.
    /// </summary>
    public bool subMenuOpen { get { return (!inputAllowed || controlsScreenOn || tipsScreenOn) ? true : false; } }

    [HideInInspector]
    public bool hardModesAdded = false;

    private Color defaultTextColor;
    
    /// <summary>
    /// Scales stored volumes in the range 0 to 1 up to whole row steps; a music volume of 0.7 shows
    /// as 7, and picking 7 stores 7 / 10 = 0.7.
    /// </summary>
    private const int DISPLAY_MULT = 10;
    private const string HORIZONTAL = "Move Horizontal";
    private const string VERTICAL = "Move Vertical";
    private const string CONFIRM = "Confirm";
    private const string CANCEL = "Cancel";
    private const string PAUSE = "Pause";

    private Tween selectorPulseTween;
    private const string NP_UNAVAILABLE_TEXT = "Network features are restricted.";
    private const string NETWORK_NOT_CONNECTED_TEXT = "A network error has occurred.";

    /// <summary>
    /// Colour tags in SuperTextMesh syntax, which UpdateDisplay leaves unclosed; the native
    /// versions are Unity rich text tags, so each is closed with COLOR_END_NATIVE.
    /// </summary>
    public const string COLOR_ON = "<c=ScreenGreen>";
    public const string COLOR_OFF = "<c=Off>";
    public const string COLOR_ON_NATIVE = "<color=green>";
    public const string COLOR_OFF_NATIVE = "<color=grey>";
    public const string COLOR_END_NATIVE = "</color>";

    private const string MENU_MUSIC = "MENU MUSIC";
    private const string MENU_SFX = "MENU SFX";


    protected void Start ()
    {
        // Must come before SetupLayout, because SetupLayout reaches UpdateDisplay through SetValue
        // and that reads this static flag.
        useNativeText = _useNativeText;

        rewiredPlayer = ReInput.players.GetPlayer(0);

        if (!mainLoader)
        {
            defaultTextColor = (Color)leaderboardOption.textMesh.color;
        }

        SetupLayout();
        // Sets the menu mixer from the stored volumes at start, before the menu has been opened.
        if (!mainLoader) MatchLobbyFadersToSettings();
    }

    private void Update ()
    {
        // Order of checks below: controls screen, then tips, then leaderboard, then the row list;
        // each sub-screen branch returns, so the rows never see input while one is up.
        if (!optionsMenuOpen || !inputAllowed) return;

        var axis = rewiredPlayer.GetAxis2DRaw(HORIZONTAL, VERTICAL);
        // Letting go of the stick clears the repeat timer, so the next push acts at once instead
        // of waiting out selectRepeatTime.
        if (axis == Vector2.zero)
        {
            inputTimer = 0;
        }

        if (controlsScreenOn)
        {
            if (rewiredPlayer.GetButtonDown(CANCEL))
            {
                StartCoroutine(LoadingManager.instance.PressButton(false));
                StartCoroutine(HideControls());
            }
            else if (rewiredPlayer.GetButtonDown(CONFIRM))
            {
                LoadingManager.instance.AdvanceControlsGallery();
            }

            return;
        }
        else if (tipsScreenOn)
        {
            if (rewiredPlayer.GetButtonDown(CANCEL))
            {
                StartCoroutine(LoadingManager.instance.PressButton(false));
                StartCoroutine(HideTips());
                return;
            }
            else if (rewiredPlayer.GetButtonDown(CONFIRM))
            {
                LoadingManager.instance.AdvanceTips();
                return;
            }
            else
            {
                // Only a push past half on the x axis turns a tip, one step per sign of x;
                // inputTimer is never counted down in this branch, so another step needs the stick
                // to return to neutral first.
                if (inputTimer <= 0 && Mathf.Abs(axis.x) > 0.5f)
                {
                    inputTimer = selectRepeatTime;
                    LoadingManager.instance.NextTip((int)Mathf.Sign(axis.x));
                }
            }
    
            return;
        }
        else if (leaderboardOn)
        {
            if (rewiredPlayer.GetButtonDown(CANCEL))
            {
                StartCoroutine(LoadingManager.instance.PressButton(false));
                CloseLeaderBoard();
            }

            return;
        }

        if (rewiredPlayer.GetButtonDown(CONFIRM))
        {
            // Rows marked selectAdvancesToNext treat Confirm as a move down: NextOption(-1) gives
            // currentOption + 1.
            if (options[currentOption].selectAdvancesToNext)
                NextOption(-1);
            else
                options[currentOption].Select();

            // SelectOption sets currentOption at once, so after an advance this check already sees
            // the new row; on the SFX row the test sound plays so the player hears the new level.
            if (options[currentOption] == sfxOption)
            {
                if (mainLoader)
                    jMusic.m_instance.PlayMiscOneShot(sfxTester);
                else
                    mainMenu.PlaySFX(sfxTester);
            }
            else
            {
                if (mainLoader)
                    jMusic.m_instance.PlayPauseMenuConfirmSFX();
                else
                    mainMenu.PlayPauseMenuConfirmSFX();
            }
        }
        else
        {
            if (inputTimer <= 0)
            {
                if (axis != Vector2.zero)
                {
                    inputTimer = selectRepeatTime;

                    //Y INPUT GOES THROUGH MAIN OPTIONS
                    if (Mathf.Abs(axis.y) > Mathf.Abs(axis.x))
                    {
                        NextOption((int)Mathf.Sign(axis.y));

                        if (mainLoader)
                            jMusic.m_instance.PlayPauseMenuSelectSFX();
                        else
                            mainMenu.PlayPauseMenuSelectSFX();
                    }
                    //X INPUT GOES THROUGH SUB OPTIONS
                    else
                    {
                        // Only OptionRow entries have values to step through; plain options ignore
                        // sideways input.
                        if (options[currentOption] is OptionRow)
                        {
                            ((OptionRow)options[currentOption]).Next((int)Mathf.Sign(axis.x));

                            if (options[currentOption] == sfxOption)
                            {
                                if (mainLoader)
                                    jMusic.m_instance.PlayMiscOneShot(sfxTester);
                                else
                                    mainMenu.PlaySFX(sfxTester);
                            }
                            else
                            {
                                if (mainLoader)
                                    jMusic.m_instance.PlayPauseMenuConfirmSFX();
                                else
                                    mainMenu.PlayPauseMenuConfirmSFX();
                            }
                        }
                    }
                }
            }
            else
            {
                // Unscaled time keeps the repeat delay working while Time.timeScale is zero.
                inputTimer -= Time.unscaledDeltaTime;
            }
        }
	}

    private void NextOption(int direction)
    {
        // Direction is subtracted because positive y (up) must lead to a lower index; the result
        // wraps, so with 8 rows going down from index 7 gives 8, which becomes 0.
        int next = currentOption - direction;

        if (next < 0)
        {
            next = options.Count - 1;
        }
        else if (next >= options.Count)
        {
            next = 0;
        }

        SelectOption(next);
    }

    /// <summary>
    /// A menu row: Select runs onSelected, descriptions[0] is the help text shown for plain rows,
    /// and selectAdvancesToNext makes Confirm move down instead of calling Select.
    /// </summary>
    [System.Serializable]
    public class Option
    {
        public SuperTextMesh textMesh;
        public Text textNative;
        public System.Action onSelected;
        public bool selectAdvancesToNext;
        [TextArea(1, 10)]
        public string[] descriptions;

        public virtual void Select()
        {
            if (onSelected != null)
                onSelected();
        }
    }

    /// <summary>
    /// A row holding an int value that the player steps sideways; subclasses clamp or wrap the
    /// value and draw it, and the base class passes it on.
    /// </summary>
    [System.Serializable]
    public abstract class OptionRow : Option
    {
        [SerializeField]
        protected int defaultValue;
        public int currentValue { get; protected set; }
        public Action<int> onChanged;

        /// <summary>
        /// Order is store, redraw, notify, persist; onChanged pushes the value into OptionsSettings
        /// and the mixer, and every call saves the options, including the calls made by
        /// MatchScreenToOptions.
        /// </summary>
        public virtual void SetValue(int value)
        {
            currentValue = value;
            UpdateDisplay();
            if (onChanged != null)
                onChanged(currentValue);
            OptionsSettings.StoreOptions();
        }

        public abstract void Next(int dir);
        protected abstract void UpdateDisplay();
    }

    /// <summary>
    /// A row that shows all its choices in one line and highlights the current one; currentValue is
    /// also the index into descriptions, so descriptions needs an entry for each choice, including
    /// the hard modes added later.
    /// </summary>
    [System.Serializable]
    public class OptionRowString : OptionRow
    {
        public List<string> rowOptions;

        public override void SetValue(int value)
        {
            // Clamps to the list; a stored value of 4 with three entries becomes 2.
            value = Mathf.Clamp(value, 0, rowOptions.Count - 1);
            base.SetValue(value);
        }

        public override void Next(int dir)
        {
            var nextVal = currentValue + dir;

            // Unlike OptionRowNum, stepping wraps: with three entries, stepping right from 2 gives
            // 0 and stepping left from 0 gives 2.
            if (nextVal > rowOptions.Count - 1)
            {
                nextVal = 0;
            }
            else if (nextVal < 0)
            {
                nextVal = rowOptions.Count - 1;
            }

            SetValue(nextVal);
        }

        protected override void UpdateDisplay()
        {
            // With entries X, Y, Z and currentValue 1 the SuperTextMesh text is <c=Off>X<c=Off> /
            // <c=ScreenGreen>Y<c=Off> / <c=Off>Z; the native form wraps each piece in its own
            // color tag and a closing tag.
            string display = string.Empty;
            for (int i = 0; i < rowOptions.Count; i++)
            {
                if (useNativeText)
                {
                    display += (i == currentValue ? COLOR_ON_NATIVE : COLOR_OFF_NATIVE);
                }
                else
                {
                    display += (i == currentValue ? COLOR_ON : COLOR_OFF);
                }

                display += rowOptions[i];
                
                if (useNativeText)
                {
                    display += COLOR_END_NATIVE;
                }

                // The separator is always drawn in the off colour, and none follows the last
                // entry.
                if (i < rowOptions.Count - 1)
                {
                    display += useNativeText? COLOR_OFF_NATIVE : COLOR_OFF;
                    display += " / ";
                    if (useNativeText)
                    {
                        display += COLOR_END_NATIVE;
                    }
                }
            }

            if (useNativeText)
            {
                textNative.text = display;
            }
            else
            {
                textMesh.Text = display;
            }
        }
    }

    /// <summary>
    /// A labelled number row shown as name followed by a colon and the value, held between minValue
    /// and maxValue.
    /// </summary>
    [System.Serializable]
    public class OptionRowNum : OptionRow
    {
        [SerializeField] private string name;
        [SerializeField] private int minValue, maxValue;

        public override void SetValue(int value)
        {
            value = Mathf.Clamp(value, minValue, maxValue);
            base.SetValue(value);
        }

        /// <summary>
        /// No wrap here: at maxValue a step right clamps back to maxValue, yet SetValue still runs,
        /// so onChanged fires and the options are saved again.
        /// </summary>
        public override void Next(int dir)
        {
            SetValue(currentValue + dir);
        }

        protected override void UpdateDisplay()
        {
            string display = name + ": ";

            display += currentValue.ToString();

            if (useNativeText)
            {
                textNative.text = display;
            }
            else
            {
                textMesh.Text = display;
            }
        }
    }

    #region Main Menu Options

    /// <summary>
    /// Builds the row list in order, hooks each callback, loads the stored values onto the rows,
    /// then hides everything so that OpenOptions can show it.
    /// </summary>
    public void SetupLayout()
    {
        layout = (mainLoader ? OptionsLayout.InGame : OptionsLayout.Full);

        // Reset first so the padding added below does not pile up when this runs more than once.
        optionsLayoutGroup.padding.top = 0;

        canvasGroup = GetComponent<CanvasGroup>();
        selectorImg = selectorPulseTrans.GetComponent<UnityEngine.UI.Image>();
        // The order of Adds sets the up and down order and the meaning of the index passed to
        // OpenOptions.
        options = new List<Option>();
        if (!mainLoader)
        {
            options.Add(musicOption);
            musicOption.onChanged = SetMusicStyle;
        }

        options.Add(volOption);
        volOption.onChanged = SetMusicVol;

        options.Add(sfxOption);
        sfxOption.onChanged = SetSFXVol;

        options.Add(hudOption);
        hudOption.onChanged = SetUIStyle;

        if (!mainLoader)
        {
            options.Add(gameModeOption);
            gameModeOption.onChanged = SetGameMode;

            CheckSaveData();
        }

        options.Add(controlsOption);
        controlsOption.onSelected = SelectControls;

        options.Add(tipsOption);
        tipsOption.onSelected = SelectTips;
        
        if (!mainLoader)
        {
            if (hideLeaderboards)
            {
                leaderboardOption.textMesh.gameObject.SetActive(false);
                // The hidden leaderboard row is never added to options, so it cannot be reached by
                // input.
                optionsLayoutGroup.padding.top += leaderboardsHiddenPadding;
            }
            else
            {
                options.Add(leaderboardOption);
                leaderboardOption.onSelected = SelectLeaderboard;
            }
        }

        options.Add(restoreDefaultsOption);
        restoreDefaultsOption.onSelected = SelectRestoreDefaults;

        if (layout == OptionsLayout.Console)
        {
            optionsLayoutGroup.padding.top += consoleLayoutPadding;
        }

        MatchScreenToOptions();

        if (!mainLoader)
        {
            if (useNativeText) { versionTextNative.text = SavedGameManager.instance.GAME_VERSION; }
            else { versionText.Text = SavedGameManager.instance.GAME_VERSION; }
        }

        optionsMenuOpen = false;
        inputAllowed = false;

        leaderboardOn = false;

        selectorImg.color = new Color(1, 1, 1, 0);
        canvasGroup.alpha = 0;

        // All text objects start off; ShowOptionsScreen turns on only the set that matches
        // useNativeText.
        foreach (var option in options)
        {
            if (option.textNative) option.textNative.gameObject.SetActive(false);
            if (option.textMesh) option.textMesh.gameObject.SetActive(false);
        }

        foreach (var tnText in additionalTextsNative)
        {
            tnText.gameObject.SetActive(false);
        }

        foreach (var tmText in additionalTextMeshes)
        {
            tmText.gameObject.SetActive(false);
        }

        optionsParent.SetActive(false);

        if (!mainLoader)
        {
            versionText.gameObject.SetActive(!useNativeText);
            versionTextNative.gameObject.SetActive(useNativeText);
        }

        descriptionText.gameObject.SetActive(!useNativeText);
        if (descriptionTextNative) descriptionTextNative.gameObject.SetActive(useNativeText);
    }

    public void SetLeaderboardAvailability()
    {
    }

    private void MatchScreenToOptions()
    {
        // Every SetValue fires onChanged, so this also sets the mixer and the description text;
        // the last row set, game mode or else HUD, leaves its description showing.
        if (!mainLoader) musicOption.SetValue((int)OptionsSettings.musicStyle);
        volOption.SetValue((int)(OptionsSettings.musicVol * DISPLAY_MULT));
        sfxOption.SetValue((int)(OptionsSettings.sfxVol * DISPLAY_MULT));
        hudOption.SetValue((int)OptionsSettings.hudStyle);
        if (!mainLoader) gameModeOption.SetValue((int)OptionsSettings.gameMode);
    }

    private void CheckSaveData()
    {
        OptionsSettings.LoadOptions();

        if (mainLoader) return;

        // The two hard modes join the end of the row, after the base modes, so their indices
        // follow those entries.
        if (SavedGameManager.hardModeUnlocked && !hardModesAdded)
        {
            gameModeOption.rowOptions.Add("Hard Mode");
            gameModeOption.rowOptions.Add("Locked Powerups");

            hardModesAdded = true;
        }

        if (useNativeText) { versionTextNative.text = SavedGameManager.instance.GAME_VERSION; }
        else { versionText.Text = SavedGameManager.instance.GAME_VERSION; }

        MatchScreenToOptions();
    }
    #endregion

    /// <summary>
    /// Loads the stored options again and starts the opening sequence; selectOption is an index
    /// into options.
    /// </summary>
    public void OpenOptions(int selectOption = 0)
    {
        OptionsSettings.LoadOptions();
        StartCoroutine(OpenOptionsCo(selectOption));
    }

    /// <summary>
    /// The canvas fade uses SetUpdate(true) so it runs on unscaled time while the game is paused;
    /// the cancel button is shown after the fade finishes, and then the rows.
    /// </summary>
    IEnumerator OpenOptionsCo(int selectOption = 0)
    {
        CheckSaveData();

        optionsMenuOpen = true;

        yield return canvasGroup.DOFade(1, fadeTime).SetUpdate(true).WaitForCompletion();

        LoadingManager.instance.ShowCancelButton(true, 0.2f);

        yield return StartCoroutine(ShowOptionsScreen());

        SelectOption(selectOption);

        yield return null;

        // Input is allowed only a frame after a row has been selected, so Update always finds a
        // current row and a visible list.
        inputAllowed = true;
    }

    public void CloseOptions(bool instant = false)
    {
        StartCoroutine(CloseOptionsCo(instant));
    }

    /// <summary>
    /// Saves first and blocks input; with instant true nothing is yielded, so the whole sequence
    /// runs within the CloseOptions call and the canvas fades over 0.02 seconds.
    /// </summary>
    IEnumerator CloseOptionsCo(bool instant = false)
    {
        OptionsSettings.StoreOptions();

        inputAllowed = false;

        //HIDE CANCEL BUTTON
        if (instant)
            StartCoroutine(LoadingManager.instance.PressButton(false));
        else
            yield return StartCoroutine(LoadingManager.instance.PressButton(false));
        LoadingManager.instance.ShowCancelButton(false, 0.2f);

        if (instant)
            StartCoroutine(HideOptionsScreen(instant));
        else
            yield return StartCoroutine(HideOptionsScreen(instant));

        // In instant mode the fade is started but not waited on, so optionsMenuOpen turns false
        // while the canvas is still fading.
        Tween canvasFade = canvasGroup.DOFade(0, instant? 0.02f : fadeTime).SetUpdate(true);
        if (!instant) yield return canvasFade.WaitForCompletion();

        optionsMenuOpen = false;
    }

    /// <summary>
    /// Turns the parent on and waits a frame before turning on the row texts and rebuilding the
    /// SuperTextMesh ones.
    /// </summary>
    IEnumerator ShowOptionsScreen()
    {
        optionsParent.SetActive(true);
        yield return null;

        foreach (var option in options)
        {
            if (useNativeText)
            {
                option.textNative.gameObject.SetActive(true);
            }
            else
            {
                option.textMesh.gameObject.SetActive(true);
                option.textMesh.Rebuild();
            }
        }

        if (useNativeText)
        {
            foreach (var tnText in additionalTextsNative)
            {
                tnText.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (var tmText in additionalTextMeshes)
            {
                tmText.gameObject.SetActive(true);
                tmText.Rebuild();
            }
        }

        // The previous pulse is rewound before it is killed, so the selector returns to its base
        // scale and the new loop starts from there instead of stacking scales.
        if (selectorPulseTween != null && selectorPulseTween.IsActive()) { selectorPulseTween.Rewind(); selectorPulseTween.Kill(); }
        // Loops forever, going to selectorPulseAmt over selectorPulseTime seconds and back.
        selectorPulseTween = selectorPulseTrans.DOScale(selectorPulseAmt, selectorPulseTime).SetUpdate(true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

        yield return null;
    }

    /// <summary>
    /// Fades the selector out, starts the unread animations, waits for the longest one, then turns
    /// the texts and parent off; ShowLeaderboardScreen uses it too, so saving happens there as
    /// well.
    /// </summary>
    IEnumerator HideOptionsScreen(bool instant = false)
    {
        selectorFadeTween = selectorImg.DOFade(0, instant ? 0 : 0.1f).SetUpdate(true);

        float waitTime = 0;
        foreach (var option in options)
        {
            if (useNativeText)
            {
                option.textNative.text = string.Empty;
            }
            else
            {
                option.textMesh.UnRead();
            }

            // Tracks the longest unread time over all rows, so the wait below covers every
            // animation; for example times of 0.4 and 0.6 give a wait of 0.6 seconds.
            waitTime = Mathf.Max(waitTime, option.textMesh.totalUnreadTime);
        }

        if (useNativeText)
        {
            foreach (var tnText in additionalTextsNative)
            {
                tnText.text = string.Empty;
            }
        }
        else
        {
            foreach (var tmText in additionalTextMeshes)
            {
                tmText.UnRead();

                waitTime = Mathf.Max(waitTime, tmText.totalUnreadTime);
            }
        }

        // The full save runs here on every hide, even when closing instantly.
        if (!mainLoader)
            SavedGameManager.instance.SaveGameAll();

        // Counted in unscaled time so the wait also ends while the game is paused; instant mode
        // skips it entirely.
        if (!instant)
        {
            float t = 0;
            while (t < waitTime)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        if (useNativeText)
        {
            foreach (var option in options)
            {
                option.textNative.gameObject.SetActive(false);
            }

            foreach (var tnText in additionalTextsNative)
            {
                tnText.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (var option in options)
            {
                option.textMesh.gameObject.SetActive(false);
            }

            foreach (var tmText in additionalTextMeshes)
            {
                tmText.gameObject.SetActive(false);
            }
        }

        yield return null;

        optionsParent.SetActive(false);

        yield return null;

        if (mainLoader) jUIControl.m_Instance.MatchHUDStyleTextToSetting();
    }

    private void SelectOption(int i)
    {
        StartCoroutine(SelectOptionCo(i));
    }

    /// <summary>
    /// Shows the description, moves the selector, fades it in if needed and gives it a small punch;
    /// StartCoroutine runs it up to the first yield at once, so currentOption and the description
    /// change in the same frame.
    /// </summary>
    private IEnumerator SelectOptionCo(int i)
    {
        currentOption = i;

        var currOption = options[i];
        if (!useNativeText)
        {
            currOption.textMesh.Rebuild();
        }

        // String rows show the description for their current choice; every other row, including
        // number rows, shows descriptions[0].
        if (currOption is OptionRowString)
        {
            var optionRow = (OptionRowString)currOption;

            if (useNativeText)
            {
                descriptionTextNative.text = optionRow.descriptions[optionRow.currentValue];
            }
            else
            {
                descriptionText.Text = optionRow.descriptions[optionRow.currentValue];
            }
        }
        else
        {
            if (useNativeText)
            {
                descriptionTextNative.text = currOption.descriptions[0];
            }
            else
            {
                descriptionText.Text = currOption.descriptions[0];
            }
        }

        // The mesh bounds are read only after a frame has passed since Rebuild.
        yield return null;
        
        var pos = new Vector3();

        if (useNativeText)
        {
            pos = options[i].textNative.rectTransform.position;
        }
        else
        {
            // The selector goes to the text's left edge at its vertical centre, plus
            // selectorOffset; the native path uses the rect position and no offset.
            pos.x = options[i].textMesh.bottomLeftBounds.x;
            pos.y = options[i].textMesh.centerBounds.y;
            pos += selectorOffset;
        }

        selector.position = pos;

        // A fade still running, such as the fade-out from HideOptionsScreen, is completed first so
        // it cannot finish after the new fade-in and leave the selector clear.
        if (selectorImg.color.a < 1)
        {
            if (selectorFadeTween != null && selectorFadeTween.IsPlaying())
            {
                selectorFadeTween.Complete();
                yield return null;
            }

            selectorFadeTween = selectorImg.DOFade(1, 0.1f).SetUpdate(true);
        }

        // A running punch is completed first so the new punch starts from the selector's settled
        // scale.
        if (punchTween != null && punchTween.IsPlaying())
        {
            punchTween.Complete();
            yield return null;
        }

        // Punch of 0.1 in scale over 0.1 seconds, with vibrato of 10 (DISPLAY_MULT) and elasticity
        // 1.
        punchTween = selector.DOPunchScale(Vector2.one * 0.1f, 0.1f, DISPLAY_MULT, 1).SetUpdate(true);
    }

    /// <summary>
    /// The row index is cast straight to the enum, so the row's choice order must match the enum's
    /// order; the same index picks the description.
    /// </summary>
    private void SetMusicStyle(int style)
    {
        OptionsSettings.musicStyle = (MusicStyle)style;

        if (useNativeText)
        {
            descriptionTextNative.text = musicOption.descriptions[style];
        }
        else
        {
            descriptionText.Text = musicOption.descriptions[style];
        }
    }

    /// <summary>
    /// Also called through onChanged from MatchScreenToOptions, so opening or resetting the menu
    /// reapplies the mixer level.
    /// </summary>
    private void SetMusicVol(int vol)
    {
        OptionsSettings.musicVol = vol / (float)DISPLAY_MULT;

        if (mainLoader)
            jMusic.m_instance.MatchFadersToSettings();

        // Zero maps to -80 dB; any other level maps linearly from -24 to 0 dB, so 0.7 gives
        // Lerp(-24, 0, 0.7) = -7.2 dB and 0.1 gives -21.6 dB.
        if (OptionsSettings.musicVol == 0) menuMixer.SetFloat(MENU_MUSIC, -80);
        else menuMixer.SetFloat(MENU_MUSIC, Mathf.Lerp(-24, 0, OptionsSettings.musicVol));
    }

    /// <summary>
    /// Same mapping as SetMusicVol, applied to the menu SFX group.
    /// </summary>
    private void SetSFXVol(int vol)
    {
        OptionsSettings.sfxVol = vol / (float)DISPLAY_MULT;

        if (mainLoader)
            jMusic.m_instance.MatchFadersToSettings();

        if (OptionsSettings.sfxVol == 0) menuMixer.SetFloat(MENU_SFX, -80);
        else menuMixer.SetFloat(MENU_SFX, Mathf.Lerp(-24, 0, OptionsSettings.sfxVol));
    }

    /// <summary>
    /// Same pattern as SetMusicStyle: the index is cast to HUDStyle and also picks the description.
    /// </summary>
    private void SetUIStyle(int style)
    {
        OptionsSettings.hudStyle = (HUDStyle)style;

        if (useNativeText)
        {
            descriptionTextNative.text = hudOption.descriptions[style];
        }
        else
        {
            descriptionText.Text = hudOption.descriptions[style];
        }
    }

    /// <summary>
    /// The hard mode entries added in CheckSaveData give indices past the base ones, and the cast
    /// to GameMode follows those indices.
    /// </summary>
    private void SetGameMode(int mode)
    {
        OptionsSettings.gameMode = (GameMode)mode;

        if (useNativeText)
        {
            descriptionTextNative.text = gameModeOption.descriptions[mode];
        }
        else
        {
            descriptionText.Text = gameModeOption.descriptions[mode];
        }
    }

    /// <summary>
    /// Sets game mode 0 in the settings, then MatchScreenToOptions moves the row to it; that calls
    /// SetGameMode again through onChanged and saves the options.
    /// </summary>
    public void ResetDifficulty()
    {
        SetGameMode(0);
        MatchScreenToOptions();
    }

    private void SelectControls()
    {
        StartCoroutine(ShowControls());
    }

    /// <summary>
    /// Input is off around the flag change, so the Confirm press that chose this row is not read
    /// again by the controls branch of Update; the gallery gets the current character from
    /// jCharInterface or from mainMenu.
    /// </summary>
    private IEnumerator ShowControls()
    {
        inputAllowed = false;
        yield return null;

        if (mainLoader)
        {
            LoadingManager.instance.ShowControlsGallery((int)jCharInterface.instance.WhoAmI);
        }
        else
        {
            LoadingManager.instance.ShowControlsGallery((int)mainMenu.lastSelectedCharacter);
        }

        yield return null;

        controlsScreenOn = true;

        yield return null;

        inputAllowed = true;
    }

    /// <summary>
    /// Closes the gallery and clears the flag a frame after blocking input; unlike HideTips, it
    /// does not turn the row texts back on.
    /// </summary>
    private IEnumerator HideControls()
    {
        inputAllowed = false;
        yield return null;

        LoadingManager.instance.CloseControlsGallery();

        controlsScreenOn = false;

        yield return null;

        inputAllowed = true;
    }

    private void SelectTips()
    {
        StartCoroutine(ShowTips());
    }

    private IEnumerator ShowTips()
    {
        inputAllowed = false;
        yield return null;

        if (mainLoader)
            LoadingManager.instance.ShowTipsGallery((int)jCharInterface.instance.WhoAmI);
        else
            LoadingManager.instance.ShowTipsGallery((int)mainMenu.lastSelectedCharacter);

        yield return null;

        tipsScreenOn = true;

        yield return null;

        inputAllowed = true;
    }

    /// <summary>
    /// After closing the gallery this turns every row and extra text back on and rebuilds the
    /// SuperTextMesh ones before allowing input again.
    /// </summary>
    private IEnumerator HideTips()
    {
        inputAllowed = false;
        yield return null;

        LoadingManager.instance.CloseTipsGallery();
        tipsScreenOn = false;

        if (useNativeText)
        {
            foreach (var option in options)
            {
                option.textNative.gameObject.SetActive(true);
            }

            foreach (var tnText in additionalTextsNative)
            {
                tnText.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (var option in options)
            {
                option.textMesh.gameObject.SetActive(true);
                option.textMesh.Rebuild();
            }

            foreach (var tmText in additionalTextMeshes)
            {
                tmText.gameObject.SetActive(true);
                tmText.Rebuild();
            }
        }

        yield return null;

        inputAllowed = true;
    }

    private void SelectLeaderboard()
    {
        StartCoroutine(ShowLeaderboardScreen());
    }

    /// <summary>
    /// Reuses HideOptionsScreen, with its unread wait and save, before starting the leaderboard;
    /// input comes back with leaderboardOn set, so Update only listens for Cancel.
    /// </summary>
    private IEnumerator ShowLeaderboardScreen()
    {
        inputAllowed = false;
        yield return StartCoroutine(HideOptionsScreen(false));

        StartCoroutine(leaderboard.Activate());

        yield return null;

        leaderboardOn = true;

        inputAllowed = true;
    }

    public void CloseLeaderBoard()
    {
        StartCoroutine(CloseLeaderboardCo());
    }

    private IEnumerator CloseLeaderboardCo()
    {
        inputAllowed = false;
        leaderboard.Deactivate();
        yield return StartCoroutine(ShowOptionsScreen());

        yield return null;

        // Puts the selector back on the leaderboard row by looking up its index, which only exists
        // when the row was added.
        SelectOption(options.IndexOf(leaderboardOption));
        leaderboardOn = false;
        inputAllowed = true;
    }

    /// <summary>
    /// MatchScreenToOptions leaves the description of the last row it set, so the reset row's own
    /// description is written again afterwards.
    /// </summary>
    private void SelectRestoreDefaults()
    {
        OptionsSettings.SetDefaults();

        MatchScreenToOptions();

        if (useNativeText)
        {
            descriptionTextNative.text = restoreDefaultsOption.descriptions[0];
        }
        else
        {
            descriptionText.Text = restoreDefaultsOption.descriptions[0];
        }
    }

    /// <summary>
    /// Uses the same -80 dB for silence and the same -24 to 0 dB mapping as SetMusicVol and
    /// SetSFXVol, without going through the rows.
    /// </summary>
    public void MatchLobbyFadersToSettings()
    {
        if (OptionsSettings.musicVol == 0) menuMixer.SetFloat(MENU_MUSIC, -80);
        else menuMixer.SetFloat(MENU_MUSIC, Mathf.Lerp(-24, 0, OptionsSettings.musicVol));

        if (OptionsSettings.sfxVol == 0) menuMixer.SetFloat(MENU_SFX, -80);
        else menuMixer.SetFloat(MENU_SFX, Mathf.Lerp(-24, 0, OptionsSettings.sfxVol));
    }

    #region Animations

    /// <summary>
    /// Kept so that SelectOptionCo can complete a running punch or fade before it starts a new one.
    /// </summary>
    private Tween punchTween;
    private Tween selectorFadeTween;
    #endregion
}
