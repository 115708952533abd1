/*
 * Waits on the boot screen for the first Confirm or Cancel press from Rewired player 0. It then
 * turns the background green as feedback, loads scene build index 1 asynchronously, and afterwards
 * unloads the scene that was active beforehand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class BootLoader : MonoBehaviour
{
    [SerializeField] private Image bg;
    private Player rewiredPlayer;
    private bool loading;

    void Start()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        // Only the first press starts the LoadMainMenu coroutine; later presses are ignored.
        if (!loading && (rewiredPlayer.GetButtonDown("Confirm") || rewiredPlayer.GetButtonDown("Cancel")))
        {
            loading = true;
            bg.color = Color.green;
            StartCoroutine(LoadMainMenu());
        }
    }

    private IEnumerator LoadMainMenu()
    {
        AsyncOperation load = SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
        // Captured right after the load is requested and before it completes, so this still refers
        // to the boot scene.
        Scene scene = SceneManager.GetActiveScene();
        while (load.isDone == false)
        {
            yield return null;
        }
        
        AsyncOperation unload = SceneManager.UnloadSceneAsync(scene);

        while (unload.isDone == false)
        {
            yield return null;
        }
    }
}
