/*
 * Runs the appraiser room: each frame it reads Rewired input to move a selection among the water
 * tank, dave and the cabinets, and it drives dave's dialog by jumping a shared Ink story to
 * "knot.stitch" paths and feeding the lines to a speech bubble. DetermineNewContent scans the
 * saved game for newly earned teeth and powerups, pushes counts into Ink variables and sets
 * hasNewContent and forceIn. EnterAppraiserRoom then uses those flags to either play the unlock
 * sequences or list what the player can afford. The dialog coroutines set the shared speaking and
 * disableInput flags, and Update checks them before acting, so room input waits while dave talks.
 * Tank upgrades go through a hold-to-confirm prompt handled in LateUpdate, and purchases and
 * upgrades write new powerup tiers back to the saved game before re-running DetermineNewContent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using DG.Tweening;
using System;
using LanteRia;
using UnityEngine.UI;
using Ink.Runtime;

/// <summary>
/// Expects an AudioSource and a SortingGroup on the same GameObject and an AppraiserShelves among
/// its children, all fetched in Awake.
/// </summary>
public class AppraiserRoom : MonoBehaviour
{
    /// <summary>
    /// Rewired action names passed to the player's button and axis queries; they have to match the
    /// action names set up in Rewired.
    /// </summary>
    const string CONFIRM = "Confirm";
    const string CANCEL = "Cancel";
    const string MOVE_HORIZONTAL = "Move Horizontal";
    const string MOVE_VERTICAL = "Move Vertical";
    const string PAUSE = "Pause";

    /// <summary>
    /// Second axis, read only when Move Horizontal is exactly zero, so either axis can step the
    /// selection.
    /// </summary>
    const string MOVE_CABS = "Move Cabinets";

	// Stats

	const string INK_NUM_UNLOCKED_POWERUPS = "NUM_UNLOCKED_POWERUPS";
	/// <summary>
	/// Names of global variables in the Ink story, written through story.variablesState; they have
	/// to match variables declared in the Ink script.
	/// </summary>
	const string INK_NUM_UNIQUE_EGGS = "NUM_UNIQUE_EGGS";
	const string INK_NOT_ALLOWED_IN = "NOT_ALLOWED_IN";
	const string INK_STORE_VISITS = "STORE_VISITS";
	const string INK_NUM_NEW_TEETH = "NUM_NEW_TEETH";
	const string INK_NUM_NEW_DEFAULTS = "NUM_NEW_DEFAULTS";
	const string INK_NUM_NEW_COMBOS = "NUM_NEW_COMBOS";
	const string INK_TANK_LEVEL = "TANK_LEVEL";
	const string INK_TANK_CAPACITY = "TANK_CAPACITY";
	const string INK_CAN_UPGRADE_TANK = "CAN_UPGRADE_TANK";
    const string INK_CAN_UPGRADE_POWERUP = "CAN_UPGRADE_POWERUP";
    /// <summary>
    /// Openers for the generated sentences in SayAvailableUpgrades; item names are appended right
    /// after the trailing space.
    /// </summary>
    const string PURCHASE_STARTER = "Looks like you can purchase the ";
    const string UPGRADE_STARTER = "Looks like you can afford to upgrade your ";
    /// <summary>
    /// Used in place of UPGRADE_STARTER when a purchase sentence was already spoken in the same
    /// call.
    /// </summary>
    const string UPGRADE_STARTER_SECOND = "Also looks like you can afford to upgrade your ";

    // Dialog knots
    public string knot_main = "MAIN";
    /// <summary>
    /// Top-level Ink knots. Every dialog path is built as knot + "." + stitch, and knot_powerups
    /// and knot_scraps take stitch names derived at runtime from enum names or scrap strings.
    /// </summary>
    public string knot_powerups = "POWERUPS";
    public string knot_scraps = "SCRAPS";
    public string knot_teeth = "TEETH";
    public string knot_eggs = "EGGS";
    public string knot_waterTank = "WATER_TANK";

    [Header("Dialog Knots")]
    [SerializeField]
    TextAsset inkJSON;
    /// <summary>
    /// Stitch in the water tank knot, played after a forced tank upgrade when the next level is no
    /// longer forced.
    /// </summary>
    const string stitch_noMoreAutoUpgrades = "NO_MORE_AUTO_UPGRADES";

    [Header("Dialog Main Stitches")]
    [SerializeField]
    string stitch_kicksYouOut = "KICKS_YOU_OUT";
    [SerializeField]
    string stitch_daveIntro = "DAVE_INTRO";
    [SerializeField]
    string stitch_enter = "ENTER";
    [SerializeField]
    string stitch_exit = "EXIT";
    [SerializeField]
    string stitch_selectDave = "SELECT_DAVE";
    [SerializeField]
    string stitch_clickDave = "CLICK_DAVE";

    [SerializeField]
    string stitch_newTeethIntro = "NEW_TEETH_INTRO";
    [SerializeField]
    string stitch_newTeethReveal = "NEW_TEETH_REVEAL";
    [SerializeField]
    string stitch_newDefaultUnlock = "NEW_DEFAULT_UNLOCK";
    [SerializeField]
    string stitch_newComboUnlock = "NEW_COMBO_UNLOCK";

    /// <summary>
    /// Stitches played under knot_waterTank.
    /// </summary>
    [SerializeField]
    string stitch_confirmTankUpgrade = "CONFIRM_TANK_UPGRADE";
    [SerializeField]
    string stitch_clickTank = "CLICK_TANK";
    [SerializeField]
    string stitch_upgradeTankPre = "UPGRADE_TANK_PRE";
    [SerializeField]
    string stitch_upgradeTankPost = "UPGRADE_TANK_POST";

    /// <summary>
    /// Both under knot_main; the SHELF_DUDE line goes to shelfDudeBubble rather than the main
    /// bubble.
    /// </summary>
    [SerializeField]
    string stitch_shelfDude = "SHELF_DUDE";
    [SerializeField]
    string stitch_purchaseTutorial = "PURCHASE_TUTORIAL";

    // Sound

    [Header("Sound")]
    [SerializeField]
    SoundSettings sound;

    // Assign refs

    [Header("Assign Refs")]
    [SerializeField]
    SpeechBubble speechBubble;
    /// <summary>
    /// Plays the unlock and upgrade sounds; DoRevealTeeth waits on its isPlaying, so any sound on
    /// it lengthens that wait.
    /// </summary>
    [SerializeField]
    AudioSource upgradeAudioSource;
    [SerializeField]
    SpeechBubble shelfDudeBubble;
    [SerializeField]
    AppraiserDave dave;
    [SerializeField]
    AppraiserMarketGraph marketGraph;
    [SerializeField]
    AppraiserWaterTank waterTank;
    [SerializeField]
    AppraiserScreen screen;

    /// <summary>
    /// Indicator sprite; LightOn, LightOff and DelayTurnOffLight tween only its alpha.
    /// </summary>
    [SerializeField]
    tk2dSprite light;

	/// <summary>
	/// Plays dave's singing and the light-off sound, separate from upgradeAudioSource.
	/// </summary>
	[SerializeField]
	AudioSource sfxAudioSource;

	// Appraiser Room settings

	[Header("Appraiser Room Settings")]
    [SerializeField]
    float timeBeforeTalk = 0.33f;
    [SerializeField]
    float timeBeforeExit = 0.33f;
    [SerializeField]
    float unlockTime = 1f;

    [SerializeField]
    string sortingLayerHidden = "Skybox";
    [SerializeField]
    string sortingLayerVisible = "Background Objects";

    [SerializeField]
    float repeatInputTime = 1f;
    [SerializeField]
    float unlockSequenceScrollTime = 0.5f;

    [SerializeField]
    float lightOffDelay = 1f;

    /// <summary>
    /// Optional; when it is assigned and its pause screen is open, Update ignores room input.
    /// </summary>
    public MainMenuPause mainMenuPause;

    [HideInInspector]
    public Story story;

    [HideInInspector]
    public bool hasNewContent;
    [HideInInspector]
    public bool forceIn;

    [HideInInspector]
    public bool speaking;

    /// <summary>
    /// currentSelection is the highlighted target; lastSelection lets Update deselect the old
    /// target and skip re-selecting when clamping left the index unchanged.
    /// </summary>
    AppraiserSelection currentSelection = AppraiserSelection.Dave;
    AppraiserSelection lastSelection = AppraiserSelection.Dave;

    public enum AppraiserSelection
    {
        WaterTank,
        Dave,
        Cabinets
    }
    
    /// <summary>
    /// Filled by DetermineNewContent, consumed and then cleared by DoNewUnlockSequences.
    /// </summary>
    List<jPowerUpManager.DragonToothType> newTeethUnlocks;
    List<PowerUpType> newDefaultUnlocks;
    List<PowerUpType> newComboUnlocks;

    Rewired.Player rewiredPlayer;
    MainMenu mainMenu;
    AppraiserShelves shelves;
    AudioSource bgmAudioSource;
    UnityEngine.Rendering.SortingGroup sortingGroup;

    /// <summary>
    /// disableInput is set by the dialog coroutines; appraiserRoomActive turns on only once the
    /// entry sequence finishes and off when exiting; inShelves hands navigation to
    /// AppraiserShelves; canSelect allows one step per axis push.
    /// </summary>
    bool disableInput;
    bool appraiserRoomActive;
    bool inShelves;
    bool canSelect;

    /// <summary>
    /// Input snapshots taken at the top of each Update; the cancel reads are masked while the
    /// shelves show a purchase or upgrade confirmation, so Update's exit handling doesn't fire
    /// during them.
    /// </summary>
    bool confirmPressed;
    bool cancelPressed;
    float repeatInputTimer;

    bool cancelPressedDown;
    /// <summary>
    /// Static flag, set in EnterAppraiserRoom and cleared at the end of DoExitAppraiserRoom,
    /// readable without an instance.
    /// </summary>
    public static bool inAppraiserRoom = false;
    [HideInInspector]
    public bool daveWantsNothingToDoWithYou;
    /// <summary>
    /// DoTalkInk checks it between lines; CancelTalk sets it to stop a multi-line stitch after the
    /// current line.
    /// </summary>
    bool cancelTalk;
    /// <summary>
    /// confirmingTankUpgrade means the hold-to-confirm prompt is up, so LateUpdate runs it and
    /// Update ignores input; upgradingTank means the upgrade animation is running after a completed
    /// hold.
    /// </summary>
    bool confirmingTankUpgrade;
    float cancelHoldTime;
    float confirmHoldTime;
    /// <summary>
    /// Latched when a hold fires and cleared when the button is released, so a button still held
    /// down can't trigger a second time.
    /// </summary>
    bool cancelHoldComplete;
    bool confirmHoldComplete;
    /// <summary>
    /// Seconds cancel must be held during the unlock sequence to skip it.
    /// </summary>
    const float HOLD_TIME_SKIP = 2f;
    const float HOLD_TIME_EXIT = 1f;
    bool upgradingTank;

    /// <summary>
    /// Set when the tank prompt opens; LateUpdate ignores confirm until the button has been
    /// released once, so the press that opened the prompt doesn't start the hold.
    /// </summary>
    bool confirmResetGate;

    /// <summary>
    /// Coroutine started by TalkInk, kept so the next TalkInk can stop it.
    /// </summary>
    Coroutine speechRoutine;

    const int MAX_UPGRADES_TO_LIST = 7;

    Tween selectWaterTankPunchRotTween;
    Tween selectWaterTankScaleTween;

    #region Misc
    private void Awake()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);

        mainMenu = FindObjectOfType<MainMenu>();
        shelves = GetComponentInChildren<AppraiserShelves>();
        bgmAudioSource = GetComponent<AudioSource>();

        // Parses the compiled Ink JSON once; the same Story keeps its variable state across visits
        // for this component's lifetime.
        story = new Story(inkJSON.text);

        sortingGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
        // Has to come after the FindObjectOfType lookup because LightOff calls
        // mainMenu.TurnOffLight; instant hides the indicator without the delayed fade.
        LightOff(true);

        // Resting height read before any press animation, so EndHoldConfirm can always return the
        // button to it; the button groups then start invisible.
        confirmDefaultY = confirmButton.GetComponent<RectTransform>().anchoredPosition.y;
        confirmButtonTimer.fillAmount = 0;
        confirmButtonTimer.gameObject.SetActive(false);
        confirmButtonGroup.alpha = 0;
        cancelButtonGroup.alpha = 0;
    }
    #endregion
    #region Update
    /// <summary>
    /// Each frame: snapshot input, run the hold-to-skip during unlock sequences, then, if the room
    /// is idle, handle exit, horizontal selection and confirm in that order.
    /// </summary>
    void Update()
    {
        confirmPressed = rewiredPlayer.GetButtonDown(CONFIRM);
        cancelPressed = rewiredPlayer.GetButton(CANCEL) && !shelves.confirmingUpgrade && !shelves.confirmingPurchase;
        cancelPressedDown = rewiredPlayer.GetButtonDown(CANCEL) && !shelves.confirmingUpgrade && !shelves.confirmingPurchase;

		// Releasing the button ends the latch so the next press can start a fresh hold.
		if (cancelHoldComplete && rewiredPlayer.GetButtonUp(CANCEL))
		{
			cancelHoldComplete = false;
		}

		if (confirmHoldComplete && rewiredPlayer.GetButtonUp(CONFIRM))
		{
			confirmHoldComplete = false;
		}

        // Runs before the idle check below, because during the sequence appraiserRoomActive is
        // false and speaking is often true, which would return early.
        if (doingUnlockSequence)
        {
            if (cancelPressed && !cancelHoldComplete)
            {
                // The first frame of the hold shows the loading manager's radial; later frames
                // only update its fill.
                if (cancelHoldTime == 0) { LanteRia.Singleton<LoadingManager>.instance.StartHoldCancel(); }

                cancelHoldTime += Time.deltaTime;
                // Progress is held time over the threshold; 0.5 s held of 2 s gives 0.5 for the
                // fill.
                float normalized = cancelHoldTime / (doingUnlockSequence ? HOLD_TIME_SKIP : HOLD_TIME_EXIT);
                LanteRia.Singleton<LoadingManager>.instance.UpdateHoldCancel(normalized);
            }
            else if (cancelHoldTime > 0)
            {
                // Letting go early resets the progress and hides the radial.
                LanteRia.Singleton<LoadingManager>.instance.EndHoldCancel();
                cancelHoldTime = 0;
            }
            
            // After 2 s the skip fires only when nothing is speaking or the bubble has finished
            // typing and is waiting, so a line is never cut mid-typing.
            if (cancelHoldTime >= HOLD_TIME_SKIP)
            {
                if (!speaking || (speaking && speechBubble.typingDoneAndWaiting))
                {
                    SkipUnlockSequence();
					// Latch so the still-held cancel doesn't also reach the exit handling once
					// input is back.
					cancelHoldComplete = true;
				}
            }
        }

        // Any modal state blocks everything below: room inactive, dialog lock, shelf or tank
        // confirmation, pause screen, or dave speaking.
        if (!appraiserRoomActive || disableInput || shelves.confirmingUpgrade || shelves.confirmingPurchase || confirmingTankUpgrade || (mainMenuPause != null && mainMenuPause.pauseScreenOpen) || speaking)
        {
            return;
        }

        // Runs before the inShelves return, so a cancel press exits the room from the shelves as
        // well.
        if(cancelPressedDown)
        {
            // The goodbye line starts without waiting; ExitAppraiserRoom's coroutine turns
            // appraiserRoomActive off in the same frame.
            TalkInk(knot_main, stitch_exit);
            ExitAppraiserRoom();
			cancelHoldComplete = true; // so you don't immediately exit the air screen
		}

        if (inShelves)
        {
            return;
        }

        // Raw axis: any non-zero deflection counts as one step, and its sign gives the direction.
        float axis = rewiredPlayer.GetAxisRaw(MOVE_HORIZONTAL);

        if(axis == 0)
        {
            axis = rewiredPlayer.GetAxisRaw(MOVE_CABS);
        }

        if (canSelect && axis != 0f)
        {
            // Steps one slot in the axis direction and clamps to the enum range. From Dave (1)
            // with axis -0.4 the index is 0, WaterTank; from WaterTank with a negative axis it
            // stays 0 and nothing changes.
            int selectionIndex = (int)currentSelection + (int)Mathf.Sign(axis);
            selectionIndex = Mathf.Clamp(selectionIndex, 0, Enum.GetNames(typeof(AppraiserSelection)).Length - 1);
            currentSelection = (AppraiserSelection)selectionIndex;

            // Only an actual change re-selects; pushing into an edge leaves currentSelection equal
            // to lastSelection.
            if(currentSelection != lastSelection)
            {
                switch(currentSelection)
                {
                    case AppraiserSelection.WaterTank:
                        CancelTalk();
                        SelectWaterTank();
                        break;
                    case AppraiserSelection.Dave:
                        dave.SelectDave();
                        TalkInk(knot_main, stitch_selectDave);
                        screen.DisplayDaveScreen();
                        break;
                    case AppraiserSelection.Cabinets:
                        CancelTalk();
                        // Hands navigation to AppraiserShelves; Update returns early until
                        // ShelvesExit clears inShelves.
                        inShelves = true;
                        shelves.EnterShelves();
                        break;
                }

                // lastSelection is never Cabinets here, because the shelves keep Update returning
                // early until ShelvesExit resets both selections to Dave.
                if(lastSelection == AppraiserSelection.WaterTank)
                {
                    waterTank.DeselectTank();
                }
                else if(lastSelection == AppraiserSelection.Dave)
                {
                    dave.DeselectDave();
                }
            }

            lastSelection = currentSelection;
        }

        // The axis returning to zero re-arms selection at once; a held axis re-arms only after
        // repeatInputTime.
        canSelect = axis == 0f;
        if (canSelect)
        {
            repeatInputTimer = 0f;
        }
        else
        {
            repeatInputTimer += Time.deltaTime;
            if (repeatInputTimer >= repeatInputTime)
            {
                canSelect = true;
                repeatInputTimer = 0;
            }
        }

        if (confirmPressed)
        {
            switch (currentSelection)
            {
                case AppraiserSelection.WaterTank:
                    ClickWaterTank();
					confirmPressed = false; // consume
					break;
                case AppraiserSelection.Dave:
                    if(!speaking)
                    {
                        // If anything is affordable dave lists it; otherwise he plays the click
                        // line with allowRoomMovement set, which leaves disableInput false while
                        // he speaks.
                        if(LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupPurchase || LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade || LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupUpgrade)
                        {
                            StartCoroutine(SayAvailableUpgrades());
                        }
                        else
                        {
                            StartCoroutine(DoTalkInk(knot_main, stitch_clickDave, false, false, true));
                        }
                    }
                    break;
                case AppraiserSelection.Cabinets:
                    break;
            }
        }
    }

	private float confirmTimer = 0;
	/// <summary>
	/// Seconds confirm must be held on the tank prompt to start the upgrade.
	/// </summary>
	public const float HOLD_TIME_CONFIRM = 1f;

	/// <summary>
	/// Handles only the tank confirmation prompt; running in LateUpdate means cancelPressedDown has
	/// already been refreshed by Update this frame.
	/// </summary>
	void LateUpdate()
    {
        if (!confirmingTankUpgrade)
        {
            return;
        }

        // The prompt stays inert while confirm is still down from the press that opened it.
        if (confirmResetGate)
        {
            if (!rewiredPlayer.GetButton(CONFIRM))
            {
                confirmResetGate = false;
            }
            else
            {
                return;
            }
        }

        bool confirming = rewiredPlayer.GetButton(CONFIRM);
        // While the upgrade animation runs, the prompt ignores all input.
        if (!upgradingTank)
        {
            if (confirming && !confirmHoldComplete)
            {
                // The first held frame presses the on-screen button down and shows the radial.
                if (confirmHoldTime == 0) { StartHoldConfirm(); }

                confirmHoldTime += Time.deltaTime;
                // 0.25 s held of 1 s fills the radial to 0.25.
                float normalized = confirmHoldTime / HOLD_TIME_CONFIRM;
                UpdateHoldConfirm(normalized);
                
            }
            else if(confirmHoldTime > 0)
            {
                EndHoldConfirm();
                confirmHoldTime = 0;
            }

            if(confirmHoldTime >= HOLD_TIME_CONFIRM)
            {
                // A full hold starts the upgrade with OnTankUpgradeComplete as its callback; the
                // capacity is written to Ink again when that callback runs.
                StartCoroutine(waterTank.Upgrade(OnTankUpgradeComplete));
                story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;
                CancelTalk();
                upgradingTank = true;
				// Latched until confirm is released so the same hold can't fire again.
				confirmHoldComplete = true;
				EndHoldConfirm();
				FadeConfirmCanvas(false);
			}
            else if (cancelPressedDown)
            {
                // Cancel animates the on-screen cancel button, closes the prompt and brings back
                // the loading manager's cancel button that ClickWaterTank hid.
                StartCoroutine(PressButton(cancelButton, true));
                confirmingTankUpgrade = false;
                CancelTalk();
                EndHoldConfirm();
				FadeConfirmCanvas(false);
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f); // restore
			}
        }
    }

    /// <summary>
    /// Callback from waterTank.Upgrade: clears both tank flags so Update and any waiting tutorial
    /// loop resume, syncs the Ink tank variables, plays the post-upgrade line and recomputes
    /// affordability.
    /// </summary>
    void OnTankUpgradeComplete()
    {
        confirmingTankUpgrade = false;
        upgradingTank = false;
        story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;
        story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;
        StartCoroutine(DoTalkInk(knot_waterTank, stitch_upgradeTankPost));
        DetermineNewContent();

        LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f); // restore
    }
    #endregion
    #region Start Appraiser Intro
    /// <summary>
    /// Rebuilds the unlock lists and all flags from the saved game; the lists are recreated on
    /// every call, so repeated calls never duplicate entries.
    /// </summary>
    public void DetermineNewContent()
    {
        hasNewContent = false;
        forceIn = false;

        // Starts true and is cleared below by owning any tooth or any scraps.
        daveWantsNothingToDoWithYou = true;
        newTeethUnlocks = new List<jPowerUpManager.DragonToothType>();
        newDefaultUnlocks = new List<PowerUpType>();
        newComboUnlocks = new List<PowerUpType>();

        int unlockedPowerups = 0;

        // For each owned tooth, WORLD_6_1 is new until the sweater is stored as on the shelf.
        // Other teeth mapped to a powerup are new while that powerup is at level 0 and active
        // otherwise. Teeth missing from toothToPowerupDict are skipped.
        foreach (var i in LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth().Keys)
        {
            daveWantsNothingToDoWithYou = false;
            story.variablesState[INK_NOT_ALLOWED_IN] = false;
			if(i == jPowerUpManager.DragonToothType.WORLD_6_1)
			{
				if(!LanteRia.Singleton<SavedGameManager>.instance.GetYagaSweaterOnShelf())
				{
					hasNewContent = true;
					newTeethUnlocks.Add(i);
				}
			}
			else
				if (LanteRia.Singleton<SavedGameManager>.instance.toothToPowerupDict.ContainsKey(i))
			{
				if (LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[LanteRia.Singleton<SavedGameManager>.instance.toothToPowerupDict[i]].ItemLevel == 0)
				{   // New tooth!
					hasNewContent = true;
					newTeethUnlocks.Add(i);
				}
				else
				{   // Active tooth!
					unlockedPowerups++;
				}
			}
        }

        // Counts only active teeth; DoNewUnlockSequences adds one per tooth as it reveals them.
        story.variablesState[INK_NUM_UNLOCKED_POWERUPS] = unlockedPowerups;

        // Default and combo powerups at BASE tier that aren't yet in the in-game unlocks list
        // count as new; DoNewUnlockSequences later adds them to that list so they aren't shown
        // twice.
        foreach (var i in LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps().Keys)
        {
            if (LanteRia.Singleton<SavedGameManager>.instance.defaultPUs.Contains(i) || LanteRia.Singleton<SavedGameManager>.instance.comboPUs.Contains(i))
            {
				if (LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[i].ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.BASE
					&& !LanteRia.Singleton<SavedGameManager>.instance.GetInGameUnlocks().Contains(i))
                {
                    if (LanteRia.Singleton<SavedGameManager>.instance.defaultPUs.Contains(i)) { newDefaultUnlocks.Add(i); }
                    else if (LanteRia.Singleton<SavedGameManager>.instance.comboPUs.Contains(i)) { newComboUnlocks.Add(i); }
                    hasNewContent = true;
                }
            }
        }

        // forceIn starts from the unlock result; the tank and purchase checks below can only raise
        // it.
        forceIn = hasNewContent;
        story.variablesState[INK_NUM_NEW_TEETH] = newTeethUnlocks.Count;
        story.variablesState[INK_NUM_NEW_DEFAULTS] = newDefaultUnlocks.Count;
        story.variablesState[INK_NUM_NEW_COMBOS] = newComboUnlocks.Count;

        if (daveWantsNothingToDoWithYou)
        {
            // Scraps alone are also enough to let the player in.
            if (unlockedPowerups > 0 || LanteRia.Singleton<SavedGameManager>.instance.GetScraps().Count > 0)
            {
                daveWantsNothingToDoWithYou = false;
                story.variablesState[INK_NOT_ALLOWED_IN] = false;
            }
        }

        waterTank.Init();

        LanteRia.Singleton<SavedGameManager>.instance.CheckCanAffordTankUpgrade();
        LanteRia.Singleton<SavedGameManager>.instance.CheckCanAffordPowerupUpgrade();
        LanteRia.Singleton<SavedGameManager>.instance.CheckCanAffordPowerupPurchase();

        // Anything affordable lights the indicator, but only forces the intro when the tank
        // upgrade is forced or a tutorial hasn't been seen.
        if (LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupPurchase || LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade || LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupUpgrade)
        {
            hasNewContent = true;
        }


        if (LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade)
        {
            if (LanteRia.Singleton<SavedGameManager>.instance.forceTankUpgrade || !LanteRia.Singleton<SavedGameManager>.instance.GetTankTutorialSeen())
            {
                forceIn = true;
            }
        }

        if(LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupPurchase)
        {
            if(!LanteRia.Singleton<SavedGameManager>.instance.GetPurchaseTutorialSeen())
            {
                forceIn = true;
            }
        }
        

        story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;

        // Refreshes the screen after the tiers and affordability above are up to date.
        screen.CalculateTopItems();

        if (hasNewContent)
        {
            LightOn();
        }
        else
        {
            LightOff();
        }

    }

	/// <summary>
	/// Plays just the first line of a stitch without waiting. Any TalkInk line still typing is
	/// stopped first. It doesn't set speaking, so room input stays live while the line types.
	/// </summary>
	public void TalkInk(string knot, string stitch)
	{
		if (speechBubble.speaking && speechRoutine != null)
		{
			speechBubble.ClearBalloon(true);
			StopCoroutine(speechRoutine);
		}

		story.ChoosePathString(knot + "." + stitch);
		if (story.canContinue)
		{
			dave.Talk(1);
			speechRoutine = StartCoroutine(speechBubble.Speak(story.Continue().Trim()));
		}
	}

	public IEnumerator DoTalkInkScraps(string scrap, bool leaveText = false, bool allowShelfMovement = false, bool allowRoomMovement = false)
	{
		string stitch = "SCRAP_EXAMPLE";
		switch (scrap)
        {
            default:
                // Every scrap goes through the default case, which turns hyphens into underscores
                // to form the stitch name; "AB-CD" becomes "AB_CD".
                stitch = scrap.Replace("-", "_"); // no "case" available for help text strintg like "KA-GEL-EH"
                break;
        }

		yield return StartCoroutine(DoTalkInk(knot_scraps, stitch, leaveText, allowShelfMovement, allowRoomMovement));
	}

	/// <summary>
	/// Plays every line of a stitch in turn, waiting for each bubble to finish. The bubble keeps
	/// its text while more lines follow, or always when leaveText is set. speaking is held for the
	/// whole call.
	/// </summary>
	public IEnumerator DoTalkInk(string knot, string stitch, bool leaveText = false, bool allowShelfMovement = false, bool allowRoomMovement = false)
	{
		disableInput = !allowRoomMovement; // "Allow MOVEMENT" actually refers to talking/exit
		shelves.disableInput = !allowShelfMovement;

		cancelTalk = false;
		speaking = true;
		story.ChoosePathString(knot + "." + stitch);

		// cancelTalk is checked only between lines, so CancelTalk ends the stitch after the bubble
		// returns from the current line.
		while (story.canContinue && !cancelTalk)
		{
			string dialog = story.Continue().Trim();
			dave.Talk(1);
			yield return StartCoroutine(speechBubble.Speak(dialog, leaveText ? true : story.canContinue));
			dave.Talk(0);
			// One frame gap before the next line.
			yield return null;
		}

		dave.Gesture(0); // reset gestures now that we're done
		speaking = false;
		cancelTalk = false;
		// Both locks end false rather than being restored to their previous values, so a lock set
		// by a caller is released here too.
		disableInput = false;
		shelves.disableInput = false;
	}


	/// <summary>
	/// Speaks a prebuilt string, such as the generated purchase and upgrade lists, with the same
	/// locks as DoTalkInk but without moving the Ink story.
	/// </summary>
	public IEnumerator DoTalkString(string dialog)
	{
		disableInput = true;
		shelves.disableInput = true;

		cancelTalk = false;
		speaking = true;

		dave.Talk(1);
		yield return StartCoroutine(speechBubble.Speak(dialog, false));
		dave.Talk(0);

		
		disableInput = false;
		shelves.disableInput = false;
		cancelTalk = false;
		speaking = false;
	}

	/// <summary>
	/// Clears the bubble at once and flags DoTalkInk to stop; it doesn't stop speechRoutine itself.
	/// </summary>
	public void CancelTalk()
	{
		cancelTalk = true;
		speechBubble.ClearBalloon(false);
		dave.Talk(0);
		dave.Gesture(0); // reset gestures now that we're done
	}

	/// <summary>
	/// Plays the first line of the SHELF_DUDE stitch on the second bubble without input locks; it
	/// still moves the shared story position.
	/// </summary>
	public void ShelfDudeTalk()
	{
		story.ChoosePathString(knot_main + "." + stitch_shelfDude);
		if (story.canContinue)
		{
			StartCoroutine(shelfDudeBubble.Speak(story.Continue().Trim()));
		}
	}

	public void ShelfDudeCancelTalk()
	{
		if(shelfDudeBubble.speaking)
		{
			shelfDudeBubble.ClearBalloon(false);
		}
	}

	public void InitScreen()
    {
		screen.DisplayDaveScreen();
	}

    /// <summary>
    /// Thin wrappers so outside callers can reach the private tank.
    /// </summary>
    public void ShowAppraiserRoomPorthole()
    {
        waterTank.ShowTank();
    }

    public void HideAppraiserRoomPorthole()
    {
        waterTank.HideTank();
    }

    #endregion
    #region Enter Appraiser Room
    /// <summary>
    /// Entry point; the music and the path taken in DoEnterAppraiserRoom come from the flags
    /// DetermineNewContent last set.
    /// </summary>
    public void EnterAppraiserRoom()
    {
        inAppraiserRoom = true;
        StartCoroutine(DoEnterAppraiserRoom());
    }

    IEnumerator DoEnterAppraiserRoom()
    {
        // Clears a latch left over from the previous visit so a new hold can start.
        cancelHoldComplete = false;

        bgmAudioSource.volume = 1f;
        bgmAudioSource.clip = daveWantsNothingToDoWithYou? sound.bgmAppraiserHum : sound.bgmAppraiser;
        bgmAudioSource.Play();

        // Waits for the shelves to scroll away, then resets navigation to dave.
        yield return StartCoroutine(shelves.ScrollOffscreen(true));
        disableInput = inShelves= false;
        currentSelection = lastSelection = AppraiserSelection.Dave;

        // Read before ExitAppraiserRoom increments it, so the first visit sees 0 here.
        int numVisits = LanteRia.Singleton<SavedGameManager>.instance.GetAppRoomVisits();
        story.variablesState[INK_STORE_VISITS] = numVisits;
        story.variablesState[INK_NUM_UNIQUE_EGGS] = LanteRia.Singleton<SavedGameManager>.instance.GetEggs().Count;

        marketGraph.ResetGraph();

        // Frame-by-frame wait of timeBeforeTalk seconds.
        float t = 0;
        while (t < timeBeforeTalk)
        {
            yield return null;
            t += Time.deltaTime;
        }

        // The first visit plays the intro; a rejected player leaves right after it without also
        // hearing the kick-out line.
        if (numVisits == 0)
        {
            yield return StartCoroutine(DoTalkInk(knot_main, stitch_daveIntro));

            if (daveWantsNothingToDoWithYou)
            {
                ExitAppraiserRoom();
                yield break;
            }
        }

        if (daveWantsNothingToDoWithYou)
        {
            yield return StartCoroutine(DoTalkInk(knot_main, stitch_kicksYouOut));
            ExitAppraiserRoom();
            yield break;
        }


        // Forced visits run the unlock sequences, which end with their own upgrade summary;
        // otherwise dave lists what is affordable and gets selected.
        if (forceIn)
        {
            LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.33f);

            yield return StartCoroutine(DoNewUnlockSequences());
            
            // Room input starts only after the sequence or summary finishes.
            appraiserRoomActive = true;
        }
        else
        {
            yield return StartCoroutine(SayAvailableUpgrades());

            currentSelection = AppraiserSelection.Dave;
            lastSelection = AppraiserSelection.Dave;
            dave.SelectDave();
            TalkInk(knot_main, stitch_selectDave);
            appraiserRoomActive = true;
            LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.33f);
        }       
    }

    /// <summary>
    /// Builds up to two sentences from the saved game's purchaseable and upgradeable name lists.
    /// The last name gets "!", names before the second-to-last get ", ", and the second-to-last
    /// gets " or ". A, B, C gives "A, B or C!", A, B gives "A or B!", and one name gives "A!".
    /// </summary>
    IEnumerator SayAvailableUpgrades(bool justDidTankTut = false)
    {
        bool didPurchases = false;

        if (LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupPurchase)
        {
            didPurchases = true;
            string purchaseLine = PURCHASE_STARTER;

            List<string> list = LanteRia.Singleton<SavedGameManager>.instance.purchaseablePUs;
            // Names after the seventh are dropped, and the seventh then gets the "!".
            int maxList = Mathf.Min(7, list.Count);
            for (int i = 0; i < maxList; i++)
            {
                purchaseLine += list[i];
                if (i == maxList - 1)
                {
                    purchaseLine += "!";
                }
                else if (maxList > 2 && i < maxList - 2)
                {
                    purchaseLine += ", ";
                }
                else
                {
                    purchaseLine += " or ";
                }
            }

            yield return StartCoroutine(DoTalkString(purchaseLine));

            // The purchase tutorial plays once and is then marked seen in the save.
            if(!LanteRia.Singleton<SavedGameManager>.instance.GetPurchaseTutorialSeen())
            {
                yield return StartCoroutine(DoTalkInk(knot_main, stitch_purchaseTutorial));
                LanteRia.Singleton<SavedGameManager>.instance.StorePurchaseTutorialSeen(true);
            }
        }

        if (LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade || LanteRia.Singleton<SavedGameManager>.instance.canAffordPowerupUpgrade)
        {
            List<string> list = new List<string>();
            // Right after the tank tutorial the tank isn't listed again.
            if (LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade && !justDidTankTut)
            {
                list.Add("water tank");
            }
            list.AddRange(LanteRia.Singleton<SavedGameManager>.instance.upgradeablePUs);

            string upgradeLine = didPurchases? UPGRADE_STARTER_SECOND : UPGRADE_STARTER;

            int maxList = Mathf.Min(7, list.Count);
            for (int i = 0; i < maxList; i++)
            {
                upgradeLine += list[i];
                if (i == maxList - 1)
                {
                    upgradeLine += "!";
                }
                else if (maxList > 2 && i < maxList - 2)
                {
                    upgradeLine += ", ";
                }
                else
                {
                    upgradeLine += " or ";
                }
            }
            // When only the tank was affordable and it was left out, the list is empty and nothing
            // is said.
            if(list.Count > 0)
            {
                yield return StartCoroutine(DoTalkString(upgradeLine));
            }
        }
    }

    /// <summary>
    /// Sets the flag DoNewUnlockSequences checks between steps and cuts the current line; a step
    /// that is already running still finishes.
    /// </summary>
    public void SkipUnlockSequence()
    {
        skipUnlockSequence = true;
        CancelTalk();
    }

    bool skipUnlockSequence;
    bool doingUnlockSequence;
	bool comboAchievementDone = false;

	const string YAGA_SWEATER_UNLOCK = "YAGA_SWEATER_UNLOCK";

    /// <summary>
    /// Plays the sweater tooth, new teeth, new default powerups and new combo powerups in that
    /// order. Each step checks skipUnlockSequence, so a skip fast-forwards the rest but still
    /// applies every unlock. It then handles a forced or tutorial tank upgrade, records the unlocks
    /// in the save and clears the lists. Finally it enters the shelves at the last item shown, or
    /// selects the tank.
    /// </summary>
    IEnumerator DoNewUnlockSequences()
    {
        // The cancel button reads SKIP during the sequence; Update's hold-to-skip is active while
        // doingUnlockSequence is set.
        LanteRia.Singleton<LoadingManager>.instance.SetCancelButtonText("SKIP");
        doingUnlockSequence = true;
        skipUnlockSequence = false;

        yield return null;

        bool enterShelvesOnComplete = false;
        // Overwritten by each unlock, so the final shelf entry lands on the last item shown.
        CabinetPoint pointToEnterOnComplete = new CabinetPoint();

		// The sweater tooth is taken out of the list so the tooth loop below, which maps each
		// tooth to a powerup, doesn't handle it; no step here checks skipUnlockSequence.
		if (newTeethUnlocks.Contains(jPowerUpManager.DragonToothType.WORLD_6_1))
		{
			newTeethUnlocks.Remove(jPowerUpManager.DragonToothType.WORLD_6_1);

			yield return StartCoroutine(shelves.ScrollToSlotQuick(jPowerUpManager.DragonToothType.WORLD_6_1, unlockSequenceScrollTime));
			shelves.teethByType[jPowerUpManager.DragonToothType.WORLD_6_1].SelectItem();

			sound.sfxToothUnlock.Play(upgradeAudioSource);
			yield return StartCoroutine(shelves.teethByType[jPowerUpManager.DragonToothType.WORLD_6_1].DoUnlock(unlockTime));

			yield return StartCoroutine(DoTalkInk(knot_teeth, YAGA_SWEATER_UNLOCK));

			shelves.teethByType[jPowerUpManager.DragonToothType.WORLD_6_1].DeselectItem();
			// Once stored, DetermineNewContent stops counting this tooth as new.
			LanteRia.Singleton<SavedGameManager>.instance.StoreYagaSweater(true);
			enterShelvesOnComplete = true;
			pointToEnterOnComplete = shelves.teethByType[jPowerUpManager.DragonToothType.WORLD_6_1].cabinetPoint;
		}

		if (newTeethUnlocks.Count > 0)
        {
            if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_main, stitch_newTeethIntro, true)); } // can interrupt and still see text, and move uninterrupted
            if (!skipUnlockSequence) { yield return StartCoroutine(shelves.ScrollToSlotQuick(newTeethUnlocks[0], unlockSequenceScrollTime)); }
            // A skip reveals all new teeth at once; otherwise the reveal stitch plays, and
            // STMEvent calls RevealTeeth when the text emits a "RevealTeeth" event.
            if (skipUnlockSequence)
            {
                RevealTeeth();
            }
            else
            {
                yield return StartCoroutine(DoTalkInk(knot_main, stitch_newTeethReveal));
            }

            foreach (var toothType in newTeethUnlocks)
            {
                PowerUpType powerupType = LanteRia.Singleton<SavedGameManager>.instance.toothToPowerupDict[toothType];

                if (!skipUnlockSequence) { yield return StartCoroutine(shelves.ScrollToSlotQuick(powerupType, unlockSequenceScrollTime)); }
                if (!skipUnlockSequence) { shelves.powerupsByType[powerupType].SelectItem(); screen.DisplayPowerup(shelves.powerupsByType[powerupType], true); }
                if (!skipUnlockSequence) { sound.sfxUpgrade.Play(upgradeAudioSource); }
                // DoUnlock runs whether or not the sequence is skipped, with the flag passed
                // through, so the item always ends unlocked.
                yield return StartCoroutine(shelves.powerupsByType[powerupType].DoUnlock(unlockTime, skipUnlockSequence));
                // Copies the saved dictionary, sets this powerup to BASE and stores it back;
                // DetermineNewContent reads that tier, so the tooth no longer counts as new.
                var puDict = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>(LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps());
                puDict[powerupType].ItemLevel = jPowerUpManager.PowerUpItem.UpgradeTier.BASE;
                LanteRia.Singleton<SavedGameManager>.instance.StorePowerUps(puDict);
                LanteRia.Singleton<LoadingManager>.instance.QueuePowerupTip(powerupType);
                yield return null;
                if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_powerups, powerupType.ToString())); }
                shelves.powerupsByType[powerupType].DeselectItem();
				// Ink's unlocked count grows with each reveal, so later lines see the new total;
				// variablesState returns an object, hence the cast.
				int newCount = ((int)story.variablesState[INK_NUM_UNLOCKED_POWERUPS]) + 1;
				story.variablesState[INK_NUM_UNLOCKED_POWERUPS] = newCount;
				yield return null;
				enterShelvesOnComplete = true;
				pointToEnterOnComplete = shelves.powerupsByType[powerupType].cabinetPoint;
			}
		}

        yield return null;

		if (newDefaultUnlocks.Count > 0)
        {
            if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_main, stitch_newDefaultUnlock)); }

            foreach (var defaultUnlock in newDefaultUnlocks)
            {
                // Default and combo unlocks scroll with ScrollToSlot rather than the timed quick
                // scroll used for teeth.
                if (!skipUnlockSequence) { yield return StartCoroutine(shelves.ScrollToSlot(defaultUnlock)); }
                if (!skipUnlockSequence)
                {
                    shelves.powerupsByType[defaultUnlock].SelectItem();
                    screen.DisplayPowerup(shelves.powerupsByType[defaultUnlock], true);
                    sound.sfxUpgrade.Play(upgradeAudioSource);
                }
                else
                {
                    shelves.powerupsByType[defaultUnlock].DeselectItem(true);
                }
                yield return StartCoroutine(shelves.powerupsByType[defaultUnlock].DoUnlock(unlockTime, skipUnlockSequence, true));
                if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_powerups, defaultUnlock.ToString())); }
                shelves.powerupsByType[defaultUnlock].DeselectItem(skipUnlockSequence);

				enterShelvesOnComplete = true;
				pointToEnterOnComplete = shelves.powerupsByType[defaultUnlock].cabinetPoint;
            }
            yield return null;
        }

		if (newComboUnlocks.Count > 0)
        {
            if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_main, stitch_newComboUnlock)); }

            foreach (var comboUnlock in newComboUnlocks)
            {
                if (!skipUnlockSequence) { yield return StartCoroutine(shelves.ScrollToSlot(comboUnlock)); }              
                if (!skipUnlockSequence)
                {
                    shelves.powerupsByType[comboUnlock].SelectItem();
                    screen.DisplayPowerup(shelves.powerupsByType[comboUnlock], true);
                    sound.sfxUpgrade.Play(upgradeAudioSource);
                }
                else
                {
                    shelves.powerupsByType[comboUnlock].DeselectItem(true);
                }
                yield return StartCoroutine(shelves.powerupsByType[comboUnlock].DoUnlock(unlockTime, skipUnlockSequence, true));
                if (!skipUnlockSequence) { yield return StartCoroutine(DoTalkInk(knot_powerups, comboUnlock.ToString())); }
                shelves.powerupsByType[comboUnlock].DeselectItem(skipUnlockSequence);

                enterShelvesOnComplete = true;
                pointToEnterOnComplete = shelves.powerupsByType[comboUnlock].cabinetPoint;

                // Achievements are sent only when the services layer exists. COMBO_ONE goes once
                // per component lifetime through comboAchievementDone. COMBO_ALL goes once no
                // combo powerup is at level 0 or DEFAULT_ON.
                if(ServicesInterface.Instance != null)
                {
                    if(!comboAchievementDone)
                    {
                        ServicesInterface.Instance.UnlockAchievement(Achievement.COMBO_ONE);
                        comboAchievementDone = true;
                    }
                    bool foundAll = true;
                    foreach (var i in LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps().Keys)
                    {
                        if (LanteRia.Singleton<SavedGameManager>.instance.comboPUs.Contains(i))
                        { 
                            if (LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[i].ItemLevel == 0 || LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[i].ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.DEFAULT_ON)
                            {
                                foundAll = false;
                                break;
                            }
                        }
                    }
                    if(foundAll)
                    {
                        ServicesInterface.Instance.UnlockAchievement(Achievement.COMBO_ALL);
                    }
                }

            }
            yield return null;
        }


        // Clears any hover left from the sequence.
        foreach (var item in shelves.shelfItemsByPoint.Values)
        {
            if (item.hovering)
            {
                item.DeselectItem();
            }
        }


        // Hold-to-skip stops here, so the tank section below can't be skipped.
        doingUnlockSequence = false;

        List<TankUpgradeCost> tankUpgrades = LanteRia.Singleton<SavedGameManager>.instance.scrapTable.waterTankUpgrades;

        bool didTankTutorial = false;
        bool enterTankOnComplete = false;

        // Forced tank upgrade: runs automatically between the pre and post lines with no
        // confirmation, and leaves the tank selected instead of entering the shelves.
        if (waterTank.canAffordUpgrade && waterTank.forceUpgrade)
        {
			LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, 0.2f);
			story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;
            story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;

            // Returns the shelves to the first position over half a second before turning to the
            // tank.
            yield return StartCoroutine(shelves.ScrollToSlotQuick(0, 0, 0, 0, 0.5f));

            SelectWaterTank();
            yield return StartCoroutine(DoTalkInk(knot_waterTank, stitch_upgradeTankPre));
            yield return StartCoroutine(waterTank.Upgrade());
            story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;
            story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;
            yield return null;
            yield return StartCoroutine(DoTalkInk(knot_waterTank, stitch_upgradeTankPost));

            // Detects the last forced level. At currentLevel 3, with entry 2 forced and entry 3
            // not, the no-more-auto-upgrades line plays. At level 0 there is no previous entry, so
            // forcedPrev is false.
            bool forcedPrev = waterTank.currentLevel > 0 && tankUpgrades[waterTank.currentLevel - 1].forcedUpgrade;
            bool forcedNext = tankUpgrades[waterTank.currentLevel].forcedUpgrade;

            if (forcedPrev && !forcedNext)
            {
                yield return StartCoroutine(DoTalkInk(knot_waterTank, stitch_noMoreAutoUpgrades));
            }

			enterShelvesOnComplete = false;
			enterTankOnComplete = true;
		}
        else if(waterTank.canAffordUpgrade && !LanteRia.Singleton<SavedGameManager>.instance.GetTankTutorialSeen())
        {
			// Tank tutorial: opens the normal hold-to-confirm prompt through ClickWaterTank.
			LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, 0.2f);
			story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;
            story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;

            yield return StartCoroutine(shelves.ScrollToSlotQuick(0, 0, 0, 0, 0.5f));

            SelectWaterTank();
            yield return StartCoroutine(DoTalkInk(knot_waterTank, stitch_upgradeTankPre));
            ClickWaterTank();
            yield return null;
            // Waits until both flags are false, which happens when OnTankUpgradeComplete runs or
            // the player cancels the prompt.
            while (confirmingTankUpgrade || upgradingTank)
            {
                yield return null;
            }

            // Marked seen whether the player upgraded or cancelled.
            LanteRia.Singleton<SavedGameManager>.instance.StoreTankTutorialSeen(true);
            didTankTutorial = true;
		}


        // Adds the shown defaults and combos to the saved in-game unlocks without duplicates;
        // DetermineNewContent checks this list to decide what is new.
        var inGameUnlocksCopy = new List<PowerUpType>(LanteRia.Singleton<SavedGameManager>.instance.GetInGameUnlocks());
        
        foreach(var i in newDefaultUnlocks)
        {
            if (!inGameUnlocksCopy.Contains(i))
            inGameUnlocksCopy.Add(i);
        }
        foreach (var i in newComboUnlocks)
        {
            if (!inGameUnlocksCopy.Contains(i))
            inGameUnlocksCopy.Add(i);
        }

        LanteRia.Singleton<SavedGameManager>.instance.StoreInGameUnlocks(inGameUnlocksCopy);

        yield return null;

        LanteRia.Singleton<SavedGameManager>.instance.SaveGameData();
        
        yield return null;

        // The lists and Ink counters are reset before DetermineNewContent rebuilds them at the
        // end.
        newTeethUnlocks.Clear();
        newDefaultUnlocks.Clear();
        newComboUnlocks.Clear();


        story.variablesState[INK_NUM_NEW_TEETH] = 0;
        story.variablesState[INK_NUM_NEW_DEFAULTS] = 0;
        story.variablesState[INK_NUM_NEW_COMBOS] = 0;

        screen.CalculateTopItems();

        if (skipUnlockSequence)
        {
            pointToEnterOnComplete = new CabinetPoint(0, 0, 0, 0); // always enter on first page if you skipped
        }

        if (enterShelvesOnComplete)
        {
			// If the tutorial left the tank selected, it is deselected before entering the
			// shelves.
			if(didTankTutorial)
			{
				waterTank.DeselectTank();
			}
            inShelves = true;
            yield return StartCoroutine(shelves.DoEnterShelves(pointToEnterOnComplete.cabinet, pointToEnterOnComplete.page, pointToEnterOnComplete.x, pointToEnterOnComplete.y));
        }
		else if(enterTankOnComplete)
		{
			currentSelection = lastSelection = AppraiserSelection.WaterTank;
			SelectWaterTank();
			yield return null;
		}

		// Recomputes the flags now that tiers and unlocks are stored, then lists what is still
		// affordable, leaving the tank out after its tutorial.
		DetermineNewContent();
        yield return StartCoroutine(SayAvailableUpgrades(didTankTutorial));

		LanteRia.Singleton<LoadingManager>.instance.SetCancelButtonText("EXIT");
		LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f); // clear up confusion on tank upgrade, else there's no cancel button during normal Appraiser sesh
	}
	#endregion
	#region Exit Appraiser Room

	/// <summary>
	/// Counts the visit, saves, deselects whatever is highlighted and starts the exit animation.
	/// </summary>
	void ExitAppraiserRoom()
    {
        int numVisits = LanteRia.Singleton<SavedGameManager>.instance.GetAppRoomVisits();
        // The pre-increment stores the new total, so 0 visits becomes 1 and the next entry skips
        // the intro.
        LanteRia.Singleton<SavedGameManager>.instance.StoreAppRoomVisits(++numVisits);

        LanteRia.Singleton<SavedGameManager>.instance.SaveGameData(); // just in case, once per visit is NBD


        if (currentSelection == AppraiserSelection.WaterTank)
        {
            waterTank.DeselectTank();
        }
        else if(currentSelection == AppraiserSelection.Dave)
        {
            dave.DeselectDave();
        }

        StartCoroutine(DoExitAppraiserRoom());
    }

    IEnumerator DoExitAppraiserRoom()
    {
        // Set before the first yield, so Update stops handling input in the same frame.
        appraiserRoomActive = false;
        
        yield return StartCoroutine(LanteRia.Singleton<LoadingManager>.instance.PressButton(false));
        LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, timeBeforeExit);


        dave.WaveGoodbye();

        yield return StartCoroutine(shelves.ExitAppraiserRoom());

        // The music fade runs on its own; control returns to the main menu after timeBeforeExit
        // regardless.
        bgmAudioSource.DOFade(0, 2f);

        float t = 0;
        while (t < timeBeforeExit)
        {
            yield return null;
            t += Time.deltaTime;
        }
        speechBubble.ClearBalloon(false);
        mainMenu.ExitAppraiserRoom();
        inAppraiserRoom = false;
    }

    /// <summary>
    /// Returns from the shelves to dave: resets both selections, cuts any line, and clears
    /// inShelves last so Update resumes navigation.
    /// </summary>
    public void ShelvesExit()
    {
        currentSelection = lastSelection = AppraiserSelection.Dave;
        CancelTalk();
        dave.SelectDave();
        TalkInk(knot_main, stitch_selectDave);
        screen.DisplayDaveScreen();

        inShelves = false;
    }

    #endregion
    #region Major Actions
    /// <summary>
    /// Starts the water and teeth/egg countdowns without waiting. UPGRADED is written to the saved
    /// powerups before the upgrade animation plays, then the game is saved and achievements are
    /// checked. Last, it refreshes the screen, runs onComplete and recomputes content.
    /// </summary>
    public IEnumerator UpgradePowerup(AppraiserPowerup appraiserPowerup, Action onComplete)
    {
        // The countdown takes 1000 times the liter cost; 2 liters passes 2000.
        StartCoroutine(waterTank.SpendWaterAndCountDown(appraiserPowerup.powerupData.waterUpgradeCostLiters * 1000, AppraiserScreen.WaterTextMesh.Upgrade));

        foreach (var scrapCost in appraiserPowerup.powerupData.teethUpgradeCosts)
        {
            StartCoroutine(screen.SpendTeethAndCountDown(appraiserPowerup.powerupData.teethUpgradeCosts, false));
        }

        foreach (var scrapCosts in appraiserPowerup.powerupData.eggUpgradeCosts)
        {
            StartCoroutine(screen.SpendEggsAndCountDown(appraiserPowerup.powerupData.eggUpgradeCosts, false));
        }

        var puDict = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>(LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps());
        puDict[appraiserPowerup.powerupType].ItemLevel = jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED;
        LanteRia.Singleton<SavedGameManager>.instance.StorePowerUps(puDict);

        sound.sfxUpgrade.Play(upgradeAudioSource);
        yield return StartCoroutine(appraiserPowerup.Upgrade(3f));
        yield return null;

        LanteRia.Singleton<SavedGameManager>.instance.SaveGameData();

        yield return null;

		// UPGRADE_1 is sent on every upgrade; UPGRADE_5 is sent once five UPGRADED powerups have
		// been counted, and the loop stops there.
		if(ServicesInterface.Instance != null)
		{
			ServicesInterface.Instance.UnlockAchievement(Achievement.UPGRADE_1);
			int up = 0;
			foreach(var i in puDict.Values)
			{
				if (i.ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED)
				{
					up++;
				}
				if(up >= 5)
				{
					ServicesInterface.Instance.UnlockAchievement(Achievement.UPGRADE_5);
					break;
				}
			}
		}

        screen.DisplayPowerup(appraiserPowerup, false);

		if (onComplete != null)
        {
            onComplete();
        }

        DetermineNewContent();
    }

    /// <summary>
    /// Purchase path: waits for the water countdown before the unlock animation, then stores BASE
    /// tier, queues a tip, plays the powerup's line and raises Ink's unlocked count.
    /// </summary>
    public IEnumerator UnlockPowerup(AppraiserPowerup appraiserPowerup, Action onComplete)
    {
        PowerUpType powerupType = appraiserPowerup.powerupType;

        yield return StartCoroutine(waterTank.SpendWaterAndCountDown(appraiserPowerup.powerupData.purchaseLiters * 1000, AppraiserScreen.WaterTextMesh.Purchase));

        sound.sfxUpgrade.Play(upgradeAudioSource);
        yield return StartCoroutine(shelves.powerupsByType[powerupType].DoUnlock(unlockTime));

        var puDict = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>(LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps());
        puDict[powerupType].ItemLevel = jPowerUpManager.PowerUpItem.UpgradeTier.BASE;
        LanteRia.Singleton<SavedGameManager>.instance.StorePowerUps(puDict);
        LanteRia.Singleton<LoadingManager>.instance.QueuePowerupTip(powerupType);
        yield return null;


        screen.DisplayPowerup(appraiserPowerup, false);
        yield return StartCoroutine(DoTalkInk(knot_powerups, powerupType.ToString()));
        
        int newCount = ((int)story.variablesState[INK_NUM_UNLOCKED_POWERUPS]) + 1;
        story.variablesState[INK_NUM_UNLOCKED_POWERUPS] = newCount;

        if (onComplete != null)
        {
            onComplete();
        }

        DetermineNewContent();
    }

    void SelectWaterTank()
    {
        waterTank.SelectTank();
        screen.DisplayWaterTank();
    }

    /// <summary>
    /// When affordable, opens the hold-to-confirm prompt. confirmResetGate is armed so the press
    /// that got here isn't counted, and the loading manager's cancel button stays hidden while the
    /// prompt is up. Otherwise it plays the tank info line when dave is silent.
    /// </summary>
    void ClickWaterTank()
    {
        if (!confirmingTankUpgrade)
        {
            if (waterTank.canAffordUpgrade)
            {
                upgradingTank = false;
                confirmingTankUpgrade = true;
                confirmResetGate = true;
                TalkInk(knot_waterTank, stitch_confirmTankUpgrade);
				FadeConfirmCanvas(true);
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, 0.2f);
			}
            else if(!speaking)
            {
                story.variablesState[INK_TANK_LEVEL] = waterTank.currentLevel;
                story.variablesState[INK_TANK_CAPACITY] = waterTank.maxWaterLiters;

                StartCoroutine(DoTalkInk(knot_waterTank, stitch_clickTank, false, false, true));
            }
        }
    }
    #endregion
    #region Misc Helper Calls

    public void ShowRoom()
    {
        // Visibility is switched by moving the SortingGroup between sorting layers, not by
        // enabling objects.
        sortingGroup.sortingLayerName = sortingLayerVisible;
    }

    public void HideRoom()
    {
        sortingGroup.sortingLayerName = sortingLayerHidden;
    }

    /// <summary>
    /// Records whether the light was last turned on, so LightOff plays the delayed fade only from a
    /// lit state.
    /// </summary>
    bool lightIsOn;
    Tween lightPulseTween;

    public const float LIGHT_PULSE_TIME = 1f;
    public const float LIGHT_PULSE_AMT = 0.7f;

    /// <summary>
    /// Stops a running pulse and resets alpha to 0, fades to full over fadeTime (instant by
    /// default), then starts pulsing on completion.
    /// </summary>
    public void LightOn(float fadeTime = 0f)
    {
        if (lightPulseTween != null && lightPulseTween.IsPlaying())
        {
            lightPulseTween.Kill(false);
            light.color = new Color(1f, 1f, 1f, 0f);
        }

        light.DOFade(1f, fadeTime).OnComplete(LightOnComplete);
        lightIsOn = true;
    }

    void LightOnComplete()
    {
        // Loops without end between full alpha and 0.7, one second each way, until LightOn or
        // LightOff kills it.
        lightPulseTween = light.DOFade(LIGHT_PULSE_AMT, LIGHT_PULSE_TIME).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// instant snaps alpha to 0; otherwise a lit light fades out after lightOffDelay. In either
    /// case the main menu is told to turn its light off too.
    /// </summary>
    public void LightOff(bool instant = false)
    {
        if (lightPulseTween != null && lightPulseTween.IsPlaying())
        {
            lightPulseTween.Kill(false);
        }

        if(instant)
        {
            light.DOFade(0, 0);
        }
        else if(lightIsOn)
        {
            StartCoroutine(DelayTurnOffLight());

        }
        lightIsOn = false;
        mainMenu.TurnOffLight(true);

    }

    IEnumerator DelayTurnOffLight()
    {
        float t = 0;
        while(t < lightOffDelay)
        {
            t += Time.deltaTime;
            yield return null;
        }

        sound.sfxAppraiserLightOn.Play(sfxAudioSource);

        // mainMenu supplies the fade duration and the InFlash ease's overshoot, which DOTween uses
        // as the number of flashes.
        var lightTween = light.DOFade(0, mainMenu.appraiserLightOnTime).SetEase(Ease.InFlash, mainMenu.appraiserLightFlashiness, 1f);
    }

    #region Stuff
    bool singing;
    const float singTimeBuffer = 0.25f;

    /// <summary>
    /// Receives named events embedded in the typed text and maps them to dave's gestures, talk
    /// states, the tooth reveal and singing. Events are ignored while the bubble is laying itself
    /// out or its text is fully transparent, so hidden text never moves dave.
    /// </summary>
    public void STMEvent(string s, STMTextInfo info)
    {
        if (speechBubble.doingSizeAndPositionStuff || speechBubble.textMesh.color.a == 0) { return; }

        switch (s)
        {
            case "Idle":
                dave.Gesture(0);
                break;
            case "Lean":
                dave.Gesture(4);
                break;
            case "ShelfHandThumb":
                dave.Gesture(3);
                break;
            case "ShelfHandOpen":
                dave.Gesture(2);
                break;
            case "TankHandScoop":
                dave.Gesture(1);
                break;
            case "RevealTeeth":
                RevealTeeth();
                break;
            case "Talk":
                dave.Talk(1);
                break;
            case "TalkLong":
                dave.Talk(2);
                break;
            case "TalkStop":
                dave.Talk(0);
                break;
            case "Sing":
                // Guarded so repeated Sing events don't start a second coroutine.
                if (!singing) { StartCoroutine(Sing()); }
                break;
            case "EndSing":
                if (singing) { EndSing(); }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Mutes the typing sound while singing and restores its previous volume once EndSing clears
    /// the flag.
    /// </summary>
    IEnumerator Sing()
    {
        dave.Talk(2);
        dave.GreenLightOn();
        float vol = speechBubble.textMesh.audioSource.volume;

        speechBubble.textMesh.audioSource.volume = 0;

        singing = true;
        sound.sfxDaveSing.Play(sfxAudioSource);
        yield return null;

        while (singing)
        {
            yield return null;
        }
        speechBubble.textMesh.audioSource.volume = vol;
        dave.Talk(0);
        dave.GreenLightOff();
    }

    void EndSing()
    {
        singing = false;
    }

    void RevealTeeth()
    {
        StartCoroutine(DoRevealTeeth());
    }

    /// <summary>
    /// Unlocks every new tooth slot at once and plays one sound; it waits while upgradeAudioSource
    /// plays, but RevealTeeth doesn't wait on it.
    /// </summary>
    IEnumerator DoRevealTeeth()
    {
        foreach (var i in newTeethUnlocks)
        {
            StartCoroutine(shelves.teethByType[i].DoUnlock(unlockTime));
        }
        sound.sfxToothUnlock.Play(upgradeAudioSource);
        yield return null;
        while (upgradeAudioSource.isPlaying)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Closes dave's mouth when the text finishes, unless the text is hidden.
    /// </summary>
    public void TextComplete()
    {
        if (speechBubble.textMesh.color.a == 0) { return; }
        dave.Talk(0);
    }
    #endregion
    #region Buttons

    [Header("Confirm")]
    [SerializeField]
    RectTransform confirmButton;
    [SerializeField]
    CanvasGroup confirmButtonGroup;
    [SerializeField]
    RectTransform cancelButton;
    [SerializeField]
    CanvasGroup cancelButtonGroup;
    [SerializeField]
    Image confirmButtonTimer;

    /// <summary>
    /// Drops the button by PRESS_AMOUNT over PRESS_TIME on unscaled time (SetUpdate(true)), so it
    /// animates even with time scale at 0; autoRelease returns it to its starting height.
    /// </summary>
    public IEnumerator PressButton(RectTransform button, bool autoRelease = true)
    {
        float startDefaultY = button.anchoredPosition.y;

        yield return button.DOAnchorPosY(button.anchoredPosition.y - PRESS_AMOUNT, PRESS_TIME).SetUpdate(true).WaitForCompletion();

        if (autoRelease)
        {
            yield return StartCoroutine(ReleaseButton(button, startDefaultY));
        }
    }

    public IEnumerator ReleaseButton(RectTransform button, float toY)
    {
        yield return button.DOAnchorPosY(toY, PRESS_TIME).SetUpdate(true).WaitForCompletion();
    }

    /// <summary>
    /// Resting height captured in Awake; EndHoldConfirm releases to it rather than to the current
    /// height, so overlapping press and release tweens settle in the same place.
    /// </summary>
    float confirmDefaultY;
    const float PRESS_AMOUNT = 7;
    const float PRESS_TIME = 0.1f;

    /// <summary>
    /// Shows the radial and presses the button down without releasing it; EndHoldConfirm lifts it
    /// again.
    /// </summary>
    public void StartHoldConfirm()
    {
        confirmButtonTimer.gameObject.SetActive(true);

        StartCoroutine(PressButton(confirmButton, false));
    }

    public void UpdateHoldConfirm(float amt)
    {
        confirmButtonTimer.fillAmount = amt;
    }

    /// <summary>
    /// Hides and empties the radial and raises the button back to confirmDefaultY.
    /// </summary>
    public void EndHoldConfirm()
    {
        confirmButtonTimer.fillAmount = 0f;
        confirmButtonTimer.gameObject.SetActive(false);

        StartCoroutine(ReleaseButton(confirmButton, confirmDefaultY));
    }

	public void FadeConfirmCanvas(bool fadeIn)
	{
		StartCoroutine(FadeConfirmCanvasCo(fadeIn));
	}

	/// <summary>
	/// Fade-in first refreshes the controller-specific button sprites from the loading manager,
	/// then fades both groups from 0 to full over fadeTime. Fade-out hides the radial at once and
	/// fades both groups to 0.
	/// </summary>
	IEnumerator FadeConfirmCanvasCo(bool fadeIn, float fadeTime = 0.2f)
    {
        if (fadeIn)
        {
            // start at 0% opacity & re-tool the canvas at the same time
            LanteRia.Singleton<LoadingManager>.instance.DetermineCurrentController(false);
            confirmButton.GetComponent<Image>().sprite = LanteRia.Singleton<LoadingManager>.instance.confirmSprite;
            cancelButton.GetComponent<Image>().sprite = LanteRia.Singleton<LoadingManager>.instance.cancelSprite;
            confirmButtonTimer.sprite = LanteRia.Singleton<LoadingManager>.instance.cancelRadialSprite; // the radial is the secondary image
            cancelButtonGroup.alpha = 0;
            confirmButtonGroup.alpha = 0;
            cancelButtonGroup.DOFade(1f, fadeTime);
            confirmButtonTimer.fillAmount = 0;
            confirmButtonTimer.gameObject.SetActive(true);
            yield return confirmButtonGroup.DOFade(1f, fadeTime);

        }
        else
        {
			confirmButtonTimer.fillAmount = 0f;
			confirmButtonTimer.gameObject.SetActive(false);
			cancelButtonGroup.DOFade(0f, fadeTime);
            yield return confirmButtonGroup.DOFade(0f, fadeTime);
        }

    }
    #endregion
    #endregion
}
