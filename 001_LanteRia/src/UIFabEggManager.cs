/*
 * Shows three egg pieces as UI sprites that start transparent and fade in as each egg power-up is
 * added. When the set is complete, it plays a combined egg animation, flashes the world, spawns
 * particles at the player and grants the completed power-up. LoadCompleteAnim must run before
 * CompleteFabEgg, because it creates the combined sprite, bolt, animator and background that the
 * sequence uses. The transforms array holds the slots in top, middle, bottom order and is shared
 * by the feedback, hide and show methods. The static instance points at this component from Awake
 * until OnDestroy.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using LanteRia;

public class UIFabEggManager : MonoBehaviour 
{
    [SerializeField]
    tk2dSprite bottomSprite;
    [SerializeField]
    tk2dSprite topSprite;
    [SerializeField]
    tk2dSprite middleSprite;

    [Header("Fab Egg Complete")]
    [SerializeField] Transform completeAnimParent;
    [SerializeField] AudioClip getCompleteEggSFX;
    [SerializeField] GameObject[] getCompleteEggParticles;
    [SerializeField] GameObject[] eggDisappearParticles;


    /// <summary>
    /// White with zero alpha, so fading alpha to 1 reveals each sprite in its own colours.
    /// </summary>
    readonly Color CLEAR = new Color(1, 1, 1, 0);
    tk2dSprite combinedAnimSprite;
    tk2dSprite boltSprite;
    GameObject combinedAnimBG;
    Transform[] transforms;
    float defaultCombinedSpriteYPos;
    tk2dSpriteAnimator combinedFabEggAnim;

    const string COMPLETE_ANIM_PATH = "FabEggComplete/";
    const string COMPLETE_ANIM = "FabEggCompleteAnim";
    const string COMPLETE_ANIM_BG = "FabEggCompleteBG";

    /// <summary>
    /// One sequence per slot, so new feedback on an egg can first finish any sequence still running
    /// on it.
    /// </summary>
    Sequence[] feedbackSequences;

    #region Tweakables
    [SerializeField]
    float fadeInTime = 1f;
    [SerializeField]
    float fadeOutTime = 1f;

    [SerializeField]
    float fabEggFeedbackDelay = 0.1f;

    [SerializeField]
    float offscreenYPos = -100f;
    [SerializeField]
    float hideMoveTime = 0.5f;

    //complete anim
    [SerializeField] float completeFabEggMoveTime = 1.5f;
    [SerializeField] Ease completeFabEggMoveEase = Ease.InOutQuad;
    [SerializeField] Vector3 completeFabEggOffset = new Vector3(0, 200, 0);
    [SerializeField] float completeFabEggMoveScale = 4;
    [SerializeField] float completeFabEggFinalScale = 6;
    [SerializeField] int frameToFlash = 30;
    [SerializeField] float completeFabEggShakeStrength = 45;
    [SerializeField] int completeFabEggShakeVib = 40;
    [SerializeField] float completeMoveToPlayerTime = 1f;
    [SerializeField] float completeMoveToPlayerScale = 2;
    [SerializeField] Ease completeMoveToPlayerEase = Ease.OutSine;
    [SerializeField] Vector3 boltStartPos = new Vector3(200, -500);
    [SerializeField] float boltTime = 0.33f;
    [SerializeField] Ease boltEase = Ease.InSine;
    #endregion

    public static UIFabEggManager instance = null;

    // Use this for initialization
    void Awake()
    {
        instance = this;
        bottomSprite.color = CLEAR;
        topSprite.color = CLEAR;
        middleSprite.color = CLEAR;

        // Slot order matters: eggNum 0 is the top sprite (FABERGE2), 1 is the middle (FABERGE3)
        // and 2 is the bottom (FABERGE1 or any other type).
        transforms = new Transform[3] {topSprite.transform, middleSprite.transform, bottomSprite.transform };
        defaultCombinedSpriteYPos = completeAnimParent.transform.localPosition.y;

        feedbackSequences = new Sequence[3];
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void LoadCompleteAnim()
    {
        // Both prefabs are parented here. The combined sprite starts at completeAnimParent's local
        // position, and its first child is taken as the bolt, placed at boltStartPos.
        GameObject combinedAnim = Instantiate(Resources.Load<GameObject>(COMPLETE_ANIM_PATH + COMPLETE_ANIM), transform);
        combinedAnimSprite = combinedAnim.GetComponent<tk2dSprite>();
        combinedAnimSprite.transform.localPosition = completeAnimParent.localPosition;
        boltSprite = combinedAnim.transform.GetChild(0).GetComponent<tk2dSprite>();
        boltSprite.transform.localPosition = boltStartPos;


        combinedAnimBG = Instantiate(Resources.Load<GameObject>(COMPLETE_ANIM_PATH + COMPLETE_ANIM_BG), transform);
        combinedFabEggAnim = combinedAnimSprite.GetComponent<tk2dSpriteAnimator>();

        // Everything starts hidden, and the background stays inactive until CompleteFabEggBG turns
        // it on.
        combinedAnimSprite.color = CLEAR;
        combinedAnimBG.SetActive(false);
        boltSprite.color = CLEAR;
    }

    public IEnumerator AddFabergeEgg(PowerUpType type, bool completedEgg = false)
    {
        // FABERGE2 maps to the top sprite, FABERGE3 to the middle one, and any other type to the
        // bottom one.
        tk2dSprite sprite = bottomSprite;
        if (type == PowerUpType.FABERGE2)
            sprite = topSprite;
        else if (type == PowerUpType.FABERGE3)
            sprite = middleSprite;

        // Waits 0.2 s of unscaled time, counting only while the game is not paused, so a pause
        // lengthens the wait.
        float t = 0f;
        while (t <= 0.2f)
        {
            if (!jUIControl.m_Instance.bPause)
                t += Time.unscaledDeltaTime;
            yield return null;
        }

        // SetUpdate(true) runs the fade on unscaled time, so it still plays at a time scale of
        // zero. The coroutine resumes when the fade ends.
        yield return sprite.DOFade(1, fadeInTime).SetUpdate(true).WaitForCompletion();

        if (completedEgg)
            yield return StartCoroutine(CompleteFabEgg());

    }

    public IEnumerator CompleteFabEgg()
    {
        //do animations
        bottomSprite.DOFade(0, .1f).SetUpdate(true);
        topSprite.DOFade(0, .1f).SetUpdate(true);
        middleSprite.DOFade(0, .1f).SetUpdate(true);
        combinedAnimSprite.color = Color.white;
        // With the animator disabled it no longer advances by itself. The loops below step it
        // manually with unscaled delta time, so the animation plays while time is stopped.
        combinedFabEggAnim.enabled = false;
        combinedFabEggAnim.Play();
        jMusic.m_instance.PlayFabEggCompletedSFX();

        // The x axis is read as the uniform scale. With origScale 1, the sprite grows to 4 here
        // and later to 6.
        float origScale = combinedAnimSprite.transform.localScale.x;
        combinedAnimSprite.transform.DOScale(Vector3.one * (origScale * completeFabEggMoveScale), completeFabEggMoveTime).SetEase(completeFabEggMoveEase).SetUpdate(true);

        boltSprite.color = Color.white;
        // The bolt is a child of the combined sprite, so it flies from boltStartPos into the
        // sprite's centre during the move up, then is hidden.
        boltSprite.transform.DOLocalMove(Vector3.zero, completeFabEggMoveTime).SetEase(boltEase).SetUpdate(true);

        //move up
        yield return combinedAnimSprite.transform.DOLocalMove(completeFabEggOffset, completeFabEggMoveTime).SetEase(completeFabEggMoveEase).SetUpdate(true).WaitForCompletion();
        boltSprite.color = CLEAR;

        //shake eggs
        float animTime = combinedFabEggAnim.CurrentClip.frames.Length / combinedFabEggAnim.ClipFps;
        combinedAnimSprite.transform.DOShakeRotation(animTime * .9f, completeFabEggShakeStrength, completeFabEggShakeVib).SetUpdate(true);

        //final scale
        combinedAnimSprite.transform.DOScale(Vector3.one * (origScale * completeFabEggFinalScale), completeFabEggMoveTime).SetUpdate(true);

        //animate
        while (combinedFabEggAnim.CurrentFrame < frameToFlash)
        {
            combinedFabEggAnim.UpdateAnimation(Time.unscaledDeltaTime);
            yield return null;
        }

        //flash world, fade in bg
        jCharInterface.instance.FlashWhiteWorld(
            0.02f, 0.02f, 0.02f, true, false, true, null, 0f, () => { CompleteFabEggBG(false); });

        //continue animations
        while (combinedFabEggAnim.CurrentFrame <= combinedFabEggAnim.CurrentClip.frames.Length - 1)
        {
            combinedFabEggAnim.UpdateAnimation(Time.unscaledDeltaTime);
            yield return null;
        }


        //move towards player and fade
        combinedAnimSprite.DOFade(0, completeMoveToPlayerTime).SetEase(completeMoveToPlayerEase).SetUpdate(true);
        combinedAnimSprite.transform.DOScale(completeMoveToPlayerScale, completeMoveToPlayerTime).SetEase(completeMoveToPlayerEase).SetUpdate(true);

        FabEgg fE = FindObjectOfType<FabEgg>();
        if (fE != null)
        {
            // The world-space offset from the FabEgg to the player, times 5, is used as a local
            // target, and z is zeroed to keep the sprite in its plane. With no FabEgg present,
            // nothing waits and the sprite fades where it is.
            Vector3 diff = (jCharInterface.instance.transform.position - fE.transform.position) * 5;
            diff.z = 0;
            yield return combinedAnimSprite.transform.DOLocalMove(diff, completeMoveToPlayerTime).SetEase(completeMoveToPlayerEase).SetUpdate(true).WaitForCompletion();
        }

        CompleteEggFX();

        //powerup 
        LanteRia.Singleton<jPowerUpManager>.instance.PickupPowerup(PowerUpType.FABERGE_COMPLETE);
        // The background and the sprite's object are destroyed after 3 seconds.
        Destroy(combinedAnimBG, 3);
        Destroy(combinedAnimSprite.gameObject, 3);
    }

    void CompleteEggFX()
    {
        // Each prefab spawns at the player. Its renderer goes on the "Foreground Objects" layer
        // one order below the player's group, so it draws behind the character, and it uses
        // unscaled time. Only direct children get the same setup.
        foreach (GameObject go in getCompleteEggParticles)
        {
            var o = Instantiate(go, jCharInterface.instance.transform.position, Quaternion.identity);
            ParticleSystemRenderer particle = o.GetComponent<ParticleSystemRenderer>();
            particle.sortingLayerName = "Foreground Objects";
            particle.sortingOrder = jCharInterface.instance.sortingGroup.sortingOrder - 1;
            var main = particle.GetComponent<ParticleSystem>().main;
            main.useUnscaledTime = true;

            if (particle.transform.childCount > 0)
            {
                foreach (Transform t in particle.transform)
                {
                    ParticleSystemRenderer childParticle = t.GetComponent<ParticleSystemRenderer>();
                    if (childParticle)
                    {
                        childParticle.sortingLayerName = "Foreground Objects";
                        childParticle.sortingOrder = jCharInterface.instance.sortingGroup.sortingOrder - 1;
                        var mainChild = childParticle.GetComponent<ParticleSystem>().main;
                        mainChild.useUnscaledTime = true;
                    }
                }
            }
        }

        // Same setup, but spawned where the combined egg sprite is.
        foreach (GameObject go in eggDisappearParticles)
        {
            var o = Instantiate(go, combinedAnimSprite.transform.position, Quaternion.identity);
            ParticleSystemRenderer particle = o.GetComponent<ParticleSystemRenderer>();
            particle.sortingLayerName = "Foreground Objects";
            particle.sortingOrder = jCharInterface.instance.sortingGroup.sortingOrder - 1;
            var main = particle.GetComponent<ParticleSystem>().main;
            main.useUnscaledTime = true;

            if (particle.transform.childCount > 0)
            {
                foreach (Transform t in particle.transform)
                {
                    ParticleSystemRenderer childParticle = t.GetComponent<ParticleSystemRenderer>();
                    if (childParticle)
                    {
                        childParticle.sortingLayerName = "Foreground Objects";
                        childParticle.sortingOrder = jCharInterface.instance.sortingGroup.sortingOrder - 1;
                        var mainChild = childParticle.GetComponent<ParticleSystem>().main;
                        mainChild.useUnscaledTime = true;
                    }
                }
            }
        }

        jMusic.m_instance.PlaySpecialSFX(getCompleteEggSFX, 1f, false);

        //UI
        combinedAnimSprite.DOFade(0, 0.1f).SetUpdate(true).OnComplete(() => { combinedAnimSprite.transform.SetParent(transform); });
    }


    /// <summary>
    /// Turning the background on also moves it to the player's world position. Turning it off only
    /// hides it.
    /// </summary>
    public void CompleteFabEggBG(bool on)
    {
        combinedAnimBG.SetActive(on);
        if (on)
            combinedAnimBG.transform.position = jCharInterface.instance.transform.position;
    }


    /// <summary>
    /// eggNum must be 0 to 2. For example, with delay 0.1 and scaleTime 0.33, the egg moves to
    /// makeupOffset and grows to 1.1 between 0.1 and 0.43 s, then returns to its origin at scale 1
    /// by 0.76 s.
    /// </summary>
    public void DoUsedFeedback(int eggNum, float delay = 0, float scaleSize = 1.1f, float scaleTime = 0.33f)
    {

        // A sequence still playing is completed, jumping to its end state so the egg is back at
        // rest before the new sequence starts.
        if (feedbackSequences[eggNum] != null)
        {
            if (feedbackSequences[eggNum].IsPlaying())
                feedbackSequences[eggNum].Complete();
        }

        feedbackSequences[eggNum] = DOTween.Sequence().SetUpdate(true).SetEase(Ease.OutQuart);

        feedbackSequences[eggNum].AppendInterval(delay);
        feedbackSequences[eggNum].Append(transforms[eggNum].DOLocalMove(makeupOffset, scaleTime).SetEase(Ease.Linear));
        feedbackSequences[eggNum].Insert(delay, transforms[eggNum].DOScale(Vector3.one * scaleSize, scaleTime).SetEase(Ease.Linear));
        feedbackSequences[eggNum].Append(transforms[eggNum].DOScale(Vector3.one, scaleTime).SetEase(Ease.Linear));
        feedbackSequences[eggNum].Insert(delay + scaleTime, transforms[eggNum].DOLocalMove(Vector3.zero, scaleTime).SetEase(Ease.Linear));
    }

    readonly Vector3 makeupOffset = new Vector3(-90, 45);
    public void DoFabEggFeedback()
    {
        // num counts the eggs already given feedback, so each next one is staggered. With FABERGE2
        // and FABERGE1 active, slot 0 starts at 0 and slot 2 after fabEggFeedbackDelay.
        int num = 0;
        //check if we have any fab egg powers
        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE2))
        {
            DoUsedFeedback(0);
            num++;
        }

        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE3))
        {
            DoUsedFeedback(1, fabEggFeedbackDelay * num);
            num++;

        }

        if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE1))
        {
            DoUsedFeedback(2, fabEggFeedbackDelay * num);
        }
    }

    public IEnumerator HideFabEggs()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            // These tweens and the WaitForSeconds use scaled time, unlike the other tweens here,
            // so a time scale of zero stalls hiding and showing.
            transforms[i].DOLocalMoveY(offscreenYPos, hideMoveTime);
        }
        yield return new WaitForSeconds(hideMoveTime);
    }

    public IEnumerator ShowFabEggs()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            // A local y of 0 is each slot's resting position.
            transforms[i].DOLocalMoveY(0, hideMoveTime);
        }
        yield return new WaitForSeconds(hideMoveTime);
    }
}
