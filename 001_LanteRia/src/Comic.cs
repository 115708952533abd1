using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Rewired;

public class Comic : MonoBehaviour
{
    const string CONFIRM = "Confirm";
    const string CANCEL = "Cancel";

    [Header("Refs")]
    [SerializeField] private CanvasGroup canvasGroup = null;
    [SerializeField] private Image[] panels = null;

    [Header("Settings")]
    [SerializeField] private float canvasFadeTime = 1f;
    [SerializeField] private float panelFadeTime = 1f;
    [SerializeField] private float panelStayTime = 3f;

    // White, so a later alpha-only fade shows the panel at its own colours.
    private Color CLEAR = new Color(1f, 1f, 1f, 0f);

    private Player rewiredPlayer;

    void Awake()
    {
        rewiredPlayer = ReInput.players.GetPlayer(0);
        // Only the panels start hidden. The canvas is opaque so each panel's fade shows at once.
        canvasGroup.alpha = 1f;
        HidePanels();
    }

    /// <summary>
    /// Each panel fades in, then stays for panelStayTime seconds. Earlier panels stay visible under
    /// later ones. Only a replay can be skipped, with Confirm or Cancel, and that ends the whole
    /// comic.
    /// </summary>
    public IEnumerator StartComic(bool replay = false)
    {
        bool skipped = false;
        foreach (Image panel in panels)
        {
            yield return panel.DOFade(1f, panelFadeTime).WaitForCompletion();

            float t = 0f;
            while (t < panelStayTime)
            {
                yield return null;
                t += Time.deltaTime;
                if (replay && (rewiredPlayer.GetButtonDown(CONFIRM) || rewiredPlayer.GetButtonDown(CANCEL)))
                {
                    skipped = true;
                    break;
                }
            }
            if (skipped)
            {
                break;
            }
        }

        // The canvas is left at alpha 0. A replay needs FadeCanvas(true) before its panels can be
        // seen.
        yield return StartCoroutine(FadeCanvas(false));
        // Ready for the next replay.
        HidePanels();
    }

    public IEnumerator FadeCanvas(bool fadeIn)
    {
        yield return canvasGroup.DOFade(fadeIn ? 1f : 0f, canvasFadeTime).WaitForCompletion();
    }

    private void HidePanels()
    {
        foreach (Image panel in panels)
        {
            panel.color = CLEAR;
        }
    }
}
