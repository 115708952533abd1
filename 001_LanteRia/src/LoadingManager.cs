using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using LanteRia;

/// <summary>
/// Build indices: 0 is the main menu, 1 the main loader, and world N is N + 1, loaded additively
/// on top of the main loader.
/// </summary>
public class LoadingManager : Singleton<LoadingManager>
{
    #region Statics
    public static GameState CurrentGameState = GameState.MainMenu;
    public static bool LOADING = false; // raised and cleared by jLevelManager around its world loads and warps
    public static ControlsIconSet controlsIconSet = ControlsIconSet.Keyboard;
    #endregion

    #region Scenes
    public const int MAIN_MENU_SCENE = 0;
    public const int MAIN_LOADER_SCENE = 1;

    [Header("Scenes")]
    [SerializeField] private int creditsScene = 8;

    [HideInInspector]
    public int currentWorld = 1; // 1-based
    [HideInInspector]
    public Scene currentScene;
    [HideInInspector]
    public bool isLoading = false;
    [HideInInspector]
    public bool isLoadingToWorld = false;
    /// <summary>
    /// True between loads, and also once EndSceneLoad starts its fade-out.
    /// </summary>
    public bool loadingComplete { get { return !isLoading; } }
    /// <summary>
    /// Set when the last scene load left the main loader, so the main menu returns to the lobby
    /// instead of playing the title.
    /// </summary>
    [HideInInspector]
    public bool comingFromMainLoader = false;
    /// <summary>
    /// True from a world load until the first dragon of that world is finished.
    /// </summary>
    [HideInInspector]
    public bool firstDragonThisWorld = true;

    public event Action OnPreWorldLoaded;
    #endregion

    #region Audio
    [Header("Audio")]
    public AudioSource mainMenuAudioSource;
    public AudioSource endingsAudioSource;
    [SerializeField] private AudioClip loadSong;
    #endregion

    #region Load Screen
    [Header("Load Screen")]
    [SerializeField] private Image loadFade;
    [SerializeField] private float loadFadeTime = 0.5f;
    [SerializeField] private CanvasGroup loadIcon;
    [SerializeField] private Text loadText;
    [SerializeField] private float loadIconFadeTime = 0.33f;
    [SerializeField] private Image saveIcon;

    /// <summary>
    /// Kept from StartSaveIcon so EndSaveIcon fades out over the same time. Before any
    /// StartSaveIcon it is 0 and the fade-out is instant.
    /// </summary>
    private float saveIconFadeTime;
    private GameObject loadTipPage;
    private Tween loadFadeTween, loadIconTween, saveIconTween, musicTween;
    #endregion

    #region Button Prompts
    [Serializable]
    public class ButtonIcons
    {
        public Sprite confirm;
        public Sprite cancel;
        public Sprite cancelRadial;
    }

    [Header("Button Prompts")]
    [SerializeField] private ButtonIcons[] buttonIcons = new ButtonIcons[0]; // in ControlsIconSet order
    [SerializeField] private CanvasGroup confirmPrompt;
    [SerializeField] private Image confirmButton;
    [SerializeField] private CanvasGroup cancelPrompt;
    [SerializeField] private Image cancelButton;
    [SerializeField] private Image cancelButtonRadial;
    [SerializeField] private Text cancelButtonText;
    [SerializeField] private CanvasGroup nextPrompt;
    [SerializeField] private Image nextButton;

    [HideInInspector]
    public Sprite confirmSprite;
    [HideInInspector]
    public Sprite cancelSprite;
    [HideInInspector]
    public Sprite cancelRadialSprite;

    private const float PRESS_AMOUNT = 7f;
    private const float PRESS_TIME = 0.1f;

    private Vector3 confirmRestPos, cancelRestPos, nextRestPos;
    private Tween confirmTween, cancelTween, nextTween;
    #endregion

    #region Galleries
    [Header("Controls Gallery")]
    [SerializeField] private GameObject controlsGallery;
    [SerializeField] private GameObject[] controlsPagesSyd = new GameObject[0];
    [SerializeField] private GameObject[] controlsPagesStan = new GameObject[0];

    [Header("Tips Gallery")]
    [SerializeField] private GameObject tipsGallery;
    [SerializeField] private GameObject[] tipPages = new GameObject[0]; // each page is named by its tip's tipName
    [SerializeField] private PowerupTip[] powerupTips = new PowerupTip[0];

    private List<GameObject> controlsPages = new List<GameObject>();
    private int currentControlsPage;
    private List<GameObject> galleryTips = new List<GameObject>();
    private int currentTip;
    #endregion

    #region MonoBehaviours
    protected override void Awake()
    {
        base.Awake();
        // Only the singleton instance is kept across loads and set up. Other copies return here.
        if (instance != this)
        {
            return;
        }
        DontDestroyOnLoad(gameObject);

        // The scene the game starts in: straight into the main loader only happens when debugging.
        currentScene = SceneManager.GetActiveScene();
        DebugControlManager.startedInMainLoader = currentScene.buildIndex == MAIN_LOADER_SCENE;
        CurrentGameState = DebugControlManager.startedInMainLoader ? GameState.Running : GameState.MainMenu;

        // Rest positions are taken before any press moves the buttons. Every pressed position is a
        // rest position plus the press offset.
        if (confirmButton != null) confirmRestPos = confirmButton.rectTransform.localPosition;
        if (cancelButton != null) cancelRestPos = cancelButton.rectTransform.localPosition;
        if (nextButton != null) nextRestPos = nextButton.rectTransform.localPosition;

        if (loadFade != null) loadFade.color = new Color(0f, 0f, 0f, 0f);
        if (loadIcon != null) loadIcon.alpha = 0f;
        if (saveIcon != null) saveIcon.color = new Color(1f, 1f, 1f, 0f);
        if (confirmPrompt != null) confirmPrompt.alpha = 0f;
        if (cancelPrompt != null) cancelPrompt.alpha = 0f;
        if (nextPrompt != null) nextPrompt.alpha = 0f;
        if (cancelButtonRadial != null) cancelButtonRadial.fillAmount = 0f;
        if (controlsGallery != null) controlsGallery.SetActive(false);
        if (tipsGallery != null) tipsGallery.SetActive(false);
        HidePages(controlsPagesSyd);
        HidePages(controlsPagesStan);
        HidePages(tipPages);

        // Picks prompt sprites for whichever pad is connected at start.
        DetermineCurrentController();
    }
    #endregion

    #region Scene Loading
    /// <summary>
    /// A call made while a load is running is dropped, not queued.
    /// </summary>
    public void LoadToScene(int scene, bool playLoadSong = false, bool fadeEndingsAudio = false)
    {
        if (isLoading)
        {
            return;
        }
        StartCoroutine(LoadToSceneCo(scene, playLoadSong, fadeEndingsAudio));
    }

    /// <summary>
    /// The Earth's core ending comes here with its comic still up (EndingComic keeps itself through
    /// the load).
    /// </summary>
    public void LoadToCredits(bool ecEnding)
    {
        if (isLoading)
        {
            return;
        }
        StartCoroutine(LoadToCreditsCo(ecEnding));
    }

    /// <summary>
    /// For the main loader, the load screen stays up through both the Single load and world 1's
    /// additive load. It only fades in EndSceneLoad.
    /// </summary>
    private IEnumerator LoadToSceneCo(int scene, bool playLoadSong, bool fadeEndingsAudio)
    {
        if (playLoadSong)
        {
            PlayLoadSong();
        }
        if (fadeEndingsAudio && endingsAudioSource != null)
        {
            endingsAudioSource.DOFade(0f, loadFadeTime).SetUpdate(true);
        }

        bool toRun = scene == MAIN_LOADER_SCENE;
        if (toRun)
        {
            // Set before the main loader wakes, since its pieces read the world as they start.
            currentWorld = 1;
            firstDragonThisWorld = true;
        }
        yield return StartCoroutine(LoadSceneCo(scene, toRun ? GameState.Running : GameState.MainMenu, toRun));

        if (toRun)
        {
            // The inventory may not exist in the loaded scene.
            if (Singleton<Inventory>.instance != null)
            {
                Singleton<Inventory>.instance.InitInventory();
            }
            // World 1 is the scene after the main loader.
            yield return StartCoroutine(LoadToWorld(MAIN_LOADER_SCENE + 1, false));
        }

        yield return StartCoroutine(EndSceneLoad());
    }

    /// <summary>
    /// The comic is turned off while the load screen still covers the credits scene. Credits start
    /// only after the load screen has faded out.
    /// </summary>
    private IEnumerator LoadToCreditsCo(bool ecEnding)
    {
        yield return StartCoroutine(LoadSceneCo(creditsScene, GameState.Credits, false));

        EndingComic comic = ecEnding ? FindObjectOfType<EndingComic>() : null;
        if (comic != null)
        {
            yield return StartCoroutine(comic.ComicOff());
            Destroy(comic.gameObject);
        }

        yield return StartCoroutine(EndSceneLoad());

        Credits credits = FindObjectOfType<Credits>();
        if (credits != null)
        {
            credits.StartCredits();
        }
    }

    /// <summary>
    /// isLoading is raised first so LoadToScene and LoadToCredits calls during the load return.
    /// comingFromMainLoader must be read before the Single load unloads the main loader.
    /// </summary>
    private IEnumerator LoadSceneCo(int scene, GameState toState, bool showTip)
    {
        isLoading = true;
        comingFromMainLoader = SceneManager.GetSceneByBuildIndex(MAIN_LOADER_SCENE).isLoaded;

        yield return StartCoroutine(FadeLoadScreen(true));
        yield return StartCoroutine(StartLoadIcon(showTip, false));

        // Fades run on unscaled time, but the new scene must not inherit a paused or slowed time
        // scale.
        Time.timeScale = 1f;
        CurrentGameState = toState;

        // Single mode replaces every loaded scene, including the main loader and any world on top
        // of it.
        AsyncOperation load = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single);
        while (load.isDone == false)
        {
            yield return null;
        }
        currentScene = SceneManager.GetSceneByBuildIndex(scene);
    }

    private IEnumerator EndSceneLoad()
    {
        isLoading = false;
        yield return StartCoroutine(CloseLoadIcon());
        yield return StartCoroutine(FadeLoadScreen(false));
    }

    /// <summary>
    /// worldScene is a build index: the world number plus one.
    /// </summary>
    public IEnumerator LoadToWorld(int worldScene, bool specialWarpToEC)
    {
        isLoadingToWorld = true;

        // Listeners run while the old world is still loaded.
        if (OnPreWorldLoaded != null)
        {
            OnPreWorldLoaded();
        }

        if (currentScene.IsValid() && currentScene.buildIndex > MAIN_LOADER_SCENE)
        {
            AsyncOperation unload = SceneManager.UnloadSceneAsync(currentScene);
            while (unload.isDone == false)
            {
                yield return null;
            }
        }

        // Set before the world wakes, since its pieces read the world as they start.
        currentWorld = worldScene - 1;
        firstDragonThisWorld = true;

        AsyncOperation load = SceneManager.LoadSceneAsync(worldScene, LoadSceneMode.Additive);
        while (load.isDone == false)
        {
            yield return null;
        }

        // What the world spawns belongs to its scene and goes when the world is unloaded.
        currentScene = SceneManager.GetSceneByBuildIndex(worldScene);
        SceneManager.SetActiveScene(currentScene);

        // One frame so the world's objects have started (its LevelInfoLoader hands its dragons to
        // jSpawnMangager) before the caller goes on to LoadWorld.
        yield return null;

        isLoadingToWorld = false;
    }

    private IEnumerator FadeLoadScreen(bool fadeIn)
    {
        if (loadFade == null)
        {
            yield break;
        }
        // Killing the last fade first keeps an unfinished fade in the other direction from
        // fighting this one.
        KillTween(loadFadeTween);
        // SetUpdate(true) runs the fade on unscaled time, so it finishes even with the time scale
        // at 0.
        loadFadeTween = loadFade.DOFade(fadeIn ? 1f : 0f, loadFadeTime).SetUpdate(true);
        yield return loadFadeTween.WaitForCompletion();
    }
    #endregion

    #region Load and Save Icons
    /// <summary>
    /// noText hides the loading text. A queued tip is shown before the icon fades in, so it is up
    /// for the whole load.
    /// </summary>
    public IEnumerator StartLoadIcon(bool showTip, bool noText)
    {
        if (loadText != null)
        {
            loadText.enabled = !noText;
        }
        if (showTip)
        {
            ShowQueuedTip();
        }
        if (loadIcon != null)
        {
            KillTween(loadIconTween);
            loadIconTween = loadIcon.DOFade(1f, loadIconFadeTime).SetUpdate(true);
            yield return loadIconTween.WaitForCompletion();
        }
    }

    public IEnumerator CloseLoadIcon()
    {
        if (loadIcon != null)
        {
            KillTween(loadIconTween);
            loadIconTween = loadIcon.DOFade(0f, loadIconFadeTime).SetUpdate(true);
            yield return loadIconTween.WaitForCompletion();
        }
        // The tip is hidden only after the icon has faded. It is then cleared so the next load
        // picks the next queued tip.
        if (loadTipPage != null)
        {
            loadTipPage.SetActive(false);
            loadTipPage = null;
        }
    }

    /// <summary>
    /// Nothing waits for this fade. The fade time is remembered for EndSaveIcon.
    /// </summary>
    public void StartSaveIcon(float fadeTime)
    {
        saveIconFadeTime = fadeTime;
        if (saveIcon == null)
        {
            return;
        }
        KillTween(saveIconTween);
        saveIconTween = saveIcon.DOFade(1f, fadeTime).SetUpdate(true);
    }

    public void EndSaveIcon()
    {
        if (saveIcon == null)
        {
            return;
        }
        KillTween(saveIconTween);
        saveIconTween = saveIcon.DOFade(0f, saveIconFadeTime).SetUpdate(true);
    }
    #endregion

    #region Music
    public void PlayLoadSong()
    {
        // A running music fade is killed so it cannot keep lowering the load song's volume.
        KillTween(musicTween);
        mainMenuAudioSource.clip = loadSong;
        mainMenuAudioSource.loop = true;
        mainMenuAudioSource.volume = 1f;
        mainMenuAudioSource.Play();
    }

    public void FadeAndQueueBGM(AudioClip clip, float fadeTime)
    {
        StartCoroutine(FadeAndQueueBGMCo(clip, fadeTime));
    }

    private IEnumerator FadeAndQueueBGMCo(AudioClip clip, float fadeTime)
    {
        KillTween(musicTween);
        // A stopped source swaps clips at once, with no fade.
        if (mainMenuAudioSource.isPlaying)
        {
            musicTween = mainMenuAudioSource.DOFade(0f, fadeTime).SetUpdate(true);
            yield return musicTween.WaitForCompletion();
        }
        mainMenuAudioSource.Stop();
        mainMenuAudioSource.clip = clip;
        mainMenuAudioSource.loop = true;
        // A fade-out left the volume at 0, so it is reset for the new clip.
        mainMenuAudioSource.volume = 1f;
        mainMenuAudioSource.Play();
    }
    #endregion

    #region Controller
    /// <summary>
    /// Only the first non-empty joystick name counts. With none, the keyboard set is used.
    /// </summary>
    public void DetermineCurrentController(bool updatePrompts = true)
    {
        controlsIconSet = ControlsIconSet.Keyboard;
        foreach (string joystick in Input.GetJoystickNames())
        {
            if (string.IsNullOrEmpty(joystick))
            {
                continue;
            }
            string padName = joystick.ToLower();
            if (padName.Contains("xbox one"))
            {
                controlsIconSet = ControlsIconSet.XboxOne;
            }
            else
            {
                // Other pads are read as Xbox 360 style pads.
                controlsIconSet = ControlsIconSet.Xbox;
            }
            break;
        }

        int set = (int)controlsIconSet;
        // A set with no entry in buttonIcons keeps the sprites already chosen.
        if (set < buttonIcons.Length)
        {
            confirmSprite = buttonIcons[set].confirm;
            cancelSprite = buttonIcons[set].cancel;
            cancelRadialSprite = buttonIcons[set].cancelRadial;
        }

        if (updatePrompts)
        {
            if (confirmButton != null) confirmButton.sprite = confirmSprite;
            if (cancelButton != null) cancelButton.sprite = cancelSprite;
            if (cancelButtonRadial != null) cancelButtonRadial.sprite = cancelRadialSprite;
            // The next prompt uses the confirm sprite.
            if (nextButton != null) nextButton.sprite = confirmSprite;
        }
    }
    #endregion

    #region Button Prompts
    public void ShowConfirmButton(bool show, float fadeTime = 0f)
    {
        confirmTween = FadePrompt(confirmPrompt, confirmTween, show, fadeTime);
    }

    public IEnumerator ShowConfirmButtonCo(bool show, float fadeTime = 0f)
    {
        ShowConfirmButton(show, fadeTime);
        if (confirmTween != null)
        {
            yield return confirmTween.WaitForCompletion();
        }
    }

    public void ShowCancelButton(bool show, float fadeTime = 0f)
    {
        cancelTween = FadePrompt(cancelPrompt, cancelTween, show, fadeTime);
    }

    public void SetCancelButtonText(string text)
    {
        cancelButtonText.text = text;
    }

    /// <summary>
    /// A fadeTime of 0 or less snaps the alpha and returns null. ShowConfirmButtonCo then has
    /// nothing to wait for. The old tween is killed first so it cannot override the snap.
    /// </summary>
    private Tween FadePrompt(CanvasGroup prompt, Tween tween, bool show, float fadeTime)
    {
        KillTween(tween);
        if (fadeTime <= 0f)
        {
            prompt.alpha = show ? 1f : 0f;
            return null;
        }
        return prompt.DOFade(show ? 1f : 0f, fadeTime).SetUpdate(true);
    }

    /// <summary>
    /// Stays down until ReleaseButton, with no timed release.
    /// </summary>
    public IEnumerator PressButton()
    {
        cancelButton.rectTransform.localPosition = cancelRestPos + Vector3.down * PRESS_AMOUNT;
        yield break;
    }

    public IEnumerator ReleaseButton()
    {
        cancelButton.rectTransform.localPosition = cancelRestPos;
        yield break;
    }

    public IEnumerator PressNextButton()
    {
        nextButton.rectTransform.localPosition = nextRestPos + Vector3.down * PRESS_AMOUNT;
        yield break;
    }

    public IEnumerator ReleaseNextButton()
    {
        nextButton.rectTransform.localPosition = nextRestPos;
        yield break;
    }

    /// <summary>
    /// Releases after PRESS_TIME real seconds, so it works while the game is paused.
    /// </summary>
    public IEnumerator PressButton(bool confirm)
    {
        RectTransform button = confirm ? confirmButton.rectTransform : cancelButton.rectTransform;
        Vector3 restPos = confirm ? confirmRestPos : cancelRestPos;
        button.localPosition = restPos + Vector3.down * PRESS_AMOUNT;
        yield return new WaitForSecondsRealtime(PRESS_TIME);
        button.localPosition = restPos;
    }

    /// <summary>
    /// The rest position is wherever the button is on entry. A press with release false leaves it
    /// down, and a later call takes that lowered spot as its rest.
    /// </summary>
    public IEnumerator PressButton(RectTransform button, bool release)
    {
        Vector3 restPos = button.localPosition;
        button.localPosition = restPos + Vector3.down * PRESS_AMOUNT;
        if (!release)
        {
            yield break;
        }
        yield return new WaitForSecondsRealtime(PRESS_TIME);
        button.localPosition = restPos;
    }

    public void StartHoldCancel()
    {
        cancelButton.rectTransform.localPosition = cancelRestPos + Vector3.down * PRESS_AMOUNT;
        cancelButtonRadial.fillAmount = 0f;
    }

    public void UpdateHoldCancel(float normalized)
    {
        // Fill is clamped to 0..1, so held time past the threshold cannot overfill the ring.
        cancelButtonRadial.fillAmount = Mathf.Clamp01(normalized);
    }

    public void EndHoldCancel()
    {
        cancelButton.rectTransform.localPosition = cancelRestPos;
        cancelButtonRadial.fillAmount = 0f;
    }
    #endregion

    #region Controls Gallery
    /// <summary>
    /// character is a Character as an int, or -1 for both characters' pages.
    /// </summary>
    public void ShowControlsGallery(int character)
    {
        DetermineCurrentController();

        HidePages(controlsPagesSyd);
        HidePages(controlsPagesStan);
        controlsPages.Clear();
        // -1 passes both tests and gets Syd's pages, then Stan's.
        if (character != (int)Character.Stan)
        {
            controlsPages.AddRange(controlsPagesSyd);
        }
        if (character != (int)Character.Syd)
        {
            controlsPages.AddRange(controlsPagesStan);
        }

        currentControlsPage = 0;
        controlsGallery.SetActive(true);
        // With no pages, nothing is shown, and AdvanceControlsGallery returns early.
        ShowPage(controlsPages, currentControlsPage);
        nextTween = FadePrompt(nextPrompt, nextTween, true, 0.2f);
    }

    public void AdvanceControlsGallery()
    {
        if (controlsPages.Count == 0)
        {
            return;
        }
        // Wraps from the last page back to the first.
        currentControlsPage = (currentControlsPage + 1) % controlsPages.Count;
        ShowPage(controlsPages, currentControlsPage);
    }

    public void CloseControlsGallery()
    {
        HidePages(controlsPages);
        controlsGallery.SetActive(false);
        nextTween = FadePrompt(nextPrompt, nextTween, false, 0.2f);
    }
    #endregion

    #region Tips
    public void ShowTipsGallery(int character)
    {
        DetermineCurrentController();

        HidePages(tipPages);
        galleryTips.Clear();
        foreach (GameObject page in tipPages)
        {
            if (TipFitsCharacter(page.name, character))
            {
                galleryTips.Add(page);
            }
        }

        currentTip = 0;
        tipsGallery.SetActive(true);
        ShowPage(galleryTips, currentTip);
        nextTween = FadePrompt(nextPrompt, nextTween, true, 0.2f);
    }

    public void AdvanceTips()
    {
        NextTip(1);
    }

    public void NextTip(int dir)
    {
        if (galleryTips.Count == 0)
        {
            return;
        }
        // Adding Count keeps the result non-negative when stepping back. Example: tip 0 of 5 with
        // dir -1 gives 4. This holds only for dir of -Count or more.
        currentTip = (currentTip + dir + galleryTips.Count) % galleryTips.Count;
        ShowPage(galleryTips, currentTip);
    }

    public void CloseTipsGallery()
    {
        HidePages(galleryTips);
        tipsGallery.SetActive(false);
        nextTween = FadePrompt(nextPrompt, nextTween, false, 0.2f);
    }

    /// <summary>
    /// Every tip for this powerup not yet queued is appended, so repeat pickups add nothing. A
    /// missing queue starts empty.
    /// </summary>
    public void QueuePowerupTip(PowerUpType powerup)
    {
        SavedGameManager save = Singleton<SavedGameManager>.instance;
        List<string> queue = save.GetTipsQueue() == null ? new List<string>() : new List<string>(save.GetTipsQueue());
        foreach (PowerupTip tip in powerupTips)
        {
            if (tip.powerup == powerup && !queue.Contains(tip.tipName))
            {
                queue.Add(tip.tipName);
            }
        }
        save.StoreTipsQueue(queue);
    }

    /// <summary>
    /// Shows the first queued tip that has a page and fits the active character. Only that tip is
    /// removed and stored as the last tip. Tips that do not fit stay queued for a later load.
    /// </summary>
    private void ShowQueuedTip()
    {
        SavedGameManager save = Singleton<SavedGameManager>.instance;
        if (save == null || save.GetTipsQueue() == null)
        {
            return;
        }

        List<string> queue = new List<string>(save.GetTipsQueue());
        int character = save.GetActiveCharacter();
        for (int i = 0; i < queue.Count; i++)
        {
            // Queued names are matched against page GameObject names.
            GameObject page = Array.Find(tipPages, p => p.name == queue[i]);
            if (page != null && TipFitsCharacter(page.name, character))
            {
                loadTipPage = page;
                loadTipPage.SetActive(true);
                save.StoreLastTipName(queue[i]);
                queue.RemoveAt(i);
                save.StoreTipsQueue(queue);
                return;
            }
        }
    }

    /// <summary>
    /// A negative character matches every tip. Tips not in powerupTips fit everyone. Only a
    /// characterExclusive tip for another character is rejected.
    /// </summary>
    private bool TipFitsCharacter(string tipName, int character)
    {
        if (character < 0)
        {
            return true;
        }
        foreach (PowerupTip tip in powerupTips)
        {
            if (tip.tipName == tipName && tip.characterExclusive && (int)tip.character != character)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Helpers
    private void KillTween(Tween tween)
    {
        if (tween != null)
        {
            tween.Kill();
        }
    }

    /// <summary>
    /// An index outside the list hides every page.
    /// </summary>
    private void ShowPage(List<GameObject> pages, int index)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            pages[i].SetActive(i == index);
        }
    }

    private void HidePages(IEnumerable<GameObject> pages)
    {
        foreach (GameObject page in pages)
        {
            page.SetActive(false);
        }
    }
    #endregion
}
