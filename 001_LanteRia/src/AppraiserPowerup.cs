using System.Collections;
using UnityEngine;
using DG.Tweening;

public class AppraiserPowerup : AppraiserShelfItem {
    private const string ULTRA_SPRITE_NAME = "Ultra";

    [Header("Powerup Settings")]
    public PowerUpType powerupType;

    public bool upgradable { get; set; } // set by the shelves: only the first page's power-ups can be upgraded
    public bool upgraded { get; private set; }
    public PowerupData powerupData { get; set; }

    protected tk2dSprite ultraSprite;

    public override void Init(CabinetPoint cabinetPoint) {
        base.Init(cabinetPoint);

        Transform ultra = transform.Find(ULTRA_SPRITE_NAME);
        if (ultra != null) {
            ultraSprite = ultra.GetComponent<tk2dSprite>();
            ultraRenderer = ultraSprite.GetComponent<MeshRenderer>();
            ultraSprite.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// Sets upgraded at once, before the fade, so affordability checks made in the same frame
    /// (the shelves replay this on build) already count the item as upgraded.
    /// </summary>
    public IEnumerator Upgrade(float fadeTime = 0f) {
        upgraded = true;

        if (ultraSprite == null) {
            yield break;
        }

        yield return ultraSprite.DOFade(1f, fadeTime).WaitForCompletion();
    }
}
