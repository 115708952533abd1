/*
 * Builds a main menu scene by hand and drives it from the title into the lobby, then on to a run
 * or back to the title. Lobby.Build wires every object the menu reaches by field: the persistent
 * managers, the camera animator, the appraiser room, the options screen and the lobby figures, all
 * sharing one scrap table. ToLobby resets the kit, builds the scene and lets a caller edit the
 * fresh save before any frame runs. It then registers the loader and world 1 scenes the menu can
 * leave into, plays the title and presses Confirm. The tests read the menu's private state through
 * FightKit.Get.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The main menu scene as it holds the title and lobby: the persistent managers, the camera
    /// with its animator, the two lobby figures, the appraiser room with its shelves, the options
    /// screen and the lobby's pause menu, blank art in every other slot.
    /// </summary>
    internal static class Lobby
    {
        public static MainMenu Build()
        {
            // One table is loaded and handed to the save, market, shelves, screen, tank, menu and
            // both figures, so their scrap and power-up data agree.
            ScrapTable table = Program.LoadAsset<ScrapTable>("ScrapTable");
            FightKit.Wire(GameKit.Add<LoadingManager>("LoadingManager"));
            SavedGameManager save = GameKit.Add<SavedGameManager>("SavedGameManager");
            save.scrapTable = table;
            GameKit.Set(save, "persistent", true);
            GameKit.Set(GameKit.Add<ScrapStockMarket>("ScrapStockMarket"), "scrapTable", table);

            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // Besides the title state, each trigger gets a 2 s state named Menu plus the trigger
            // without spaces, so "Exit Lobby" leads to "MenuExitLobby" and "Intro Returning" to
            // "MenuIntroReturning".
            RuntimeAnimatorController camera = new RuntimeAnimatorController();
            camera.HostAddState("MenuTitle");
            foreach (string trigger in new[] { "Intro", "Intro Returning", "Exit Lobby", "Zoom", "Appraiser" })
            {
                string state = "Menu" + trigger.Replace(" ", "");
                camera.HostAddState(state, 2f);
                camera.HostAddTransition(null, trigger, state);
            }
            cam.AddComponent<Animator>().runtimeAnimatorController = camera;

            MainMenuPause pause = GameKit.Add<MainMenuPause>("MainMenuPause");
            AppraiserRoom room = GameKit.Add<AppraiserRoom>("AppraiserRoom");
            room.gameObject.AddComponent<AudioSource>();
            room.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
            GameKit.Set(room, "inkJSON", Resources.Load<TextAsset>("Ink/AppraiserRoom"));
            AppraiserShelves shelves = GameKit.Add<AppraiserShelves>("Shelves", room.transform);
            shelves.gameObject.AddComponent<AudioSource>();
            // One cabinet prefab serves as both the cabinet and the shelf prefab.
            GameObject cabinet = HostLoop.CreatePrefab("Cabinet");
            cabinet.AddComponent<tk2dSprite>();
            GameKit.Set(shelves, "cabinetPrefab", cabinet);
            GameKit.Set(shelves, "shelfPrefab", cabinet);
            GameKit.Set(shelves, "scrapTable", table);
            GameKit.Set(shelves, "scrapPrefab", Art<AppraiserScrap>("Scrap").gameObject);
            // The scraps cabinet gets three pages and nothing else set.
            AppraiserShelves.SimpleCabinetData scraps = new AppraiserShelves.SimpleCabinetData();
            scraps.numPages = 3;
            GameKit.Set(shelves, "scrapsCabinetData", scraps);
            AppraiserShelves.PowerupCabinetData powerups = new AppraiserShelves.PowerupCabinetData();
            // Page 1 holds one power-up prefab per table entry, named by its display name and
            // carrying its type; pages 2 and 3 share one empty array.
            powerups.powerupsPg1 = table.powerupList.ConvertAll(data => Art<AppraiserPowerup>(data.displayName, p => p.powerupType = data.powerupType)).ToArray();
            powerups.powerupsPg2 = powerups.powerupsPg3 = new AppraiserPowerup[0];
            GameKit.Set(shelves, "powerupCabinatData", powerups);
            AppraiserScreen screen = GameKit.Add<AppraiserScreen>("Screen", room.transform);
            GameKit.Set(screen, "scrapTable", table);
            GameKit.Set(screen, "shelves", shelves);
            GameKit.Set(screen, "appraiserRoom", room);
            // Labelled builds five items under a new group, and the field takes that group's
            // transform through the first item's parent.
            GameKit.Set(screen, "topItemsTransform", Labelled<tk2dSprite>(screen.transform, "TopItems", 5)[0].transform.parent);
            GameKit.Set(screen, "bottomItemsTransform", Labelled<tk2dSprite>(screen.transform, "BottomItems", 5)[0].transform.parent);
            AppraiserWaterTank tank = GameKit.Add<AppraiserWaterTank>("WaterTank", room.transform);
            GameKit.Set(tank, "scrapTable", table);
            GameKit.Set(tank, "screen", screen);
            GameKit.Set(tank, "upgradeData", TankLevels(table));

            MainMenu menu = GameKit.Add<MainMenu>("MainMenu");
            menu.gameObject.AddComponent<AudioSource>();
            GameKit.Set(menu, "scrapTable", table);
            GameKit.Set(menu, "cameraAnimator", cam.GetComponent<Animator>());
            GameKit.Set(menu, "appraiserRoom", room);
            GameKit.Set(menu, "mainMenuPause", pause);
            GameKit.Set(menu, "optionsScreen", Options());
            GameObject scrap = HostLoop.CreatePrefab("PhysicsScrap");
            scrap.AddComponent<tk2dSprite>();
            scrap.AddComponent<Rigidbody>();
            GameKit.Set(menu, "physicsScrapPrefab", scrap);
            LobbyCharacter syd = GameKit.Add<LobbyCharacter>("Syd");
            LobbyCharacter stan = GameKit.Add<LobbyCharacter>("Stan");
            // Only Syd's figure gets isSyd set to true.
            GameKit.Set(syd, "isSyd", true);
            GameKit.Set(syd, "scrapTable", table);
            GameKit.Set(stan, "scrapTable", table);
            // Figures are stored Syd first, then Stan; the lobby test reads index 0 as Syd and
            // index 1 as Stan.
            GameKit.Set(menu, "lobbyCharacters", new[] { FightKit.Wire(syd), FightKit.Wire(stan) });
            GameKit.Set(pause, "mainMenu", menu);
            FightKit.Wire(menu, 2);
            FightKit.Wire(pause);
            FightKit.Wire(room, 2);
            FightKit.Wire(shelves, 2);
            FightKit.Wire(screen, 2);
            FightKit.Wire(tank, 2);
            return menu;
        }

        /// <summary>
        /// The lobby's options screen: its option groups with their options, the rest blank.
        /// </summary>
        static OptionsScreen Options()
        {
            // The options screen sits on an object that also has a CanvasGroup.
            OptionsScreen screen = GameKit.Add<CanvasGroup>("Options").gameObject.AddComponent<OptionsScreen>();
            // Four groups with 3, 3, 4 and 2 options; each option and each group is wired before
            // the group is set on its field.
            foreach ((string field, int count) in new[] { ("musicStyle", 3), ("hudStyle", 3), ("gameModeFull", 4), ("gameModeNoob", 2) })
            {
                OptionsScreen.OptionsGroup group = new OptionsScreen.OptionsGroup { options = new OptionsScreen.Option[count] };
                for (int i = 0; i < count; i++)
                {
                    group.options[i] = FightKit.Wire(new OptionsScreen.Option());
                }
                GameKit.Set(screen, field, FightKit.Wire(group));
            }
            return FightKit.Wire(screen, 3);
        }

        /// <summary>
        /// A shelf or shelf-item prefab: a blank tk2d sprite (and its renderer) with the component.
        /// </summary>
        internal static T Art<T>(string name, System.Action<T> set = null) where T : Component
        {
            GameObject prefab = HostLoop.CreatePrefab(name);
            prefab.AddComponent<tk2dSprite>();
            // Uses a T already on the prefab, such as the renderer the sprite brings, and adds one
            // only when none is there, so the prefab ends with a single T; set then runs on that
            // component.
            T component = prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
            set?.Invoke(component);
            return component;
        }

        /// <summary>
        /// count children of a new group under parent, each a blank component with a text mesh under it.
        /// </summary>
        internal static T[] Labelled<T>(Transform parent, string group, int count) where T : Component
        {
            // Items are named by group and index, e.g. "TopItems 0" to "TopItems 4", each with a
            // child named Text.
            Transform holder = GameKit.Child(group, parent).transform;
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = GameKit.Add<T>(group + " " + i, holder);
                GameKit.Add<SuperTextMesh>("Text", items[i].transform);
            }
            return items;
        }

        /// <summary>
        /// The tank's upgrade data, one blank level per level of the table.
        /// </summary>
        internal static AppraiserWaterTank.TankUpgradeData[] TankLevels(ScrapTable table)
        {
            // The length follows the table's upgrade count, so an empty list gives an empty array.
            AppraiserWaterTank.TankUpgradeData[] levels = new AppraiserWaterTank.TankUpgradeData[table.waterTankUpgrades.Count];
            for (int i = 0; i < levels.Length; i++)
            {
                levels[i] = new AppraiserWaterTank.TankUpgradeData();
            }
            return levels;
        }

        /// <summary>
        /// Loads the main menu and plays the title through to the lobby (Confirm at the title).
        /// </summary>
        public static MainMenu ToLobby(System.Action<SavedGameManager> saved = null)
        {
            GameKit.Reset();
            MainMenu menu = null;
            // Build runs inside the scene load; saved is called after it, so it edits the save
            // Build just made, before the title starts playing.
            GameKit.LoadScene(() => menu = Build());
            saved?.Invoke(SavedGameManager.instance);
            // The run's destinations: the main loader, and world 1 at the next index.
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE, "MainLoader", null);
            HostLoop.RegisterScene(LoadingManager.MAIN_LOADER_SCENE + 1, "World1", null);
            // 20 s lets the title splashes and comic finish before Confirm; the next 10 s lets the
            // camera reach the lobby.
            HostLoop.RunSeconds(20f);
            GameKit.Press("Confirm", 1);
            HostLoop.RunSeconds(10f);
            return menu;
        }

        public static MainMenu.MainMenuState State(MainMenu menu)
        {
            // Reads the private currentState field and casts it to the menu's state enum.
            return (MainMenu.MainMenuState)FightKit.Get(menu, "currentState");
        }
    }

    public class MainMenuTests : GameTest
    {
        // G2
        [Fact]
        public void The_title_plays_its_splashes_and_comic_then_Confirm_enters_the_lobby_and_choosing_Syd_starts_a_run()
        {
            MainMenu menu = Lobby.ToLobby();
            Assert.Equal(MainMenu.MainMenuState.Lobby, Lobby.State(menu));

            // Pushing left selects Syd at once, before Confirm is pressed.
            GameKit.Push("Move Horizontal", -1f);
            Assert.Equal(Character.Syd, menu.lastSelectedCharacter);
            GameKit.Press("Confirm", 1);
            // 15 s covers leaving the lobby and loading the main loader; afterwards the active
            // character is 0 (Syd), her queued lobby animation is cleared, and no MainMenu object
            // remains.
            HostLoop.RunSeconds(15f);

            Assert.Equal(0, SavedGameManager.instance.GetActiveCharacter());
            Assert.False(SavedGameManager.instance.GetSydQueueAnimatedLobby());
            Assert.True(SceneManager.GetSceneByBuildIndex(LoadingManager.MAIN_LOADER_SCENE).isLoaded);
            Assert.Null(Object.FindObjectOfType<MainMenu>());
        }

        // Lobby scraps: one physics scrap per saved type counted at least numForLobby times, none
        // for chunks or ignored scraps. Poses: a queued animation shows Syd animated; any scraps
        // give Stan one of his random poses instead of the default.
        [Fact]
        public void The_lobby_shows_the_saves_scraps_and_poses_and_Cancel_goes_back_to_the_title()
        {
            MainMenu menu = Lobby.ToLobby(save =>
            {
                save.StoreScraps(new System.Collections.Generic.Dictionary<string, int>
                {
                    { "SCR_Lamp", 2 }, { "KA-GEL-EH", 0 }, { "SCR_BlackChunks", 5 }, { "SCR_Debug", 3 },
                });
                save.StoreSydQueueAnimatedLobby(true);
            });

            // Children are named by scrap type; a single child named SCR_Lamp shows the
            // zero-count, chunk and debug entries were all left out.
            Transform scraps = (Transform)FightKit.Get(menu, "scrapContainer");
            Assert.Equal(1, scraps.childCount);
            Assert.Equal("SCR_Lamp", scraps.GetChild(0).name);
            LobbyCharacter[] figures = (LobbyCharacter[])FightKit.Get(menu, "lobbyCharacters");
            // Syd's animated object is active because the save queued her animation.
            Assert.True(((GameObject)FightKit.Get(figures[0], "animated")).activeSelf);
            SpriteRenderer stan = (SpriteRenderer)FightKit.Get(figures[1], "spriteRenderer");
            Assert.True(stan.gameObject.activeSelf);
            // Stan's sprite object is active and shows one of his random sprites, because the save
            // holds scraps.
            Assert.Contains(stan.sprite, (Sprite[])FightKit.Get(figures[1], "randomSprites"));

            // Cancel leaves the lobby, and after 10 s the menu is in Transition; Confirm then
            // brings it back to Lobby.
            GameKit.Press("Cancel", 1);
            HostLoop.RunSeconds(10f);
            Assert.Equal(MainMenu.MainMenuState.Transition, Lobby.State(menu));
            GameKit.Press("Confirm", 1);
            HostLoop.RunSeconds(10f);
            Assert.Equal(MainMenu.MainMenuState.Lobby, Lobby.State(menu));
        }
    }
}
