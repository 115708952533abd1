/*
 * Drives ServicesInterface in a scene with the loading and save managers and no Steam.
 * Achievements unlocked through it land in the save's list, and the leaderboard screen is steered
 * by pushed input and filled through OnRetrieveRanks. LoadServices builds the scene and lets a
 * caller add objects before the static instance is returned. Time is advanced with HostLoop so
 * that delayed calls can be checked both before and after they fire.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game
{
    public class ServicesTests : GameTest
    {
        /// <summary>
        /// extra runs inside the same scene setup, so the objects it adds exist when the scene
        /// loads; the leaderboard test wires its text fields there.
        /// </summary>
        static ServicesInterface LoadServices(System.Action extra = null)
        {
            GameKit.LoadScene(() =>
            {
                GameKit.Add<LoadingManager>("LoadingManager");
                GameKit.Set(GameKit.Add<SavedGameManager>("SavedGameManager"), "persistent", true);
                GameKit.Add<ServicesInterface>("ServicesInterface");
                extra?.Invoke();
            });
            return ServicesInterface.Instance;
        }

        // G20
        [Fact]
        public void Achievements_are_kept_in_the_save_without_Steam_and_rank_scores_are_not_queued()
        {
            GameKit.Reset();
            ServicesInterface services = LoadServices();
            SavedGameManager save = SavedGameManager.instance;
            // Unlocks are first checked while Running; later the state switches to LevelEditor to
            // show that unlocks are ignored there.
            LoadingManager.CurrentGameState = GameState.Running;

            // The head sequence hands over the tooth with the slow-motion delay.
            services.DragonKillAchievement(jPowerUpManager.DragonToothType.WORLD_2_3, 1f);
            // With a 1 s delay, nothing is stored at 0.5 s, and by 1.1 s the kill achievement
            // appears.
            HostLoop.RunSeconds(0.5f);
            Assert.Empty(save.GetAchievements());
            HostLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { Achievement.KILL_WORLD_2_3 }, save.GetAchievements());

            // Unlocking an achievement that is already held adds no duplicate, and the list keeps
            // unlock order.
            services.UnlockAchievement(Achievement.KILL_WORLD_2_3);
            services.UnlockAchievement(Achievement.WIN_SYD);
            Assert.Equal(new[] { Achievement.KILL_WORLD_2_3, Achievement.WIN_SYD }, save.GetAchievements());

            LoadingManager.CurrentGameState = GameState.LevelEditor;
            services.UnlockAchievement(Achievement.WIN_STAN);
            Assert.DoesNotContain(Achievement.WIN_STAN, save.GetAchievements());
            LoadingManager.CurrentGameState = GameState.MainMenu;

            // Without Steam nothing is queued, so no send is tried on the missing stats.
            services.AddRankScores(1000, 2, 3);
            HostLoop.RunSeconds(3f);
        }

        [Fact]
        public void The_leaderboard_waits_for_a_resting_choice_and_shows_the_ranks_handed_back()
        {
            GameKit.Reset();
            LeaderboardScreen board = null;
            Text boardText = null, placeText = null, ranks = null, names = null, scores = null;
            ServicesInterface services = LoadServices(() =>
            {
                board = GameKit.Add<LeaderboardScreen>("Leaderboard");
                GameKit.Set(board, "selectionBoardText", boardText = GameKit.Add<Text>("Board", board.transform));
                GameKit.Set(board, "selectionPlaceText", placeText = GameKit.Add<Text>("Place", board.transform));
                GameKit.Set(board, "ranksText", ranks = GameKit.Add<Text>("Ranks", board.transform));
                GameKit.Set(board, "namesText", names = GameKit.Add<Text>("Names", board.transform));
                GameKit.Set(board, "scoresText", scores = GameKit.Add<Text>("Scores", board.transform));
                GameKit.Set(board, "boardCursorRT", GameKit.Add<RectTransform>("BoardCursor", board.transform));
                GameKit.Set(board, "placeCursorRT", GameKit.Add<RectTransform>("PlaceCursor", board.transform));
                GameKit.Set(board, "cursorTrans", GameKit.Add<RectTransform>("Cursor", board.transform));
            });
            // The board starts inactive; Activate runs as a coroutine on the services object and
            // needs two frames before its texts are set.
            Assert.False(board.gameObject.activeSelf);

            // The options screen opens it.
            services.StartCoroutine(board.Activate());
            HostLoop.Run(2);
            Assert.Equal("Single Run Water", boardText.text);
            Assert.Equal("Top Ranks", placeText.text);
            Assert.Equal("Loading Leaderboards...", names.text);

            // Right on the board row, then back left twice: the boards wrap to the run time.
            GameKit.Push("Move Horizontal", 1f);
            Assert.Equal("Single Run Dragon Kills", boardText.text);
            GameKit.Push("Move Horizontal", -1f);
            GameKit.Push("Move Horizontal", -1f);
            Assert.Equal("Complete Run Time", boardText.text);
            // Down moves to the place row, where left selects Your Rank; after the wait the names
            // still show loading, because no ranks have been handed back yet.
            GameKit.Push("Move Vertical", -1f);
            GameKit.Push("Move Horizontal", -1f);
            Assert.Equal("Your Rank", placeText.text);
            HostLoop.RunSeconds(1.2f);
            Assert.Equal("Loading Leaderboards...", names.text);

            // What Steam's download hands back.
            services.OnRetrieveRanks(new[] { "Ana", "", "Bo" }, new[] { 1, 2, 3 }, new[] { 3725, 0, 125 });
            Assert.Equal("Ana\nBo\n", names.text);
            Assert.Equal("1\n3\n", ranks.text);
            Assert.Equal("1:02:05\n2:05\n", scores.text);
            // A single empty name shows the network error, while null arrays show No Ranks Found.
            services.OnRetrieveRanks(new[] { "" }, new[] { 1 }, new[] { 1 });
            Assert.Equal("A network error has occurred.", names.text);
            services.OnRetrieveRanks(null, null, null);
            Assert.Equal("No Ranks Found", names.text);

            // Deactivate hides the board again.
            board.Deactivate();
            Assert.False(board.gameObject.activeSelf);
        }

    }
}
