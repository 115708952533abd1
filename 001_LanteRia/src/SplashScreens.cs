/*
 * Awake hides the auto-save group and the controller prompt by setting alpha to 0. DoSplashScreens
 * is a coroutine that waits, fades the prompt in, holds it, then fades it out. With the defaults
 * that takes 0.25 + 0.5 + 2 + 0.5 = 3.25 s, and the caller must run it with StartCoroutine or
 * yield on it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class SplashScreens : MonoBehaviour
{
    [SerializeField]
    CanvasGroup autoSaveScreen;
    [SerializeField]
    Transform saveSpinner;
    [SerializeField]
    Image useControllerScreen;
    
    [SerializeField]
    float fadeTime = 0.5f;

    [SerializeField]
    float stayTime = 2.0f;

    [SerializeField]
    float timeBetweenScreens = 0.25f;

    void Awake()
    {
        autoSaveScreen.alpha = 0.0f;

        if (useControllerScreen != null)
            useControllerScreen.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    public IEnumerator DoSplashScreens()
    {
        yield return new WaitForSeconds(timeBetweenScreens);

        yield return useControllerScreen.DOFade(1.0f, fadeTime).WaitForCompletion();

        yield return new WaitForSeconds(stayTime);

        yield return useControllerScreen.DOFade(0.0f, fadeTime).WaitForCompletion();
    }
}
