/*
 * Makes one block of a cave platform break when the player touches it while able to break blocks.
 * Awake caches the parent `BlockCavePlatform`, and `OnEnable` re-arms the block. A trigger from an
 * object whose parent is tagged Player starts `Explode`, which notifies the platform, throws
 * pooled scrap pieces scaled to the block's size, plays effects, and then deactivates the block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class BlockPlatformBlock : MonoBehaviour
{
    private BlockCavePlatform ownerPlatform;
    [SerializeField] private Transform[] killScrapPrefabs;
    [SerializeField] private ParticleSystem explodeParticles;
    private bool exploded;
    /// <summary>
    /// Collider diagonal length covered by one scrap piece. A larger block therefore throws more
    /// pieces, never fewer than `minKillScraps`.
    /// </summary>
    [SerializeField] private float sizePerKillScrap = 2f; //size relative to killscraps amounts
    [SerializeField] private int minKillScraps = 4;

    void Awake()
    {
        ownerPlatform = GetComponentInParent<BlockCavePlatform>();
    }

    /// <summary>
    /// Reactivation, such as the platform's `OnSpawned`, clears the flag so the block can explode
    /// again.
    /// </summary>
    private void OnEnable()
    {
        exploded = false;
    }

    void OnTriggerEnter(Collider other)
    {
        // The collider must belong to a child of the object tagged Player, not to the tagged
        // object itself.
        if (exploded == true || other.transform.parent == null || !other.transform.parent.CompareTag("Player"))
        {
            return;
        }

        if (jCharInterface.instance.movement.canBreakBlocks == true && exploded == false)
        {
            StartCoroutine(Explode());
        }
    }

    private IEnumerator Explode()
    {
        // Set before anything else, so triggers that arrive during the 0.2-second wait below are
        // ignored.
        exploded = true;
        ownerPlatform.BlockPlatformFractured();
        SpawnKillScraps();
		jMusic.m_instance.PlayBlockBreakSFX ();

        jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.COOKIE, false);

        if (explodeParticles != null)
        {
            PoolManager.Pools["Persistent"].Spawn(explodeParticles, transform.position, Quaternion.identity);
        }
        
        // Waits at least 0.2 seconds before the block disappears.
        float t = 0f;
        while (t < 0.2f)
        {
            yield return null;
            t += Time.deltaTime;
        }
        gameObject.SetActive(false);
    }

    private void SpawnKillScraps()
    {
        if (killScrapPrefabs.Length == 0)
        {
            return;
        }

        // Uses only the x and y extents. For example, bounds of 6 by 8 give a diagonal of 10,
        // which with `sizePerKillScrap` 2 gives 5 scraps. Bounds of 3 by 4 give 5 / 2 = 2.5, which
        // truncates to 2 and is then raised to the minimum of 4.
        float size = ((Vector2)GetComponent<BoxCollider>().bounds.size).magnitude;
        int numToSpawn = (int)(size / sizePerKillScrap);

        if (numToSpawn < minKillScraps)
        {
            numToSpawn = minKillScraps;
        }

        Vector3 vel = jCharInterface.instance._rigidbody.velocity;

        for (int i = 0; i < numToSpawn; i++)
        {
            // The pool spawns by prefab name, so a random prefab is chosen by its name.
            string name = killScrapPrefabs[Random.Range(0, killScrapPrefabs.Length)].name;
            Transform scrap = PoolManager.Pools["Persistent"].Spawn(name, transform.position, Quaternion.identity);
            scrap.GetComponent<j2DScraps>().SetWait(0.1f);

            Rigidbody rb = scrap.GetComponent<Rigidbody>();
            Vector3 t = new Vector3();
            // Scraps inherit the player's horizontal velocity plus a forward boost of 75 to 175.
            // Their upward speed ignores any downward player velocity, so they always pop upward
            // by 10 to 150. `VelocityChange` applies this regardless of mass.
            t.x = vel.x + Random.Range(75f, 175f);
            t.y = Mathf.Max(0f, vel.y);
            t.y += Random.Range(10f, 150f);

            rb.AddForce(t, ForceMode.VelocityChange);
            rb.AddTorque(0f, 0f, Random.Range(-500f, -100f));

            //if the bootpad challenge, the killscraps are really small.
            if (ownerPlatform.smallSize == true)
            {
                scrap.localScale = Vector3.one;
                scrap.GetComponent<tk2dSprite>().scale = Vector3.one;
            }
        }
    }
}
