/*
 * Decides what a player contact does to the enemy this box sits on, and carries out the kill.
 * OnTriggerEnter passes contacts from a live player to PlayerHitSmashBox, whose ordered checks end
 * in a stun, a ride, a bounce, a knock-down, a lost hit point or Explode. Explode counts the kill,
 * spawns scraps and at most one effect, despawns the spawnable item, raises OnExplode and sets
 * wasdespawned, which blocks repeats until OnEnable clears it.
 */
using UnityEngine;
using System;
using LanteRia;
using PathologicalGames;

public class jEnemySmashBox : MonoBehaviour
{
    private jEnemy m_MyEnemy;
    public GameObject fxPrefab;
    public bool DieOnSmash = true;
    public int HitPoints = 1;
    public bool StunOnHit;
    /// <summary>
    /// Hits left before the last-hit-point explosion; reset to HitPoints in Awake, Start and
    /// OnEnable so a re-enabled enemy starts full.
    /// </summary>
    private int CurrentHitPoints = 1;
    [HideInInspector]
    public bool wasdespawned;
    public bool KnockMeDown;
    public event Action OnExplode;
    
    [SerializeField] private Transform prefabParent;
    [SerializeField] private jSpawnableItem spawnableItem;
    
    [Header("Kill Scraps")]
    [SerializeField] private Transform[] killScrapPrefabs;
    [SerializeField] private Transform[] genericKillScrapPrefabs;
    [SerializeField] private bool spawnKSFromSmashBoxPos;
    [SerializeField] private float sizePerKillScrap = 2.0f;
    [SerializeField] private int minKillScraps = 4;
    [SerializeField] private int minNumGenericKillScraps = 1;
    /// <summary>
    /// Used as the exclusive upper bound of the integer Random.Range, so the defaults 1 and 3 give
    /// one or two generic scraps.
    /// </summary>
    [SerializeField] private int maxNumGenericKillScraps = 3;
    
    [Header("Explosion Prefabs")]
    [SerializeField] private ParticleSystem explodeParticles;
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private bool spawnKillPuffsFromParentPos;
    /// <summary>
    /// Random ranges for each scrap's added velocity and its spin about z; the torque range is all
    /// negative, so every scrap spins the same way.
    /// </summary>
    private const float KILL_SCRAP_MIN_VEL_X = 75.0f;
    private const float KILL_SCRAP_MAX_VEL_X = 175.0f;
    private const float KILL_SCRAP_MIN_VEL_Y = 10.0f;
    private const float KILL_SCRAP_MAX_VEL_Y = 150.0f;
    private const float KILL_SCRAP_MIN_TORQUE = -500.0f;
    private const float KILL_SCRAP_MAX_TORQUE = -100.0f;
    private const float KILL_SCRAP_WAIT_TIME = 0.1f;

    [Header("Parent Hitbox Following")]
    [SerializeField] private bool followParentHitbox;
    [SerializeField] private BoxCollider followHitboxCollider;
    private float parentHitboxDist = 0.0f;

    [Header("Other")]
    [SerializeField] private bool immuneToExplosion;
    [SerializeField] private bool isRidable;
    [SerializeField] private bool immuneToDownSmash;
    [SerializeField] private bool isMeech;

    private BoxCollider boxCollider;
    private bool tempImmune = false;
    private Vector3 smashBoxTargetPos = new Vector3();

    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
        // With no prefabParent set, the direct parent must carry a jEnemy, and prefabParent is
        // then pointed at that enemy.
        if (prefabParent != null) {
            m_MyEnemy = prefabParent.GetComponent<jEnemy>();
        }
        else {
            m_MyEnemy = transform.parent.GetComponent<jEnemy>();
            prefabParent = m_MyEnemy.transform;
        }

        if (spawnableItem == null) {
            spawnableItem = m_MyEnemy.GetComponent<jSpawnableItem>();
        }

        CurrentHitPoints = HitPoints;
    }

    private void Start()
    {
        CurrentHitPoints = HitPoints;
        wasdespawned = false;

        if (followParentHitbox && followHitboxCollider != null) {
            // For example, a box at y 5 above a collider whose top is at y 3 keeps a gap of 2
            // while that collider moves.
            parentHitboxDist = transform.position.y - followHitboxCollider.bounds.max.y;
        }
    }

    void OnEnable()
    {
        wasdespawned = false;
        CurrentHitPoints = HitPoints;
    }

    private void LateUpdate()
    {
        if (!followParentHitbox || !followHitboxCollider)  { return; }

        // Runs after every Update, so movement made there is already in the bounds: x follows the
        // collider's center, y its top plus the gap, z stays.
        smashBoxTargetPos = new Vector3(followHitboxCollider.bounds.center.x, followHitboxCollider.bounds.max.y + parentHitboxDist, transform.position.z);
        this.transform.position = smashBoxTargetPos;
    }

    public void Explode()
    {
        // These guards make repeat calls do nothing, so the kill count, scraps and OnExplode
        // happen at most once per enable.
        if ((!wasdespawned) && (!tempImmune)) {
            jCharInterface.instance.enemyKills++;
            jCharInterface.instance.ComboLogic();
            SpawnKillScraps();
            // Only one effect is spawned: the particle system wins over explosionPrefab, and the
            // particles can start from the parent's position instead of the box's.
            if (explodeParticles != null) {
                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(explodeParticles, spawnKillPuffsFromParentPos ? this.transform.parent.position : this.transform.position, Quaternion.identity);
            }
            else if (explosionPrefab != null) {
                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(explosionPrefab.name, this.transform.position, Quaternion.identity);
            }
            if (spawnableItem != null) {
                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(spawnableItem.transform);
            }
            if (OnExplode != null) {
                OnExplode();
            }
            wasdespawned = true;

            if (isMeech && ServicesInterface.Instance != null) {
                ServicesInterface.Instance.UnlockAchievement(Achievement.KILL_MEECH);
            }
        }
    }

    public void SpawnKillScraps() {
        // When neither array has prefabs, nothing is spawned; if only the generic one is filled,
        // every scrap uses a generic prefab.
        if (killScrapPrefabs.Length == 0 && genericKillScrapPrefabs.Length == 0) { return; }

        // Scrap count comes from the diagonal of the collider's x-y size: bounds of 6 by 8 give 10
        // / 2 = 5 scraps, while 3 by 4 give 2.5, floored to 2 and raised to minKillScraps (4).
        float smashboxScale = ((Vector2) boxCollider.bounds.size).magnitude;
        int numKillScraps = (int) (smashboxScale / sizePerKillScrap);
        if (numKillScraps < minKillScraps) { numKillScraps = minKillScraps; }
        int numGenericKillScraps = UnityEngine.Random.Range(minNumGenericKillScraps, maxNumGenericKillScraps);

        Vector3 playerVelocity = jCharInterface.instance._rigidbody.velocity;

        for (int i = 0; i < numKillScraps; i++) {
            //Get Prefab
            string prefabStr = string.Empty;

            // The first numGenericKillScraps scraps use generic prefabs and the rest use
            // enemy-specific ones when any are set.
            if ((i < numGenericKillScraps || killScrapPrefabs.Length == 0) && genericKillScrapPrefabs.Length > 0) {
                prefabStr = genericKillScrapPrefabs[UnityEngine.Random.Range(0, genericKillScrapPrefabs.Length)].name;
            }
            else {
                prefabStr = killScrapPrefabs[UnityEngine.Random.Range(0, killScrapPrefabs.Length)].name;
            }

            //Spawn
            Vector3 targetPos = spawnKSFromSmashBoxPos ? this.transform.position : transform.parent.position;
            // Spawned by prefab name from the Persistent pool, so each array entry's name must
            // match a prefab known there; every scrap prefab also needs j2DScraps and a Rigidbody.
            Transform newScrap = PathologicalGames.PoolManager.Pools["Persistent"].Spawn(prefabStr, targetPos, Quaternion.identity);
            newScrap.GetComponent<j2DScraps>().SetWait(KILL_SCRAP_WAIT_TIME);

            //Give random force
            Vector3 forceVec = Vector3.zero;
            forceVec.x = playerVelocity.x +  UnityEngine.Random.Range(KILL_SCRAP_MIN_VEL_X, KILL_SCRAP_MAX_VEL_X);
            // Only upward player motion is added; a falling player gives a base of 0, so y is at
            // least 10 and every scrap gets an upward kick.
            forceVec.y = Mathf.Max(0.0f, playerVelocity.y);
            forceVec.y += UnityEngine.Random.Range(KILL_SCRAP_MIN_VEL_Y, KILL_SCRAP_MAX_VEL_Y);

            Rigidbody newScrapR = newScrap.GetComponent<Rigidbody>();
            newScrapR.AddForce(forceVec, ForceMode.VelocityChange);
            newScrapR.AddTorque(0.0f, 0.0f, UnityEngine.Random.Range(KILL_SCRAP_MIN_TORQUE, KILL_SCRAP_MAX_TORQUE));
        }
    }

    private void OnTriggerEnter(Collider _other)
    {
        // Only colliders whose parent is tagged Player count, and contacts while the player is
        // dead are dropped before any smash logic.
        if (!_other.transform.parent || !_other.transform.parent.CompareTag("Player"))
        {
            return;
        }
        
        if (jCharInterface.instance.dead)
        {
            return;
        }

        PlayerHitSmashBox(_other);
    }

    public void PlayerHitSmashBox(Collider _other)
    {
        if (jCharInterface.instance.blockCollisionsType != BlockCollisionsType.None) {
            return;
        }

        // A down smash is checked before the falling test, so it works at any vertical velocity;
        // an immune enemy still swallows the contact and nothing else runs.
        if (jCharInterface.instance.movement.doingDownSmash) {
            if (!immuneToDownSmash) {
                Explode();
                jCharInterface.instance.ComboLogic();
            }
            return;
        }

        if (jCharInterface.instance.movement.inPocketSection &&
            !transform.parent.CompareTag("PocketSectionEnemy")) {
            return;
        }
        if (jCharInterface.instance.movement.inBlockCave &&
            m_MyEnemy.CompareTag("DontHitInsideCave")) {
            return;
        }

        //Check if falling down on target
        if (_other.attachedRigidbody.velocity.y < 0.0f)
        {
            // Everything from here needs the player's rigidbody moving down; a rising or level
            // contact does nothing, and a knocked-down enemy, a sliding player or tempImmune also
            // end it.
            if (m_MyEnemy.knockedDown)
            {
                return;
            }

            if (jCharInterface.instance.isSliding)
            {
                return;
            }

            if (tempImmune)
            {
                return;
            }

            if (StunOnHit)
            {
                m_MyEnemy.StunMe();
                jCharInterface.instance.TriggerBounce(m_MyEnemy.bounceMultiplier, m_MyEnemy);
                m_MyEnemy.BounceHappened();
                jCharInterface.instance.ComboLogic();
                return;
            }

            // The cookie power-up explodes the enemy with no bounce; mind control instead lets the
            // player ride a ridable enemy, which needs a jBullShitter.
            if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
            {
                Explode();
                return;
            }
            else if (Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.MIND_CONTROL) && isRidable)
            {
                m_MyEnemy.GetComponent<jBullShitter>().RideMe(_other.transform.parent.gameObject);
                return;
            }

            // Bouncing needs an enemy that allows it or spike boots, tested with the combined
            // power-up check; without either, a falling contact ends here.
            if (m_MyEnemy.canBounce ||
                Singleton<jPowerUpManager>.instance.CheckCombinedActivePowerUp(PowerUpType.SPIKE_BOOTS))
            {
                jCharInterface.instance.TriggerBounce(m_MyEnemy.bounceMultiplier, m_MyEnemy);
                m_MyEnemy.BounceHappened();

                // Spike boots explode any enemy not immune to explosion and show used feedback for
                // all four spike variants; otherwise DieOnSmash explodes once unless already
                // despawned.
                if (!immuneToExplosion && Singleton<jPowerUpManager>.instance
                    .CheckCombinedActivePowerUp(PowerUpType.SPIKE_BOOTS))
                { //Spike Boot wheels
                    jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOOTS, false);
                    jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY, false);
                    jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.DOUBLE_SPIKE, false);
                    jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SPIKE_BOUNCY_DOUBLE, false);
                    Explode();
                }
                else if (DieOnSmash && !wasdespawned && !immuneToExplosion)
                {
                    Explode();
                }
                else
                {
                    // Survivable bounce: records the kill and combo, then knocks the enemy down or
                    // takes one hit point. With HitPoints 3, the third such bounce reaches 0 and
                    // explodes it.
                    jCharInterface.instance.enemyKills++;
                    jCharInterface.instance.ComboLogic();
                    if (KnockMeDown) {
                        m_MyEnemy.KnockDown(500.0f, 0.3f, -15.0f);
                    }
                    else {
                        CurrentHitPoints--;
                        // The last hit point explodes the enemy, unless it is immune to explosions.
                        if (CurrentHitPoints < 1 && !immuneToExplosion)
                        {
                            Explode();
                        }
                    }
                }
            }
        }
    }
}
