/*
 * Drives the loading manager through scene loads, world warps, the credits and its load-screen
 * galleries, checking scene, state and page activity after each step. Each test resets the kit and
 * then calls LoadManager, which registers the build indices and builds the manager and save inside
 * a scene load; the static fields it fills hold nothing usable before that call. HostLoop advances
 * frames or seconds so the manager's coroutines and fades can finish before the asserts read their
 * results. Scene checks go through Loaded, which asks the scene manager by build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class LoadingTests : GameTest
    {
        /// <summary>
        /// Registered under this index and checked against the manager's currentScene after
        /// LoadToCredits, so it has to match the index the manager itself loads for the credits.
        /// </summary>
        const int CREDITS_SCENE = 8;

        /// <summary>
        /// Static so the helpers can reach the objects built in the scene-load callback; each test
        /// overwrites them through LoadManager, so they are stale or null until it runs.
        /// </summary>
        static LoadingManager loading;
        static Image loadFade;
        /// <summary>
        /// Kept so a test can check by reference that the manager puts this exact clip on the menu
        /// music source.
        /// </summary>
        static AudioClip loadSong;

        /// <summary>
        /// The scenes as the callers number them: 0 main menu, 1 main loader, world N at N + 1,
        /// credits at the manager's creditsScene; then the manager itself with its load screen,
        /// menu music and the save that the tips are queued in.
        /// </summary>
        static void LoadManager(System.Action extra = null)
        {
            HostLoop.RegisterScene(LoadingManager.MAIN_MENU_SCENE, "MainMenu", null);
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE, "MainLoader", null);
            HostLoop.RegisterScene(2, "World1", null);
            HostLoop.RegisterScene(3, "World2", null);
            HostLoop.RegisterScene(CREDITS_SCENE, "Credits", null);
            // Every object is created inside the load callback so it belongs to the loaded scene;
            // extra runs last, once the manager's fields are set, so it can add children under
            // loading.transform.
            GameKit.LoadScene(() =>
            {
                loading = GameKit.Add<LoadingManager>("LoadingManager");
                loadFade = GameKit.Add<Image>("LoadFade", loading.transform);
                GameKit.Set(loading, "loadFade", loadFade);
                GameKit.Set(loading, "loadIcon", GameKit.Add<CanvasGroup>("LoadIcon", loading.transform));
                GameKit.Set(loading, "loadSong", loadSong = new AudioClip());
                loading.mainMenuAudioSource = loading.gameObject.AddComponent<AudioSource>();
                // The save is built here because the run test asserts SavedGameManager.instance is
                // still set after the loads, and the tips test reads its queue through that
                // instance.
                GameKit.Set(GameKit.Add<SavedGameManager>("SavedGameManager"), "persistent", true);
                extra?.Invoke();
            });
        }

        /// <summary>
        /// Returns one child of the manager per name, in argument order, so an index into the
        /// result matches the name's position: Pages("Hover", "Stan Sword", "Combo")[2] is the
        /// Combo page.
        /// </summary>
        static GameObject[] Pages(params string[] names)
        {
            return System.Array.ConvertAll(names, name => GameKit.Child(name, loading.transform));
        }

        /// <summary>
        /// True only once the scene at that build index has finished loading, so checks made too
        /// early see false.
        /// </summary>
        static bool Loaded(int buildIndex)
        {
            return SceneManager.GetSceneByBuildIndex(buildIndex).isLoaded;
        }

        // G3
        [Fact]
        public void A_run_loads_the_main_loader_with_world_1_warps_to_world_2_and_returns_to_the_menu()
        {
            GameKit.Reset();
            LoadManager();
            // Counts pre-world events: one for the world 1 load and one for the warp, giving the 2
            // asserted after the warp.
            int preWorldLoads = 0;
            loading.OnPreWorldLoaded += () => preWorldLoads++;

            loading.LoadToScene(LoadingManager.MAIN_LOADER_SCENE, true);
            // Two frames in, the load is still running and the menu source already holds the load
            // song.
            HostLoop.Run(2);
            Assert.True(loading.isLoading);
            Assert.Same(loadSong, loading.mainMenuAudioSource.clip);
            // Three seconds lets the fade and both scene loads finish; world 1 sits at build index
            // 2, becomes the active scene, and the fade alpha is back to 0.
            HostLoop.RunSeconds(3f);

            Assert.True(Loaded(LoadingManager.MAIN_LOADER_SCENE) && Loaded(2));
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(1, loading.currentWorld);
            Assert.Equal(GameState.Running, LoadingManager.CurrentGameState);
            Assert.False(loading.isLoading || loading.isLoadingToWorld);
            Assert.Equal(0f, loadFade.color.a);
            Assert.NotNull(SavedGameManager.instance);

            // jLevelManager's warp to the next world.
            loading.StartCoroutine(loading.LoadToWorld(3, false));
            // Five frames suffice for the warp: world 1's scene unloads while the main loader
            // stays, and currentWorld becomes 2 because world N sits at build index N + 1, here 3.
            HostLoop.Run(5);
            Assert.False(Loaded(2));
            Assert.True(Loaded(LoadingManager.MAIN_LOADER_SCENE) && Loaded(3));
            Assert.Equal(2, loading.currentWorld);
            Assert.Equal(2, preWorldLoads);

            // The death screen's quit.
            loading.LoadToScene(LoadingManager.MAIN_MENU_SCENE);
            HostLoop.RunSeconds(3f);
            Assert.True(Loaded(LoadingManager.MAIN_MENU_SCENE));
            Assert.False(Loaded(LoadingManager.MAIN_LOADER_SCENE) || Loaded(3));
            // Set because this menu load started from the main loader.
            Assert.True(loading.comingFromMainLoader);
            Assert.Equal(GameState.MainMenu, LoadingManager.CurrentGameState);
        }

        [Fact]
        public void The_ending_loads_the_credits_and_a_second_load_waits_for_the_first()
        {
            GameKit.Reset();
            LoadManager();

            // The second request comes before the first finishes; three seconds later only the
            // credits are loaded, so the later request has not brought in the main loader in that
            // time.
            loading.LoadToCredits(false);
            loading.LoadToScene(LoadingManager.MAIN_LOADER_SCENE);
            HostLoop.RunSeconds(3f);

            Assert.True(Loaded(CREDITS_SCENE));
            Assert.False(Loaded(LoadingManager.MAIN_LOADER_SCENE));
            Assert.Equal(GameState.Credits, LoadingManager.CurrentGameState);
            Assert.Equal(CREDITS_SCENE, loading.currentScene.buildIndex);
            Assert.False(loading.isLoading);
        }

        [Fact]
        public void Galleries_show_one_page_at_a_time_for_the_character_and_a_queued_tip_shows_on_the_next_run_load()
        {
            GameKit.Reset();
            GameObject[] syd = null, stan = null, tips = null;
            GameObject controlsGallery = null, tipsGallery = null;
            LoadManager(() =>
            {
                GameKit.Set(loading, "controlsGallery", controlsGallery = Pages("Controls")[0]);
                GameKit.Set(loading, "controlsPagesSyd", syd = Pages("Syd 1", "Syd 2"));
                GameKit.Set(loading, "controlsPagesStan", stan = Pages("Stan 1"));
                GameKit.Set(loading, "tipsGallery", tipsGallery = Pages("Tips")[0]);
                GameKit.Set(loading, "tipPages", tips = Pages("Hover", "Stan Sword", "Combo"));
                GameKit.Set(loading, "nextPrompt", GameKit.Add<CanvasGroup>("Next", loading.transform));
                GameKit.Set(loading, "powerupTips", new[]
                {
                    new PowerupTip { powerup = PowerUpType.HOVER, tipName = "Hover" },
                    new PowerupTip { powerup = PowerUpType.SWORD_LIGHT, tipName = "Stan Sword", characterExclusive = true, character = Character.Stan },
                });
            });
            // Every page starts inactive, so the show calls below are what turns them on.
            Assert.False(controlsGallery.activeSelf || syd[0].activeSelf || tips[0].activeSelf);

            // Syd has two control pages: advancing once shows the second, advancing again wraps to
            // the first, and Stan's page is never shown.
            loading.ShowControlsGallery((int)Character.Syd);
            Assert.True(controlsGallery.activeSelf && syd[0].activeSelf);
            loading.AdvanceControlsGallery();
            Assert.True(syd[1].activeSelf && !syd[0].activeSelf);
            loading.AdvanceControlsGallery();
            Assert.True(syd[0].activeSelf && !stan[0].activeSelf);
            loading.CloseControlsGallery();
            Assert.False(controlsGallery.activeSelf || syd[0].activeSelf);

            // Syd's tips leave out Stan's sword; stepping back from the first wraps to the last.
            loading.ShowTipsGallery((int)Character.Syd);
            Assert.True(tipsGallery.activeSelf && tips[0].activeSelf);
            // With three tip pages, stepping -1 from index 0 lands on index 2, and only that page
            // is active.
            loading.NextTip(-1);
            Assert.True(tips[2].activeSelf && !tips[0].activeSelf && !tips[1].activeSelf);
            loading.CloseTipsGallery();
            Assert.False(tipsGallery.activeSelf || tips[2].activeSelf);

            // Unlocking a power-up queues its tips; Syd's next run load shows the one that fits her.
            SavedGameManager save = SavedGameManager.instance;
            // The active character is stored first because the run load picks the queued tip that
            // fits it.
            save.StoreActiveCharacter((int)Character.Syd);
            loading.QueuePowerupTip(PowerUpType.SWORD_LIGHT);
            loading.QueuePowerupTip(PowerUpType.HOVER);
            // The queue keeps call order, one tip name per queued power-up.
            Assert.Equal(new[] { "Stan Sword", "Hover" }, save.GetTipsQueue());
            // After 0.6 s the Hover page (index 0) is up: Stan Sword is Stan-only, so it is
            // skipped and stays queued, while Hover leaves the queue and is recorded as the last
            // tip.
            loading.LoadToScene(LoadingManager.MAIN_LOADER_SCENE);
            HostLoop.RunSeconds(0.6f);
            Assert.True(tips[0].activeSelf);
            Assert.Equal("Hover", save.GetLastTipName());
            Assert.Equal(new[] { "Stan Sword" }, save.GetTipsQueue());
            HostLoop.RunSeconds(3f);
            // Once the load has finished, the tip page is hidden again.
            Assert.False(tips[0].activeSelf);
        }
    }
}
