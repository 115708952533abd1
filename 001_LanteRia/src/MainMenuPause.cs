/*
 * Runs the pause menu and its quit or reset confirmation from Rewired player 0's input. Pause
 * starts PauseCo, which shows the panels and highlights Resume, then waits one frame before
 * setting pauseScreenOpen, so no input is handled in the frame the menu opens or closes. While the
 * menu is open, Update sends input to either the confirm panel or the main list, depending on
 * confirmPanelOn. OpenToConfirmQuit and ConfirmResetData skip the main bubble and open the confirm
 * panel directly; declining there reopens options at returnToOptionsSel.
 */
using UnityEngine;
using System.Collections;
using LanteRia;

public class MainMenuPause : MonoBehaviour {
    private const string CONFIRM = "Confirm";
    private const string CANCEL = "Cancel";
    private const string MOVE_VERT = "Move Vertical";

    [HideInInspector]
    public bool pauseScreenOpen;
    [SerializeField] private Color selectedColorResume;
    [SerializeField] private Color selectedColorControls;
    [SerializeField] private Color selectedColorQuit;
    [SerializeField] private UISprite pauseBG;
    [SerializeField] private MainMenu mainMenu;

    [Header("Main Bubble")]
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject mainBubble;
    [SerializeField] private GameObject resumeSprite;
    [SerializeField] private UILabel resumeLabel;
    [SerializeField] private GameObject optionsSprite;
    [SerializeField] private UILabel optionsLabel;
    [SerializeField] private GameObject quitSprite;
    [SerializeField] private UILabel quitLabel;

    [Header("Confirm Bubble")]
    [SerializeField] private GameObject confirmPanel;
    [SerializeField] private GameObject nevermindSprite;
    [SerializeField] private UILabel nevermindLabel;
    [SerializeField] private GameObject confirmQuitSprite;
    [SerializeField] private UILabel confirmQuitLabel;

    /// <summary>
    /// Treated as an index: PauseMenuInputUpdate wraps it over the PauseSelection values 0 to
    /// Count-1.
    /// </summary>
    jUIControl.PauseSelection curretSelection;
    
    bool canPause = false;
    bool confirmPanelOn = false;
    /// <summary>
    /// True while the quit/reset option on the confirm panel is highlighted and false for
    /// nevermind; only ConfirmSelection sets it.
    /// </summary>
    bool quitSelected;

    /// <summary>
    /// Holds the previous frame's axis value and is shared by both input handlers. A move counts
    /// only when the axis leaves zero, so holding the stick steps just once.
    /// </summary>
    float lastMoveVert;

    Rewired.Player rewiredPlayer;

    /// <summary>
    /// Set when the confirm panel was opened from options, so that declining goes back to options
    /// instead of the main pause bubble.
    /// </summary>
    bool openedStraightToQuit;

    /// <summary>
    /// Switches the confirm panel between quitting the application and resetting saved data.
    /// </summary>
    bool confirmingResetData;
    int returnToOptionsSel;
    
    void Awake () {
        rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
	}
	
	void Start () {
        // Both panels start hidden until Pause or one of the confirm openers shows them.
        NGUITools.SetActive(mainPanel, false);
        NGUITools.SetActive(confirmPanel, false);
	}
	
	void Update () {
        if(pauseScreenOpen) {
            if(confirmPanelOn)
                ConfirmPanelInputUpdate();
            else
                PauseMenuInputUpdate();
        }
    }

    void PauseMenuInputUpdate() {
        // Pause or Cancel closes the whole menu whatever is highlighted.
        if(rewiredPlayer.GetButtonDown("Pause") || rewiredPlayer.GetButtonDown(CANCEL)) {
            Pause(false);
        }
        else if(rewiredPlayer.GetButtonDown(CONFIRM)) {
            // Quit does not exit straight away. It opens the confirm panel with nevermind
            // preselected and raises the pause background's depth to 5 while that panel is up;
            // closing the panel puts the depth back to -1.
            if(curretSelection == jUIControl.PauseSelection.Quit) {
                confirmPanelOn = true;
                NGUITools.SetActive(confirmPanel, true);
                confirmingResetData = false;
                confirmQuitLabel.text = "QUIT";
                ConfirmSelection(false);
                pauseBG.depth = 5;
            }
            else if(curretSelection == jUIControl.PauseSelection.Options) {
                // Opens options at entry 0 and then closes the pause menu.
                mainMenu.Options_Enter(0);
                Pause(false);
            }
            else if(curretSelection == jUIControl.PauseSelection.Resume) {
                
                Pause(false);
            }
        }
        else {
            float axis = rewiredPlayer.GetAxisRaw(MOVE_VERT);
            // Steps only when the axis leaves zero. For example, with the axis going from 0 to
            // 0.8, Sign gives 1, so newSel is curretSelection minus 1. Stepping down from 0 wraps
            // to the last value, and stepping past the last value wraps to 0.
            if(axis != 0 && Mathf.Abs(lastMoveVert) == 0f) {
                int newSel = (int) curretSelection;
                newSel += (int) - Mathf.Sign(axis);
                if(newSel >= System.Enum.GetValues(typeof(jUIControl.PauseSelection)).Length) {
                    newSel = 0;
                }
                else if(newSel < 0) {
                    newSel = System.Enum.GetValues(typeof(jUIControl.PauseSelection)).Length - 1;
                }
                PauseSelect((jUIControl.PauseSelection) newSel);
            }
            lastMoveVert = axis;
        }
    }

    void ConfirmPanelInputUpdate() {
        if (rewiredPlayer.GetButtonDown(CONFIRM)) {
            // Confirming with the quit/reset option highlighted either resets data and closes the
            // menu, or exits through Application.Quit.
            if(quitSelected) {
                if(confirmingResetData) {
                    ResetData();
                    Pause(false);
                }
                else
                    Application.Quit();
            }
            else {
                // Nevermind closes the confirm panel and highlights Quit again, or Resume after a
                // declined reset, and puts the background depth back.
                confirmPanelOn = false;
                NGUITools.SetActive(confirmPanel, false);
                PauseSelect(confirmingResetData ? jUIControl.PauseSelection.Resume : jUIControl.PauseSelection.Quit);
                pauseBG.depth = -1;
                // A declined reset also closes the pause menu. If the panel was opened from
                // options, Options_Enter reopens options at the saved entry before the menu
                // closes.
                if(confirmingResetData) {
                    confirmingResetData = false;
                    Pause(false);
                }
                if(openedStraightToQuit) {
                    mainMenu.Options_Enter(returnToOptionsSel);
                    openedStraightToQuit = false;
                    Pause(false);
                }
            }
        }
        else {
            float axis = rewiredPlayer.GetAxisRaw(MOVE_VERT);
            // Any fresh axis movement flips between the two options, in either direction.
            if(axis != 0 && lastMoveVert == 0f) {
                ConfirmSelection(!quitSelected);
            }
            lastMoveVert = axis;
        }
    }

    public void Pause(bool toPause, bool straightToConfirm = false) {
        StartCoroutine(PauseCo(toPause, straightToConfirm));
    }

    /// <summary>
    /// Hides the confirm panel in every case, and shows the main bubble only for a normal pause.
    /// Resume is highlighted with dontPlaySFX set, so opening the menu plays no select sound.
    /// </summary>
    public IEnumerator PauseCo(bool toPause, bool straightToConfirm = false) {
        NGUITools.SetActive(mainPanel, toPause);
        NGUITools.SetActive(confirmPanel, false);
        mainBubble.SetActive(toPause && !straightToConfirm);
        if(toPause) {
            confirmPanelOn = false;
            pauseBG.depth = -1;
            if(!straightToConfirm)
                PauseSelect(jUIControl.PauseSelection.Resume, true);
        }
        yield return null;
        // These run after the one-frame wait. That is why the confirm coroutines yield on this
        // one: it lets them set their own flags after confirmingResetData has been cleared here.
        confirmingResetData = false;
        pauseScreenOpen = toPause;
    }

    /// <summary>
    /// Makes exactly one of the three sprites visible and gives that entry's label its own selected
    /// colour, with the other labels white. The select sound plays unless dontPlaySFX is set.
    /// </summary>
    void PauseSelect(jUIControl.PauseSelection selection, bool dontPlaySFX = false) {
        if(!dontPlaySFX)
            mainMenu.PlayPauseMenuSelectSFX();

        curretSelection = selection;

        resumeSprite.SetActive(selection == jUIControl.PauseSelection.Resume);
        optionsSprite.SetActive(selection == jUIControl.PauseSelection.Options);
        quitSprite.SetActive(selection == jUIControl.PauseSelection.Quit);

        resumeLabel.color = selection == jUIControl.PauseSelection.Resume ? selectedColorResume : Color.white;
        optionsLabel.color = selection == jUIControl.PauseSelection.Options ? selectedColorControls : Color.white;
        quitLabel.color = selection == jUIControl.PauseSelection.Quit ? selectedColorQuit : Color.white;
    }

    /// <summary>
    /// Plays the confirm sound on every call, including when the panel first opens.
    /// </summary>
    void ConfirmSelection(bool quitSelected) {
        mainMenu.PlayPauseMenuConfirmSFX();

        nevermindSprite.SetActive(!quitSelected);
        confirmQuitSprite.SetActive(quitSelected);

        nevermindLabel.color = quitSelected ? Color.white : selectedColorResume;
        confirmQuitLabel.color = quitSelected ? selectedColorQuit : Color.white;

        this.quitSelected = quitSelected;
    }

    /// <summary>
    /// Stores which options entry to return to if the player declines.
    /// </summary>
    public void OpenToConfirmQuit(int returnToOptionsSel) {
        this.returnToOptionsSel = returnToOptionsSel;
        StartCoroutine(OpenToConfirmQuitCo());
    }

    IEnumerator OpenToConfirmQuitCo() {
        openedStraightToQuit = true;
        // Waits for PauseCo to finish, so that its clearing of confirmingResetData and setting of
        // pauseScreenOpen happen before the confirm state is set here.
        yield return StartCoroutine(PauseCo(true, true));
        confirmPanelOn = true;
        NGUITools.SetActive(confirmPanel, true);
        confirmQuitLabel.text = "QUIT";
        confirmingResetData = false;
        ConfirmSelection(false);
        pauseBG.depth = 5;
    }

    public void ConfirmResetData(int returnToOptionsSel) {
        this.returnToOptionsSel = returnToOptionsSel;
        StartCoroutine(ConfirmResetCo());
    }

    IEnumerator ConfirmResetCo() {
        openedStraightToQuit = true;
        yield return StartCoroutine(PauseCo(true, true));
        confirmPanelOn = true;
        NGUITools.SetActive(confirmPanel, true);
        // Uses the same panel as quitting, relabelled. With confirmingResetData set, confirming
        // calls ResetData instead of Application.Quit.
        confirmQuitLabel.text = "RESET";
        confirmingResetData = true;
        ConfirmSelection(false);
        pauseBG.depth = 5;
    }

    /// <summary>
    /// Restores default options, deletes save data, sets the static doingDataReset flag and forces
    /// the main menu back through the lobby state. ConfirmPanelInputUpdate closes the pause menu
    /// right after this returns.
    /// </summary>
    void ResetData() {
        OptionsSettings.SetDefaults();
        Singleton<SavedGameManager>.instance.DeleteSaveData();
        MainMenu.doingDataReset = true;
        mainMenu.SetState(MainMenu.MainMenuState.Lobby);
        mainMenu.ForceExitLobby();
    }
}
