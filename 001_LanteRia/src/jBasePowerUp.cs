/*
 * A collectible power-up that a pool named "Persistent" spawns and despawns. Each spawn runs Init,
 * which resets the state the pooled instance kept from its last use. When the character is Syd,
 * Init swaps sword pickups for bread pickups. It then shows the pickup as locked, upgraded or
 * normal according to jPowerUpManager. The first trigger contact after a spawn grants the power-up
 * through the manager, and FadeIn reveals a hidden pickup and re-enables its collider. Before a
 * new world loads, every active pickup that is not a pocket-section one is returned to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class jBasePowerUp : MonoBehaviour {

    /// <summary>
    /// Prefab names in the "Persistent" pool that Init spawns in place of sword pickups when the
    /// character is Syd.
    /// </summary>
    private const string BREAD_LIGHT = "PU_BreadLight";
    private const string BREAD_DARK = "PU_BreadDark";
    private const string BREAD_LIGHT_DARK = "PU_BreadLightDark";

     public PowerUpType MyType;
     public ParticleSystem fxPrefab;
     public Color fxColorOverride;
     public bool m_DeattachChildren;

     public bool bTrip = true;

     private string defaultSpriteName;

    /// <summary>
    /// Pocket-section pickups start invisible and uncollidable; FadeIn later fades them in and
    /// turns their collider on.
    /// </summary>
    [Header("Pocket Section Powerups")]
    [SerializeField]
    private bool isPocketSectionPowerup = false;
    [SerializeField]
    private GameObject pocketSectionBreadReplace;

     private Vector3 m_StartPosition;
     private float TimePassed;

     private jSpawnableItem m_pSI;

    [SerializeField]
    private tk2dSprite mySprite;

    /// <summary>
    /// Renderer of mySprite, which may be a child object, and not necessarily this object's own
    /// renderer.
    /// </summary>
    protected Renderer _renderer;
    private Collider _collider;

    [Header("Cam Events")]
    [SerializeField]
    private bool hasCamEvents = false;
    [SerializeField]
    private CameraEventTrigger camEvent;

    [HideInInspector]
    public jCloudPickup cloudPickup;

    /// <summary>
    /// Set in Init when the type is locked, and read by FadeIn so that a locked pickup never gets
    /// its clouds or collider back.
    /// </summary>
    private bool locked;

    /// <summary>
    /// White with zero alpha, so a pocket-section sprite is fully transparent until FadeIn tweens
    /// its alpha up to 1.
    /// </summary>
    public static Color CLEAR = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// mySprite falls back to a sprite on this object when none is assigned. The default sprite
    /// name is captured once here, before LockSprite or UpgradeSprite can change it, so that Init
    /// can restore it on every spawn.
    /// </summary>
    protected virtual void Awake() {
        m_StartPosition = this.transform.position;
        m_pSI = GetComponent<jSpawnableItem>();

        if (mySprite == null) {
            mySprite = GetComponent<tk2dSprite>();
        }
        defaultSpriteName = mySprite.CurrentSprite.name;

        _renderer = mySprite.GetComponent<Renderer>();

        cloudPickup = GetComponent<jCloudPickup>();
        _collider = GetComponent<Collider>();
        
    }

    /// <summary>
    /// Subscribes to LoadingManager in Start and unsubscribes in OnDestroy, each only if the
    /// singleton exists at that moment.
    /// </summary>
    void Start() {
        if (LanteRia.Singleton<LoadingManager>.instance != null) {
            LanteRia.Singleton<LoadingManager>.instance.OnPreWorldLoaded += OnPreWorldLoaded;
        }
    }
    void OnDestroy() {
        if (LanteRia.Singleton<LoadingManager>.instance != null) {
            LanteRia.Singleton<LoadingManager>.instance.OnPreWorldLoaded -= OnPreWorldLoaded;
        }
    }

    /// <summary>
    /// Only instances that are active and enabled despawn, so pickups already sitting in the pool
    /// are left alone.
    /// </summary>
    void OnPreWorldLoaded() {
        if (isActiveAndEnabled) {
            if (!isPocketSectionPowerup) {
                PathologicalGames.PoolManager.Pools["Persistent"].Despawn(transform);
            }
        }
    }

    /// <summary>
    /// Restores a clean state first, with trip armed, unlocked, visible and collidable. The pool
    /// reuses instances, so a previous pickup or lock would otherwise carry over. A pocket-section
    /// pickup then goes straight back to hidden and uncollidable.
    /// </summary>
    public void Init()
    {
        m_StartPosition = this.transform.position;
        bTrip = true;
        locked = false;
        _renderer.enabled = true;
        _collider.enabled = true;
        mySprite.gameObject.SetActive(true);
        mySprite.SetSprite(defaultSpriteName);

        if (isPocketSectionPowerup) {
            _collider.enabled = false;
            mySprite.color = CLEAR;
        }

        // For a pocket-section pickup, the Syd swap makes a fresh copy of the replacement prefab
        // under the same parent, initialises it directly and destroys this object. For the sword
        // types, the swap spawns the matching bread prefab from the pool and despawns this one.
        if (jCharInterface.instance.WhoAmI == Character.Syd) {
            if (isPocketSectionPowerup && pocketSectionBreadReplace != null) {
                GameObject breadInstance = GameObject.Instantiate(pocketSectionBreadReplace, transform.position, Quaternion.identity, transform.parent) as GameObject;
                jBasePowerUp breadPower = breadInstance.GetComponent<jBasePowerUp>();
                breadPower.Init();

                GameObject.Destroy(gameObject);
            } else {
                if (MyType == PowerUpType.SWORD_LIGHT) {
                    PathologicalGames.PoolManager.Pools["Persistent"].Spawn(BREAD_LIGHT, transform.position, Quaternion.identity);
                    PathologicalGames.PoolManager.Pools["Persistent"].Despawn(transform);

                }

                if (MyType == PowerUpType.SWORD_DARK) {
                    PathologicalGames.PoolManager.Pools["Persistent"].Spawn(BREAD_DARK, transform.position, Quaternion.identity);
                    PathologicalGames.PoolManager.Pools["Persistent"].Despawn(transform);

                }

                if(MyType == PowerUpType.LIGHT_DARK) {
                    PathologicalGames.PoolManager.Pools["Persistent"].Spawn(BREAD_LIGHT_DARK, transform.position, Quaternion.identity);
                    PathologicalGames.PoolManager.Pools["Persistent"].Despawn(transform);
                }
            }
        }

        // The global locked game mode overrides the per-type state. A locked pickup gets a grey
        // sprite and no collider, so it cannot be collected.
        if (OptionsSettings.gameMode == GameMode.PowerupsLocked || LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpLocked(MyType)) {
            locked = true;
            LockSprite();
            _collider.enabled = false;

        } else if (LanteRia.Singleton<jPowerUpManager>.instance.GetPowerUpUpgraded(MyType)) {
            UpgradeSprite();
        } else {
            
            if (!isPocketSectionPowerup) {
                _renderer.sortingLayerName = "Powerups";
            }
        }
    }

     /// <summary>
     /// Runs on each pool spawn, so Init runs every time the instance is reused.
     /// </summary>
     private void OnSpawned()
    {
        Init();
    }

    /// <summary>
    /// Upgraded sprites follow a naming rule: if the default sprite is "X", the upgraded one is "X
    /// 1".
    /// </summary>
    private void UpgradeSprite() {
        string spriteName = defaultSpriteName + " 1";
        mySprite.SetSprite(spriteName);
        if (!isPocketSectionPowerup) {
            _renderer.sortingLayerName = "Powerups";
        }
    }

    /// <summary>
    /// Any collider entering the trigger grants the pickup. Only the renderer is hidden, and bTrip
    /// makes the pickup grant once per spawn.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider other)
     {
         if (!bTrip) {
             return;
         }
         bTrip = false;
         _renderer.enabled = false;

         // The bool cast uses Unity's object null check. The effect is spawned from the pool and
         // tinted with fxColorOverride.
         if ((bool)fxPrefab)
         {
             ParticleSystem pfx = PathologicalGames.PoolManager.Pools["Persistent"].Spawn(fxPrefab, transform.position, Quaternion.identity) as ParticleSystem;
             pfx.startColor = fxColorOverride;
         }
         
         // Removes the camera event named by camEvent so that it no longer triggers once this
         // pickup is taken.
         if (hasCamEvents && camEvent != null) {
             CameraManager.instance.RemoveCameraEvent(camEvent.camEventName);
         }
         
         LanteRia.Singleton<jPowerUpManager>.instance.PickupPowerup(MyType);
     }

    /// <summary>
    /// Waits one frame before starting. SetUpdate(true) runs the tween on unscaled time, so the
    /// fade still completes while Time.timeScale is 0. The collider is turned on only after the
    /// fade finishes, so the pickup cannot be grabbed half-visible.
    /// </summary>
    public IEnumerator FadeIn(float fadeTime, bool fadeIn = true) {
        yield return null;

        if (!locked) {
            cloudPickup.FadeInClouds(fadeTime);
        }

        yield return ShortcutExtensionsTk2d.DOFade(mySprite, fadeIn ? 1f : 0f, fadeTime).SetUpdate(true).WaitForCompletion();

        if (!locked) {
            _collider.enabled = true;
        }
    }

    /// <summary>
    /// Locked pickups move to the "Scraps" sorting layer unless they are pocket-section ones. Their
    /// two clouds fade out over 0.1 seconds and the cloud pickup is flagged as locked. Types with
    /// no case keep the sprite that Init set. The key, leaf and Faberge types also deactivate the
    /// sprite object, so they disappear entirely.
    /// </summary>
    private void LockSprite() {
        if (!isPocketSectionPowerup) {
            _renderer.sortingLayerName = "Scraps";
        }
        cloudPickup.FadeCloud1.FadeOut(0.1f);
        cloudPickup.FadeCloud2.FadeOut(0.1f);
        cloudPickup.powerupLocked = true;
        
        switch (MyType) {
            case PowerUpType.DOUBLE_JUMP: mySprite.SetSprite("PU_GREY-Boots"); return;
            case PowerUpType.INVULN: mySprite.SetSprite("PU_GREY-Cookie"); return;
            case PowerUpType.HOVER: mySprite.SetSprite("PU_GREY-HoverChute"); return;
            case PowerUpType.SPEED_BOOTS: mySprite.SetSprite("PU_GREY-SpeedJuice"); return;
            case PowerUpType.SWORD_LIGHT: mySprite.SetSprite("PU_GREY-Sword"); break;
            case PowerUpType.PIXELATE: mySprite.SetSprite("PU_GREY-PixelMode"); return;
            case PowerUpType.SHIELD: mySprite.SetSprite("PU_GREY-Shield"); return;
            case PowerUpType.SWORD_DARK: mySprite.SetSprite("PU_GREY-Sword"); break;
            case PowerUpType.MIND_CONTROL: mySprite.SetSprite("PU_GREY-MindControl"); break;
            case PowerUpType.SPIKE_BOOTS: mySprite.SetSprite("PU_GREY-Boots"); return;
            case PowerUpType.BOUNCY_BOOTS: mySprite.SetSprite("PU_GREY-Boots"); return;
            case PowerUpType.WINGSUIT: mySprite.SetSprite("PU_GREY-HoloWings"); return;
            case PowerUpType.COOKIE: mySprite.SetSprite("PU_GREY-Cookie"); return;
            case PowerUpType.CITY_KEY: mySprite.SetSprite("PU_CityKey"); mySprite.gameObject.SetActive(false); return;
            case PowerUpType.LEAF: mySprite.SetSprite("PU_Leaf-Revive"); mySprite.gameObject.SetActive(false); return;
            case PowerUpType.BLACK_WHITE: mySprite.SetSprite("PU_GREY-BWMode"); return;
            case PowerUpType.BINOCULARS: mySprite.SetSprite("PU_GREY-Zoom"); return;
            case PowerUpType.CLEAVER: mySprite.SetSprite("PU_GREY-Cleaver"); break;
            case PowerUpType.FABERGE1: mySprite.SetSprite("PU_Faberge-Egg"); mySprite.gameObject.SetActive(false); break;
            case PowerUpType.FABERGE2: mySprite.SetSprite("PU_Faberge-Egg"); mySprite.gameObject.SetActive(false); break;
            case PowerUpType.FABERGE3: mySprite.SetSprite("PU_Faberge-Egg"); mySprite.gameObject.SetActive(false); break;
            case PowerUpType.LIGHT_DARK: mySprite.SetSprite("PU_GREY-Sword"); break;
            case PowerUpType.PIXEL_BW: mySprite.SetSprite("PU_GREY-BWMode+Pixel"); break;
            case PowerUpType.SPEED_BW: mySprite.SetSprite("PU_GREY-SpeedJuice"); break;
            case PowerUpType.SPEED_PIXEL: mySprite.SetSprite("PU_GREY_SpeedJuice+Pixel"); break;
            case PowerUpType.SPEED_PIXEL_BW: mySprite.SetSprite("PU_GREY-PixelMode"); break;
            case PowerUpType.DOUBLE_BOUNCY: mySprite.SetSprite("PU_GREY-Boots"); break;
            case PowerUpType.DOUBLE_SPIKE: mySprite.SetSprite("PU_GREY-Boots"); break;
            case PowerUpType.SPIKE_BOUNCY: mySprite.SetSprite("PU_GREY-Boots"); break;
            case PowerUpType.SPIKE_BOUNCY_DOUBLE: mySprite.SetSprite("PU_GREY-Boots"); break;
            case PowerUpType.BREAD_LIGHT: mySprite.SetSprite("PU_GREY-Bread"); break;
            case PowerUpType.BREAD_DARK: mySprite.SetSprite("PU_GREY-Bread"); break;
            case PowerUpType.BREAD_LIGHT_DARK: mySprite.SetSprite("PU_GREY-Bread"); break;
        }
    }

    /// <summary>
    /// Resolves a pickup against a two-part combination and returns true when the hit was absorbed
    /// into it, hiding this renderer. Hitting the combined item while either part is active
    /// switches to the combined item and turns both parts off. Hitting a part while the combined
    /// item is active only updates the combined timer. Hitting one part while the other is active
    /// unlocks and activates the combined item. For example, with parts A and B and combined C,
    /// picking up B while A runs makes C active and turns A and B off. In every other case it
    /// returns false and changes nothing.
    /// </summary>
    private bool CombinedObjects(PowerUpType HitItem, PowerUpType FirstItem, PowerUpType SecondItem, PowerUpType CombinedItem)
    {
        if (HitItem == CombinedItem)
        {
            if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(FirstItem) || LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(SecondItem))
            {
                LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(CombinedItem, true, 0.0f);
                LanteRia.Singleton<jPowerUpManager>.instance.SetNewPowerupTime(CombinedItem, FirstItem, CombinedItem);
                LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(FirstItem, false, 0.0f);
                LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(SecondItem, false, 0.0f);

                _renderer.enabled = false;
                return true;
            }
        }

        if (HitItem == FirstItem && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(CombinedItem))
        {
            LanteRia.Singleton<jPowerUpManager>.instance.SetNewPowerupTime(CombinedItem, CombinedItem, FirstItem);

            _renderer.enabled = false;
            return true;
        }
        if (HitItem == SecondItem && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(CombinedItem))
        {
            LanteRia.Singleton<jPowerUpManager>.instance.SetNewPowerupTime(CombinedItem, CombinedItem, SecondItem);

            _renderer.enabled = false;
            return true;
        }

        if ((HitItem == SecondItem && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(FirstItem)) || (HitItem == FirstItem && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(SecondItem)))
        {
            LanteRia.Singleton<jPowerUpManager>.instance.UnlockPowerup(CombinedItem);
            LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(CombinedItem, true, 0.0f);
            LanteRia.Singleton<jPowerUpManager>.instance.SetNewPowerupTime(CombinedItem, FirstItem, SecondItem);

            LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(FirstItem, false, 0.0f);
            LanteRia.Singleton<jPowerUpManager>.instance.SetPowerUp(SecondItem, false, 0.0f);

            _renderer.enabled = false;
            return true;
        }
        return false;
    }
}
