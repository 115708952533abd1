/*
 * Shows the appraiser's water tank: it sets per-level sprites, keeps the current water amount, and
 * moves the water sprite to match the fill level. The stored amount and capacity live in
 * SavedGameManager, in integer units of 1/100000 liter, so every read and write converts to or
 * from liters. Spending water saves the new amount at once, while a tween counts the meter text
 * down and the sprite drains over WATER_LEVEL_CHANGE_TIME. Upgrade is a coroutine that pays the
 * costs, stores the next level, swipes the tank off screen to swap its sprites, and swipes it
 * back. Selection starts a punch-and-scale animation and then a hover loop, which DeselectTank
 * stops.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

public class AppraiserWaterTank : MonoBehaviour {
    /// <summary>
    /// The same duration drives the water sprite move, the meter text counter and the screen
    /// countdown, so all three end together.
    /// </summary>
    public const float WATER_LEVEL_CHANGE_TIME = 3f;

    [Serializable]
    public class TankUpgradeData {

        [Header("Sprites")]
        public Sprite glassBackSprite;
        public Sprite glassFrontSprite;
        public Sprite maskSprite;
        public Sprite meterSprite;
        public Sprite waterSprite;

        [Header("Offsets")]
        public Vector3 positionOffset;
        public Vector3 maskPosOffset;
        public Vector3 maskScale;
        public float waterMinY;
        public Vector3 meterPos;
        public float meterRot;
        public float meterTextSize = 1f;

    }

    [SerializeField] private ScrapTable scrapTable;

    [Header("Water Tank Settings")]
    [SerializeField] private float waterMaxY;

    [Header("SFX")]
    [SerializeField] private SoundSettings sound;

    [Header("Assign Refs")]
    [SerializeField] private Transform shakeTransform;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioSource upgradeAudioSource;
    [SerializeField] private AppraiserScreen screen;
    [SerializeField] private SuperTextMesh meterText;

    [Header("Sprite Renderers")]
    [SerializeField] private SpriteRenderer glassBackSpriteRend;
    [SerializeField] private SpriteRenderer glassFrontSpriteRend;
    [SerializeField] private SpriteMask mask;
    [SerializeField] private SpriteRenderer meterSpriteRend;
    [SerializeField] private SpriteRenderer waterSpriteRend;

    [Header("Upgrade Sprites")]
    [SerializeField] private TankUpgradeData[] upgradeData;
    [SerializeField] private AudioClip upgradeSwipeSFX;

    public float currentWaterLiters { get; private set; }
    /// <summary>
    /// Capacity is saved as an integer in 1/100000 liter units, so 250000 reads as 2.5 liters. Init
    /// and Upgrade write it from scrapTable.
    /// </summary>
    public float maxWaterLiters { get { return LanteRia.Singleton<SavedGameManager>.instance.maxWater / 100000f; } }
    public bool tankIsFull { get { return currentWaterLiters >= maxWaterLiters; } }

    public int currentLevel { get { return LanteRia.Singleton<SavedGameManager>.instance.GetWaterTankLevel(); } }
    public bool canAffordUpgrade { get { return LanteRia.Singleton<SavedGameManager>.instance.canAffordTankUpgrade; } }
    public bool forceUpgrade { get { return LanteRia.Singleton<SavedGameManager>.instance.forceTankUpgrade; } }

    /// <summary>
    /// SetSprites copies this from the current level's data, so it must run before any water level
    /// placement.
    /// </summary>
    private float waterMinY;

    [SerializeField] private Ease waterLevelChangeEase = Ease.OutSine;

    [Header("Selection Settings")]
    [SerializeField] private float selectPunchRotAmount = -25f;
    [SerializeField] private float selectPunchRotTime = 0.15f;
    [SerializeField] private float selectScaleSize = 1.33f;
    [SerializeField] private float selectScaleTime = 0.33f;
    [SerializeField] private float deselectTime = 0.5f;
    private Tween selectPunchRotTween;
    private Tween selectScaleTween;

    [Header("Upgrade Anim")]
    [SerializeField] private float offScreenPos = -1000f;
    [SerializeField] private float upgradeSwipeTime = 2f;
    [SerializeField] private Ease upgradeSwipeEaseIn = Ease.OutBack;
    [SerializeField] private Ease upgradeSwipeEaseOut = Ease.InBack;

    /// <summary>
    /// Captured when hovering starts and put back by DeselectTank, so the bob offset does not stay
    /// after deselection.
    /// </summary>
    private Vector3 posPreHover;
    private const float hoverYFreq = 2f;
    private const float hoverYAmp = 0.1f;
    private const float hoverRotFreq = 1f;
    private const float hoverRotAmp = 1f;
    private bool hovering = false;

    public void Init() {
        // Capacity is set first so SetWater clamps against this level. Sprites come next so
        // waterMinY is current before the water is placed. The saved amount divided by 100 gives
        // milliliters, so 150000 becomes 1500 ml, which is 1.5 L.
        LanteRia.Singleton<SavedGameManager>.instance.maxWater = Mathf.FloorToInt(scrapTable.waterTankUpgrades[currentLevel].maxWaterLiters * 100000);
        SetSprites(currentLevel);
        SetWater(LanteRia.Singleton<SavedGameManager>.instance.GetWater() / 100f, true);
    }

    public void SelectTank() {
        sound.sfxSelectTank.Play(audioSource, 1f);

        // Leftover tweens from an earlier selection are completed, which snaps the transform to
        // their end values before the new tweens start from it.
        if (selectPunchRotTween != null && selectPunchRotTween.IsPlaying()) {
            selectPunchRotTween.Complete();
        }
        if (selectScaleTween != null && selectScaleTween.IsPlaying()) {
            selectScaleTween.Complete();
        }
        selectPunchRotTween = shakeTransform.DOPunchRotation(new Vector3(0f, 0f, selectPunchRotAmount), selectPunchRotTime, 10, 10f);
        // The target scale per axis is 1 + selectScaleSize, which is 2.33 with the default.
        selectScaleTween = shakeTransform.DOScale((Vector3.one + Vector3.one * selectScaleSize), selectScaleTime).SetEase(Ease.OutBack);

        // Hovering waits for whichever tween runs longer. With the defaults (0.15 s rotation, 0.33
        // s scale), the scale tween's completion starts it.
        if (selectPunchRotTime > selectScaleTime) {
            selectPunchRotTween.OnComplete(() => {
                StartCoroutine(DoHover());
            });
        } else {
            selectScaleTween.OnComplete(() => {
                StartCoroutine(DoHover());
            });
        }
    }

    /// <summary>
    /// Bobs the transform around its captured position every frame until hovering is cleared. The y
    /// offset has amplitude 0.1 and a period of π, about 3.14 s. The z tilt is 1 degree with a
    /// period of about 6.28 s.
    /// </summary>
    private IEnumerator DoHover() {
        posPreHover = shakeTransform.localPosition;
        Vector3 hoverPos = posPreHover;
        Vector3 hoverRot = Vector3.zero;

        hovering = true;
        float t = 0f;
        while (hovering) {
            hoverPos.y = posPreHover.y + Mathf.Sin(t * hoverYFreq) * hoverYAmp;
            shakeTransform.localPosition = hoverPos;

            hoverRot.z = -Mathf.Sin(t * hoverRotFreq) * hoverRotAmp;
            shakeTransform.localEulerAngles = hoverRot;

            yield return null;

            t += Time.deltaTime;
        }
    }

    public void DeselectTank() {
        // Clearing the flag ends the hover loop the next time it resumes. Resetting the position
        // removes the last bob offset.
        hovering = false;
        shakeTransform.localPosition = posPreHover;

        if (selectPunchRotTween != null) {
            // The completion callbacks are removed before Complete, so finishing these tweens does
            // not start another hover.
            selectPunchRotTween.OnComplete(null);
            if (selectPunchRotTween.IsPlaying()) {
                selectPunchRotTween.Complete();
            }
        }
        if (selectScaleTween != null) {
            selectScaleTween.OnComplete(null);
            if (selectScaleTween.IsPlaying()) {
                selectScaleTween.Complete();
            }
        }
        shakeTransform.DOLocalRotate(Vector3.zero, deselectTime * 0.5f);
        selectScaleTween = shakeTransform.DOScale(Vector3.one, deselectTime).SetEase(Ease.OutBounce);
    }

    /// <summary>
    /// Converts milliliters to liters and clamps to capacity. For example, 4000 ml in a 2.5 L tank
    /// stores 2.5. This updates the meter text and the sprite but not the save.
    /// </summary>
    public void SetWater(float waterMilliliters, bool matchSprite = true) {
        float targetLiters = waterMilliliters / 1000f;
        currentWaterLiters = Mathf.Min(targetLiters, maxWaterLiters);

        if (matchSprite) {
            LerpWaterLevelToMatchCurrent(true);
        }

        meterText.Text = BillOfSale.WaterTextFormater(targetLiters, false, false); ;
    }
    /// <summary>
    /// Subtracts, floors at zero, and saves in 1/100000 liter units, so 1.2 L is saved as 120000.
    /// The sprite and meter text are not touched here.
    /// </summary>
    public void SpendWater(float waterToSpendMilliliters, bool updateTankScreen = true) {
        currentWaterLiters -= waterToSpendMilliliters / 1000f;
        if (currentWaterLiters < 0f) {
            currentWaterLiters = 0f;
        }

        LanteRia.Singleton<SavedGameManager>.instance.SetWater((int) (currentWaterLiters * 100000));
    }

    public void HideTank() {
        glassBackSpriteRend.enabled = false;
        glassFrontSpriteRend.enabled = false;
        meterSpriteRend.enabled = false;
        waterSpriteRend.enabled = false;
    }
    public void ShowTank() {
        glassBackSpriteRend.enabled = true;
        glassFrontSpriteRend.enabled = true;
        meterSpriteRend.enabled = true;
        waterSpriteRend.enabled = true;
    }

    /// <summary>
    /// Maps the fill fraction onto the range from waterMinY to waterMaxY. For example, 1 L in a 4 L
    /// tank sits a quarter of the way up. The instant path sets the position directly; otherwise
    /// the sprite tweens over WATER_LEVEL_CHANGE_TIME.
    /// </summary>
    private void LerpWaterLevelToMatchCurrent(bool doInstant = false) {
        float toY = Mathf.Lerp(waterMinY, waterMaxY, currentWaterLiters / maxWaterLiters);
        if (doInstant) {
            Vector3 pos = waterSpriteRend.transform.localPosition;
            pos.y = Mathf.Lerp(waterMinY, waterMaxY, currentWaterLiters / maxWaterLiters);
            waterSpriteRend.transform.localPosition = pos;
        } else {
            waterSpriteRend.transform.DOLocalMoveY(toY, WATER_LEVEL_CHANGE_TIME).SetEase(waterLevelChangeEase);
        }
    }
    /// <summary>
    /// The local counter tween only animates the meter text from the old value to the new one.
    /// SpendWater commits and saves the real amount right away. toY is computed after spending, so
    /// the sprite drains to the new level, and the caller resumes when that move finishes.
    /// </summary>
    public IEnumerator SpendWaterAndCountDown(float waterToSpendMilliliters, AppraiserScreen.WaterTextMesh whichTextMesh) {
        StartCoroutine(screen.CountdownWater(waterToSpendMilliliters / 1000f, WATER_LEVEL_CHANGE_TIME, whichTextMesh));

        float counter = currentWaterLiters;
        float targetLiters = currentWaterLiters - waterToSpendMilliliters / 1000f;
        DOTween.To(() => counter, x => counter = x, targetLiters, WATER_LEVEL_CHANGE_TIME)
            .OnUpdate(() => meterText.Text = BillOfSale.WaterTextFormater(counter, false, false));

        SpendWater(waterToSpendMilliliters);
        sound.sfxTankDrain.Play(audioSource, 1f);
        float toY = Mathf.Lerp(waterMinY, waterMaxY, currentWaterLiters / maxWaterLiters);
        yield return waterSpriteRend.transform.DOLocalMoveY(toY, WATER_LEVEL_CHANGE_TIME).SetEase(waterLevelChangeEase).WaitForCompletion();
    }

    public IEnumerator Upgrade(Action onComplete = null) {
        DeselectTank();

        // Waits out DeselectTank's bounce before the costs start counting down.
        float t = 0f;
        while (t < deselectTime) {
            yield return null;
            t += Time.deltaTime;
        }

        // Costs are read at currentLevel before the new level is stored, so they are the price of
        // leaving the current level.
        foreach (TeethUpgradeCost teethCost in scrapTable.waterTankUpgrades[currentLevel].teethUpgradeCosts) {
            StartCoroutine(screen.SpendTeethAndCountDown(scrapTable.waterTankUpgrades[currentLevel].teethUpgradeCosts, true));
        }
        foreach (EggUpgradeCost eggCost in scrapTable.waterTankUpgrades[currentLevel].eggUpgradeCosts) {
            StartCoroutine(screen.SpendEggsAndCountDown(scrapTable.waterTankUpgrades[currentLevel].eggUpgradeCosts, true));
        }

        // The cost in liters is converted to milliliters for SpendWaterAndCountDown. The upgrade
        // does not continue until the water has drained.
        yield return StartCoroutine(SpendWaterAndCountDown(scrapTable.waterTankUpgrades[currentLevel].waterUpgradeCostLiters * 1000, AppraiserScreen.WaterTextMesh.DefaultValueText));

        // After this store, currentLevel returns the new level, so the next line takes the new
        // level's capacity.
        LanteRia.Singleton<SavedGameManager>.instance.StoreWaterTankLevel(currentLevel + 1);
        LanteRia.Singleton<SavedGameManager>.instance.maxWater = Mathf.FloorToInt(scrapTable.waterTankUpgrades[currentLevel].maxWaterLiters * 100000);
        LanteRia.Singleton<SavedGameManager>.instance.CheckCanAffordTankUpgrade();

        float startPosX = shakeTransform.localPosition.x;
        audioSource.PlayOneShot(upgradeSwipeSFX);
        // Slides the tank off screen. The sprite swap and the instant water placement then happen
        // while it is out of view.
        yield return shakeTransform.DOLocalMoveX(offScreenPos, upgradeSwipeTime).SetEase(upgradeSwipeEaseOut).WaitForCompletion();

        yield return null;
        SetSprites(currentLevel);
        LerpWaterLevelToMatchCurrent(doInstant: true);

        t = 0f;
        while (t < 0.2f) {
            yield return null;
            t += Time.deltaTime;
        }
        sound.sfxUpgrade.Play(upgradeAudioSource, 1f);

        t = 0f;
        while (t < 0.2f) {
            yield return null;
            t += Time.deltaTime;
        }
        audioSource.PlayOneShot(upgradeSwipeSFX);
        yield return shakeTransform.DOLocalMoveX(startPosX, upgradeSwipeTime).SetEase(upgradeSwipeEaseIn, 1.33f).WaitForCompletion();

        yield return null;

        // The achievement unlocks when there is no upgrade entry beyond the new level. For
        // example, with 4 entries, level 3 gives 3 + 1 ≥ 4.
        if (ServicesInterface.Instance != null && currentLevel + 1 >= scrapTable.waterTankUpgrades.Count) {
            ServicesInterface.Instance.UnlockAchievement(Achievement.MAX_TANK);
        }

        LanteRia.Singleton<SavedGameManager>.instance.SaveGameData();

        yield return null;

        // Re-showing the tank screen and reselecting runs only after the save, right before the
        // optional callback.
        screen.DisplayWaterTank();
        SelectTank();

        if (onComplete != null) {
            onComplete.Invoke();
        }
    }

    /// <summary>
    /// Also moves the whole tank to the level's positionOffset. toLevel must be a valid index into
    /// upgradeData.
    /// </summary>
    private void SetSprites(int toLevel) {
        TankUpgradeData data = upgradeData[toLevel];
        glassBackSpriteRend.sprite = data.glassBackSprite;
        glassFrontSpriteRend.sprite = data.glassFrontSprite;
        mask.sprite = data.maskSprite;
        meterSpriteRend.sprite = data.meterSprite;
        waterSpriteRend.sprite = data.waterSprite;

        transform.localPosition = data.positionOffset;
        mask.transform.localPosition = data.maskPosOffset;
        mask.transform.localScale = data.maskScale;
        waterMinY = data.waterMinY;
        meterText.transform.localPosition = data.meterPos;
        meterText.transform.localEulerAngles = Vector3.forward * data.meterRot;
        meterText.size = data.meterTextSize;
    }
}
