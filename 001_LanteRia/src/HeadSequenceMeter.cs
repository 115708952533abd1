/*
 * Plays a one-shot heart effect that rewards the player. Awake hides the heart image and records
 * its default height and scale. DoPacifistHeart starts a coroutine that resets the heart, fades it
 * in, raises and grows it, then fades it out with particles and sound. The reward heals HP when it
 * is below maximum; otherwise it adds 50000 water without the multiplier.
 */
using DG.Tweening;
using LanteRia;
using UnityEngine;
using UnityEngine.UI;

public class HeadSequenceMeter : MonoBehaviour {



    #region CONSTS/REF/CLASS

    private const float RESET_DRAIN_TIME    = 0.33f;
    private const float METER_RESET_BUFFER_TIME = 0.1f;

    private const float MESO_DMG_AMT        = 0.25f;
    private const float MESO_DMG_FILLTIME   = 0.1f;

    private const float SYD_MAX_DMG         = 20.1f;
    private const float STAN_MAX_DMG        = 13.2f;

    private const float DMG_FLASH_TIME_ON   = 0.1f;
    private const float DMG_FLASH_TIME_STAY = 0.1f;
    private const float DMG_FLASH_TIME_OFF  = 0.13f;

    [Header("Refs")]
    [SerializeField] private Image      pacifistHeart;
    private RectTransform   heartRectTrans;
    private AudioSource     heartAudio;
    private ParticleSystem  heartParticles;
    private float pacifistHeartDefaultPosY;

    #endregion CONSTS/REF/CLASS

    #region PACIFIST_HEART



    private const float PACIFIST_HEART_FADE_TIME        = 0.33f;

    private const float PACIFIST_HEART_GROW_SIZE        = 1.3f;
    private const float PACIFIST_HEART_GROW_TIME        = 3f;

    /// <summary>
    /// Relative Y offset, in local units, that the heart rises over the grow time.
    /// </summary>
    private const float PACIFIST_HEART_MOVE_DIST        = -100f;

    float pacifistHeartDefaultSize = 1f;

    void Awake()
    {
        pacifistHeart.color = new Color(1, 1, 1, 0);
        heartAudio = pacifistHeart.GetComponent<AudioSource>();
        heartRectTrans = pacifistHeart.GetComponent<RectTransform>();
        pacifistHeartDefaultPosY = heartRectTrans.localPosition.y;
        pacifistHeartDefaultSize = heartRectTrans.localScale.x;
        // The heart's first child must carry the ParticleSystem.
        heartParticles = heartRectTrans.GetChild(0).GetComponent<ParticleSystem>();
    }

    public void DoPacifistHeart() {
        StartCoroutine(PacifistHeartCo());
    }

    System.Collections.IEnumerator PacifistHeartCo() {
        pacifistHeart.gameObject.SetActive(true);
        // Restores position and scale, since a previous run leaves the heart raised and grown.
        heartRectTrans.localScale = Vector3.one * pacifistHeartDefaultSize;
        Vector3 pos = heartRectTrans.localPosition;
        pos.y = pacifistHeartDefaultPosY;
        heartRectTrans.localPosition = pos;

        yield return pacifistHeart.DOFade(1f, PACIFIST_HEART_FADE_TIME).SetUpdate(true).WaitForCompletion();
        // Not awaited, so the rise runs alongside the 3-second scale below; both use unscaled
        // time.
        heartRectTrans.DOLocalMoveY(PACIFIST_HEART_MOVE_DIST, PACIFIST_HEART_GROW_TIME, false)
            .SetRelative().SetUpdate(true);

        yield return heartRectTrans.DOScale(PACIFIST_HEART_GROW_SIZE, PACIFIST_HEART_GROW_TIME)
            .SetUpdate(true).WaitForCompletion();        
        pacifistHeart.DOFade(0, 0.1f);

        heartParticles.Play(true);
        heartAudio.Play();
        if (jCharInterface.instance.myHP < jCharInterface.instance.maxHP) {
            jCharInterface.instance.RegainHP(true);
        } else {
            BillOfSale.instance.AddToScore(50000, false, true);
        }

        // Keeps the heart object active for 5 seconds of scaled time after the reward, then turns
        // it off.
        float t = 0f;
        while(t < 5f) {
            yield return null;
            t += Time.deltaTime;
        }

        pacifistHeart.gameObject.SetActive(false);
    }



    #endregion PACIFIST_HEART
}
