/*
 * Builds and drives a four-cabinet shelf display in the appraiser room. BuildShelves creates
 * cabinets and shelves, then fills each cabinet from serialized prefab arrays and saved-game data,
 * registering every placed item in shelfItemsByPoint under its cabinet, page, column and row.
 * Update reads Rewired input and walks that map to find the next usable slot, meaning an unlocked
 * item or an upgradable powerup. ScrollToSlot then tweens cabinets and pages with DOTween and
 * moves the selector, while LateUpdate runs the hold-to-confirm flow that ClickCurrentSlot opens
 * for powerup purchases and upgrades. Start must run before BuildShelves, and BuildShelves must
 * finish before EnterShelves or any navigation reads the dictionaries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using Rewired;

/// <summary>
/// Start reads an AudioSource on this object and an AppraiserRoom on a parent, so both must be
/// present. disableInput and shelvesActive are the two gates Update checks before it handles any
/// input.
/// </summary>
public class AppraiserShelves : MonoBehaviour {

	/// <summary>
	/// Sprite names are passed to tk2dSprite.SetSprite for the cabinet body and every shelf in that
	/// cabinet. The defaults match the fallback names BuildShelves uses.
	/// </summary>
	[Serializable]
	public class BaseCabinetData{
		public Transform _transform { get; set; }
		public string cabSprite = "Case1", shelfSprite = "Shelf1";
	}

	[Serializable]
	public class PowerupCabinetData:BaseCabinetData{
		/// <summary>
		/// Each page array is read in row-major order into a 4x4 grid, so at most 16 entries per
		/// page are used. A null entry leaves its cell empty. Only items on the first page are
		/// marked upgradable.
		/// </summary>
		public AppraiserPowerup[] powerupsPg1, powerupsPg2, powerupsPg3;
	}
	[Serializable]
	public class TeethCabinetData:BaseCabinetData{
		/// <summary>
		/// Every entry but the last fills page 0 row by row, four per row, and at most 20 entries
		/// are read. The last entry is centred on page 1. Its key takes the column the loop was on,
		/// so 17 teeth put the last one at index 16 (i=4, j=0), keyed at page 1, column 0, row 0.
		/// </summary>
		public AppraiserTooth[] teeth;
	}
	[Serializable]
	public class EggCabinetData:BaseCabinetData{
		/// <summary>
		/// Laid out the same way as the teeth: every entry but the last fills page 0, and the last
		/// is centred on page 1.
		/// </summary>
		public AppraiserEgg[] eggs;
	}
	[Serializable]
	public class SimpleCabinetData:BaseCabinetData{
		/// <summary>
		/// For the scraps cabinet this sets both the page count and how many rarity-sorted lists
		/// PopulateScrapsCabinet builds.
		/// </summary>
		public int numPages;
	}

	/// <summary>
	/// Action names looked up by string in the Rewired player, so they must match the actions
	/// defined for player 0.
	/// </summary>
	private const string CONFIRM = "Confirm";
	private const string CANCEL = "Cancel";
	private const string MOVE_CAB = "Move Cabinets";
	private const string MOVE_PAGE = "Move Page";
	private const string HORIZONTAL = "Move Horizontal";
	private const string VERTICAL = "Move Vertical";

	/// <summary>
	/// Every cabinet array is sized by NUM_CABINETS, and navigation treats index NUM_CABINETS - 1
	/// as the right edge.
	/// </summary>
	private const int NUM_CABINETS = 4;
	private const int POWERUPS_NUM_PAGES = 3;
	private const int TEETH_NUM_PAGES = 2;
	private const int EGGS_NUM_PAGES = 2;

	//All cabinets in this game follow the same layout order
	private const int POWERUPS_CAB_INDEX = 0;
	/// <summary>
	/// These indices also choose the switch case in BuildShelves and the parent cabinet in each
	/// Populate method, so the cabinets' order on screen follows them.
	/// </summary>
	private const int SCRAPS_CAB_INDEX = 1;
	private const int TEETH_CAB_INDEX = 2;
	private const int EGGS_CAB_INDEX = 3;

	[Header("Prefabs")]
	[SerializeField] private GameObject cabinetPrefab;
	[SerializeField] private GameObject shelfPrefab;
	[SerializeField] private GameObject scrapPrefab;
	[SerializeField] private tk2dSpriteCollection scrapSpriteCollection;
	[SerializeField] private ScrapTable scrapTable;

	[Header("Sound")]
	[SerializeField] private SoundSettings sound;


	[Header("Offscreen Scroll")]
	[SerializeField] private float offscreenX = 17.6f;
	[SerializeField] private float scrollOffscreenTime = 1;

	[Header("Cabinet Settings")]
	[SerializeField] private float cabinetsStartX = 4.5f;
	[SerializeField] private float cabinetSpacing = 2f;
	[SerializeField] private Ease cabinetScrollEase = Ease.InOutSine;
	[SerializeField] private float cabinetScrollTime = 0.5f;
	[SerializeField] private Ease cantScrollCabinetsPunchEase = Ease.InOutSine;
	[SerializeField] private float cantScrollCabinetsPunchTime = 0.25f;
	/// <summary>
	/// Fraction of the cabinet width used as the punch offset when scrolling past an end.
	/// </summary>
	[SerializeField] [Range(0,1)] private float cantScrollCabinetsPunchAmount = 0.1f;

	/// <summary>
	/// Only x is read here: it is trimmed from both sides of the shelf width before that width is
	/// split into gridWidth cells.
	/// </summary>
	[SerializeField] private Vector2 shelfGridBuffer;
	[Header("Cabinets Data")]
	[SerializeField] private PowerupCabinetData powerupCabinatData;
	[SerializeField] private SimpleCabinetData scrapsCabinetData;
	[SerializeField] private TeethCabinetData teethCabinetData;
	[SerializeField] private EggCabinetData eggsCabinetData;
	[SerializeField] private SimpleCabinetData costumesCabinetData;

	[Header("Shelf Settings")]
	[SerializeField] private Ease pageScrollEase = Ease.InOutSine;
	[SerializeField] private float pageScrollTime = 0.5f;
	[SerializeField] private Ease cantScrollPagePunchEase = Ease.InOutSine;
	[SerializeField] private float cantScrollPagePunchTime = 0.5f;
	/// <summary>
	/// Fraction of the shelf height used as the punch offset when scrolling past the first or last
	/// page.
	/// </summary>
	[SerializeField] [Range(0, 1)] private float cantScrollPagePunchAmount = 0.3f;

	[Header("Grid Settings")]
	[SerializeField] private float repeatInputTime = 0.2f;
	[SerializeField] private float repeatInputTimeCabinet = 0.2f;
	/// <summary>
	/// Navigation, wrapping and EnterShelves use these sizes, while the Populate methods place
	/// items four per row in their own loops.
	/// </summary>
	[SerializeField] private int gridWidth = 4;
	[SerializeField] private int gridHeight = 4;
	[SerializeField] private float unlockFadeTime = 1;

	[Header("Shelf Constants - Don't Change")]
	[SerializeField] private float shelvesOffsetY = -1;
	[SerializeField] private int startingShelfOffset = 2;
	[SerializeField] private int numShelvesPerPage = 4;
	[SerializeField] private int numBufferShelvesBottom = 1;
	[SerializeField] private int numBufferShelvesTop = 1;

	[Header("Assign Refs")]
	[SerializeField] private AppraiserScreen screen;
	[SerializeField] private MainMenu mainMenu;

	/// <summary>
	/// Stitch names passed with appraiserRoom.knot_main to the room's ink talk calls for the
	/// purchase and upgrade prompts.
	/// </summary>
	private const string stitch_confirmUpgrade = "CONFIRM_POWERUP_UPGRADE";
	private const string stitch_confirmPurchase = "CONFIRM_PURCHASE_POWERUP";
	private const string stitch_cantPurchase = "CANT_AFFORD_POWERUP";

	private AudioSource audioSource;
	private Transform[] cabinetTransforms;
	private int[] cabinetNumPages;
	/// <summary>
	/// Filled in Start with the three powerup page arrays in order, so index p is page p.
	/// </summary>
	private List<AppraiserPowerup[]> powerupPagesList;

	/// <summary>
	/// Created in PopulatePowerupsCabinet, so powerups must be populated before the other cabinets
	/// add to it. Dictionary.Add throws if two items claim the same point.
	/// </summary>
	public Dictionary<CabinetPoint, AppraiserShelfItem> shelfItemsByPoint { get; private set; }
	public Dictionary<PowerUpType, AppraiserPowerup> powerupsByType { get; private set; }
	public Dictionary<string, AppraiserScrap> scrapsBySpriteName { get; private set; }
	public Dictionary<jPowerUpManager.DragonToothType, AppraiserTooth> teethByType { get; private set; }
	public Dictionary<string, AppraiserEgg> eggsByType { get; private set; }
	/// <summary>
	/// cabinetCurrentPage holds one page per cabinet, so each cabinet keeps its own page when you
	/// scroll away and back. gridX and gridY are the selector cell within that page.
	/// </summary>
	private int currentCabinet;
	private int[] cabinetCurrentPage;
	private int gridX, gridY;

	/// <summary>
	/// Computed in BuildShelves from the prefab bounds. cellSize.y equals the shelf height, so one
	/// item row is one shelf.
	/// </summary>
	private Vector3 cabinetSize, shelfSize;
	private Vector2 cellSize;
	private Vector3 firstCellPos;
	private Player rewiredPlayer;
	private bool shelvesActive;
	private bool inputConfirm, inputCancel;
	private AppraiserRoom appraiserRoom;
	private AppraiserShelfItem selectedItem;
	private Tween selectPunchRotTween, selectScaleTween, deselectTween;
	private AppraiserPowerup confirmingUpgradePowerup;
	private AppraiserPowerup confirmingPurchasePowerup;
	/// <summary>
	/// Combines the current cabinet, that cabinet's page and the selector cell into the key used by
	/// shelfItemsByPoint.
	/// </summary>
	private CabinetPoint currentCabinetPoint{
		get{
			return new CabinetPoint(currentCabinet, cabinetCurrentPage[currentCabinet], gridX, gridY);
		}
	}
	/// <summary>
	/// Each scroll, punch and enter coroutine sets this while it animates, and Update returns early
	/// while it is true.
	/// </summary>
	public bool disableInput
	{
		get;set;
	}
	private const string INK_CURRENTLY_SELECTED_ITEM = "CURRENTLY_SELECTED_ITEM";
	private float defaultVol;
	/// <summary>
	/// Repeat gates for the nav stick and the cabinet/page axis, advanced by the timers at the end
	/// of Update.
	/// </summary>
	private bool repeatInputCanSelect, repeatInputCanSelectCab;
	private float repeatInputTimer, repeatInputTimerCabinet;
	/// <summary>
	/// True while the room's upgrade or unlock coroutine runs. The completion callbacks clear them,
	/// which lets the confirm state end.
	/// </summary>
	private bool upgradingPowerup, unlockingPowerup;
	public bool confirmingUpgrade{
		get{
			return confirmingUpgradePowerup != null;
		}
	}
	public bool confirmingPurchase{
		get{
			return confirmingPurchasePowerup != null;
		}
	}
	/// <summary>
	/// Set when a hold reaches HOLD_CONFIRM_TIME and cleared in Update on release, so a new hold
	/// can only start after the button is let go. confirmResetGate stops the press that opened a
	/// prompt from counting toward its hold.
	/// </summary>
	private bool confirmHoldComplete;
	private float confirmHoldTime;
	private const float HOLD_CONFIRM_TIME = 1;
	/// <summary>
	/// Step cap for FindNextItemForward/Backwards. On the default 4x4 grid, 16 steps bring the walk
	/// back to its start, so 17 covers a full loop.
	/// </summary>
	const int BAIL_COUNT = 17;
	private bool confirmResetGate;

	bool shelvesBuilt;

	/// <summary>
	/// Runs once, before any build: it caches input, audio and prefab sizes and allocates the
	/// per-cabinet arrays that BuildShelves fills.
	/// </summary>
	private void Start () {
		shelvesBuilt = false;
		rewiredPlayer = ReInput.players.GetPlayer(0);

		audioSource = GetComponent<AudioSource>();
		defaultVol = audioSource.volume;

		//get refs
		appraiserRoom = GetComponentInParent<AppraiserRoom>();

		cabinetSize = cabinetPrefab.GetComponent<tk2dSprite>().GetBounds().size;
		shelfSize = shelfPrefab.GetComponent<tk2dSprite>().GetBounds().size;

		powerupPagesList = new List<AppraiserPowerup[]>();
		powerupPagesList.Add(powerupCabinatData.powerupsPg1);
		powerupPagesList.Add(powerupCabinatData.powerupsPg2);
		powerupPagesList.Add(powerupCabinatData.powerupsPg3);
		cabinetTransforms = new Transform[NUM_CABINETS];
		cabinetNumPages = new int[NUM_CABINETS];
		cabinetCurrentPage = new int[NUM_CABINETS];

		// Shelves start hidden off to the right until ScrollOffscreen(true) slides them in.
		transform.localPosition = Vector3.right * offscreenX;
	}

	/// <summary>
	/// Each frame reads input, bails while blocked, then handles the cabinet axis before the
	/// navigation axis, updates the repeat timers, and finally treats a confirm press as a click on
	/// the current slot.
	/// </summary>
	private void Update () {

		inputConfirm = rewiredPlayer.GetButtonDown(CONFIRM);
		inputCancel = rewiredPlayer.GetButtonDown(CANCEL);
		Vector2 cabinetInput = rewiredPlayer.GetAxis2DRaw(MOVE_CAB, MOVE_PAGE);
		Vector2 navInput = rewiredPlayer.GetAxis2DRaw(HORIZONTAL, VERTICAL);

		// While a purchase or upgrade prompt is open, navigation stops and LateUpdate handles
		// input instead.
		bool ignoreInput = confirmingPurchase || confirmingUpgrade;
		// This release check runs before the early return, so the completed-hold flag clears even
		// while input is blocked.
		if(confirmHoldComplete && rewiredPlayer.GetButtonUp(CONFIRM)){
			confirmHoldComplete = false;
		}

		// Blocks while the shelves are inactive, while a coroutine holds disableInput, during a
		// prompt, while the pause screen is open, or while the appraiser is speaking.
		if(shelvesActive == false || disableInput || ignoreInput || (appraiserRoom.mainMenuPause != null && appraiserRoom.mainMenuPause.pauseScreenOpen) || appraiserRoom.speaking){
			return;
		}

		// The cabinet axis has priority over the navigation stick. Whichever of its components is
		// larger decides between a cabinet move and a page move.
		if(cabinetInput != Vector2.zero){
			//cabinet horizontal
			if(Mathf.Abs(cabinetInput.x) > Mathf.Abs(cabinetInput.y)){
				// Gated by repeatInputCanSelectCab, which DoEnterShelves clears and the timer
				// below sets again after repeatInputTimeCabinet.
				if (repeatInputCanSelectCab && Mathf.Abs(cabinetInput.x) > 0)
				{
					// Steps one cabinet at a time. Past the last cabinet it punches, and left of
					// cabinet 0 it leaves the shelves. On each cabinet it first tries the same
					// cell on that cabinet's current page, then searches that page with wrap. For
					// example, moving right from cell (3,1) tries (3,1) on cabinet 1, then walks
					// forward from there. If that page has nothing usable, the loop moves to the
					// next cabinet.
					int newCab = currentCabinet;
					bool firstSlotFound = false;
					while (!firstSlotFound)
					{
						newCab += cabinetInput.x > 0 ? 1: -1;
						if(newCab > NUM_CABINETS -1){
							StartCoroutine(CantScrollCabinetsPunch(true));
							return;
						}
						else if(newCab < 0){
							ExitShelves();
							return;
						}
						AppraiserShelfItem shelfItem = null;
						CabinetPoint cabinetPoint = new CabinetPoint(newCab, cabinetCurrentPage[newCab], gridX, gridY);
						if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
						{
							if(shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable)){
								firstSlotFound = true;
								appraiserRoom.CancelTalk();
								StartCoroutine(ScrollToSlot(shelfItem.cabinetPoint));
								return;
							}
						}
						if(cabinetInput.x > 0){
							shelfItem = FindNextItemForward(cabinetPoint, true);
						}
						else{
							shelfItem = FindNextItemBackwards(cabinetPoint, true);
						}
						if(shelfItem != null){
							firstSlotFound = true;
							appraiserRoom.CancelTalk();
							StartCoroutine(ScrollToSlot(shelfItem.cabinetPoint));
							return;
						}
					}
				}
			}
			//cabinet vertical
			else{
				// A negative y means the next page (down). Pages past either end punch instead of
				// wrapping. Each page tries the same cell first, then searches that page with wrap
				// in the direction of travel.
				if (repeatInputCanSelectCab && cabinetInput.y != 0)
				{
					int newPage = cabinetCurrentPage[currentCabinet];
					bool firstSlotFound = false;
					while (!firstSlotFound)
					{
						newPage += cabinetInput.y < 0 ? 1: -1;
						if(newPage > cabinetNumPages[currentCabinet] - 1){
							StartCoroutine(CantScrollPagePunch(true));
							return;
						}
						else if(newPage < 0){
							StartCoroutine(CantScrollPagePunch(false));
							return;
						}
						AppraiserShelfItem shelfItem = null;
						CabinetPoint cabinetPoint = new CabinetPoint(currentCabinet, newPage, gridX, gridY);
						if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
						{
							if(shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable)){
								firstSlotFound = true;
								appraiserRoom.CancelTalk();
								StartCoroutine(ScrollToSlot(shelfItem.cabinetPoint));
								return;
							}
						}
						if(cabinetInput.y < 0){
							shelfItem = FindNextItemForward(cabinetPoint, true);
						}
						else{
							shelfItem = FindNextItemBackwards(cabinetPoint, true);
						}
						if(shelfItem != null){
							firstSlotFound = true;
							appraiserRoom.CancelTalk();
							StartCoroutine(ScrollToSlot(shelfItem.cabinetPoint));
							return;
						}
					}
				}
			}
		}
		else if(cabinetInput == Vector2.zero){
			// Works on copies so that currentCabinet, the page and gridX/gridY only change once
			// ScrollToSlot runs.
			int cabTemp = currentCabinet;
			int pageTemp = cabinetCurrentPage[currentCabinet];
			int hTemp = gridX, vTemp = gridY;
			CabinetPoint cabinetPoint = new CabinetPoint(cabTemp, pageTemp, hTemp, vTemp);
			bool foundSlot = false;
			// Horizontal navigation steps along the row until it finds a usable cell. For example,
			// from column 1 with items only at columns 0 and 3, pressing right skips the empty
			// column 2 and lands on 3.
			if(Mathf.Abs(navInput.x) > Mathf.Abs(navInput.y)){
				if (repeatInputCanSelect && navInput.x != 0)
				{
					AppraiserShelfItem shelfItem = null;
					bool siFound = false;
					while (!foundSlot)
					{
						hTemp += (int)Mathf.Sign(navInput.x);
						if (hTemp > gridWidth - 1){
							// Off the right edge, it takes the first usable cell (searched from
							// (0,0) without wrap) on the next cabinet's current page that has one.
							// Past the last cabinet it punches.
							bool findCab = true;
							while(findCab){
								cabTemp += 1;
								if(cabTemp > NUM_CABINETS -1){
									StartCoroutine(CantScrollCabinetsPunch(true));
									return;
								}
								else{
									pageTemp = cabinetCurrentPage[cabTemp];
									shelfItem = FindNextItemForward(new CabinetPoint(cabTemp, pageTemp, 0, 0));
									if(shelfItem != null){
										findCab = false;
										siFound = true;
									}
								}
							}
						}
						else if (hTemp < 0){
							// Off the left edge, it also takes the first usable cell of the
							// previous cabinet, not its last. Going left of cabinet 0 leaves the
							// shelves.
							bool findCab = true;
							while(findCab){
								cabTemp -= 1;
								if(cabTemp < 0){
									ExitShelves();
									return;
								}
								else{
									pageTemp = cabinetCurrentPage[cabTemp];
									shelfItem = FindNextItemForward(new CabinetPoint(cabTemp, pageTemp, 0, 0));
									if(shelfItem != null){
										findCab = false;
										siFound = true;
									}
								}
							}
						}
						// A cabinet jump scrolls straight to the found item and returns, skipping
						// the repeat timers and the confirm check for this frame.
						if(siFound){
							appraiserRoom.CancelTalk();
							StartCoroutine(ScrollToSlot(shelfItem.cabinetPoint));
							return;
						}
						// Rebuilt after the edge checks so the lookup uses the stepped column
						// within the same row.
						cabinetPoint = new CabinetPoint(cabTemp, pageTemp, hTemp, vTemp);
						if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
						{
							foundSlot = shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable);
						}
					}
					appraiserRoom.CancelTalk();
					StartCoroutine(ScrollToSlot(cabinetPoint));
				}
			}
			//nav vertical
			else
			{
				// Vertical navigation first tries the cell straight above or below. If that cell
				// isn't usable, it switches to a row-major scan that starts at column 0 of that
				// row going down, or at the last column going up, and crosses into later or
				// earlier pages. Example: pressing down at (2,3) on page 0 checks (2,4), then
				// scans (0..3,4), then wraps to page 1 at (0,0) and scans on. Running past the
				// first or last page punches instead.
				if (repeatInputCanSelect && navInput.y != 0)
				{
					bool firstHit = false;
					while (!foundSlot)
					{
						if(!firstHit){
							vTemp -= (int)Mathf.Sign(navInput.y);
							cabinetPoint = new CabinetPoint(cabTemp, pageTemp, hTemp, vTemp);
							foundSlot = false;
							AppraiserShelfItem shelfItem;
							if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
							{
								foundSlot = shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable);
							}
							if(!foundSlot){
								firstHit = true;
								hTemp = navInput.y < 0 ? 0 : gridWidth - 1;
							}
						}
						else{
							cabinetPoint = new CabinetPoint(cabTemp, pageTemp, hTemp, vTemp);
							foundSlot = false;
							AppraiserShelfItem shelfItem;
							if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
							{
								foundSlot = shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable);
							}
							if(!foundSlot){
								if(navInput.y < 0){
									hTemp++;
									if(hTemp >= gridWidth){
										hTemp = 0;
										vTemp++;
										if(vTemp >= gridHeight){
											hTemp = 0;
											vTemp = 0;
											pageTemp++;
											if(pageTemp >= cabinetNumPages[cabTemp]){
												StartCoroutine(CantScrollPagePunch(true));
												return;
											}
										}
									}
								}
								else if(navInput.y > 0){
									hTemp--;
									if(hTemp < 0){
										hTemp = gridWidth-1;
										vTemp--;
										if(vTemp < 0){
											hTemp = gridWidth-1;
											vTemp = gridHeight-1;
											pageTemp--;
											if(pageTemp < 0){
												StartCoroutine(CantScrollPagePunch(false));
												return;
											}
										}
									}
								}
							}
						}
					}
					appraiserRoom.CancelTalk();
					StartCoroutine(ScrollToSlot(cabinetPoint));
				}
			}
		}
		// Releasing the stick re-enables a move at once. While it is held, the flag is true only
		// on the frame the timer reaches repeatInputTime, so with 0.2 s at 60 fps there is one
		// move about every 12 frames.
		repeatInputCanSelect = (navInput == Vector2.zero);
		if (repeatInputCanSelect)
		{
			repeatInputTimer = 0;
		}
		else
		{
			repeatInputTimer += Time.deltaTime;
			if (repeatInputTimer >= repeatInputTime)
			{
				repeatInputTimer = 0;
				repeatInputCanSelect = true;
			}
		}

		// This timer runs only after repeatInputCanSelectCab has been cleared, which
		// DoEnterShelves does. Once set, it stays true.
		if (repeatInputCanSelectCab)
		{
			repeatInputTimerCabinet = 0;
		}
		else
		{
			repeatInputTimerCabinet += Time.deltaTime;
			if (repeatInputTimerCabinet >= repeatInputTimeCabinet)
			{
				repeatInputTimerCabinet = 0;
				repeatInputCanSelectCab = true;
			}
		}

		// Reached only if no navigation branch returned earlier, and sends the confirm press to
		// the currently selected cell.
		if (inputConfirm)
		{
			ClickCurrentSlot();
			inputConfirm = false;
			return;
		}

	}

	/// <summary>
	/// Runs after Update in the same frame, so a prompt that ClickCurrentSlot opens is already
	/// visible here.
	/// </summary>
	private void LateUpdate(){
		// if confirmResetGate, wait for the event sequence that triggered it to end
		if(confirmResetGate){
			if(!rewiredPlayer.GetButton(CONFIRM)){
				confirmResetGate = false;
			}
			else{
				return;
			}
		}

		// Excludes the frame the button goes down, so a hold only counts from the frame after the
		// press.
		bool holdingConfirm = rewiredPlayer.GetButton(CONFIRM) && !rewiredPlayer.GetButtonDown(CONFIRM);

		#region confirm powerup upgrade
		// Hold progress is shown as confirmHoldTime / HOLD_CONFIRM_TIME: about 0.5 after half a
		// second. Releasing before it completes ends the display and resets the time. No progress
		// is counted while an upgrade or unlock coroutine runs.
		if(confirmingUpgrade || confirmingPurchase){
			if(!upgradingPowerup && !unlockingPowerup){
				if (holdingConfirm && !confirmHoldComplete){
					if(confirmHoldTime == 0){
						appraiserRoom.StartHoldConfirm();
					}
					confirmHoldTime += Time.deltaTime;
					float amount = confirmHoldTime / HOLD_CONFIRM_TIME;
					appraiserRoom.UpdateHoldConfirm(amount);
				}
				else if(confirmHoldTime > 0){
					appraiserRoom.EndHoldConfirm();
					confirmHoldTime = 0;
				}
			}
		}
		#endregion

		#region confirming upgrade
		// The upgrade prompt is checked before the purchase prompt, and the else-if keeps the two
		// from running in the same frame. A full hold starts the room's UpgradePowerup coroutine
		// with OnUpgradeComplete as its callback, and cancel closes the prompt without buying.
		if (confirmingUpgrade && !upgradingPowerup)
		{
			if(confirmHoldTime >= HOLD_CONFIRM_TIME){
				confirmHoldComplete = true;
				upgradingPowerup = true;
				appraiserRoom.CancelTalk();
				appraiserRoom.FadeConfirmCanvas(false);
				StartCoroutine(appraiserRoom.UpgradePowerup(confirmingUpgradePowerup, OnUpgradeComplete));
				appraiserRoom.EndHoldConfirm();
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f);
				appraiserRoom.FadeConfirmCanvas(false);
			}
			else if(inputCancel){
				confirmingUpgradePowerup = null;
				appraiserRoom.CancelTalk();
				appraiserRoom.EndHoldConfirm();
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f);
				appraiserRoom.FadeConfirmCanvas(false);
			}
		}
		#endregion
		#region confirming purchase
		else if(confirmingPurchase && !unlockingPowerup){
			// Same as the upgrade path, but it calls UnlockPowerup and finishes through
			// OnUnlockComplete.
			if(confirmHoldTime >= HOLD_CONFIRM_TIME){
				confirmHoldComplete = true;
				unlockingPowerup = true;
				appraiserRoom.CancelTalk();
				appraiserRoom.EndHoldConfirm();
				appraiserRoom.FadeConfirmCanvas(false);
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f);
				StartCoroutine(appraiserRoom.UnlockPowerup(confirmingPurchasePowerup, OnUnlockComplete));
			}
			else if(inputCancel){
				confirmingPurchasePowerup = null;
				appraiserRoom.CancelTalk();
				LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f);
				appraiserRoom.EndHoldConfirm();
				appraiserRoom.FadeConfirmCanvas(false);
			}
		}
		#endregion
	}

	/// <summary>
	/// Callback given to appraiserRoom.UpgradePowerup. Clearing the powerup ends confirmingUpgrade,
	/// which lets Update resume navigation.
	/// </summary>
	private void OnUpgradeComplete(){
		upgradingPowerup = false;
		confirmingUpgradePowerup = null;
		LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(true, 0.2f);
	}
	/// <summary>
	/// Callback given to appraiserRoom.UnlockPowerup. Clearing the powerup ends confirmingPurchase.
	/// </summary>
	private void OnUnlockComplete(){
		unlockingPowerup = false;
		confirmingPurchasePowerup = null;
	}

	/// <summary>
	/// Returns the starting cell's item if it is usable. Otherwise it walks row-major on the same
	/// cabinet and page. Without wrap it returns null after the last row. With wrap it continues
	/// from (0,0) and gives up once it passes the starting row again, or after BAIL_COUNT steps. A
	/// failed TryGetValue sets shelfItem to null, so the result is either a usable item or null.
	/// </summary>
	private AppraiserShelfItem FindNextItemForward(CabinetPoint startingPoint, bool wrap = false){
		int hTemp = startingPoint.x;
		int vTemp = startingPoint.y;
		bool foundSlot = false;
		AppraiserShelfItem shelfItem;
		if (shelfItemsByPoint.TryGetValue(startingPoint, out shelfItem))
		{
			foundSlot = shelfItem.unlocked;
			if(!foundSlot && shelfItem is AppraiserPowerup)
				foundSlot = ((AppraiserPowerup)shelfItem).upgradable;
		}
		int failSafe = 0;
		bool wrapped = false;
		while(!foundSlot && failSafe < BAIL_COUNT){
			failSafe ++;
			hTemp++;
			if(hTemp > gridWidth - 1){
				hTemp = 0;
				vTemp++;
				if (vTemp > gridHeight - 1)
				{
					if(wrap){
						hTemp = 0;
						vTemp = 0;
						wrapped = true;
					}
					else{
						return null;
					}
				}
				// This check runs only on a row change, so after wrapping the scan still covers
				// the starting row before it stops.
				if(wrap && wrapped && vTemp > startingPoint.y){
					return null;
				}
			}
			if (shelfItemsByPoint.TryGetValue(new CabinetPoint(startingPoint.cabinet, startingPoint.page, hTemp, vTemp), out shelfItem))
			{
				foundSlot = shelfItem.unlocked;
				if(!foundSlot && shelfItem is AppraiserPowerup)
					foundSlot = ((AppraiserPowerup)shelfItem).upgradable;
			}
		}
		// Hitting the cap can leave shelfItem holding the last locked item it looked at, so it is
		// cleared here.
		if(failSafe >= BAIL_COUNT){
			shelfItem = null;
		}
		return shelfItem;
	}
	/// <summary>
	/// Mirror of FindNextItemForward: it walks right to left and bottom to top, wraps to the
	/// bottom-right cell, and stops once it passes above the starting row.
	/// </summary>
	private AppraiserShelfItem FindNextItemBackwards(CabinetPoint startingPoint, bool wrap = false){
		int hTemp = startingPoint.x;
		int vTemp = startingPoint.y;
		bool foundSlot = false;
		AppraiserShelfItem shelfItem;
		if (shelfItemsByPoint.TryGetValue(startingPoint, out shelfItem))
		{
			foundSlot = shelfItem.unlocked;
			if(!foundSlot && shelfItem is AppraiserPowerup)
				foundSlot = ((AppraiserPowerup)shelfItem).upgradable;
		}
		int failSafe = 0;
		bool wrapped = false;
		while(!foundSlot && failSafe < BAIL_COUNT){
			failSafe ++;
			hTemp--;
			if(hTemp < 0){
				hTemp = gridWidth - 1;
				vTemp--;
				if (vTemp < 0)
				{
					if(wrap){
						hTemp = gridWidth - 1;
						vTemp = gridHeight - 1;
						wrapped = true;
					}
					else{
						return null;
					}
				}
				if(wrap && wrapped && vTemp < startingPoint.y){
					return null;
				}
			}
			if (shelfItemsByPoint.TryGetValue(new CabinetPoint(startingPoint.cabinet, startingPoint.page, hTemp, vTemp), out shelfItem))
			{
				foundSlot = shelfItem.unlocked;
				if(!foundSlot && shelfItem is AppraiserPowerup)
					foundSlot = ((AppraiserPowerup)shelfItem).upgradable;
			}
		}
		if(failSafe >= BAIL_COUNT){
			shelfItem = null;
		}
		return shelfItem;
	}

	/// <summary>
	/// Entering slides the unit to x = 0 with OutBack. Leaving first snaps the selection back to
	/// cabinet 0, page 0, cell (0,0), then slides out with InBack. The two sweep sounds play at the
	/// start and at 0.2 s with their volumes swapped. Input stays off for scrollOffscreenTime in
	/// total: with a time of 1, it waits 0.2 s and then 0.8 s.
	/// </summary>
	public IEnumerator ScrollOffscreen(bool enter){
		disableInput = true;
		if(!enter){
			yield return StartCoroutine(ScrollToSlotQuick(0, 0, 0, 0, 0.5f));
			yield return null;
		}
		sound.sfxShelfSweep.Play(audioSource, enter ? 1 : 0.25f);
		transform.DOLocalMoveX(enter ? 0 : offscreenX, scrollOffscreenTime).SetEase(enter ? Ease.OutBack : Ease.InBack);
		float t = 0f;
		while(t < 0.2f){
			yield return null;
			t+=Time.deltaTime;
		}
		sound.sfxShelfSweep.Play(audioSource, enter ? 0.3f : 1);


		t = 0f;
		while(t < (scrollOffscreenTime - 0.2f)){
			yield return null;
			t+=Time.deltaTime;
		}


		disableInput = false;
	}

	#region scroll to hooks
	/// <summary>
	/// Moves the whole distance in one tween instead of stepping. Going from cabinet 3 to 0 gives
	/// cabDiff = -3, so every cabinet moves right by 3 * (width + spacing) over `time`. The indices
	/// update before the tweens finish, and it waits only if something moved.
	/// </summary>
	public IEnumerator ScrollToSlotQuick(int targetCabinet, int targetPage, int targetX, int targetY, float time = 0.5f, bool selectSlot = false)
	{
		disableInput = true;
		bool waitForScroll = false;

		int cabDiff = targetCabinet - currentCabinet;
		currentCabinet += cabDiff;
		if (cabDiff != 0)
		{
			sound.sfxShelfSweep.Play(audioSource, 1);
			float horDir = cabDiff > 0 ? -1 : 1;
			foreach (Transform cabTransform in cabinetTransforms)
			{
				cabTransform.DOLocalMoveX((cabinetSize.x + cabinetSpacing) * Mathf.Abs(cabDiff) * horDir, time).SetRelative().SetEase(cabinetScrollEase);
			}
			waitForScroll = true;
		}


		// Read after currentCabinet changes, so the page difference is measured on the target
		// cabinet.
		int pageDiff = targetPage - cabinetCurrentPage[currentCabinet];
		cabinetCurrentPage[currentCabinet] += pageDiff;
		if (pageDiff != 0)
		{
			float vertDir = pageDiff > 0 ? 1 : -1;
			// Every child of the cabinet moves, covering both its shelves and its items, because
			// the Populate methods parent items to the cabinet. A positive pageDiff moves them up
			// so a lower page comes into view.
			for (int i = 0; i < cabinetTransforms[currentCabinet].transform.childCount; i++)
			{
				cabinetTransforms[currentCabinet].GetChild(i).DOLocalMoveY(numShelvesPerPage * shelfSize.y * Mathf.Abs(pageDiff) * vertDir, time).SetRelative().SetEase(pageScrollEase);
			}
			waitForScroll = true;
		}

		if(waitForScroll){
			yield return new WaitForSeconds(time);
		}

		yield return new WaitForEndOfFrame();
		MoveSelectorTo(targetX, targetY, selectSlot);
		disableInput = false;
	}

	/// <summary>
	/// The animated version: it runs one ScrollCabinet per cabinet step and one ScrollPage per page
	/// step, each waiting for its tween, then moves the selector. The current selection is dropped
	/// first so no highlight stays on an item while it scrolls away.
	/// </summary>
	public IEnumerator ScrollToSlot(int targetCabinet, int targetPage, int targetX, int targetY, bool selectSlot = true)
	{
		disableInput = true;
		yield return null;
		if(selectedItem != null){
			selectedItem.DeselectItem();
			selectedItem = null;
		}

		if(disableInput == false && appraiserRoom.speaking == true){
			appraiserRoom.CancelTalk();
		}

		int cabDiff = targetCabinet - currentCabinet;
		currentCabinet += cabDiff;
		if (cabDiff != 0) // if it has to scroll cabinet
		{
			// Talk started when the punch hits the eggs cabinet is cancelled once the scroll ends
			// on any other cabinet.
			if(currentCabinet != EGGS_CAB_INDEX){
				appraiserRoom.ShelfDudeCancelTalk();	
			}

			for(int i = 0; i < Mathf.Abs(cabDiff); i++){
				yield return StartCoroutine(ScrollCabinet(cabDiff > 0));
			}
		}


		int pageDiff = targetPage - cabinetCurrentPage[currentCabinet];
		cabinetCurrentPage[currentCabinet] += pageDiff;
		if (pageDiff != 0) // if it has to scroll page
		{
			for(int i = 0; i < Mathf.Abs(pageDiff); i++){
				yield return StartCoroutine(ScrollPage(pageDiff > 0));
			}
		}

		MoveSelectorTo(targetX, targetY, selectSlot);

		yield return new WaitForEndOfFrame();
		disableInput = false;
	}

	/// <summary>
	/// Unpacks a CabinetPoint. The type-based overloads below look it up through powerupsByType or
	/// teethByType, whose indexers throw KeyNotFoundException for a type that was never placed.
	/// </summary>
	public IEnumerator ScrollToSlot(CabinetPoint point, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlot(point.cabinet, point.page, point.x, point.y, selectSlot));
	}
	public IEnumerator ScrollToSlotQuick(CabinetPoint point, float time, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlotQuick(point.cabinet, point.page, point.x, point.y, time, selectSlot));
	}

	public IEnumerator ScrollToSlot(PowerUpType powerupType, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlot(powerupsByType[powerupType].cabinetPoint, selectSlot));
	}
	public IEnumerator ScrollToSlotQuick(PowerUpType powerupType, float time, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlotQuick(powerupsByType[powerupType].cabinetPoint, time, selectSlot));
	}

	public IEnumerator ScrollToSlot(jPowerUpManager.DragonToothType toothType, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlot(teethByType[toothType].cabinetPoint, selectSlot));
	}
	public IEnumerator ScrollToSlotQuick(jPowerUpManager.DragonToothType toothType, float time, bool selectSlot = true){
		yield return StartCoroutine(ScrollToSlotQuick(teethByType[toothType].cabinetPoint, time, selectSlot));
	}
	#endregion

	/// <summary>
	/// One cabinet step: right = true moves every cabinet left by width + spacing so the next
	/// cabinet slides into view.
	/// </summary>
	private IEnumerator ScrollCabinet(bool right)
	{
		sound.sfxShelfSweep.Play(audioSource, 1);
		disableInput = true;
		float horDir = right ? -1 : 1;
		foreach (Transform cabTransform in cabinetTransforms)
		{
			cabTransform.DOLocalMoveX((cabinetSize.x + cabinetSpacing) * horDir, cabinetScrollTime).SetRelative().SetEase(cabinetScrollEase);
		}
		yield return new WaitForSeconds(cabinetScrollTime);
		disableInput = false;
	}

	/// <summary>
	/// Drops the highlight, shakes every cabinet once by cantScrollCabinetsPunchAmount of a cabinet
	/// width, then restores the highlight. Hitting an end on the eggs cabinet makes the shelf dude
	/// talk instead of playing the stop sound.
	/// </summary>
	private IEnumerator CantScrollCabinetsPunch(bool right){
		//pseudo booly that makes it so the punch can't be interrupted by a hold button press
		disableInput = true;
		if(selectedItem != null){
			selectedItem.DeselectItem();
		}

		if(currentCabinet == EGGS_CAB_INDEX){
			appraiserRoom.ShelfDudeTalk();
			sound.sfxShelfDude.Play(audioSource, 1);
		}
		else{
			sound.sfxShelfStop.Play(audioSource, 1);
		}

		float horDir = right ? -1 : 1;
		foreach (Transform cabTransform in cabinetTransforms)
		{
			cabTransform.DOPunchPosition(new Vector3(cabinetSize.x * cantScrollCabinetsPunchAmount * horDir, 0), cantScrollCabinetsPunchTime, 1).SetRelative().SetEase(cantScrollCabinetsPunchEase);
		}

		float t = 0f;
		while(t < cantScrollCabinetsPunchTime){
			yield return null;
			t += Time.deltaTime;
		}
		disableInput = false;

		if(selectedItem != null){
			selectedItem.SelectItem();
		}
	}
	/// <summary>
	/// One page step: down = true moves the current cabinet's shelves and items up one page height
	/// (numShelvesPerPage * shelf height).
	/// </summary>
	private IEnumerator ScrollPage(bool down, float speedModifier = 1) {
		disableInput = true;
		sound.sfxShelfSweep.Play(audioSource, 1);
		float vertDir = down ? 1 : -1;
		for (int i = 0; i < cabinetTransforms[currentCabinet].transform.childCount; i++)
		{
			cabinetTransforms[currentCabinet].GetChild(i).DOLocalMoveY(numShelvesPerPage * shelfSize.y * vertDir, pageScrollTime).SetRelative().SetEase(pageScrollEase);
		}
		yield return new WaitForSeconds(pageScrollTime);
		disableInput = false;
	}

	/// <summary>
	/// Same pattern as the cabinet punch, shaking only the current cabinet's children vertically by
	/// cantScrollPagePunchAmount of a shelf height.
	/// </summary>
	private IEnumerator CantScrollPagePunch(bool down){
		//pseudo booly that makes it so the punch can't be interrupted by a hold button press
		disableInput = true;
		if(selectedItem != null){
			selectedItem.DeselectItem();
		}


		sound.sfxShelfStop.Play(audioSource, 1);
		float vertDir = down ? 1 : -1;
		for (int i = 0; i < cabinetTransforms[currentCabinet].childCount; i++)
		{
			cabinetTransforms[currentCabinet].GetChild(i).DOPunchPosition(new Vector3(0,shelfSize.y * cantScrollPagePunchAmount * vertDir, 0), cantScrollPagePunchTime, 1).SetRelative().SetEase(cantScrollPagePunchEase);
		}
		yield return new WaitForSeconds(cantScrollPagePunchTime);
		disableInput = false;

		if(selectedItem != null){
			selectedItem.SelectItem();
		}
	}

	/// <summary>
	/// Does nothing if already built, unless forceRebuild is set. A rebuild destroys every child
	/// and waits a frame, because Destroy takes effect at the end of the frame. Work is spread
	/// across frames: one cabinet per frame, then one Populate call per frame. Powerups go first
	/// because PopulatePowerupsCabinet creates shelfItemsByPoint.
	/// </summary>
	public IEnumerator BuildShelves(bool forceRebuild = false)
	{
		if(shelvesBuilt){
			if (forceRebuild) {
				for (int i = transform.childCount - 1; i >= 0; i--) {
					Destroy(transform.GetChild(i).gameObject);
				}
				yield return null;
				shelvesBuilt = false;
			} else {
				yield break;
			}
		}
		for (int i = 0; i < NUM_CABINETS; i++)
		{
			string name = string.Empty;
			string cabinetSprite = "Case1", shelfSprite = "Shelf1";
			int numPages = 0;

			switch (i)
			{
				case POWERUPS_CAB_INDEX:
					name = "Powerups";
					cabinetSprite = powerupCabinatData.cabSprite; shelfSprite = powerupCabinatData.shelfSprite;
					numPages = POWERUPS_NUM_PAGES;
					break;
				case SCRAPS_CAB_INDEX:
					name = "Scraps";
					cabinetSprite = scrapsCabinetData.cabSprite; shelfSprite = scrapsCabinetData.shelfSprite;
					numPages = scrapsCabinetData.numPages;
					break;
				case TEETH_CAB_INDEX:
					name = "Teeth";
					cabinetSprite = teethCabinetData.cabSprite; shelfSprite = teethCabinetData.shelfSprite;
					numPages = TEETH_NUM_PAGES;
					break;
				case EGGS_CAB_INDEX:
					name = "Eggs";
					cabinetSprite = eggsCabinetData.cabSprite; shelfSprite = eggsCabinetData.shelfSprite;
					numPages = EGGS_NUM_PAGES;
					break;
			}

			GameObject cab = Instantiate(cabinetPrefab);
			cab.name = name;
			cab.transform.SetParent(transform, false);
			// Example: with cabinetsStartX 4.5, width W and spacing 2, cabinet 2 sits at 4.5 + 2W
			// + 4.
			cab.transform.localPosition = new Vector3(cabinetsStartX + (i * cabinetSize.x) + (i > 0 ? (i * cabinetSpacing) : 0), 0, 0);
			cab.GetComponent<tk2dSprite>().SetSprite(cabinetSprite);
			cabinetTransforms[i] = cab.transform;
			cabinetNumPages[i] = numPages;

			BuildCabinet(cab.transform, numPages, cabinetSprite, shelfSprite);
			yield return null;
		}
		yield return null;
		// Example: a shelf 8 wide with buffer x 0.5 leaves 7, so each of 4 cells is 1.75 wide.
		// Because the width is even, xOffset is 0.875 and x = 0.875 - 1.75 * 2 = -2.625, which
		// puts the cell centres at -2.625, -0.875, 0.875 and 2.625, centred on the cabinet.
		float shelfGridSpaceX = shelfSize.x - (shelfGridBuffer.x * 2);
		cellSize = new Vector2(shelfGridSpaceX / gridWidth, shelfSize.y);
		float xOffset = gridWidth % 2 == 0 ? cellSize.x / 2 : 0;
		float x = xOffset - (cellSize.x * Mathf.Floor(gridWidth / 2));
		float y = ((startingShelfOffset) * shelfSize.y) + shelvesOffsetY;
		firstCellPos = new Vector3(x, y, 0);
		PopulatePowerupsCabinet();
		yield return null;
		PopulateTeethCabinet();
		yield return null;
		PopulateScrapsCabinet();
		yield return null;
		PopulateEggsCabinet();
		yield return null;
		
		shelvesBuilt = true;
	}

	/// <summary>
	/// Lays numShelvesPerPage * numPages shelves downward from the top shelf, adds
	/// numBufferShelvesTop shelves above it and numBufferShelvesBottom below the last one. With 3
	/// pages of 4 shelves, the 12 page shelves run from startingY to startingY - 11h, a top buffer
	/// sits at startingY + h, and a bottom buffer at startingY - 12h.
	/// </summary>
	private void BuildCabinet(Transform cabinet, int numPages, string cabinetSprite, string shelfSprite)
	{
		float startingY = ((startingShelfOffset) * shelfSize.y) + shelvesOffsetY;
		int startingNumShelves = numShelvesPerPage * numPages;
		for (int i = 0; i < startingNumShelves; i++)
		{
			GameObject shelf = Instantiate(shelfPrefab);
			shelf.transform.SetParent(cabinet, false);
			shelf.transform.localPosition = new Vector3(0,startingY - (i * shelfSize.y), 0);
			shelf.GetComponent<tk2dSprite>().SetSprite(shelfSprite);

		}
		for (int i = 0; i < numBufferShelvesTop; i++)
		{
			GameObject shelf = Instantiate(shelfPrefab);
			shelf.name = "Buffer Shelf Top";
			shelf.transform.SetParent(cabinet, false);
			shelf.transform.localPosition = new Vector3(0, startingY + shelfSize.y + (i * shelfSize.y), 0);
			shelf.GetComponent<tk2dSprite>().SetSprite(shelfSprite);
		}
		for (int i = 0; i < numBufferShelvesBottom; i++)
		{
			GameObject shelf = Instantiate(shelfPrefab);
			shelf.name = "Buffer Shelf Bottom";
			shelf.transform.SetParent(cabinet, false);
			shelf.transform.localPosition = new Vector3(0, startingY - (startingNumShelves * shelfSize.y) - (i * shelfSize.y), 0);
			shelf.GetComponent<tk2dSprite>().SetSprite(shelfSprite);
		}
	}

	/// <summary>
	/// Places up to 16 powerups per page. Page p is offset down by gridHeight * p cells to match
	/// one page scroll. Only page 0 items are upgradable. The finished type map is handed to
	/// SavedGameManager at the end.
	/// </summary>
	private void PopulatePowerupsCabinet()
	{
		powerupsByType = new Dictionary<PowerUpType, AppraiserPowerup>();
		shelfItemsByPoint = new Dictionary<CabinetPoint, AppraiserShelfItem>();
		for (int p = 0; p < POWERUPS_NUM_PAGES; p++)
		{
			int powerupCount = 0;
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					// This break only ends the inner loop, but the outer rows break again at once,
					// so a short array just leaves the later cells empty.
					if (powerupCount >= powerupPagesList[p].Length) break;
					if (powerupPagesList[p][powerupCount] != null)
					{
						GameObject pw = Instantiate(powerupPagesList[p][powerupCount].gameObject);
						pw.transform.SetParent(cabinetTransforms[POWERUPS_CAB_INDEX], false);
						pw.transform.localPosition = firstCellPos + new Vector3(j * cellSize.x, (-i * cellSize.y) - (gridHeight * p * cellSize.y), 0);
						CabinetPoint cabinetPoint = new CabinetPoint(POWERUPS_CAB_INDEX, p, j, i);
						AppraiserPowerup shelfItem = pw.GetComponent<AppraiserPowerup>();
						shelfItem.Init(cabinetPoint);
						shelfItem.upgradable = p == 0;
						shelfItem.powerupData = scrapTable.powerupDataByType[shelfItem.powerupType];
						pw.name = shelfItem.powerupType.ToString();
						bool locked = true;
						bool upgraded = false;
						// A powerup listed as a value in toothToPowerupDict unlocks when its saved
						// tier is BASE, and at UPGRADED it also runs its Upgrade coroutine. Any
						// other powerup unlocks only if it is in the in-game unlock list.
						if (LanteRia.Singleton<SavedGameManager>.instance.toothToPowerupDict.ContainsValue(shelfItem.powerupType)) {
							if (LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps().Count > 0) {
								jPowerUpManager.PowerUpItem.UpgradeTier tier = LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[shelfItem.powerupType].ItemLevel;
								if (tier == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED) {
									locked = false;
									upgraded = true;
								} else if (tier == jPowerUpManager.PowerUpItem.UpgradeTier.BASE) {
									locked = false;
								}
							}
						} else if (LanteRia.Singleton<SavedGameManager>.instance.GetInGameUnlocks().Contains(shelfItem.powerupType)) {
							locked = false;
						}

						shelfItem.SetLocked(locked);
						if (upgraded)
						{
							StartCoroutine(shelfItem.Upgrade());
						}
						// Add throws if the same powerup type appears twice across the pages.
						powerupsByType.Add(shelfItem.powerupType, shelfItem);
						shelfItemsByPoint.Add(cabinetPoint, shelfItem);
					}
					powerupCount++;
				}
			}
		}
		LanteRia.Singleton<SavedGameManager>.instance.StoreAppraiserPowerupInfo(powerupsByType);
	}

	/// <summary>
	/// A tooth unlocks only if the saved teeth include it. The WORLD_6_1 tooth then depends on the
	/// saved sweater-on-shelf flag, and every other tooth on its mapped powerup being at BASE or
	/// UPGRADED. Those other teeth need entries in toothToPowerupDict and powerupDict, whose
	/// indexers throw otherwise.
	/// </summary>
	private void PopulateTeethCabinet()
	{
		teethByType = new Dictionary<jPowerUpManager.DragonToothType, AppraiserTooth>();
		int teethCount = 0;
		Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> powerupDict = LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps();
		for (int i = 0; i < 5; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (teethCount >= teethCabinetData.teeth.Length) break;
				if (teethCabinetData.teeth[teethCount] != null)
				{
					GameObject tooth = Instantiate(teethCabinetData.teeth[teethCount].gameObject);
					tooth.transform.SetParent(cabinetTransforms[TEETH_CAB_INDEX], false);
					CabinetPoint cabinetPoint = new CabinetPoint();
					if (teethCount == teethCabinetData.teeth.Length-1)
					{
						// The last tooth is centred at x = 0, one page height below the first
						// cell, which is the top row of page 1.
						Vector3 offset = firstCellPos + new Vector3(0, -(gridHeight * cellSize.y));
						offset.x = 0;
						tooth.transform.localPosition = offset;
						cabinetPoint = new CabinetPoint(TEETH_CAB_INDEX, 1, j, 0);
					}
					else{
						tooth.transform.localPosition = firstCellPos + new Vector3(j * cellSize.x, -i * cellSize.y, 0);
						cabinetPoint = new CabinetPoint(TEETH_CAB_INDEX, 0, j, i);
					}
					AppraiserTooth shelfItem = tooth.GetComponent<AppraiserTooth>();
					shelfItem.Init(cabinetPoint);
					shelfItem.toothData = scrapTable.toothDataByType[shelfItem.toothType];
					teethByType.Add(shelfItem.toothType, shelfItem);
					shelfItemsByPoint.Add(cabinetPoint, shelfItem);

					bool locked = true;
					int amount = 0;
					if (LanteRia.Singleton<SavedGameManager>.instance.GetDragonTeeth().TryGetValue(shelfItem.toothType, out amount))
					{
						if (shelfItem.toothType == jPowerUpManager.DragonToothType.WORLD_6_1)
						{
							locked = !LanteRia.Singleton<SavedGameManager>.instance.GetYagaSweaterOnShelf();
						}
						else
						{
							PowerUpType powerupType = LanteRia.Singleton<SavedGameManager>.instance.toothToPowerupDict[shelfItem.toothType];
							jPowerUpManager.PowerUpItem.UpgradeTier tier = powerupDict[powerupType].ItemLevel;
							if (tier == jPowerUpManager.PowerUpItem.UpgradeTier.BASE || tier == jPowerUpManager.PowerUpItem.UpgradeTier.UPGRADED)
							{
								locked = false;
							}
						}
					}
					shelfItem.SetLocked(locked);
				}
				teethCount++;
			}
		}
	}
	/// <summary>
	/// Each non-ignored scrap goes into list appraiserPage + 1, and each list is sorted by rarity.
	/// List.Sort is not stable, so scraps of equal rarity have no fixed order. Only owned scraps
	/// (count &gt; 0) are created, packed four per row without gaps: six owned scraps on a page
	/// fill (0..3,0) and then (0,1) and (1,1).
	/// </summary>
	private void PopulateScrapsCabinet()
	{
		scrapsBySpriteName = new Dictionary<string, AppraiserScrap>();
		List<List<ScrapData>> orderedScrapLists = new List<List<ScrapData>>();
		for (int i = 0; i < scrapsCabinetData.numPages; i++)
		{
			orderedScrapLists.Add(new List<ScrapData>());
		}

		foreach (ScrapData scrapData in scrapTable.scrapList)
		{
			if (!scrapData.IGNORE)
			{
				orderedScrapLists[scrapData.appraiserPage + 1].Add(scrapData);
			}
		}

		foreach (List<ScrapData> scrapPage in orderedScrapLists)
		{
			scrapPage.Sort((scrapA, scrapB) => scrapA.rarity.CompareTo(scrapB.rarity));
		}

		int pageCount = 0;
		foreach (List<ScrapData> scrapPage in orderedScrapLists)
		{
			int scrapCount = 0;
			int row = 0;
			foreach (ScrapData scrapData in scrapPage)
			{
				bool locked = true;

				int scrapCountOwned = 0;
				if (LanteRia.Singleton<SavedGameManager>.instance.GetScraps().Count > 0 &&
					LanteRia.Singleton<SavedGameManager>.instance.GetScraps().TryGetValue(scrapData.spriteName, out scrapCountOwned) && scrapCountOwned > 0)
				{
					locked = false;
				}
				if (!locked)
				{
					GameObject sc = Instantiate(scrapPrefab);
					sc.transform.SetParent(cabinetTransforms[SCRAPS_CAB_INDEX], false);
					sc.transform.localPosition = firstCellPos + new Vector3(scrapCount * cellSize.x, (-row * cellSize.y) - (gridHeight * pageCount * cellSize.y), 0);
					sc.name = scrapData.spriteName;
					tk2dSprite sprite = sc.GetComponent<tk2dSprite>();
					sprite.SetSprite( scrapData.spriteName);
					AppraiserScrap shelfItem = sc.GetComponent<AppraiserScrap>();
					CabinetPoint cabinetPoint = new CabinetPoint(SCRAPS_CAB_INDEX, pageCount, scrapCount, row);
					shelfItem.Init(cabinetPoint);
					shelfItem.scrapData = scrapData;
					shelfItemsByPoint.Add(cabinetPoint, shelfItem);
					scrapsBySpriteName.Add(scrapData.spriteName, shelfItem);
					shelfItem.SetLocked(false);
					scrapCount++;
					if (scrapCount > 3)
					{
						scrapCount = 0;
						row++;
					}
				}
			}
			pageCount++;
		}
		// Moves the scraps cabinet up two pages over 0.1 s and records page 2 as current, so the
		// cabinet opens on the list that holds appraiserPage 1 scraps.
		for (int i = 0; i < cabinetTransforms[1].transform.childCount; i++)
		{
			cabinetTransforms[1].GetChild(i).DOLocalMoveY(2 * numShelvesPerPage * shelfSize.y, 0.1f).SetRelative();
		}
		cabinetCurrentPage[1] = 2;

	}
	/// <summary>
	/// Same layout as the teeth. An egg unlocks when the saved eggs hold any entry for its dragon
	/// name, whatever the amount.
	/// </summary>
	private void PopulateEggsCabinet()
	{
		eggsByType = new Dictionary<string, AppraiserEgg>();
		int eggCount = 0;
		for (int i = 0; i < 5; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (eggCount >= eggsCabinetData.eggs.Length) break;
				if (eggsCabinetData.eggs[eggCount] != null)
				{
					GameObject egg = Instantiate(eggsCabinetData.eggs[eggCount].gameObject);
					egg.transform.SetParent(cabinetTransforms[EGGS_CAB_INDEX], false);
					CabinetPoint cabinetPoint = new CabinetPoint();
					if (eggCount == eggsCabinetData.eggs.Length-1)
					{
						Vector3 offset = firstCellPos + new Vector3(0, -(gridHeight * cellSize.y), 0);
						offset.x = 0;
						egg.transform.localPosition =  offset;
						cabinetPoint = new CabinetPoint(EGGS_CAB_INDEX, 1, j, 0);
					}
					else{
						egg.transform.localPosition = firstCellPos + new Vector3(j * cellSize.x, -i * cellSize.y, 0);
						cabinetPoint = new CabinetPoint(EGGS_CAB_INDEX, 0, j, i);
					}
					AppraiserEgg shelfItem = egg.GetComponent<AppraiserEgg>();
					shelfItem.Init(cabinetPoint);
					shelfItem.eggData = scrapTable.eggDataByType[shelfItem.dragon];
					shelfItemsByPoint.Add(cabinetPoint, shelfItem);
					eggsByType.Add(shelfItem.dragon, shelfItem);
					bool locked = true;
					int amount = 0;
					if (LanteRia.Singleton<SavedGameManager>.instance.GetEggs().Count > 0 &&
						LanteRia.Singleton<SavedGameManager>.instance.GetEggs().TryGetValue(shelfItem.dragon, out amount))
					{
						locked = false;
					}
					shelfItem.SetLocked(locked);
				}
				eggCount++;
			}
		}
	}


	/// <summary>
	/// Moves the selector and highlights the cell if it holds an item. The selector sound plays
	/// only when x or y changed and a scrap's own select sound didn't already play, so a cabinet or
	/// page jump that lands on the same x,y stays silent.
	/// </summary>
	private void MoveSelectorTo(int x, int y, bool selectSlot = true)
	{
		int horDir = x - gridX;
		int vertDir = y - gridY;
		gridX = x;
		gridY = y;
		bool selectorSoundPreempted = false;
		if (selectSlot && shelfItemsByPoint.ContainsKey(currentCabinetPoint))
		{
			selectorSoundPreempted = SelectCurrentSlot();
		}
		if (horDir != 0 || vertDir != 0)
		{
			if (!selectorSoundPreempted)
			{
				sound.sfxShelfSelector.Play(audioSource, 1f);
			}
		}
	}

	/// <returns>If needs to preempt the selecting sound</returns>
	private bool SelectCurrentSlot()
	{
		// Shows the item on the appraiser screen and stores its display name in the ink variable.
		// A leading "The" is removed first, so "The Lantern" becomes "Lantern". It then moves the
		// highlight from the previous item to this one.
		bool preemptSound = false;
		CabinetPoint cabinetPoint = new CabinetPoint(currentCabinet, cabinetCurrentPage[currentCabinet], gridX, gridY);
		AppraiserShelfItem selectedShelfItem = null;
		if (shelfItemsByPoint.TryGetValue(cabinetPoint, out selectedShelfItem))
		{
			string itemName = string.Empty;
			if (selectedShelfItem is AppraiserPowerup){
				screen.DisplayPowerup((AppraiserPowerup)selectedShelfItem);
				itemName = ((AppraiserPowerup)selectedShelfItem).powerupData.displayName;
			}
			else if (selectedShelfItem is AppraiserScrap){
				screen.DisplayScrap((AppraiserScrap)selectedShelfItem);
				itemName = ((AppraiserScrap)selectedShelfItem).scrapData.displayName;
				SoundSettings.SFX sfx = ((AppraiserScrap)selectedShelfItem).scrapData.sfxSelect;
				if(sfx.clip != null){
					sfx.Play(audioSource, 1);
					preemptSound = true;
				}
			}
			else if (selectedShelfItem is AppraiserTooth){
				screen.DisplayTooth((AppraiserTooth)selectedShelfItem);
				itemName = ((AppraiserTooth)selectedShelfItem).toothData.displayName;
			}
			else if (selectedShelfItem is AppraiserEgg){
				screen.DisplayEgg((AppraiserEgg)selectedShelfItem);
				itemName = ((AppraiserEgg)selectedShelfItem).eggData.displayName;
			}
			if (itemName.Trim().StartsWith("The"))
			{
				itemName = itemName.Substring(3).Trim();
			}
			appraiserRoom.story.variablesState[INK_CURRENTLY_SELECTED_ITEM] = itemName;
			if(selectedItem != null){
				selectedItem.DeselectItem();
			}
			selectedShelfItem.SelectItem();
			selectedItem = selectedShelfItem;
		}
		return preemptSound;
	}

	/// <summary>
	/// Powerups are ignored while a prompt is open. A DEFAULT_ON tier does nothing. Tier 0 with a
	/// price above 0 opens the purchase prompt, or plays the can't-afford line. A page-0 powerup at
	/// BASE that passes the upgrade check opens the upgrade prompt. Anything else plays its
	/// description from knot_powerups. Scraps, teeth and eggs talk using their sprite name, enum
	/// name or "EGG_" key: a dragon "red-fire" would give "EGG_RED_FIRE".
	/// </summary>
	private void ClickCurrentSlot()
	{
		CabinetPoint cabinetPoint = new CabinetPoint(currentCabinet,  cabinetCurrentPage[currentCabinet],gridX, gridY);
		AppraiserShelfItem selectedShelfItem = null;
		if (shelfItemsByPoint.TryGetValue(cabinetPoint, out selectedShelfItem))
		{
			//on click special stuff
			if (selectedShelfItem is AppraiserPowerup)
			{
				if(confirmingPurchase)
					return;
				if(confirmingUpgrade){return;}

				AppraiserPowerup powerup = (AppraiserPowerup)selectedShelfItem;
				jPowerUpManager.PowerUpItem.UpgradeTier tier = LanteRia.Singleton<SavedGameManager>.instance.GetPowerUps()[powerup.powerupType].ItemLevel;

				// no default interaction here
				if(tier == jPowerUpManager.PowerUpItem.UpgradeTier.DEFAULT_ON){
					return;
				}
				// purchase
				else if ((int)tier == 0){
					if(powerup.powerupData.purchaseLiters > 0){
						if(LanteRia.Singleton<SavedGameManager>.instance.CheckPowerupPurchase(powerup)){
							if(appraiserRoom.speaking == false){
								appraiserRoom.TalkInk(appraiserRoom.knot_main, stitch_confirmPurchase);
								confirmingPurchasePowerup = powerup;
								appraiserRoom.FadeConfirmCanvas(true);
								LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, 0.2f);
								// Arms the gate so that LateUpdate ignores this confirm press
								// until it is released.
								confirmResetGate = true;
							}
						}
						else{
							// can't afford item
							StartCoroutine(appraiserRoom.DoTalkInk(appraiserRoom.knot_main, stitch_cantPurchase));
						}
						return;
					}
				}
				else{
					// check upgrade
					if(powerup.upgradable && tier == jPowerUpManager.PowerUpItem.UpgradeTier.BASE){
						if(LanteRia.Singleton<SavedGameManager>.instance.CheckPowerupUpgrade(powerup)){
							if(appraiserRoom.speaking == false){
								appraiserRoom.TalkInk(appraiserRoom.knot_main, stitch_confirmUpgrade);
								confirmingUpgradePowerup = powerup;
								LanteRia.Singleton<LoadingManager>.instance.ShowCancelButton(false, 0.2f);
								appraiserRoom.FadeConfirmCanvas(true);
								confirmResetGate = true;
							}
							return;
						}
					}
				}
				// no special interaction
				if(appraiserRoom.speaking == false){
					StartCoroutine(appraiserRoom.DoTalkInk(appraiserRoom.knot_powerups, powerup.powerupType.ToString()));
				}
				
			}
			else if (selectedShelfItem is AppraiserScrap)
			{
				if(appraiserRoom.speaking == false){
					StartCoroutine(appraiserRoom.DoTalkInkScraps(((AppraiserScrap)selectedShelfItem).scrapData.spriteName));
				}
			}
			else if (selectedShelfItem is AppraiserTooth)
			{
				jPowerUpManager.DragonToothType toothType = ((AppraiserTooth)selectedShelfItem).toothType;
				if(appraiserRoom.speaking == false){
					StartCoroutine(appraiserRoom.DoTalkInk(appraiserRoom.knot_teeth, toothType.ToString()));
				}
			}
			else if (selectedShelfItem is AppraiserEgg)
			{
				string dragonType = ((AppraiserEgg)selectedShelfItem).dragon;
				if(appraiserRoom.speaking == false){
					StartCoroutine(appraiserRoom.DoTalkInk(appraiserRoom.knot_eggs,"EGG_"+ dragonType.Replace("-","_").ToUpper()));
				}
			}
		}
	}

	/// <summary>
	/// Looks for a usable cell starting at cabinet 0, page 0, cell (0,0), stepping through cells,
	/// pages and cabinets. If it runs past the last cabinet it returns without entering, and
	/// shelvesActive stays false.
	/// </summary>
	public void EnterShelves()
	{
		CabinetPoint cabinetPoint = new CabinetPoint();
		bool foundSlot = false;
		AppraiserShelfItem shelfItem;
		if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
		{
			foundSlot = shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable);
		}
		while (!foundSlot)
		{
			cabinetPoint.x++;
			if (cabinetPoint.x >= gridWidth)
			{
				cabinetPoint.x = 0;
				cabinetPoint.y++;
				if (cabinetPoint.y >= gridHeight)
				{
					cabinetPoint.page++;
					if (cabinetPoint.page >= cabinetNumPages[cabinetPoint.cabinet])
					{
						cabinetPoint.page = 0;
						cabinetPoint.x = 0;
						cabinetPoint.y = 0;
						cabinetPoint.cabinet++;
						if (cabinetPoint.cabinet >= NUM_CABINETS)
						{
							return;
						}
					}
				}
			}
			if (shelfItemsByPoint.TryGetValue(cabinetPoint, out shelfItem))
			{
				foundSlot = shelfItem.unlocked || (shelfItem is AppraiserPowerup && ((AppraiserPowerup)shelfItem).upgradable);
			}
		}

		StartCoroutine(DoEnterShelves(cabinetPoint));
	}

	/// <summary>
	/// Both repeat gates are cleared, so a stick already held does not move the selector on the
	/// first active frame. shelvesActive is set only after the scroll and a frame end, so Update
	/// ignores input until then.
	/// </summary>
	public IEnumerator DoEnterShelves(
		int cab = 0,
		int page = 0,
		int x = 0,
		int y = 0
		)
	{
		disableInput = true;
		repeatInputTimerCabinet = repeatInputTimer = 0;
		repeatInputCanSelect = repeatInputCanSelectCab = false;
		yield return StartCoroutine(ScrollToSlot(cab, page, x, y));
		sound.sfxShelfSelector.Play(audioSource, 1);
		yield return new WaitForEndOfFrame();

		shelvesActive = true;
	}
	public IEnumerator DoEnterShelves(CabinetPoint cabinetPoint)
	{
		yield return StartCoroutine(DoEnterShelves(cabinetPoint.cabinet, cabinetPoint.page, cabinetPoint.x, cabinetPoint.y));
	}

	private void ExitShelves(){
		StartCoroutine(DoExitShelves());

	}
	/// <summary>
	/// The selection is dropped and the shelves deactivated before the room is notified one frame
	/// later.
	/// </summary>
	private IEnumerator DoExitShelves()
	{
		if(selectedItem != null){
			selectedItem.DeselectItem();
			selectedItem = null;
		}
		shelvesActive = false;
		yield return new WaitForEndOfFrame();
		appraiserRoom.ShelvesExit();
	}

	/// <summary>
	/// Deactivates and deselects before sliding offscreen. ScrollOffscreen(false) also resets the
	/// view to the first slot, so the next entry starts at cabinet 0.
	/// </summary>
	public IEnumerator ExitAppraiserRoom()
	{
		shelvesActive = false;


		if (selectedItem != null)
		{
			selectedItem.DeselectItem();
			selectedItem = null;
		}
		yield return StartCoroutine(ScrollOffscreen(false));
	}
}
