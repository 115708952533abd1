/*
 * Plays the end-of-run results screen and then sends the player to the lobby or into a new run.
 * After saving, it can fly in a ship that beams the character away, then slides in the results
 * panel, fills a water tank, counts up the water and run stats, has the appraiser give a verdict
 * from an Ink story or a fixed word, and finally shows Lobby/Restart buttons. DeathScreenSequence
 * is the one coroutine that sets the order, and it waits on each sub-sequence in turn. The stat
 * helpers and the water sequences all read the shared skipSequence flag, which Update raises on
 * Confirm or Cancel while doingSequence is set. Most tweens use unscaled time, since a quit sets
 * Time.timeScale to zero. EndingScreenSequence, ShipFlyby and EndingScreenOff reuse the water and
 * stat pieces for an ending screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using DG.Tweening;
using LanteRia;
using Ink.Runtime;

public class DeathScreen : MonoBehaviour
{
    /// <summary>
    /// Formats a count of seconds as m:ss, or h:mm:ss once there is at least one hour; minutes are
    /// zero-padded only when hours are shown. Example: 3725 gives 5 s, 2 min and 1 h, so "1:02:05";
    /// 125 gives "2:05"; 59 gives "0:59".
    /// </summary>
    public static string ConvertToTime(long _score)
    {
        string time = string.Empty;

        long seconds = _score % 60;
        long minutes = (_score / 60) % 60;
        long hours = (_score / (60 * 60));

        string secText = (seconds < 10) ? "0" + seconds : seconds.ToString();
        string minText = (hours > 0) ? ((minutes < 10) ? "0" + minutes : minutes.ToString()) : minutes.ToString();
        time = ((hours > 0) ? hours + ":" : string.Empty) + minText + ":" + secText;

        return time;
    }

    //Statics
    private const string TANKS_PATH = "DeathScreenTanks/";
    /// <summary>
    /// Joined with TANKS_PATH and the saved tank level to form the Resources path of the tank
    /// prefab loaded in InitDeathScreen.
    /// </summary>
    private const string TANKS_PREFIX = "Water Tank ";

    /// <summary>
    /// Delay passed to InventoryGrid.AnimatedPopulate between items while the inventory stats fill.
    /// </summary>
    private const float TIME_BETWEEN_ITEMS = 0.1f;
    /// <summary>
    /// Reused both as the punch-scale size when the tank fills and as a small cut from the ship
    /// light wind-up time in ShipSequence.
    /// </summary>
    private const float TIME_BETWEEN_ITEMS_SKIP = 0.02f;

    private const string CONFIRM = "Confirm";
    private const string CANCEL = "Cancel";
    private const string TOGGLE = "Toggle";

    /// <summary>
    /// White with zero alpha, so a DOFade to 1 on an image set to this colour ends at opaque white.
    /// </summary>
    private static Color CLEAR = new Color(1, 1, 1, 0);

    //SHIP ------------------------------------
    //Public inspector
    [Header("Ship Sequence Refs")]
    [SerializeField] private Transform ship;
    [SerializeField] private SpriteRenderer beam;
    [SerializeField] private Transform beamMask;
    [SerializeField] private AudioSource shipAudioSource;

    [Header("Ship Exit Sequence")]
    [SerializeField] private ParticleSystem shipParticles;
    [SerializeField] private Light[] shipLights;

    [Header("Ship Enter Sequence")]
    [SerializeField] private float beatBeforeShip = 0.5f;
    [SerializeField] private float shipFlyOnTime = 1f;
    [SerializeField] private Ease shipFlyOnEase = Ease.OutQuart;
    /// <summary>
    /// Camera-local position, because ShipSequence parents the ship to the camera before applying
    /// it.
    /// </summary>
    [SerializeField] private Vector3 shipOffScreenCamOffset = new Vector3(266, 130, 170);
    /// <summary>
    /// Also camera-local, and reached by ShipSequence's fly-on tween; the beam only fires if this
    /// leaves the ship more than 30 units above the character.
    /// </summary>
    [SerializeField] private Vector3 shipOnScreenPlayerOffset = new Vector3(5, 120, 0);
    [Header("Ship Ending Flyby")]
    [SerializeField] private Vector3 shipFlybyStart = new Vector3(266, 130, 170);
    [SerializeField] private Vector3 shipFlybyEnd = new Vector3(-266, 130, 170);

    [Header("Ship Beam Sequence")]
    [SerializeField] private float beamOnTime = 0.25f;
    [SerializeField] private float beamOffTime = 0.25f;
    [SerializeField] private float beamMaskOnPosY = 50f;
    [SerializeField] private float beamMaskOffPosY = -48.6f;
    [SerializeField] private float ringOnTime = 0.25f;
    [SerializeField] private float timeBetweenBeamAndRing = 0.2f;
    [SerializeField] private float beatBeforeBeam = 0.5f;
    [SerializeField] private float playerBeamUpTime = 1f;
    [SerializeField] private float shipFlyOffTime = 0.5f;
    [SerializeField] private Ease shipFlyOffEase = Ease.InQuart;
    [SerializeField] private float shipExitWindUpTime = 0.25f;
    [SerializeField] private float shipExitWindUpDist = 50f;
    [SerializeField] private float shipLightsWindUpAmt = 0.75f;
    [SerializeField] private Ease shipWindUpEase = Ease.InSine;
    [SerializeField] private float shipWindUpShakeTime = 0.2f;
    [SerializeField] private float shipWindUpShakeAmt = 0.5f;
    [SerializeField] private float shipExitScreenShakeTime = 0.5f;
    [SerializeField] private float shipExitScreenShakeAmt = 1f;
    [SerializeField] private Vector3 shipFlyAwayCamOffset = new Vector3(-210, 140, 160);

    //APPRAISER --------------------------------
    //Public inspector
    [Header("Appraiser")]
    [SerializeField] private bool useOldJudgements;
    /// <summary>
    /// Compiled Ink story JSON, parsed once in Awake into story.
    /// </summary>
    [SerializeField] private TextAsset inkJSON;
    /// <summary>
    /// Must hold at least one entry, because DetermineJudgement starts from judgements[0].
    /// </summary>
    [SerializeField] private List<JudgementThreshold> judgements;
    [SerializeField] private SpeechBubble speechBalloon;
    [SerializeField] private AppraiserDave dave;
    [SerializeField] private AudioSource daveAudio;

    [Header("Screen")]
    [SerializeField] private Image underlay;
    [SerializeField] private RectTransform screenRoot;
    [SerializeField] private float screenEnterPosY;
    [SerializeField] private Ease screenEnterEase;
    /// <summary>
    /// Compared with the run's water in millilitres (water / 100), so 200000 means 200 L; meeting
    /// it selects the second portrait sprite.
    /// </summary>
    [SerializeField] private int goodJudgementThresh = 200000;
    [Header("Character Portrait")]
    [SerializeField] private Image portraitImage;
    /// <summary>
    /// Indexed 0 for a poor judgement and 1 for a good one, so each array needs two entries.
    /// </summary>
    [SerializeField] private Sprite[] sydPortraits;
    [SerializeField] private Sprite[] stanPortraits;
    [SerializeField] private float screenEnterTime = 2f;
    [SerializeField] private Vector3 portraitOffscreenPos = new Vector3(620f,0,0);
    [SerializeField] private Vector3 portraitOnScreenPos = new Vector3(150, 0, 0);
    [SerializeField] private float portraitFadeInTime = 0.125f;
    [SerializeField] private float portraitEnterTime = 0.25f;
    [SerializeField] private Ease portraitEnterEase = Ease.OutSine;

    [Header("Water")]
    [SerializeField] private AudioClip waterCountSFX;
    [SerializeField] private float waterTankEnterTime = 0.2f;
    [SerializeField] private Ease waterTankEnterEase = Ease.OutSine;
    [SerializeField] private float waterStatFadeTime = 0.33f;
    [SerializeField] private Vector3 waterStatPunchAmt = new Vector3(1f, 1f);
    [SerializeField] private float waterStatPunchTime = 0.33f;
    [SerializeField] private float waterCountLPerSecond = 2f;
    [SerializeField] private float waterCountMinTime = 1f;
    [SerializeField] private float waterCountMaxTime = 5f;
    [SerializeField] private float waterPourRate = 1000f;
    [SerializeField] private float waterPourStartTime = 0.2f;
    [SerializeField] private float waterPourStopTime = 0.5f;

    [Header("Stats")]
    [SerializeField] private Image waterGlyph;
    [SerializeField] private Text waterAmountText;
    [SerializeField] private Text waterLText;
    [SerializeField] private DeathScreenStatInventory dragonsKilledStat;
    [SerializeField] private DeathScreenStatInventory eggsStat;
    [SerializeField] private DeathScreenStatTime timeStat;
    [SerializeField] private DeathScreenStatTime airTimeStat;
    [SerializeField] private DeathScreenStat maxComboStat;
    [SerializeField] private DeathScreenStat enemyKillsStat;
    [SerializeField] private Image pacifistHeart;

    [Header("Stat Juice")]
    [SerializeField] private float statFadeTime = 0.2f;
    [SerializeField] private Vector3 statPunchAmt = new Vector3(0.2f, 0.2f);
    [SerializeField] private float statPunchTime = 0.2f;
    [SerializeField] private Vector3 countPunchAmt = new Vector3(0.1f, 0.1f);
    [SerializeField] private float countPunchTime = 0.15f;
    [SerializeField] private float timeBetweenNameAndCount = 0.05f;
    [SerializeField] private float timeBetweenStats = 0.1f;

    [Header("Buttons - Refs")]
    [SerializeField] private RectTransform leftButtonTrans;
    [SerializeField] private Image leftButtonImage;
    [SerializeField] private Text leftButtonText;
    [SerializeField] private RectTransform rightButtonTrans;
    [SerializeField] private Image rightButtonImage;
    [SerializeField] private Text rightButtonText;

    [Header("Buttons - Settings")]
    [SerializeField] private float lobbyCenteredX = 280f;
    [SerializeField] private float buttonOnScreenY = -416f;
    [SerializeField] private float buttonOffScreenY = -640f;
    [SerializeField] private float buttonEnterTime = 0.2f;
    [SerializeField] private Ease buttonEnterEase = Ease.OutSine;
    [SerializeField] private float buttonStaggerTime = 0.1f;

    [Header("Buttons - Light")]
    [SerializeField] private Image appraiserLightL;
    [SerializeField] private Image appraiserLightR;
    [SerializeField] private AudioClip appraiserLightSFX;
    [SerializeField] private float appraiserLightOnTime = 1f;
    [SerializeField] private float appraiserLightFlashiness = 21f;
    [SerializeField] private float timeBeforeLight = 0.2f;

    [Header("Ending Screen")]
    [SerializeField] private RectTransform screenContentParent;
    [SerializeField] private GameObject[] deactivateForEnding;

    /// <summary>
    /// Set once the sequence starts; together with doingSequence it gates skip input in Update.
    /// </summary>
    [HideInInspector] public bool deathScreenOn;
    /// <summary>
    /// Raised by Update and read by every wait loop and tween wait; in this class only
    /// InitDeathScreen clears it, so once set it stays set for the rest of the sequence.
    /// </summary>
    [HideInInspector] public bool skipSequence;

    //Support consts
    //INKVARS
    const string KNOT = "DEATH_SCREEN";
    /// <summary>
    /// Ink knot paths passed to ChoosePathString; the nested one is used when the run ended by
    /// being eaten.
    /// </summary>
    const string KNOT_IJEOMA = "DEATH_SCREEN.EATEN_BY_IJEOMA";

    /// <summary>
    /// Names of Ink global variables written in AppraiserSequence; they must match the variable
    /// names declared in the Ink script.
    /// </summary>
    const string IS_SYD = "IS_SYD";
    const string QUITTING = "QUITTING";
    const string LOBBY_FORCED = "LOBBY_FORCED";
    const string LOBBY_OPTIONAL = "LOBBY_OPTIONAL";
    const string FIRST_RUN = "FIRST_RUN";

    const string RUN_WATER = "RUN_WATER";
    const string RUN_EGGS = "RUN_EGGS";
    const string RUN_TEETH = "RUN_TEETH";
    const string RUN_TIME = "RUN_TIME";
    const string RUN_AIRTIME = "RUN_AIRTIME";
    const string RUN_COMBO = "RUN_COMBO";
    const string RUN_KILLS = "RUN_KILLS";

    const string TANK_FULL = "TANK_FULL";

    //Support privates
    private Story story;
    private AudioSource audioSource;
    private Player rewiredPlayer;
    /// <summary>
    /// Built in InitDeathScreen, and its order is the order in which StatsSequence shows the stats.
    /// </summary>
    private List<DeathScreenStat> stats;
    /// <summary>
    /// True from the moment the panel has slid in until the stats finish, which is the only window
    /// in which skip input is accepted.
    /// </summary>
    private bool doingSequence;

    /// <summary>
    /// Set by DetermineNewContentOnDeath; drives the Ink LOBBY_OPTIONAL flag and the flashing light
    /// beside the lobby button.
    /// </summary>
    private bool newContentInAppRoom;
    /// <summary>
    /// When true, only the lobby button is shown and centred, and Confirm (restart) is ignored in
    /// the selection loop.
    /// </summary>
    private bool forceIntoLobby;

    //lights
    private float lightStartIntensity;
    /// <summary>
    /// Chosen in ButtonsSequence; the selection loop uses it to animate whichever button the
    /// pressed action maps to.
    /// </summary>
    private bool lobbyOnLeft;

    //Support references
    private bool judgementGood;
    /// <summary>
    /// Highest qualifying threshold, picked by DetermineJudgement and used only when
    /// useOldJudgements is set.
    /// </summary>
    private JudgementThreshold judgement;
    private DeathScreenTank tank;

    /// <summary>
    /// One animated result line: a glyph that fades and punches in, then a number that counts up
    /// from zero. Init must run before StatSequence; deathScreen is the host for coroutines and the
    /// source of the skip flag.
    /// </summary>
    [System.Serializable]
    public class DeathScreenStat
    {
        public Image glyphImg;
        public Text amountText;

        /// <summary>
        /// Together with the min and max times below, this sets how long a count lasts, as
        /// clamp(amount / rate, min, max) seconds.
        /// </summary>
        public float countAmtPerSecond = 2f;
        public float countMinTime = 1f;
        public float countMaxTime = 3f;

        /// <summary>
        /// Filled in by StatsSequence just before the sequence runs; Init resets it to zero.
        /// </summary>
        [HideInInspector] public int amount;

        protected DeathScreen deathScreen;

        /// <summary>
        /// Hides the glyph and number and zeroes the amount; a null host is allowed, but then
        /// skipping never applies.
        /// </summary>
        public void Init(DeathScreen _deathScreen = null)
        {
            deathScreen = _deathScreen;

            glyphImg.color = CLEAR;
            amountText.color = Color.clear;
            amountText.text = AmountString(0);
            amount = 0;
        }

        /// <summary>
        /// Fades in and punches the glyph, waits for the punch and a short gap, shows "0", runs the
        /// count on the available host, and then punches the number. Every wait ends early once the
        /// host's skipSequence is set. If there is neither a DeathScreen nor an Ending host, the
        /// count step does not run and the text stays at zero.
        /// </summary>
        public virtual IEnumerator StatSequence(float statFadeTime, Vector3 statPunchAmt,
            float statPunchTime, float timeBetweenNameAndCount, Vector3 countPunchAmt, float countPunchTime,
            Ending endingRun = null)
        {
            glyphImg.color = CLEAR;
            glyphImg.DOFade(1f, statFadeTime).SetUpdate(true);

            Tween namePunchTween = glyphImg.rectTransform.DOPunchScale(statPunchAmt, statPunchTime, 10, 1f).SetUpdate(true);

            // Waits one frame so that the new tween has started before IsPlaying is checked;
            // otherwise the loop could end at once.
            yield return null;
            while (namePunchTween.IsPlaying() && (deathScreen == null || !deathScreen.skipSequence))
            {
                yield return null;
            }

            float t = 0f;
            while (t <= timeBetweenNameAndCount && (deathScreen == null || !deathScreen.skipSequence))
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            amountText.text = AmountString(0);
            amountText.color = Color.white;

            // StatCount is a nested coroutine, so it needs a MonoBehaviour to run on; the death
            // screen wins over the ending host.
            if(deathScreen != null)
            {
                yield return deathScreen.StartCoroutine(StatCount());
            }
            else if (endingRun != null)
            {
                yield return endingRun.StartCoroutine(StatCount());
            }

            Tween amtPunchTween = amountText.rectTransform.DOPunchScale(countPunchAmt, countPunchTime, 10, 1f).SetUpdate(true);
            yield return null;
            while (amtPunchTween.IsPlaying() && (deathScreen == null || !deathScreen.skipSequence))
            {
                yield return null;
            }
        }

        /// <summary>
        /// Turns a raw amount into display text; subclasses override it for time formats.
        /// </summary>
        protected virtual string AmountString(int _amount)
        {
            return _amount.ToString();
        }

        /// <summary>
        /// Tweens an int from 0 to amount over the clamped time and rewrites the text on each
        /// update. Example: amount 10 at 2 per second gives 5 s, clamped to the 3 s max; amount 1
        /// gives 0.5 s, raised to the 1 s min. On skip the tween is completed early, and the final
        /// text is set to the exact amount either way.
        /// </summary>
        protected virtual IEnumerator StatCount()
        {
            float countTime = Mathf.Clamp(amount / countAmtPerSecond, countMinTime, countMaxTime);

            int counter = 0;
            Tween countTween = DOTween.To(() => counter, x => counter = x, amount, countTime).SetUpdate(true).
                OnUpdate(() => { amountText.text = AmountString(counter); }).SetEase(Ease.Linear);
            float t = 0f;
            while (t <= countTime && (deathScreen == null || !deathScreen.skipSequence))
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            if (countTween.IsPlaying())
            {
                countTween.Complete();
            }
            yield return null;
            amountText.text = AmountString(amount);

            yield break;
        }
    }

    /// <summary>
    /// Expects amount in milliseconds (StatsSequence multiplies seconds by 1000) and shows it
    /// through ConvertToTime. Example: 83500 becomes 83.5, which the long cast truncates to 83,
    /// shown as "1:23".
    /// </summary>
    [System.Serializable]
    public class DeathScreenStatTime : DeathScreenStat
    {
        protected override string AmountString(int _amount)
        {
            return ConvertToTime((long)(_amount / 1000f));
        }
    }

    /// <summary>
    /// Counts up by playing the InventoryGrid's item animation, adding one to the number per
    /// animated item, unless skipInventory asks for the plain numeric count.
    /// </summary>
    [System.Serializable]
    public class DeathScreenStatInventory : DeathScreenStat
    {
        [SerializeField] private InventoryGrid itemBar;

        public bool skipInventory;

        protected override string AmountString(int _amount)
        {
            return base.AmountString(_amount);
        }

        protected override IEnumerator StatCount()
        {
            // This branch runs the base tween count, hosted on the item bar's MonoBehaviour.
            if (skipInventory)
            {
                yield return itemBar.StartCoroutine(base.StatCount());
                yield break;
            }

            int counter = 0;
            bool done = false;
            // The first callback runs per item and pre-increments the shown count; the second sets
            // done so the loop below can end.
            itemBar.StartCoroutine(itemBar.AnimatedPopulate(TIME_BETWEEN_ITEMS, () => { amountText.text = AmountString(++counter); }, () => done = true, false));

            while (!done)
            {
                if (deathScreen != null && deathScreen.skipSequence)
                {

                    // Asks the grid to finish its animation at once; the loop then breaks instead
                    // of waiting for the done callback.
                    itemBar.SkipAnimatedPopulate();
                    yield return null;
                    break;
                }
                yield return null;
            }

            yield return null;

            // Final text is the sum of numberCollected over the animated items, not the amount
            // field, so stacked items count in full whether or not the animation was skipped.
            counter = 0;
            foreach (InventoryItem item in itemBar.itemsToAnimate)
            {
                counter += item.data.numberCollected;
            }
            amountText.text = this.AmountString(counter);

            yield break;
        }
    }

    /// <summary>
    /// One verdict step: reaching waterThresholdML millilitres earns judgementWord. fontSize is
    /// kept with the entry but is not read in this class.
    /// </summary>
    [System.Serializable]
    public struct JudgementThreshold
    {
        public int waterThresholdML;
        public string judgementWord;
        public int fontSize;

        public override string ToString()
        {
            return string.Format("Threshold: {0}, Word: {1}", waterThresholdML, judgementWord);
        }
    }

    /// <summary>
    /// Caches the audio source and player 0's Rewired input, hides the ship visuals, records the
    /// ship light base intensity and parses the Ink story; it needs at least one ship light.
    /// </summary>
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        rewiredPlayer = ReInput.players.GetPlayer(0);

        ship.gameObject.SetActive(false);
        beam.gameObject.SetActive(false);
        shipParticles.gameObject.SetActive(false);
        lightStartIntensity = shipLights[0].intensity;
        
        story = new Story(inkJSON.text);
    }

    /// <summary>
    /// Sets up the hidden starting state and then deactivates the object until StartDeathScreen
    /// turns it back on.
    /// </summary>
    void Start()
    {
        InitDeathScreen();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Running clock for the ship light flicker; it is never reset, so the sine phase simply
    /// continues.
    /// </summary>
    private float t;
    bool lightsFlashing;
    /// <summary>
    /// Does two things: it turns a Confirm or Cancel press into skipSequence during the stat phase,
    /// and while flashing is on it moves the ship light intensity along a sine, base ± 0.5 at 5
    /// rad/s, which is about one cycle every 1.26 s of unscaled time.
    /// </summary>
    void Update()
    {
        if(deathScreenOn && doingSequence)
        {
            if(rewiredPlayer.GetButtonDown(CONFIRM) || rewiredPlayer.GetButtonDown(CANCEL))
            {
                skipSequence = true;
            }
        }

        if(lightsFlashing && ship.gameObject.activeInHierarchy)
        {
            t += Time.unscaledDeltaTime;

            const float LIGHT_FLASH_AMP = 0.5f;
            const float LIGHT_FLASH_FREQ = 5f;
            float lightIntensity = lightStartIntensity + Mathf.Sin(t * LIGHT_FLASH_FREQ) * LIGHT_FLASH_AMP;
            foreach(Light _light in shipLights)
            {
                _light.intensity = lightIntensity;
            }
        }
    }

    /// <summary>
    /// Litres, taken from raw water values divided by 100000; DetermineJudgement divides the same
    /// value by 100 for millilitres.
    /// </summary>
    private float maxWaterL;
    private float waterLiters;
    private float startingLiters;
    private float waterForTank;
    /// <summary>
    /// The object is activated before StartCoroutine, because Unity cannot start a coroutine on an
    /// inactive GameObject.
    /// </summary>
    public void StartDeathScreen(bool playerQuit = false, bool ijeoma = false)
    {
        CollisionMeshDictionary.Instance.ClearDictionary();
        gameObject.SetActive(true);
        StartCoroutine(DeathScreenSequence(playerQuit, ijeoma));
    }

    /// <summary>
    /// Master sequence. It saves, plays the exit (instant for a quit, a ship beam-out otherwise,
    /// none when eaten), shows the panel, runs tank, portrait, water and stats, then the appraiser
    /// and buttons, and finally loops until a choice loads a scene.
    /// </summary>
    private IEnumerator DeathScreenSequence(bool playerQuit = false, bool ijeoma = false)
    {
        // Pausing is turned off first so that the pause menu cannot open over the results.
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
        SavedGameManager.instance.SaveGameAll();
        deathScreenOn = true;

        if (playerQuit)
        {
            BillOfSale.instance.FadeMult(false, true);

            // A quit freezes game time; this is why the tweens and timers below use
            // SetUpdate(true) and unscaledDeltaTime.
            Time.timeScale = 0f;
            jCharInterface.instance.movement.ChangeMovmentState(jBaseMovement.eMovementMode.OFF);
            underlay.color = new Color(1, 1, 1, 1);
        }
        else
        {
            if (!ijeoma)
            {
                yield return StartCoroutine(ShipSequence());
            }
            underlay.DOFade(1f, 0.25f).SetUpdate(true);
        }

        jUIControl.m_Instance.ShowWholeUI();
        // Runs before the portrait is chosen, because judgementGood picks the sprite index.
        DetermineJudgement();

        if (jCharInterface.instance.WhoAmI == Character.Stan)
        {
            portraitImage.sprite = stanPortraits[judgementGood ? 1 : 0];
        }
        else
        {
            portraitImage.sprite = sydPortraits[judgementGood ? 1 : 0];
        }
        portraitImage.color = CLEAR;
        portraitImage.rectTransform.localPosition = portraitOffscreenPos;

        LoadingManager.instance.DetermineCurrentController(false);
        jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAll;

        // Waits three frames before the rank scores are sent and the panel slides in.
        for (int i = 0; i < 3; ++i)
        {
            yield return null;
        }

        if (OptionsSettings.gameMode != GameMode.AssistMode)
        {
            long totalKills = 0;
            totalKills = SavedGameManager.instance.GetTotalDragonKills();
            if((bool)ServicesInterface.Instance)
            {
                // Water is passed divided by 100, which by the divisors used here is millilitres.
                ServicesInterface.Instance.AddRankScores((jCharInterface.instance.water / 100), jCharInterface.instance.dragsKilled, totalKills);
            }
        }

        yield return screenRoot.DOAnchorPosY(0f, screenEnterTime, false).SetEase(screenEnterEase,1.1f).SetUpdate(true).WaitForCompletion();

        // From here until the stats end, Confirm or Cancel skips the animations.
        doingSequence = true;

        dave.StartAnims();

        // The tank shows what was held at run start plus this run's water, capped at the saved
        // capacity. Example: a capacity of 50 L, 30 L at start and 25 L earned give 55 L, capped
        // to 50 L.
        maxWaterL = SavedGameManager.instance.maxWater / 100000f;
        waterLiters = jCharInterface.instance.water / 100000f;
        startingLiters = jCharInterface.instance.waterAtStartOfRun / 100000f;
        waterForTank = startingLiters + waterLiters;
        
        if (waterForTank > maxWaterL)
        {
            waterForTank = maxWaterL;
        }

        yield return StartCoroutine(EnterTank());

        portraitImage.DOFade(1f, portraitFadeInTime).SetUpdate(true);
        yield return portraitImage.rectTransform.DOLocalMove(portraitOnScreenPos, portraitEnterTime, false).SetEase(portraitEnterEase,1.33f).SetUpdate(true).WaitForCompletion(); ;

        yield return StartCoroutine(WaterSequence());

        yield return StartCoroutine(StatsSequence());

        // Cleared before the appraiser speaks, so its dialogue does not react to this class's skip
        // input.
        doingSequence = false;
        yield return StartCoroutine(AppraiserSequence(playerQuit, ijeoma));
        yield return StartCoroutine(ButtonsSequence());

        bool selected = false;
        // The lobby button carries the Cancel sprite and the restart button the Confirm sprite, so
        // Cancel loads scene 0 (lobby) and Confirm loads scene 1; the lobbyOnLeft test picks which
        // button to animate.
        while (!selected)
        {
            yield return null;
            if (rewiredPlayer.GetButtonDown(CANCEL))
            {
                jMusic.m_instance.FadeOutAllMusic(0.5f);

                LoadingManager.instance.PlayLoadSong();
                LoadingManager.instance.LoadToScene(0);
                yield return StartCoroutine(LoadingManager.instance.PressButton(lobbyOnLeft ? leftButtonTrans : rightButtonTrans,true));

                selected = true;
            }
            else if (!forceIntoLobby)
            {
                if (rewiredPlayer.GetButtonDown(CONFIRM))
                {
                    jMusic.m_instance.FadeOutAllMusic(0.5f);

                    LoadingManager.instance.PlayLoadSong();
                    LoadingManager.instance.LoadToScene(1);
                    yield return StartCoroutine(LoadingManager.instance.PressButton(lobbyOnLeft ? rightButtonTrans : leftButtonTrans, true));

                    selected = true;
                }
            }
        }
    }    

    /// <summary>
    /// Puts every element in its hidden start state: underlay and portrait clear, tank instanced
    /// for the saved level with its root off screen and no particles, panel at its entry Y, stats
    /// zeroed, lights clear and buttons off screen.
    /// </summary>
    private void InitDeathScreen()
    {
        audioSource.volume = 1f;
        underlay.color = CLEAR;

        portraitImage.color = CLEAR;
        portraitImage.rectTransform.localPosition = portraitOffscreenPos;

        // The prefab name ends with the tank level, so Resources must hold one "Water Tank N" per
        // level.
        GameObject tankObj = Instantiate<GameObject>(Resources.Load<GameObject>(TANKS_PATH + TANKS_PREFIX + SavedGameManager.instance.GetWaterTankLevel()),transform);
        tank = tankObj.GetComponent<DeathScreenTank>();
        tank.transform.localPosition = tank.onScreenPos;
        // Only tweenRoot is placed off screen; EnterTank later tweens it back to local Y 0.
        tank.tweenRoot.localPosition = Vector3.up * tank.offScreenY;

        var emission = tank.waterParticles.emission;
        emission.rateOverTime = 0f;

        screenRoot.anchoredPosition = new Vector2(0f, screenEnterPosY);

        speechBalloon.ClearBalloon(false);

        waterGlyph.color = CLEAR;
        waterAmountText.color = Color.clear;
        waterLText.color = Color.clear;

        // Each stat gets this screen as its host, so it can run coroutines and see skipSequence.
        stats = new List<DeathScreenStat>() { dragonsKilledStat, eggsStat, timeStat, airTimeStat, maxComboStat, enemyKillsStat };
        foreach (DeathScreenStat stat in stats)
        {
            stat.Init(this);
        }
        pacifistHeart.color = CLEAR;
        pacifistHeart.gameObject.SetActive(false);

        appraiserLightL.color = CLEAR;
        appraiserLightR.color = CLEAR;

        Vector3 leftButtonLocalPos = leftButtonTrans.localPosition;
        leftButtonLocalPos.y = buttonOffScreenY;
        leftButtonTrans.localPosition = leftButtonLocalPos;

        Vector3 rightButtonLocalPos = rightButtonTrans.localPosition;
        rightButtonLocalPos.y = buttonOffScreenY;
        rightButtonTrans.localPosition = rightButtonLocalPos;

        doingSequence = false;
        skipSequence = false;
    }

    /// <summary>
    /// Sets the water level and meter to the litres held at run start, then slides the tank in. The
    /// sprite's Y runs from waterMinY when empty to 0 when full; for example, 10 L of 40 L places
    /// it a quarter of the way up.
    /// </summary>
    private IEnumerator EnterTank()
    {
        Vector3 pos = tank.waterSprite.localPosition;
        pos.y = Mathf.Lerp(tank.waterMinY, 0, startingLiters / (SavedGameManager.instance.maxWater / 100000f));
        tank.waterSprite.localPosition = pos;

        tank.meterText.Text = BillOfSale.WaterTextFormater(startingLiters, false, false, false);
                
        yield return null;

        Tween tankEnterTween = tank.tweenRoot.DOLocalMoveY(0f, waterTankEnterTime, false).SetEase(waterTankEnterEase, 1.1f).SetUpdate(true);
        yield return null;
        while(tankEnterTween.IsPlaying() && !skipSequence)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Fades and punches the water glyph, then counts the litres up for clamp(litres / rate, min,
    /// max) seconds, with looping audio, while the tank fill runs alongside it. withTank is false
    /// for the ending screen, which has no tank.
    /// </summary>
    private IEnumerator WaterSequence(bool withTank = true)
    {
        float waterCountTime = Mathf.Clamp(waterLiters / waterCountLPerSecond, waterCountMinTime, waterCountMaxTime);
        waterGlyph.color = CLEAR;
        waterGlyph.DOFade(1f, statFadeTime).SetUpdate(true);

        Tween namePunchTween = waterGlyph.rectTransform.DOPunchScale(statPunchAmt, statPunchTime, 10, 1f).SetUpdate(true);

        yield return null;
        while (namePunchTween.IsPlaying() && !skipSequence)
        {
            yield return null;
        }

        yield return null;

        float t = 0f;
        while(t <= timeBetweenNameAndCount && !skipSequence)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        // The fill is started without a yield, so the tank pours at the same time as the count. If
        // the capped tank amount is below this run's litres, its time is scaled down. Example: 40
        // L counts over clamp(20, 1, 5) = 5 s; a 30 L tank target gives a ratio of 0.75, so 3.75
        // s.
        if (withTank && waterForTank > startingLiters)
        {
            float tankTime = waterCountTime;
            if (waterForTank < waterLiters)
            {
                float ratio = waterForTank / waterLiters;
                tankTime = waterCountTime * ratio;
            }
            StartCoroutine(WaterTankFillSequence(waterForTank, tankTime, startingLiters));
        }

        if(waterLiters > 0)
        {
            audioSource.clip = waterCountSFX;
            audioSource.loop = true;
            audioSource.Play();
        }

        waterAmountText.text = BillOfSale.WaterTextFormater(0f, true, false, true);
        waterAmountText.color = Color.white;
        waterLText.color = Color.white;

        // Zero water skips both the count and the punch, leaving the formatted zero on screen.
        if (waterLiters > 0f)
        {
            Tween waterCountTween = null;
            // If skipping has already started, the tween is not created at all and the final value
            // is shown at once.
            if (!skipSequence)
            {
                float counter = 0f;
                waterCountTween = DOTween.To(() => counter, x => counter = x, waterLiters, waterCountTime).SetUpdate(true).
                    OnUpdate(() => { waterAmountText.text = BillOfSale.WaterTextFormater(counter, true, false, true); });
            }
            else
            {
                waterAmountText.text = BillOfSale.WaterTextFormater(waterLiters, true, false, true);
            }

            yield return null;

            t = 0f;
            while (t <= waterCountTime && !skipSequence)
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }
            
            // On skip the tween is forced to its end and the exact final text is written.
            if (waterCountTween != null && waterCountTween.IsPlaying())
            {
                waterCountTween.Complete();
                waterAmountText.text = BillOfSale.WaterTextFormater(waterLiters, true, false, true);
            }

            // The count loop is faded out over 0.2 s and then stopped.
            audioSource.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(() => { audioSource.Stop(); });

            Tween amtPunchTween = waterAmountText.rectTransform.DOPunchScale(waterStatPunchAmt, waterStatPunchTime, 10, 1f).SetUpdate(true);

            yield return null;
            while (amtPunchTween.IsPlaying() && !skipSequence)
            {
                yield return null;
            }
        }
    }
    
    /// <summary>
    /// Ramps the particle pour up, tweens the water sprite and meter text from the start litres to
    /// the target, and then, if the tank is full, punches and rotates it with a sound. The pour is
    /// skipped when the tank started full or there is nothing to add.
    /// </summary>
    private IEnumerator WaterTankFillSequence(float waterForTank, float waterCountTime, float startingLiters)
    {
        float maxWaterL = SavedGameManager.instance.maxWater / 100000f;
        ParticleSystem.EmissionModule emission = tank.waterParticles.emission;
        emission.rateOverTime = 0f;

        float emissionRate = 0f;
        Tween tween = null;
        // Exact float comparisons; either match means that no level change is shown.
        if (startingLiters != maxWaterL && startingLiters != waterForTank)
        {
            // The emission module is a struct handle, so assigning rateOverTime through it reaches
            // the live particle system on every update.
            Tween startPourTween = DOTween.To(() => emissionRate, x => emissionRate = x, waterPourRate, waterPourStartTime).SetUpdate(true).
                                        OnUpdate(() => { emission.rateOverTime = emissionRate; });
            yield return startPourTween.WaitForCompletion();

            // Same empty-to-full mapping as EnterTank: waterMinY when empty up to 0 at capacity.
            float waterEndPosY = Mathf.Lerp(tank.waterMinY, 0f, waterForTank / maxWaterL);
            tank.waterSprite.DOLocalMoveY(waterEndPosY, waterCountTime, false).SetUpdate(true).SetEase(Ease.OutSine);

            float counter = startingLiters;
            tween = DOTween.To(() => counter, x => counter = x, waterForTank, waterCountTime).SetUpdate(true).
                        OnUpdate(() => { tank.meterText.Text = BillOfSale.WaterTextFormater(counter, false, false, false); });
            yield return tween.WaitForCompletion();
        }

        // A target at or above capacity counts as full, including the case where the tank started
        // full.
        if (waterForTank >= maxWaterL)
        {
            tank.transform.DOPunchScale(Vector3.one * TIME_BETWEEN_ITEMS_SKIP, 1f, 10, 1f).SetUpdate(true);
            tank.transform.DOPunchRotation(Vector3.forward * -3f, 1f, 10, 1f).SetUpdate(true);
            jMusic.m_instance.sound.sfxSelectTank.Play(audioSource, 1f);
        }

        if (tween != null && tween.IsPlaying())
        {
            tween.Complete();
            yield return null;
        }
                
        // Stops new particles once filling is done; particles already emitted finish their lives.
        emission.rateOverTime = 0f;
    }

    /// <summary>
    /// Loads each stat's amount from the character, times as milliseconds, then plays the stats one
    /// after another with a gap between them. With showPacifist and a pacifist run, the first stat
    /// shows pacified dragons with a heart, using the plain count instead of the inventory
    /// animation.
    /// </summary>
    private IEnumerator StatsSequence(bool showPacifist = false)
    {
        timeStat.amount = (int)(jCharInterface.instance.timeOfDeath * 1000);
        airTimeStat.amount = (int)(jCharInterface.instance.maxAirTime * 1000);
        maxComboStat.amount = jCharInterface.instance.bestCombo;

        bool doPacifistStat = showPacifist && jCharInterface.instance.pacifist;
        dragonsKilledStat.amount = doPacifistStat ? jCharInterface.instance.dragsPacifisted : jCharInterface.instance.dragsKilled;
        if (doPacifistStat)
        {
            dragonsKilledStat.skipInventory = true;
        }

        eggsStat.amount = jCharInterface.instance.totalEggs;
        enemyKillsStat.amount = jCharInterface.instance.enemyKills;

        foreach (DeathScreenStat stat in stats)
        {
            if(doPacifistStat && stat == dragonsKilledStat)
            {
                pacifistHeart.gameObject.SetActive(true);
                // This fade has no SetUpdate(true), so it runs on scaled time.
                pacifistHeart.DOFade(1f, 1f);
            }

            yield return StartCoroutine(stat.StatSequence(statFadeTime, statPunchAmt, statPunchTime, timeBetweenNameAndCount, countPunchAmt, countPunchTime));

            float t = 0f;
            while(t <= timeBetweenStats && !skipSequence)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        yield return null;
    }

    /// <summary>
    /// Picks the highest threshold at or below the run's water in millilitres, falling back to the
    /// first entry. Example: with thresholds of 0, 5000 and 20000 and 12000 mL of water, 5000 wins.
    /// Starting at -1 lets a threshold of 0 qualify.
    /// </summary>
    private void DetermineJudgement()
    {
        judgement = judgements[0];
        int judgeThresh = -1;

        float ref_water = jCharInterface.instance.water / 100f;

        foreach (JudgementThreshold thresh in judgements)
        {
            if (ref_water >= thresh.waterThresholdML && thresh.waterThresholdML > judgeThresh)
            {
                judgement = thresh;
                judgeThresh = thresh.waterThresholdML;
            }
        }
        
        judgementGood = (ref_water >= goodJudgementThresh);
    }
        
    /// <summary>
    /// Works out new-content flags first, because they feed both the Ink variables and the button
    /// layout. It then has the appraiser speak either the fixed judgement word or the first line of
    /// the Ink knot, with the talk animation on for as long as the balloon speaks.
    /// </summary>
    private IEnumerator AppraiserSequence(bool quitting, bool killedByIjeoma = false)
    {
		DetermineNewContentOnDeath();

        if (useOldJudgements)
        {
            //Set the proper anim and simple text
            dave.Talk(1);
            yield return StartCoroutine(speechBalloon.Speak(judgement.judgementWord, true, true, true, true));
            dave.Talk(0);
        }
        else
        {
            //Ink literally does all the things
            story.variablesState[IS_SYD] = (jCharInterface.instance.WhoAmI == Character.Syd);
            story.variablesState[QUITTING] = quitting;
            story.variablesState[LOBBY_FORCED] = forceIntoLobby;
            story.variablesState[LOBBY_OPTIONAL] = (newContentInAppRoom && !forceIntoLobby);

            // Read before StoreFirstRunComplete below, so FIRST_RUN is true only on the first run
            // that reaches this point.
            bool firstRun = !SavedGameManager.instance.GetFirstRunComplete();
            story.variablesState[FIRST_RUN] = firstRun;

            story.variablesState[RUN_WATER] = jCharInterface.instance.water / 100000f;
            story.variablesState[RUN_TEETH] = dragonsKilledStat.amount;
            story.variablesState[RUN_EGGS] = eggsStat.amount;
            story.variablesState[RUN_TIME] = Mathf.RoundToInt(jCharInterface.instance.timeOfDeath);
            story.variablesState[RUN_AIRTIME] = Mathf.RoundToInt(jCharInterface.instance.maxAirTime);
            story.variablesState[RUN_COMBO] = jCharInterface.instance.bestCombo;
            story.variablesState[RUN_KILLS] = jCharInterface.instance.enemyKills;

            story.variablesState[TANK_FULL] = jCharInterface.instance.water >= SavedGameManager.instance.maxWater;

            SavedGameManager.instance.StoreFirstRunComplete(true);
            SavedGameManager.instance.SaveGameData();
            
            if (killedByIjeoma)
            {
                story.ChoosePathString(KNOT_IJEOMA);
            }
            else
            {
                story.ChoosePathString(KNOT);
            }
            // Only one Continue is read, so only the first line of output from the chosen knot is
            // spoken.
            string dialog = story.Continue().Trim();

            dave.Talk(1);
            yield return StartCoroutine(speechBalloon.Speak(dialog, true, true, true, true));
            dave.Talk(0);

            // Holds for one second after speaking before the appraiser's audio is muted.
            float t = 0f;
            while (t < 1f)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            daveAudio.volume = 0f;
        }
    }

    /// <summary>
    /// Lays out the Lobby and Restart buttons: lobby on the left by default, swapped to the right
    /// for Xbox icon sets, and alone and centred when the lobby is forced. The buttons then slide
    /// up in a stagger, and when there is new content the light beside the lobby button flashes on.
    /// </summary>
    private IEnumerator ButtonsSequence()
    {
        lobbyOnLeft = true;
        if (!forceIntoLobby)
        {
            if (LoadingManager.controlsIconSet == ControlsIconSet.XboxOne || LoadingManager.controlsIconSet == ControlsIconSet.Xbox)
            {
                lobbyOnLeft = false;
            }
        }

        leftButtonImage.sprite = lobbyOnLeft ? LanteRia.Singleton<LoadingManager>.instance.cancelSprite : LanteRia.Singleton<LoadingManager>.instance.confirmSprite;
        rightButtonImage.sprite = lobbyOnLeft ? LanteRia.Singleton<LoadingManager>.instance.confirmSprite : LanteRia.Singleton<LoadingManager>.instance.cancelSprite;

        leftButtonText.text = lobbyOnLeft ? "LOBBY" : "RESTART";
        rightButtonText.text = lobbyOnLeft ? "RESTART" : "LOBBY";

        appraiserLightL.gameObject.SetActive(lobbyOnLeft);
        appraiserLightR.gameObject.SetActive(!lobbyOnLeft);

        Vector3 leftLocalPos = leftButtonTrans.anchoredPosition;

        if(forceIntoLobby)
        {
            // When the lobby is forced, only the left button moves up, and it always holds the
            // lobby, since lobbyOnLeft stays true in that case.
            leftLocalPos.x = lobbyCenteredX;
        }

        leftLocalPos.y = buttonOffScreenY;
        leftButtonTrans.anchoredPosition = leftLocalPos;

        Vector3 rightLocalPos = rightButtonTrans.localPosition;
        rightLocalPos.y = buttonOffScreenY;
        rightButtonTrans.localPosition = rightLocalPos;

        if(skipSequence)
        {
            // Halves the stored timing fields themselves rather than local copies.
            buttonEnterTime *= 0.5f;
            buttonStaggerTime *= 0.5f;
        }

        if (forceIntoLobby)
        {
            yield return leftButtonTrans.DOLocalMoveY(buttonOnScreenY, buttonEnterTime, false).SetEase(buttonEnterEase).SetUpdate(true).WaitForCompletion();
        }
        else
        {
            leftButtonTrans.DOLocalMoveY(buttonOnScreenY, buttonEnterTime, false).SetEase(buttonEnterEase).SetUpdate(true);
            float t = 0f;
            while (t < buttonStaggerTime)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            yield return rightButtonTrans.DOLocalMoveY(buttonOnScreenY, buttonEnterTime, false).SetEase(buttonEnterEase).SetUpdate(true).WaitForCompletion();
        }

        Image light = lobbyOnLeft ? appraiserLightL : appraiserLightR;
        // The light sits beside the lobby button, so its side follows lobbyOnLeft.
        light.gameObject.SetActive(newContentInAppRoom);
        if (newContentInAppRoom)
        {

            Color clr = light.color;
            clr.a = 0f;
            light.color = clr;

            float t = 0f;
            while (t < timeBeforeLight && !skipSequence)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            audioSource.Stop();
            audioSource.volume = 1f;
            jMusic.m_instance.sound.sfxAppraiserLightOn.Play(audioSource, 1f);
            // clr is captured by the lambdas; the tween changes its alpha and OnUpdate copies it
            // to the image. InFlash with a flashiness of 21 makes it flicker before it settles on.
            DOTween.To(() => clr.a, x => clr.a = x, 1f, appraiserLightOnTime).SetEase(Ease.InFlash, appraiserLightFlashiness, 1f).
                SetUpdate(true).OnUpdate(() => { light.color = clr; });
        }
        yield return null;
    }

    /// <summary>
    /// Sets newContentInAppRoom and forceIntoLobby. A newly earned tooth or an unbought base-tier
    /// shop powerup means new content and forces the lobby. An affordable tank upgrade also means
    /// new content, forcing the lobby if required or if the tank tutorial is unseen. Otherwise an
    /// affordable powerup purchase or upgrade means new content, forcing the lobby only for an
    /// unseen purchase tutorial.
    /// </summary>
    private void DetermineNewContentOnDeath()
    {
        //go through dragon teeth to see if any of them are newly acquired
        foreach(jPowerUpManager.DragonToothType toothType in SavedGameManager.instance.GetDragonTeeth().Keys)
        {
            //special case for Yaga
            if(toothType == jPowerUpManager.DragonToothType.WORLD_6_1)
            {
                // For this tooth, new content means the sweater is not yet on the shelf.
                if(!SavedGameManager.instance.GetYagaSweaterOnShelf())
                {
                    newContentInAppRoom = true;
                    break;
                }
            }
            else//not a yaga, check powerup items
            {
                PowerUpType powerType;
                // Teeth with no powerup mapping are ignored; a mapped powerup still at level 0
                // counts as new.
                if (SavedGameManager.instance.toothToPowerupDict.TryGetValue(toothType, out powerType))
                {
                    if((int)SavedGameManager.instance.GetPowerUps()[powerType].ItemLevel == 0)
                    {
                        newContentInAppRoom = true;
                        break;
                    }
                }
            }
        }

        //go through powerups to see if any of them are newly available
        foreach(PowerUpType powerType in SavedGameManager.instance.GetPowerUps().Keys)
        {
            //make sure that it's a "shop available" powerup
            if(SavedGameManager.instance.defaultPUs.Contains(powerType) ||
                SavedGameManager.instance.comboPUs.Contains(powerType))
            {
                //then make sure that it's not locked in base form and not currently in bought in base tutorial
                //(that popup is immediately found in the shop view menu)
                if(SavedGameManager.instance.GetPowerUps()[powerType].ItemLevel == jPowerUpManager.PowerUpItem.UpgradeTier.BASE &&
                    !SavedGameManager.instance.GetInGameUnlocks().Contains(powerType))
                {
                    newContentInAppRoom = true;
                    break;
                }
            }
        }

        // At this point forcing follows new content exactly; the affordability checks below can
        // only add to either flag.
        forceIntoLobby = newContentInAppRoom;

        //finally, tank and powerup tutorial popups
        SavedGameManager.instance.CheckCanAffordTankUpgrade();
        if(SavedGameManager.instance.canAffordTankUpgrade)
        {
            newContentInAppRoom = true;
            if(SavedGameManager.instance.forceTankUpgrade || !SavedGameManager.instance.GetTankTutorialSeen())
            {
                forceIntoLobby = true;
            }
        }
        else
        {
            SavedGameManager.instance.CheckCanAffordPowerupPurchase();
            SavedGameManager.instance.CheckCanAffordPowerupUpgrade();

            if(SavedGameManager.instance.canAffordPowerupUpgrade || SavedGameManager.instance.canAffordPowerupPurchase)
            {
                newContentInAppRoom = true;
                if (SavedGameManager.instance.canAffordPowerupPurchase && !SavedGameManager.instance.GetPurchaseTutorialSeen())
                {
                    forceIntoLobby = true;
                }
            }
        }
    }

    /// <summary>
    /// Brings the ship in from off screen relative to the camera, and if it ends high enough above
    /// the character, drops the beam and plays the death ring. It then pulls the character into the
    /// beam while shrinking it, fades the beam, winds up, shakes, and flies the ship off with a
    /// camera shake and controller rumble.
    /// </summary>
    private IEnumerator ShipSequence()
    {
        ship.gameObject.SetActive(true);
        beam.gameObject.SetActive(true);
        // Keeping the world position while reparenting, then setting localPosition, places the
        // ship at a camera-relative spot.
        ship.transform.SetParent(CameraManager.instance.transform, true);
        ship.transform.localPosition = shipOffScreenCamOffset;

        lightsFlashing = true;
                
        yield return null;

        Vector3 beamPos = beam.transform.position;
        // Beam and mask sit one unit nearer the camera in Z than the character, so they draw over
        // it.
        beamPos.z = jCharInterface.instance.transform.position.z - 1f;
        beam.transform.position = beamPos;
        Vector3 maskLocalPos = beamMask.transform.localPosition;
        maskLocalPos.y = beamMaskOffPosY;
        beamMask.localPosition = maskLocalPos;
        Vector3 maskPos = beamMask.position;
        maskPos.z = beamPos.z;
        beamMask.position = maskPos;

        yield return null;

        float t = 0f;
        while(t < beatBeforeShip)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }
        
        shipAudioSource.Play();
        yield return ship.DOLocalMove(shipOnScreenPlayerOffset, shipFlyOnTime, false).SetEase(shipFlyOnEase).SetUpdate(true).WaitForCompletion();

        const float YCHECK_BUFF = 30f;
        // The beam, ring and pause are played only if the ship hovers more than 30 units above the
        // character; the beam-up below runs in either case.
        bool doBeam = ship.position.y > jCharInterface.instance.transform.position.y + YCHECK_BUFF;
        if (doBeam)
        {
            beamMask.DOLocalMoveY(beamMaskOnPosY, beamOnTime, false).SetUpdate(true);
            t = 0f;
            while(t < timeBetweenBeamAndRing)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            jCharInterface.instance.DeathRing(ringOnTime);
            t = 0f;
            while(t < ringOnTime)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }

            t = 0f;
            while (t < beatBeforeBeam)
            {
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        jCharInterface.instance.StopBubbleSFX(playerBeamUpTime);
        jCharInterface.instance.transform.DOMove(beam.transform.position, playerBeamUpTime, false).SetUpdate(true);
        jCharInterface.instance.transform.DOScale(0f, playerBeamUpTime).SetUpdate(true);
        t = 0f;
        // A fixed half second of waiting before the beam fades, separate from playerBeamUpTime.
        while(t < 0.5f)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        yield return beam.DOFade(0f, beamOffTime).SetEase(Ease.InFlash, 21f, 1f).SetUpdate(true).WaitForCompletion();

        // Flashing stops, and the intensities are reset a frame later, so Update no longer
        // overwrites the wind-up tween.
        lightsFlashing = false;
        yield return null;

        foreach (Light _light in shipLights)
        {
            _light.intensity = 1f;
        }

        yield return null;

        foreach (Light _light in shipLights)
        {
            _light.DOIntensity(shipLightsWindUpAmt, shipExitWindUpTime - TIME_BETWEEN_ITEMS_SKIP).SetEase(Ease.InFlash, 21, 1f).SetUpdate(true);
        }

        // Relative move, so the ship pulls back by shipExitWindUpDist from wherever it hovered.
        yield return ship.DOLocalMoveX(shipExitWindUpDist, shipExitWindUpTime, false).SetUpdate(true).SetRelative(true).SetEase(shipWindUpEase).WaitForCompletion();
        yield return ship.DOShakePosition(shipWindUpShakeTime, shipWindUpShakeAmt,20, 90, false, true).SetUpdate(true).SetEase(Ease.InQuart).WaitForCompletion();

        shipParticles.gameObject.SetActive(true);
        CameraManager.instance.StartShake(shipExitScreenShakeTime, shipExitScreenShakeAmt);
        jCharInterface.instance.movement.SetVibration(10, true, shipExitScreenShakeTime);
        yield return ship.DOLocalMove(shipFlyAwayCamOffset, shipFlyOffTime, false).SetEase(shipFlyOffEase).SetUpdate(true).WaitForCompletion();

        // Only emission stops, so the trail already emitted fades out on its own.
        shipParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    /// <summary>
    /// Flies the ship across the camera view from shipFlybyStart to shipFlybyEnd over one second at
    /// constant speed, with particles, screen shake and rumble.
    /// </summary>
    public IEnumerator ShipFlyby()
    {
        ship.gameObject.SetActive(true);
        ship.transform.SetParent(CameraManager.instance.transform, true);
        ship.transform.localPosition = shipFlybyStart;
        
        foreach (Light _light in shipLights)
        {
            _light.intensity = 1f;
        }

        yield return null;

        shipAudioSource.Play();

        shipParticles.gameObject.SetActive(true);
        CameraManager.instance.StartShake(shipExitScreenShakeTime, shipExitScreenShakeAmt);
        jCharInterface.instance.movement.SetVibration(10, true, shipExitScreenShakeTime);
        const float FLYBY_TIME = 1f;
        yield return ship.DOLocalMove(shipFlybyEnd, FLYBY_TIME, false).SetEase(Ease.Linear).SetUpdate(true).WaitForCompletion();

        shipParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        yield return null;
    }

    /// <summary>
    /// Reuses the water count and stats for an ending screen: it hides the listed objects, slows
    /// the counts, places the content and plays water without the tank, then the stats with
    /// pacifist display.
    /// </summary>
    public IEnumerator EndingScreenSequence()
    {
        gameObject.SetActive(true);

        yield return null;

        foreach(GameObject go in deactivateForEnding)
        {
            go.SetActive(false);
        }

        // With min raised to max, clamp(x, max, max) makes every count last exactly the max time.
        waterCountMinTime = waterCountMaxTime;
        waterCountLPerSecond *= 0.25f;
        foreach (DeathScreenStat stat in stats)
        {
            stat.countMinTime = stat.countMaxTime;
            stat.countAmtPerSecond *= 0.25f;
        }

        const float OFFSCREEN_Y = 2000f;
        const float ONSCREEN_Y = 1450;
        const float X = 300;
        Vector2 pos = new Vector2(X, OFFSCREEN_Y);
        // The off-screen Y is replaced at once, so the content starts on screen at (300, 1450).
        pos.y = ONSCREEN_Y;
        screenContentParent.localPosition = pos;

        // Only the litres are set here; the tank-related fields are not read because WaterSequence
        // gets false.
        waterLiters = jCharInterface.instance.water / 100000f;
        yield return StartCoroutine(WaterSequence(false));
        yield return StartCoroutine(StatsSequence(true));
    }
    
    /// <summary>
    /// Slides the ending content 2000 units up or down over 3 s; this tween has no SetUpdate(true),
    /// so it follows scaled time.
    /// </summary>
    public void EndingScreenOff(bool goUp)
    {
        const float OFFSCREEN_Y = 2000f;
        const float MOVE_TIME = 3f;
        screenContentParent.DOLocalMoveY(goUp ? OFFSCREEN_Y : -OFFSCREEN_Y, MOVE_TIME, false).SetEase(Ease.InSine);
    }
}
