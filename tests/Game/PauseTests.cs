/*
 * Drives the pause menus of a run and of the lobby, and the data-reset bubble, through button
 * presses and stick pushes. It then checks the time scale, the panels, the death screen, the quit
 * request and the save file. Each test builds its own scene through DeathScreenTests.StartRun or
 * Lobby.ToLobby.
 */
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class PauseTests : GameTest
    {
        // G6
        [Fact]
        public void Pause_freezes_the_run_Resume_gives_back_its_time_and_a_confirmed_Quit_ends_it_on_the_death_screen()
        {
            DeathScreen screen = DeathScreenTests.StartRun();
            jUIControl ui = jUIControl.m_Instance;
            // 83.5 s of run time shows as "TIME: 1:23": 83 whole seconds make one minute and 23
            // seconds, and the half second is dropped.
            jCharInterface.instance.runStopwatch = 83.5f;
            // A non-default time scale, so the resume check proves that pausing restores the scale
            // it found rather than 1.
            Time.timeScale = 0.5f;

            GameKit.Press("Pause", 2);
            Assert.True(ui.bPause);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(ui.Pause.myPanel.activeSelf);
            Assert.Equal("TIME: 1:23", ui.Pause.timeText.text);

            GameKit.Press("Confirm", 2);
            Assert.False(ui.bPause);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.False(ui.Pause.myPanel.activeSelf);

            GameKit.Press("Pause", 2);
            // After resuming, one step down selects Options; Cancel closes them and leaves the
            // pause menu up.
            GameKit.Push("Move Vertical", -1f);
            GameKit.Press("Confirm", 2);
            HostLoop.RunSeconds(0.4f);
            Assert.True(ui.Pause.optionsScreen.isOpen);
            GameKit.Press("Cancel", 2);
            Assert.False(ui.Pause.optionsOpen);

            // Two steps up from Options land on Quit. Quit opens a confirm panel, where one step
            // down and Confirm end the run as a quit.
            GameKit.Push("Move Vertical", 1f);
            GameKit.Push("Move Vertical", 1f);
            Assert.Equal(jUIControl.PauseSelection.Quit, ui.Pause.curretSelection);
            GameKit.Press("Confirm", 2);
            Assert.True(ui.Pause.confirmPanel.activeSelf);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Press("Confirm", 2);

            Assert.False(ui.bPause);
            Assert.True(screen.deathScreenOn);
            // The run ends as a death: the death screen is on, time stays stopped and the player
            // is flagged as dead by quitting.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(jCharInterface.instance.deadCuzQuit);
        }

        // G6, in the lobby
        [Fact]
        public void Pause_in_the_lobby_holds_its_input_Cancel_resumes_Options_opens_them_and_a_confirmed_Quit_quits()
        {
            MainMenu menu = Lobby.ToLobby();
            MainMenuPause pause = Object.FindObjectOfType<MainMenuPause>();

            GameKit.Press("Pause", 2);
            Assert.True(pause.pauseScreenOpen);
            // While paused, the stick push does not reach the lobby, so its selection stays None;
            // the same push after Cancel selects Stan.
            GameKit.Push("Move Horizontal", 1f);
            Assert.Equal(MainMenu.LobbySelection.None, FightKit.Get(menu, "currentSelection"));
            GameKit.Press("Cancel", 2);
            Assert.False(pause.pauseScreenOpen);
            GameKit.Push("Move Horizontal", 1f);
            Assert.Equal(Character.Stan, menu.lastSelectedCharacter);

            GameKit.Press("Pause", 2);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Press("Confirm", 2);
            Assert.False(pause.pauseScreenOpen);
            Assert.Equal(MainMenu.MainMenuState.Options, Lobby.State(menu));
            GameKit.Press("Cancel", 2);
            Assert.Equal(MainMenu.MainMenuState.Lobby, Lobby.State(menu));

            GameKit.Press("Pause", 2);
            GameKit.Push("Move Vertical", 1f);
            GameKit.Press("Confirm", 2);
            GameObject confirmPanel = (GameObject)FightKit.Get(pause, "confirmPanel");
            Assert.True(confirmPanel.activeSelf);
            // Confirm on the panel's first choice closes it without quitting. Once the panel is
            // reopened, one step down and Confirm request the quit.
            GameKit.Press("Confirm", 2);
            Assert.False(confirmPanel.activeSelf);
            Assert.False(Application.HostQuitRequested);
            GameKit.Press("Confirm", 2);
            GameKit.Push("Move Vertical", -1f);
            GameKit.Press("Confirm", 2);
            Assert.True(Application.HostQuitRequested);
        }

        // The reset bubble (opened from the options as ConfirmResetData): confirmed, the save is
        // deleted and the lobby goes back to the title, rebuilding from the empty save.
        [Fact]
        public void A_confirmed_reset_deletes_the_save_and_takes_the_lobby_back_to_the_title()
        {
            // The save holds two of one scrap and is written to disk, so the reset has both a file
            // and a scrap to remove.
            MainMenu menu = Lobby.ToLobby(save => save.StoreScraps(new System.Collections.Generic.Dictionary<string, int> { { "SCR_Lamp", 2 } }));
            MainMenuPause pause = Object.FindObjectOfType<MainMenuPause>();
            SavedGameManager.instance.SaveGameData();
            Assert.True(System.IO.File.Exists(GameKit.SaveFile));

            pause.ConfirmResetData(0);
            HostLoop.Run(2);
            Assert.Equal("RESET", ((UILabel)FightKit.Get(pause, "confirmQuitLabel")).text);
            // In this bubble the confirming choice is one step up; 10 s of frames let the deletion
            // and the return to the title run.
            GameKit.Push("Move Vertical", 1f);
            GameKit.Press("Confirm", 2);
            HostLoop.RunSeconds(10f);

            Assert.False(System.IO.File.Exists(GameKit.SaveFile));
            Assert.Empty(SavedGameManager.instance.GetScraps());
            Assert.False(pause.pauseScreenOpen);
            Assert.True(MainMenu.doingDataReset);
            // One press on the title and 10 more seconds bring the lobby back, rebuilt from the
            // emptied save with no scrap children.
            GameKit.Press("Confirm", 1);
            HostLoop.RunSeconds(10f);
            Assert.Equal(MainMenu.MainMenuState.Lobby, Lobby.State(menu));
            Assert.False(MainMenu.doingDataReset);
            Assert.Equal(0, ((Transform)FightKit.Get(menu, "scrapContainer")).childCount);
        }
    }
}
