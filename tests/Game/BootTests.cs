/*
 * Checks the boot flow from start to finish. With the scenes registered and the boot scene loaded,
 * Confirm must make build index 1 active and unload the boot scene and its BootLoader. The loading
 * and save managers must stay alive.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Game
{
    public class BootTests : GameTest
    {
        // G1
        [Fact]
        public void Confirm_at_the_boot_screen_loads_the_next_scene_and_unloads_the_boot_scene()
        {
            GameKit.Reset();
            Program.RegisterScenes();
            SceneManager.LoadScene(Program.BOOT_SCENE);
            // Two frames let the boot scene start before the test reads the active index.
            HostLoop.Run(2);
            Assert.Equal(Program.BOOT_SCENE, SceneManager.GetActiveScene().buildIndex);

            GameKit.Press("Confirm", 5);

            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.False(SceneManager.GetSceneByBuildIndex(Program.BOOT_SCENE).isLoaded);
            Assert.Null(Object.FindObjectOfType<BootLoader>());
            Assert.NotNull(LoadingManager.instance);
            Assert.NotNull(SavedGameManager.instance);
        }
    }
}
