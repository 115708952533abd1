/*
 * Drives one shelf item's look for locked, unlocked and selected states, using tk2d sprites and
 * DOTween. Init must run first: it finds the sprites and renderers that SetLocked, DoUnlock,
 * SelectItem and DeselectItem all use. SelectItem raises the item's draw order, punches and scales
 * it up, then starts the DoHover coroutine. DoHover bobs the item until DeselectItem clears
 * hovering, after which DeselectItem restores position, rotation, scale and sorting. DoUnlock
 * fades between the two sprites and can wrap the fade in a select/deselect pair.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class AppraiserShelfItem : MonoBehaviour {
    private const string LOCKED_SPRITE_NAME = "Locked";
    private const string UNLOCKED_SPRITE_NAME = "Unlocked";

    [Header("Shelf Item Settings")]
    [SerializeField] protected bool hasLockedSprite;

    public bool unlocked { get; private set; }
    public CabinetPoint cabinetPoint { get; private set; }

    protected tk2dSprite lockedSprite;
    public tk2dSprite unlockedSprite { get; protected set; }

    protected MeshRenderer unlockedRenderer;
    protected MeshRenderer lockedRenderer;
    protected MeshRenderer ultraRenderer;

    /// <summary>
    /// Disables every collider on this object and its children. With hasLockedSprite, the two
    /// sprites must be child objects named "Locked" and "Unlocked"; otherwise the sprite and
    /// renderer are taken from this object.
    /// </summary>
    public virtual void Init(CabinetPoint cabinetPoint) {
        var cols = GetComponentsInChildren<Collider>();
        foreach (var col in cols) {
            col.enabled = false;
        }

        if (hasLockedSprite) {
            unlockedSprite = transform.Find(UNLOCKED_SPRITE_NAME).GetComponent<tk2dSprite>();
            lockedSprite = transform.Find(LOCKED_SPRITE_NAME).GetComponent<tk2dSprite>();

            unlockedRenderer = unlockedSprite.GetComponent<MeshRenderer>();
            lockedRenderer = lockedSprite.GetComponent<MeshRenderer>();
        }
        else {
            unlockedSprite = GetComponent<tk2dSprite>();
            unlockedRenderer = GetComponent<MeshRenderer>();
        }

        this.cabinetPoint = cabinetPoint;
    }

    public virtual void SetLocked(bool locked) {
        // A locked item keeps its unlocked sprite at alpha 0, so DoUnlock's fade to 1 reveals it.
        unlockedSprite.color = locked ? new Color(1f, 1f, 1f, 0f) : Color.white;
        if (hasLockedSprite) {
            lockedSprite.color = locked ? Color.white : new Color(1f, 1f, 1f, 0f);
        }
        unlocked = !locked;
    }

    private Sequence selectSequence;
    private Tween deselectTween;

    private Vector3 posPreHover;
    private int sortingPreHoverLocked;
    private int sortingPreHoverUnlocked;
    private int sortingPreHoverUltra;

    /// <summary>
    /// With doInstant, the item is selected now (unless powerupsHack) and deselected when the fade
    /// ends, and the coroutine yields only one frame. Otherwise it waits for the whole fade. Either
    /// way, unlocked becomes true only after that yield.
    /// </summary>
    public virtual IEnumerator DoUnlock(float fadeTime, bool doInstant = false, bool powerupsHack = false) {

        if (doInstant && !powerupsHack) {
            SelectItem();
        }
        
        var fadeTween = unlockedSprite.DOFade(1f, fadeTime);
        if (hasLockedSprite) {
            lockedSprite.DOFade(0f, fadeTime);
        }

        if (doInstant) {
            fadeTween.OnComplete(() => {
                DeselectItem(powerupsHack);
            });
        }

        if (doInstant) {
            yield return null;
        }
        else {
            yield return fadeTween.WaitForCompletion();
        }

        unlocked = true;
    }

    [Header("Selection Settings")]
    [SerializeField] float selectPunchRotAmount = -25f;
    [SerializeField] float selectPunchRotTime = 0.15f;
    [SerializeField] float selectScaleSize = 1.33f;
    [SerializeField] float selectScaleTime = 0.33f;
    [SerializeField] float deselectScaleTime = 0.33f;
    [SerializeField] float floatAmt = 0.1f;

    public bool hovering { get; private set; }

    private const float hoverYFreq = 1.1f;
    private const float hoverYAmp = 0.15f;
    private const float hoverRotFreq = 1.3f;
    private const float hoverRotAmp = 3f;

    private const float hoverYFreqRand = 0.1f;
    private const float hoverYAmpRand = 0.05f;
    private const float hoverRotFreqRand = 0.1f;
    private const float hoverRotAmpRand = 0.25f;

    public virtual void SelectItem() {
        // Already hovering: the sorting values are not raised or recorded a second time, so
        // DeselectItem can still restore the originals.
        if (hovering) return;

        // Finishes a running deselect so the scale has settled before the position is recorded.
        if (deselectTween != null && deselectTween.IsPlaying()) deselectTween.Complete();
        
        this.posPreHover = transform.localPosition;

        if (lockedRenderer != null) {
            this.sortingPreHoverLocked = lockedRenderer.sortingOrder;
        }
        if (ultraRenderer != null) {
            this.sortingPreHoverUltra = ultraRenderer.sortingOrder;
        }
        this.sortingPreHoverUnlocked = unlockedRenderer.sortingOrder;

        if (lockedRenderer != null) {
            lockedRenderer.sortingOrder += 1000;
        }
        if (ultraRenderer != null) {
            ultraRenderer.sortingOrder += 1000;
        }
        // Adding 1000 draws the selected item above its neighbours. DeselectItem puts back the
        // values saved above.
        unlockedRenderer.sortingOrder += 1000;

        selectSequence = DOTween.Sequence();
        selectSequence.Append(transform.DOPunchRotation(new Vector3(0f, 0f, selectPunchRotAmount), selectPunchRotTime, 10, 10f));
        // Inserted at time 0, so the scale-up plays alongside the punch rotation rather than after
        // it.
        selectSequence.Insert(0f, transform.DOScale(Vector3.one * selectScaleSize, selectScaleTime).SetEase(Ease.OutBack));

        selectSequence.OnComplete(() => StartCoroutine(DoHover()));

        hovering = true;
    }

    private IEnumerator DoHover() {
        var hoverPos = posPreHover;
        var hoverRot = Vector3.zero;
        posPreHover = transform.localPosition;

        // Each hover gets slightly different motion. For example, yFreq is between 1.0 and 1.2 and
        // yAmp between 0.1 and 0.2.
        float yFreq = hoverYFreq + Random.Range(-hoverYFreqRand, hoverYFreqRand);
        float yAmp = hoverYAmp + Random.Range(-hoverYAmpRand, hoverYAmpRand);
        float rotFreq = hoverRotFreq + Random.Range(-hoverRotFreqRand, hoverRotFreqRand);
        float rotAmp = hoverRotAmp + Random.Range(-hoverRotAmpRand, hoverRotAmpRand);
        float t = 0f;
        while (hovering) {
            // This applies the position worked out on the previous frame, so the first frame puts
            // the item at its pre-hover spot.
            transform.localPosition = hoverPos;

            // With no random offset, yFreq is 1.1 and yAmp is 0.15. At t ≈ 1.43 s, sin(1.57) = 1,
            // so the item sits 0.15 above its rest y.
            hoverPos.y = posPreHover.y + Mathf.Sin(t * yFreq) * yAmp;
            hoverRot.z = Mathf.Sin(t * rotFreq) * rotAmp;

            transform.localEulerAngles = hoverRot;

            yield return null;
            t += Time.deltaTime;
        }
    }

    public void DeselectItem(bool powerupsHack = false) {
        // Clearing this ends the DoHover loop on its next pass.
        hovering = false;

        if (!powerupsHack) {
            transform.localPosition = posPreHover;

            // Complete jumps the select sequence to its end and runs its OnComplete. Kill, below,
            // stops it without that callback, so no hover coroutine starts.
            if (selectSequence != null && selectSequence.IsPlaying()) selectSequence.Complete();
        }
        else {
            if (selectSequence != null && selectSequence.IsPlaying()) selectSequence.Kill();
        }

        // Rotation returns to zero in half the time the scale takes.
        transform.DOLocalRotate(Vector3.zero, deselectScaleTime * 0.5f);

        deselectTween = transform.DOScale(Vector3.one, deselectScaleTime).SetEase(Ease.OutBounce);

        if (lockedRenderer != null) {
            lockedRenderer.sortingOrder = sortingPreHoverLocked;
        }
        if (ultraRenderer != null) {
            ultraRenderer.sortingOrder = sortingPreHoverUltra;
        }
        unlockedRenderer.sortingOrder = sortingPreHoverUnlocked;
    }
}
