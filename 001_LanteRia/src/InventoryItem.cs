/*
 * Shows one inventory entry in a UI slot as a tk2d sprite with a count label, and uses DOTween to
 * animate its appearance and count changes. Setup fills in the sprite, scale and label from the
 * item data. With doAnim, Setup shows "1" and makes both sprite and text transparent, so Animate
 * has to follow to reveal them. Animate enlarges the item and can wait a delay first. It then
 * fades the sprite in and shrinks it back to the base scale, and the label fades in after that.
 * Every tween calls SetUpdate(true), so Time.timeScale doesn't affect them.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour {
    #region refs

    [Header("Refs")]
    public RectTransform rectTransform;

    [SerializeField] private tk2dSprite  sprite;
    [SerializeField] private Text        text;

    [HideInInspector] public InventoryItemData data;
    [HideInInspector] public bool              animating;

    private Color      CLEAR = new Color(1, 1, 1, 0);
    private float      scale;
    private Tween      animTween;
    private Tween      punchTween;

    #endregion

    #region settings

    [Header("Settings")]
    [SerializeField] private float spawnPunchAmt = 1.5f;
    [SerializeField] private Ease  spawnPunchEase= Ease.OutSine;
    [SerializeField] private float spawnPunchTime = .2f;
    [SerializeField] private float spawnFadeTime = .2f;
    
    [SerializeField] private float countPunchAmt = .2f;
    [SerializeField] private float countPunchTime = .2f;

    #endregion

    public void Setup(InventoryItemData data, float scale, bool doAnim = false, bool showOne = false) {
        this.data = data;
        sprite.SetSprite(data.spriteCollection, data.spriteName);
        sprite.scale= Vector3.one * Inventory.TypeToSpriteScale(data.type); 
        rectTransform.localScale = Vector3.one * scale;

        // The label shows only when showOne is set or more than one item was collected; otherwise
        // it is left empty.
        if (showOne || data.numberCollected > 1) {
            if (doAnim)
                text.text = 1.ToString();
            else
                text.text = data.numberCollected.ToString();
        } else
            text.text = string.Empty;

        this.scale = scale;

        if (doAnim) {
            sprite.color = CLEAR;
            text.color   = CLEAR;
        }
    }

    public void Animate(float delay = 0, float animScale = 1) {
        text.color = CLEAR;
        sprite.color = CLEAR;
        // The start scale is the base scale plus the punch amount, e.g. scale 1, spawnPunchAmt 1.5
        // and animScale 1 give 2.5, which PlayAnim tweens back down to 1.
        rectTransform.localScale = Vector3.one * scale + Vector3.one *  ( spawnPunchAmt * animScale) ;
        animating = true;
        if (delay > 0)
            StartCoroutine(AnimateCo(delay, animScale));
        else
            PlayAnim(animScale);
    }

    private IEnumerator AnimateCo(float delay, float animScale = 1) {
        float t = 0;
        // The delay counts unscaled time, so it still runs out while the game is paused.
        while (t < delay) {
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        PlayAnim(animScale);
    }

    private void PlayAnim(float animScale) {
        sprite.DOFade(1, spawnFadeTime * animScale).SetUpdate(true);
        animTween = rectTransform.DOScale(scale, spawnPunchTime * animScale).SetUpdate(true).SetEase(spawnPunchEase)
                                 .OnComplete(OnAnimComplete);
    }

    /// <summary>
    /// animating clears only once the scale tween ends, and the text fade uses spawnFadeTime
    /// without animScale.
    /// </summary>
    private void OnAnimComplete() {
        text.DOFade(1, spawnFadeTime).SetUpdate(true);
        animating = false;
    }

    /// <summary>
    /// Finishing any running tween first returns the scale to its base value, so a new punch
    /// doesn't start from a scale that is part way through a tween.
    /// </summary>
    public void CountPunch() {
        if (animTween != null && animTween.IsPlaying())
            animTween.Complete();
        if (punchTween != null && punchTween.IsPlaying())
            punchTween.Complete();
        punchTween = rectTransform.DOPunchScale(Vector3.one * countPunchAmt, countPunchTime, 10).SetUpdate(true);
    }

    public void SetText(string s) {
        text.text = s;
    }
}
