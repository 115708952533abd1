/*
 * Builds the options screen in code, field by field, inside a scene with a loading manager and a
 * persistent save manager. It then drives the screen with stick pushes and button presses and
 * checks the settings, the mixer faders and the save. BuildScreen fills every group, slider,
 * button and panel the screen reads, LoadOptionsScreen wraps it in a scene, and each test calls
 * GameKit.Reset before loading. The static fields keep the last built screen, loading manager and
 * menu mixer, so the tests and their extra callbacks can reach them once the scene exists.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Option = OptionsScreen.Option;

namespace Tests.Game
{
    public class OptionsTests : GameTest
    {
        /// <summary>
        /// Shared by every test in the class and replaced on each build; a test reads them only
        /// after its own LoadOptionsScreen has run.
        /// </summary>
        static OptionsScreen screen;
        static LoadingManager loading;
        static AudioMixer menuMixer;

        /// <summary>
        /// Each part is made a child of the current screen, so Rect and the builders that use it
        /// need BuildScreen to have set screen first.
        /// </summary>
        static RectTransform Rect(string name)
        {
            return GameKit.Add<RectTransform>(name, screen.transform);
        }

        /// <summary>
        /// One option as the screen navigates it: a touch area, a cursor spot, a label, and a
        /// description equal to its name.
        /// </summary>
        static Option NewOption(string name)
        {
            return new Option { touchRect = Rect(name), cursorPos = Rect(name + " Cursor"), text = GameKit.Add<Text>(name + " Text", screen.transform), description = name };
        }

        static OptionsScreen.OptionsGroup Group(string name, int count)
        {
            // Options are named by group and index; for example, Group("hudStyle", 3) gives
            // "hudStyle 0" to "hudStyle 2". The highlight rect is set once the array is full.
            var group = new OptionsScreen.OptionsGroup { options = new Option[count] };
            for (int i = 0; i < count; i++)
            {
                group.options[i] = NewOption(name + " " + i);
            }
            GameKit.Set(group, "highlight", Rect(name + " Highlight"));
            return group;
        }

        static OptionsScreen.OptionSlider Slider(string name)
        {
            // A slider is an ordinary option plus a fill bar, which starts at fillAmount 1.
            var slider = new OptionsScreen.OptionSlider { option = NewOption(name) };
            Image bar = GameKit.Add<Image>(name + " Bar", screen.transform);
            bar.fillAmount = 1f;
            GameKit.Set(slider, "sliderImage", bar);
            return slider;
        }

        static OptionsScreen.OptionButton Button(string name)
        {
            return new OptionsScreen.OptionButton { button = Rect(name + " Button"), option = NewOption(name) };
        }

        /// <summary>
        /// The options screen as the lobby (or, isMainLoader, the run's pause menu) holds it, with
        /// the persistent managers it calls.
        /// </summary>
        static void LoadOptionsScreen(bool isMainLoader, System.Action extra = null)
        {
            // The body runs while the new scene is built, so the extra callback sees loading and
            // screen already set and can add more fields to them.
            GameKit.LoadScene(() =>
            {
                loading = GameKit.Add<LoadingManager>("LoadingManager");
                GameKit.Set(loading, "cancelPrompt", GameKit.Add<CanvasGroup>("Cancel Prompt", loading.transform));
                // The save manager is flagged persistent; the tests later reach it as
                // SavedGameManager.instance to read what the screen saved.
                GameKit.Set(GameKit.Add<SavedGameManager>("SavedGameManager"), "persistent", true);
                BuildScreen(isMainLoader);
                extra?.Invoke();
            });
        }

        /// <summary>
        /// The options screen alone, with its option groups, sliders and buttons.
        /// </summary>
        internal static OptionsScreen BuildScreen(bool isMainLoader)
        {
            screen = GameKit.Add<CanvasGroup>("Options").gameObject.AddComponent<OptionsScreen>();
            GameKit.Set(screen, "isMainLoader", isMainLoader);
            // musicStyle and hudStyle get three options each; the first test's steps down through
            // the music styles depend on this count.
            foreach (string group in new[] { "musicStyle", "hudStyle" })
            {
                GameKit.Set(screen, group, Group(group, 3));
            }
            // Four full game-mode rows and two noob rows; the controls test reaches Controls by
            // two steps down past the two noob rows.
            GameKit.Set(screen, "gameModeFull", Group("Game Mode", 4));
            GameKit.Set(screen, "gameModeNoob", Group("Game Mode Noob", 2));
            GameKit.Set(screen, "musicVol", Slider("Music"));
            GameKit.Set(screen, "sfxVol", Slider("SFX"));
            foreach (string button in new[] { "controlsFull", "controlsNoob", "tipsFull", "tipsNoob", "leaderboardPC", "defaultsPC", "quitGame", "remap" })
            {
                GameKit.Set(screen, button, Button(button));
            }
            foreach (string part in new[] { "noobGroup", "noobUnder", "fullGroup", "fullUnder", "consoleButtons", "pcButtons" })
            {
                GameKit.Set(screen, part, Rect(part).gameObject);
            }
            GameKit.Set(screen, "cursorTrans", Rect("Cursor"));
            GameKit.Set(screen, "rashad", GameKit.Add<Image>("Rashad", screen.transform));
            GameKit.Set(screen, "rashadSprites", new[] { new Sprite(), new Sprite() });
            GameKit.Set(screen, "descriptionText", GameKit.Add<Text>("Description", screen.transform));
            // The mixer is also kept in menuMixer, so the tests can read its faders through
            // GameKit.Fader.
            GameKit.Set(screen, "mixer", menuMixer = new AudioMixer());
            GameKit.Set(screen, "sfxSource", screen.gameObject.AddComponent<AudioSource>());
            GameKit.Set(screen, "sfxTester", new AudioClip());
            GameKit.Set(screen, "sfxClick", new AudioClip());
            return screen;
        }

        // G5
        [Fact]
        public void Lobby_options_set_the_mixer_from_the_stick_and_are_saved_on_close()
        {
            GameKit.Reset();
            LoadOptionsScreen(false);
            // Before opening, the music volume sits at its default of 1.
            Assert.Equal(1f, OptionsSettings.musicVol);

            screen.Open();
            HostLoop.RunSeconds(0.4f);
            Assert.True(screen.isOpen);
            // Opening applies the volume to the mixer, and a volume of 1 maps to 0 on the MENU
            // MUSIC fader.
            Assert.Equal(0f, GameKit.Fader(menuMixer, "MENU MUSIC"));

            // The second music style, then down past the third to the music volume: two steps left.
            GameKit.Push("Move Vertical", -1f);
            // Confirm on the second style stores style index 1 at once, before the screen closes.
            GameKit.Press("Confirm", 2);
            Assert.Equal((MusicStyle)1, OptionsSettings.musicStyle);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Push("Move Horizontal", -1f);
            GameKit.Push("Move Horizontal", -1f);
            // Two left pushes take the volume from 1 to 0.8, a step of 0.1 each. The fader follows
            // as Lerp(-24, 0, 0.8) = -4.8, while the SFX fader stays at 0.
            Assert.Equal(0.8f, OptionsSettings.musicVol, 4);
            Assert.Equal(Mathf.Lerp(-24f, 0f, 0.8f), GameKit.Fader(menuMixer, "MENU MUSIC"), 4);
            Assert.Equal(0f, GameKit.Fader(menuMixer, "MENU SFX"));

            // Closing from the lobby (isMainLoader false) writes the save file, and the save
            // manager then reports the new volume and style index.
            screen.Close();
            Assert.False(screen.isOpen);
            Assert.True(File.Exists(GameKit.SaveFile));
            Assert.Equal(0.8f, SavedGameManager.instance.GetMusicVolOption(), 4);
            Assert.Equal(1, SavedGameManager.instance.GetMusicStyleOption());
        }

        [Fact]
        public void Controls_open_the_gallery_where_confirm_pages_and_cancel_returns_to_the_options()
        {
            GameKit.Reset();
            GameObject gallery = null;
            GameObject[] pages = null;
            // The gallery and one page per hero are hung on the loading manager, and the Controls
            // option opens them.
            LoadOptionsScreen(false, () =>
            {
                gallery = new GameObject("Controls Gallery");
                pages = new[] { new GameObject("Syd"), new GameObject("Stan") };
                GameKit.Set(loading, "controlsGallery", gallery);
                GameKit.Set(loading, "controlsPagesSyd", new[] { pages[0] });
                GameKit.Set(loading, "controlsPagesStan", new[] { pages[1] });
                GameKit.Set(loading, "nextPrompt", GameKit.Add<CanvasGroup>("Next Prompt", loading.transform));
                GameKit.Set(loading, "nextButton", GameKit.Add<Image>("Next", loading.transform));
                GameKit.Set(loading, "cancelButton", GameKit.Add<Image>("Cancel", loading.transform));
            });
            screen.Open();
            HostLoop.RunSeconds(0.4f);

            // Left to the game modes; without hard mode Controls is below their second row.
            GameKit.Push("Move Horizontal", -1f);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Press("Confirm", 2);
            Assert.True(screen.isSubMenuOpen);
            // The gallery opens on the Syd page. Confirm turns to the Stan page, and Cancel hides
            // the gallery and its pages, leaving the options open with no sub-menu.
            Assert.True(gallery.activeSelf && pages[0].activeSelf && !pages[1].activeSelf);

            GameKit.Press("Confirm", 2);
            Assert.True(pages[1].activeSelf && !pages[0].activeSelf);

            GameKit.Press("Cancel", 2);
            Assert.False(gallery.activeSelf || pages[1].activeSelf);
            Assert.True(screen.isOpen && !screen.isSubMenuOpen);
        }

        [Fact]
        public void The_pause_options_load_the_saved_volumes_restore_defaults_into_both_mixers_and_save_no_file()
        {
            GameKit.Reset();
            // A second mixer for the run's music, so both the menu faders and the run faders can
            // be checked.
            AudioMixer runMixer = new AudioMixer();
            LoadOptionsScreen(true, () =>
            {
                // The run's music, which follows the volumes too.
                jMusic music = GameKit.Add<AudioSource>("Music").gameObject.AddComponent<jMusic>();
                GameKit.Set(music, "mixer", runMixer);
                foreach (string source in new[] { "headBGMSource", "chipBGMSource", "chipHeadBGMSource", "fabEggBGMSource", "specialBGMSource", "miscOneShotsSource" })
                {
                    GameKit.Set(music, source, music.gameObject.AddComponent<AudioSource>());
                }
            });
            LoadingManager.CurrentGameState = GameState.Running;
            // Options are stored before Open, and the screen reads them from there. A volume of
            // 0.5 gives Lerp(-24, 0, 0.5) = -12 on both mixers.
            OptionsSettings.musicVol = 0.5f;
            OptionsSettings.hudStyle = HUDStyle.Photo;
            OptionsSettings.StoreOptions();

            screen.Open();
            HostLoop.RunSeconds(0.4f);
            Assert.Equal(-12f, GameKit.Fader(menuMixer, "MENU MUSIC"), 4);
            Assert.Equal(-12f, GameKit.Fader(runMixer, "MUSIC"), 4);

            // Up from the music volume wraps to Defaults; the press lands on release.
            GameKit.Push("Move Vertical", 1f);
            GameKit.Press("Confirm", 2);
            // Defaults put the volume back to 1 and the HUD style back to Regular, and they push 0
            // to both faders right away.
            Assert.Equal(1f, OptionsSettings.musicVol);
            Assert.Equal(HUDStyle.Regular, OptionsSettings.hudStyle);
            Assert.Equal(0f, GameKit.Fader(menuMixer, "MENU MUSIC"));
            Assert.Equal(0f, GameKit.Fader(runMixer, "MUSIC"));

            // Closing here updates the save manager's values but, unlike the lobby test, leaves no
            // save file on disk.
            screen.Close();
            Assert.Equal(1f, SavedGameManager.instance.GetMusicVolOption());
            Assert.Equal((int)HUDStyle.Regular, SavedGameManager.instance.GetHUDStyleOption());
            Assert.False(File.Exists(GameKit.SaveFile));
        }
    }
}
