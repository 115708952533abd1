/*
 * Plays the ending comic as a coroutine over a screen-wide canvas group. DoComic shows the
 * overlay, fades to black, brings in the two panels of the first page one after the other, holds,
 * fades them out together, shows the second page, then waits before returning. ComicOff fades the
 * whole canvas group out afterwards. Awake hides every image and deactivates the object, and
 * DoComic reactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EndingComic : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private CanvasGroup canvasGroup = null;
    [SerializeField] private Image fadeBlack = null;
    [SerializeField] private Image page1L = null;
    [SerializeField] private Image page1R = null;
    [SerializeField] private Image page2 = null;

    [Header("Settings")]
    [SerializeField] private float fadeBlackTime = 2f;
    [SerializeField] private float panelFadeTime = 1f;
    [SerializeField] private float timeBetweenPanels = 1f;
    [SerializeField] private float pageStayTime = 5f;
    [SerializeField] private float pageFadeTime = 1f;
    [SerializeField] private float timeBetweenPages = 1f;
    [SerializeField] private float timeBeforeLoad = 3f;

    /// <summary>
    /// White with zero alpha: DOFade changes only alpha, so panels fade in at their sprite colors,
    /// while fadeBlack, set to Color.clear, fades in as black.
    /// </summary>
    private Color CLEAR = new Color(1f,1f,1f,0f);

    private void Awake()
    {
        canvasGroup.alpha = 0f;
        fadeBlack.color = Color.clear;
        page1L.color = CLEAR;
        page1R.color = CLEAR;
        page2.color = CLEAR;
        gameObject.SetActive(false);
    }

    public IEnumerator DoComic()
    {
        gameObject.SetActive(true);
        canvasGroup.alpha = 1f;
        // The overlay object survives the next scene load.
        DontDestroyOnLoad(gameObject);
        yield return null;
        
        yield return fadeBlack.DOFade(1f, fadeBlackTime).WaitForCompletion();

        yield return page1L.DOFade(1f, panelFadeTime).WaitForCompletion();

        float t = 0f;
        // Counts scaled game time frame by frame.
        while(t < timeBetweenPanels) { yield return null; t += Time.deltaTime; }

        yield return page1R.DOFade(1f, panelFadeTime).WaitForCompletion();

        t = 0f;
        while(t < pageStayTime) {yield return null; t += Time.deltaTime; }

        // Not awaited; it runs alongside page1R's fade, and both finish together since they share
        // pageFadeTime.
        page1L.DOFade(0f, pageFadeTime);
        yield return page1R.DOFade(0f, pageFadeTime).WaitForCompletion();

        t = 0f;
        while(t < timeBetweenPages) { yield return null; t += Time.deltaTime; }

        yield return page2.DOFade(1f, panelFadeTime).WaitForCompletion();

        // The black backdrop is cleared instantly, hidden behind the now opaque second page.
        fadeBlack.color = CLEAR;

        t = 0f;
        while(t < timeBeforeLoad) { yield return null; t += Time.deltaTime; }
    }

        public IEnumerator ComicOff(float fadeTime = 1f)
    {
        // Fades only the canvas group's alpha; image colors are left as they are and the object
        // stays active.
        yield return canvasGroup.DOFade(0f, fadeTime).WaitForCompletion();
    }
}
