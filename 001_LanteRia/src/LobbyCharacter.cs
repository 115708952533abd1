/*
 * Picks what a lobby character shows: a static sprite, an animated object, or, for Syd, a scrap
 * inspector holding a collected scrap. SetSprite reads SavedGameManager, turns every display off,
 * then enables one: the default sprite when there are no scraps, the animation when it is queued,
 * and otherwise a random pick. spriteDetermined keeps that pick across calls unless forceRebuild
 * is passed.
 */
using LanteRia;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LobbyCharacter : MonoBehaviour
{
    [SerializeField]
    private bool isSyd;

    [HeaderAttribute("Sprites")]
    [SerializeField]
    private Sprite defaultSprite;

    [SerializeField]
    private Sprite babySprite;

    [SerializeField]
    private Sprite[] randomSprites;

    [HeaderAttribute("Refs")]
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    [SerializeField]
    private GameObject animated;

    [SerializeField]
    private ScrapTable scrapTable;

    [HeaderAttribute("Scrap Inspector Syd")]
    [SerializeField]
    private GameObject scrapInspector;

    /// <summary>
    /// Candidates for the inspector; each one is matched to the save data and to scrapTable by its
    /// sprite name.
    /// </summary>
    [SerializeField]
    private Sprite[] scrapsToInspect;

    [SerializeField]
    private SpriteRenderer scrapRenderer;

    /// <summary>
    /// Set only after the random roll shows a sprite or the animation; the early returns (default
    /// sprite, queued animation, scrap inspector) leave it false, so the next call decides again.
    /// </summary>
    private bool spriteDetermined;

    [Serializable]
    public struct LobbyCharScrap
    {
        public Sprite lobbyCharSprite;

        public string scrap;
    }

    private void Start()
    {
        this.animated.SetActive(false);
        if (this.isSyd)
        {
            this.scrapInspector.SetActive(false);
        }
    }

    public void SetSprite(bool forceRebuild = false)
    {
        if (this.spriteDetermined && !forceRebuild)
        {
            return;
        }
        this.spriteRenderer.gameObject.SetActive(false);
        this.animated.SetActive(false);
        if (this.isSyd)
        {
            this.scrapInspector.SetActive(false);
        }
        // With no scraps collected the default sprite is shown and nothing is cached.
        if (Singleton<SavedGameManager>.instance.GetScraps().Count == 0)
        {
            this.spriteRenderer.gameObject.SetActive(true);
            this.spriteRenderer.sprite = this.defaultSprite;
            return;
        }
        if ((this.isSyd && Singleton<SavedGameManager>.instance.GetSydQueueAnimatedLobby()) || (!this.isSyd && Singleton<SavedGameManager>.instance.GetStanQueueAnimatedLobby()))
        {
            this.animated.SetActive(true);
            return;
        }
        List<Sprite> list = new List<Sprite>(this.randomSprites);
        int num = (!this.isSyd) ? Singleton<SavedGameManager>.instance.GetStanWins() : Singleton<SavedGameManager>.instance.GetSydWins();
        // The baby sprite joins the pool only after this character has at least one win.
        if (num > 0)
        {
            list.Add(this.babySprite);
        }
        // True when any bread power-up (Syd) or sword power-up (Stan) has a nonzero level; it adds
        // one extra slot to the roll, and that slot selects the animation.
        bool flag = false;
        if (this.isSyd)
        {
            foreach (jPowerUpManager.PowerUpItem powerUpItem in Singleton<SavedGameManager>.instance.GetPowerUps().Values)
            {
                if (powerUpItem.PowerUpType == PowerUpType.BREAD_LIGHT || powerUpItem.PowerUpType == PowerUpType.BREAD_DARK || powerUpItem.PowerUpType == PowerUpType.BREAD_LIGHT_DARK)
                {
                    if (powerUpItem.ItemLevel != 0)
                    {
                        flag = true;
                        break;
                    }
                }
            }
        }
        else
        {
            foreach (jPowerUpManager.PowerUpItem powerUpItem2 in Singleton<SavedGameManager>.instance.GetPowerUps().Values)
            {
                if (powerUpItem2.PowerUpType == PowerUpType.SWORD_LIGHT || powerUpItem2.PowerUpType == PowerUpType.SWORD_DARK || powerUpItem2.PowerUpType == PowerUpType.LIGHT_DARK)
                {
                    if (powerUpItem2.ItemLevel != 0)
                    {
                        flag = true;
                        break;
                    }
                }
            }
        }
        // Example: three random sprites plus the baby sprite give list.Count 4. With flag true,
        // num2 is 5 and Random.Range(0, 5) returns 0 to 4. Only 4 selects the animation, a 1 in 5
        // chance.
        int num2 = list.Count;
        if (flag)
        {
            num2++;
        }
        int num3 = UnityEngine.Random.Range(0, num2);
        if (num3 >= list.Count)
        {
            this.animated.SetActive(true);
        }
        else
        {
            if (this.isSyd)
            {
                List<Sprite> list2 = new List<Sprite>();
                Dictionary<string, int> scraps = Singleton<SavedGameManager>.instance.GetScraps();
                if (scraps.Count > 0)
                {
                    foreach (Sprite sprite in this.scrapsToInspect)
                    {
                        ScrapData scrapData;
                        if (this.scrapTable.scrapDataBySpriteName.TryGetValue(sprite.name, out scrapData))
                        {
                            if (!scrapData.IGNORE)
                            {
                                int num4 = 0;
                                if (scraps.TryGetValue(sprite.name, out num4))
                                {
                                    // A scrap is eligible when its table entry is not IGNORE and
                                    // its saved count is positive and at least numForLobby.
                                    if (num4 > 0 && num4 >= scrapData.numForLobby)
                                    {
                                        list2.Add(sprite);
                                    }
                                }
                            }
                        }
                    }
                }
                if (list2.Count > 0)
                {
                    // With list.Count 4 the inspector chance is 1 / 5 = 0.2. Random.value is
                    // compared inclusively, and when the inspector wins, the sprite already rolled
                    // is discarded.
                    float num5 = 1f / (float)(list.Count + 1);
                    if (UnityEngine.Random.value <= num5)
                    {
                        this.scrapInspector.SetActive(true);
                        int num6 = UnityEngine.Random.Range(0, list2.Count);
                        this.scrapRenderer.sprite = list2[num6];
                        return;
                    }
                }
            }
            this.spriteRenderer.gameObject.SetActive(true);
            this.spriteRenderer.sprite = list[num3];
        }
        this.spriteDetermined = true;
    }

    /// <summary>
    /// Acts only when the queued animated-lobby flag is set; it switches to the animation without
    /// touching spriteDetermined or the cached random choice.
    /// </summary>
    public void CheckAndSetWeaponSprite()
    {
        if ((this.isSyd && Singleton<SavedGameManager>.instance.GetSydQueueAnimatedLobby()) || (!this.isSyd && Singleton<SavedGameManager>.instance.GetStanQueueAnimatedLobby()))
        {
            this.animated.SetActive(true);
            this.spriteRenderer.gameObject.SetActive(false);
            if (this.isSyd)
            {
                this.scrapInspector.SetActive(false);
            }
            return;
        }
    }
}
