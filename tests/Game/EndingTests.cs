/*
 * Takes the game from the ending comic and the Earth's core run into the credits, then from the
 * credits back to the title, checking scene indexes and game states along the way. BuildCredits is
 * passed to HostLoop.RegisterScene, so the credits scene is built only when the game itself loads
 * build index 8. BuildManagers is passed to GameKit.LoadScene, either directly or from inside a
 * callback. The saved power-ups are stored before the credits load, because the credits read which
 * FABERGE eggs were found in order to show each one's name or ???.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class EndingTests : GameTest
    {
        /// <summary>
        /// This is the build index the game loads for the credits, and the tests register the
        /// credits scene under it.
        /// </summary>
        const int CREDITS_SCENE = 8;

        /// <summary>
        /// Every roll and anchor is an Image's RectTransform placed at the given local height.
        /// </summary>
        static RectTransform Rect(string name, float y, Transform parent = null)
        {
            RectTransform rect = GameKit.Add<Image>(name, parent).rectTransform;
            rect.localPosition = new Vector3(0f, y, 0f);
            return rect;
        }

        /// <summary>
        /// The credits scene: two worlds' credit rolls and the team roll, each with its end anchor
        /// at its top, scrolling up past the two screen anchors.
        /// </summary>
        static void BuildCredits()
        {
            Credits credits = GameKit.Add<Credits>("Credits");
            MainMenuBG bg = GameKit.Add<RawImage>("World BG").gameObject.AddComponent<MainMenuBG>();
            GameKit.Add<ParticleSystem>("Twinkles", bg.transform);
            Credits.WorldCredits[] worlds = new Credits.WorldCredits[2];
            for (int i = 0; i < worlds.Length; i++)
            {
                worlds[i] = new Credits.WorldCredits { scrollTransform = Rect("World " + i, 0f) };
                // Each world's end anchor is a child of its roll, so it moves up along with the
                // roll.
                worlds[i].endAnchor = Rect("End", 0f, worlds[i].scrollTransform);
            }
            RectTransform team = Rect("Team", 0f);
            GameKit.Set(credits, "worldCredits", worlds);
            GameKit.Set(credits, "worldCreditsBG", bg);
            // A fast 500 per second keeps the whole roll within the tests' run times; the skip
            // test slows it down afterwards.
            GameKit.Set(credits, "scrollSpeed", 500f);
            GameKit.Set(credits, "startNextScrollAnchor", Rect("Start Next", -200f));
            GameKit.Set(credits, "endScrollAnchor", Rect("End Scroll", 0f));
            GameKit.Set(credits, "teamCreditsScrollTransform", team);
            GameKit.Set(credits, "teamCreditsEndAnchor", Rect("Team End", 0f, team));
            GameKit.Set(credits, "teamTitle", "TEAM");
            GameKit.Set(credits, "credits", new[] { new Credits.Credit { name = "A. Person", roles = "Code" } });
            GameKit.Set(credits, "inkJSON", Resources.Load<TextAsset>("Ink/Credits"));
            FightKit.Wire(credits, 2);
        }

        static void BuildManagers()
        {
            FightKit.Wire(GameKit.Add<LoadingManager>("LoadingManager"));
            SavedGameManager save = GameKit.Add<SavedGameManager>("SavedGameManager");
            save.scrapTable = Program.LoadAsset<ScrapTable>("ScrapTable");
            GameKit.Set(save, "persistent", true);
        }

        // G25
        [Fact]
        public void The_ending_comic_plays_the_credits_load_over_it_and_roll_back_to_the_title()
        {
            GameKit.Reset();
            EndingComic comic = null;
            GameKit.LoadScene(() =>
            {
                BuildManagers();
                comic = FightKit.Wire(GameKit.Add<EndingComic>("Ending Comic"));
            });
            // The power-ups as the finished run saved them: only the second egg found.
            Dictionary<PowerUpType, jPowerUpManager.PowerUpItem> found = new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>();
            foreach (PowerUpType egg in new[] { PowerUpType.FABERGE1, PowerUpType.FABERGE2, PowerUpType.FABERGE3 })
            {
                // FABERGE2 is at BASE and the other two are LOCKED, which the credits show as a
                // name for egg B and ??? for egg A.
                found[egg] = new jPowerUpManager.PowerUpItem { PowerUpType = egg, ItemLevel = egg == PowerUpType.FABERGE2 ? jPowerUpManager.PowerUpItem.UpgradeTier.BASE : jPowerUpManager.PowerUpItem.UpgradeTier.LOCKED };
            }
            SavedGameManager.instance.StorePowerUps(found);
            HostLoop.RegisterScene(CREDITS_SCENE, "Credits", BuildCredits);
            // The main menu is registered with no builder, since only its build index and the game
            // state are checked.
            HostLoop.RegisterScene(LoadingManager.MAIN_MENU_SCENE, "MainMenu", null);

            // As Ending does at the end of the Earth's core run: the comic, then the credits.
            LoadingManager.instance.StartCoroutine(comic.DoComic());
            // Twenty seconds takes the comic up to its second page, whose image is then fully
            // opaque.
            HostLoop.RunSeconds(20f);
            Assert.Equal(1f, ((Image)FightKit.Get(comic, "page2")).color.a);
            LoadingManager.instance.LoadToCredits(true);
            HostLoop.RunSeconds(3f);

            // The credits load has destroyed the comic, and Unity's equality makes a destroyed
            // object compare equal to null.
            Assert.True(comic == null);
            Credits credits = Object.FindObjectOfType<Credits>();
            Assert.Equal(GameState.Credits, LoadingManager.CurrentGameState);
            Assert.Contains("A. Person", ((Text)FightKit.Get(credits, "teamCreditsText")).text);
            Assert.Equal("???", ((Text)FightKit.Get(credits, "fabEggNameA")).text);
            Assert.NotEqual("???", ((Text)FightKit.Get(credits, "fabEggNameB")).text);

            // Another 20 seconds lets the rolls run out and the credits return to the main menu.
            HostLoop.RunSeconds(20f);
            Assert.Equal(LoadingManager.MAIN_MENU_SCENE, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(GameState.MainMenu, LoadingManager.CurrentGameState);
        }

        // The drill-top load shown on the way to world 6, then the Earth's core run's end (the
        // World 6 head sequence plays the ending song and calls StartEnding) through to the credits.
        [Fact]
        public void The_drill_load_shows_the_heros_drill_and_the_ending_records_the_win_and_goes_to_the_credits()
        {
            GameKit.Reset();
            Ending ending = null;
            DrillLoad drill = null;
            GameKit.LoadScene(() =>
            {
                DeathScreenTests.BuildRunWithDeathScreen();
                new GameObject("Cam Lock").tag = "CAM_LOCK";
                ending = GameKit.Add<Ending>("Ending");
                GameKit.Set(ending, "doECEnding", true);
                GameKit.Set(ending, "theEndText", GameKit.Add<Text>("The End", new GameObject("End Canvas").transform));
                FightKit.Wire(ending, 2);
                drill = FightKit.Wire(GameKit.Add<DrillLoad>("Drill Load"));
            });
            FightKit.Ready();
            HostLoop.RegisterScene(CREDITS_SCENE, "Credits", null);

            // A hero who killed on the way drills down alone; a pacifist rides Ijeoma.
            jCharInterface.instance.pacifist = false;
            drill.StartDrillLoad();
            HostLoop.RunSeconds(3f);
            Transform hero = (Transform)FightKit.Get(drill, "drillCharTrans");
            // The clone's name shows which drill character prefab was chosen for a hero who
            // killed.
            Assert.Equal("DrillFakeCharacters/DrillFakeStan(Clone)", hero.name);
            Assert.True(hero.gameObject.activeInHierarchy);
            Assert.True(((Transform)FightKit.Get(drill, "tileATrans")).gameObject.activeSelf);
            drill.EndDrillLoad();
            // Six seconds after EndDrillLoad, the drill load object has been destroyed.
            HostLoop.RunSeconds(6f);
            Assert.True(drill == null);

            // A 100-second ending song is played before StartEnding, as the head sequence does.
            jMusic.m_instance.sound.endingSong = new AudioClip { length = 100f };
            jMusic.m_instance.PlayEndingSong();
            ending.StartEnding();
            HostLoop.Run(2);
            Assert.True(Ending.doingEndingRun);
            // Reloading the saved data shows that the win was written to the save, not just held
            // in memory.
            SavedGameManager.instance.LoadGameData();
            Assert.Equal(1, SavedGameManager.instance.GetStanWins());

            // Seventy seconds lets the ending run finish and hand over to the credits scene.
            HostLoop.RunSeconds(70f);
            Assert.False(Ending.doingEndingRun);
            Assert.Equal(GameState.Credits, LoadingManager.CurrentGameState);
            Assert.True(SceneManager.GetSceneByBuildIndex(CREDITS_SCENE).isLoaded);
        }

        [Fact]
        public void Holding_Cancel_for_four_seconds_skips_the_credits_and_a_shorter_hold_does_not()
        {
            GameKit.Reset();
            GameKit.LoadScene(BuildManagers);
            // All three eggs are stored as default items, so the credits have an entry to read for
            // each egg.
            SavedGameManager.instance.StorePowerUps(new Dictionary<PowerUpType, jPowerUpManager.PowerUpItem>
            {
                { PowerUpType.FABERGE1, new jPowerUpManager.PowerUpItem() },
                { PowerUpType.FABERGE2, new jPowerUpManager.PowerUpItem() },
                { PowerUpType.FABERGE3, new jPowerUpManager.PowerUpItem() },
            });
            HostLoop.RegisterScene(CREDITS_SCENE, "Credits", BuildCredits);
            HostLoop.RegisterScene(LoadingManager.MAIN_MENU_SCENE, "MainMenu", null);
            LoadingManager.instance.LoadToCredits(false);
            HostLoop.RunSeconds(2f);
            Credits credits = Object.FindObjectOfType<Credits>();
            // Slowing the scroll to 1 keeps the credits running through both holds, so only Cancel
            // can end them.
            GameKit.Set(credits, "scrollSpeed", 1f);

            GameKit.Player.HostHold("Cancel", true);
            // Three of the four seconds fills the timer to about 0.75, which is above 0.7.
            HostLoop.RunSeconds(3f);
            Assert.True(((Image)FightKit.Get(credits, "cancelButtonTimer")).fillAmount > 0.7f);
            GameKit.Player.HostHold("Cancel", false);
            HostLoop.Run(2);
            // Releasing early empties the timer, and the credits scene stays loaded.
            Assert.Equal(0f, ((Image)FightKit.Get(credits, "cancelButtonTimer")).fillAmount);
            Assert.Equal(CREDITS_SCENE, SceneManager.GetActiveScene().buildIndex);

            GameKit.Player.HostHold("Cancel", true);
            // Five seconds passes the four-second hold, and the two seconds after release let the
            // main menu load.
            HostLoop.RunSeconds(5f);
            GameKit.Player.HostHold("Cancel", false);
            HostLoop.RunSeconds(2f);
            Assert.Equal(LoadingManager.MAIN_MENU_SCENE, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
