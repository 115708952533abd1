/*
 * Walks an enemy sideways while it keeps launching pooled baby enemies out of its holes. On spawn
 * it takes sorting orders from a shared static counter and starts PopAudreys. PopAudreys first
 * fills every hole with a kinematic baby that rises out (NewAudreyPeek), then loops: it launches
 * the babies hole by hole (PopAudrey), waits, refills every hole and waits again. holeOccupants
 * maps each hole to its current baby. Because Dictionary.Add throws on an existing key, PopAudrey
 * must remove a hole's entry before NewAudreyPeek refills that hole. Despawning ends the loop and
 * returns babies still in holes to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;

public class MamaAudrey : MonoBehaviour {
    [Header("Walking")]
    [SerializeField] private float walkSpeed;

    [Header("Assign Refs")]
    [SerializeField] private Transform[] holeTransforms;
    [SerializeField] private GameObject audreyPrefab;
    [SerializeField] private Renderer[] sprites;
    [SerializeField] private ParticleSystemRenderer[] particleRenderers;

    Dictionary<Transform, Rigidbody> holeOccupants;
    int babyPeekLayer;
    int babyPeekSortOrder;
    /// <summary>
    /// Shared by every instance so that sprites take successive orders; once it goes above 10000 it
    /// wraps back to -10000.
    /// </summary>
    static int sortingCounter = -10000;

    [SerializeField] float distToStartPoppingAudreys = 120f;

    [Header("Next Baby Peek")]
    [SerializeField] private float distToPeek = 8f;
    [SerializeField] private float timeToPeek = 0.5f;
    [SerializeField] private float timeToPeakRandomness = 0.1f;
    [SerializeField] private float timeAfterPopForPeek = 1.5f;

    [Header("Pops")]
    [SerializeField] private float timeBetweenPops = 0.1f;
    [SerializeField] private float timeBetweenBursts = 2f;
    [SerializeField] private float popYForce = 100f;
    [SerializeField] private float popYForceRandomness = 10f;
    [SerializeField] private float leftPopXForce = -50f;
    [SerializeField] private float rightPopXForce = 50f;
    [SerializeField] private float popTimeBeforeGravity = 0.1f;
    [SerializeField] private float popTimeBeforeAudreyActivate = 1f;

    bool poppingAuds;

    void Start() {
        // Peeking babies use the first sprite's sorting layer.
        babyPeekLayer = sprites[0].sortingLayerID;

        // Holes start with their collider disabled and their sprite colour clear.
        foreach(Transform hole in holeTransforms) {
            hole.GetComponent<Collider>().enabled = false;
            hole.GetComponent<tk2dSprite>().color = Color.clear;
        }
    }

    void Update() {
        transform.Translate(Vector3.right * walkSpeed * Time.deltaTime);
        // Player death stops the popping loop at its next check; the current burst still runs to
        // the end.
        if(jCharInterface.instance.dead)
            poppingAuds = false;
    }

    void OnSpawned() {
        // Each sprite gets the next counter value, and just before sprite 2 one extra value is
        // kept as babyPeekSortOrder. For example, with the counter at 0, sprites 0 and 1 get
        // orders 1 and 2, peeking babies get 3 and sprite 2 gets 4.
        for(int i = 0; i < sprites.Length; i++) {
            if(i == 2) {
                sortingCounter++;
                if(sortingCounter > 10000) {
                    sortingCounter = -10000;
                }
                babyPeekSortOrder = sortingCounter;
            }

            sortingCounter++;
            if(sortingCounter > 10000) {
                sortingCounter = -10000;
            }
            sprites[i].sortingOrder = sortingCounter;
        }

        foreach(ParticleSystemRenderer r in particleRenderers) {
            // Particles draw one order below the first sprite.
            r.sortingOrder = sprites[0].sortingOrder - 1;
        }

        StartCoroutine(PopAudreys());
    }

    void OnDespawned() {
        poppingAuds = false;
        // Only babies still sitting in holes remain in the map; popped babies were already removed
        // from it. This stops their tweens and despawns them to the level pool.
        if(holeOccupants != null) {
            foreach(Rigidbody rb in holeOccupants.Values) {
                rb.transform.DOKill();
                PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(rb.transform);
            }
            holeOccupants.Clear();
        }
    }

    IEnumerator PopAudreys() {
        poppingAuds = true;
        float time = 0f;
        
        // A fresh map is made on each spawn. The first fill uses noTime, so the babies appear
        // almost at once.
        holeOccupants = new Dictionary<Transform, Rigidbody>();

        foreach(Transform hole in holeTransforms) {
            StartCoroutine(NewAudreyPeek(hole, true));
        }

        // Each pass launches the holes in array order, timeBetweenPops apart. It then waits
        // timeAfterPopForPeek, refills every hole and waits timeBetweenBursts.
        while(poppingAuds && gameObject.activeInHierarchy) {
            int i = 0;
            foreach(Transform hole in holeTransforms) {
                StartCoroutine(PopAudrey(hole, i));
                time = 0f;
                while(time < timeBetweenPops) {
                    yield return null;
                    time += Time.deltaTime;
                }
                i++;
            }

            time = 0f;
            while(time < timeAfterPopForPeek) {
                yield return null;
                time += Time.deltaTime;
            }

            foreach(Transform hole in holeTransforms) {
                StartCoroutine(NewAudreyPeek(hole));
            }

            time = 0f;
            while(time < timeBetweenBursts) {
                yield return null;
                time += Time.deltaTime;
            }
        }
    }

    IEnumerator NewAudreyPeek(Transform holeTransform, bool noTime = false) {
        Transform babyAud = PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(audreyPrefab.name, holeTransform.position,
            Quaternion.identity, transform);

        // Throws if this hole already has an occupant.
        holeOccupants.Add(holeTransform, babyAud.GetComponent<Rigidbody>());
        holeOccupants[holeTransform].velocity = Vector3.zero;
        // The baby is kinematic and has no gravity, so only the tween moves it. Its walker is
        // disabled so it does not walk while peeking.
        holeOccupants[holeTransform].useGravity = false;
        holeOccupants[holeTransform].isKinematic = true;
        
        UnityEngine.Rendering.SortingGroup sg = babyAud.GetComponent<UnityEngine.Rendering.SortingGroup>();
        sg.sortingLayerID = babyPeekLayer;
        sg.sortingOrder = babyPeekSortOrder;
        ParticleSystemRenderer pr = sg.GetComponentInChildren<ParticleSystemRenderer>();
        pr.sortingLayerName = sg.sortingLayerName;
        pr.sortingOrder = sg.sortingOrder - 1;
        babyAud.GetComponent<jEnemyWalker>().enabled = false;
        
        // Rises distToPeek relative to the hole over timeToPeek plus or minus timeToPeakRandomness
        // seconds, or over 0.01 seconds on the first fill.
        yield return babyAud.DOMoveY(distToPeek, noTime ? 0.01f : timeToPeek + Random.Range(-timeToPeakRandomness, timeToPeakRandomness), false).
            SetRelative().
            SetEase(Ease.InOutQuad).WaitForCompletion();

    }

    IEnumerator PopAudrey(Transform holeTransform, int holeIndex) {
        Rigidbody babyAudRB = holeOccupants[holeTransform];
        Vector3 force = new Vector3(0f, popYForce, 0f);
        // Hole 0 gets the left X push and hole 2 the right one; any other index goes straight up.
        // ForceMode.VelocityChange adds the vector directly to velocity, regardless of mass.
        if(holeIndex == 0)
            force.x = leftPopXForce;
        else if(holeIndex == 2)
            force.x = rightPopXForce;

        // Unparenting keeps the world position, so the baby stops moving along with the walking
        // parent.
        babyAudRB.transform.SetParent(null, true);
        babyAudRB.isKinematic = false;
        babyAudRB.AddForce(force, ForceMode.VelocityChange);

        float time = 0f;
        while(time < popTimeBeforeGravity) {
            yield return null;
            time += Time.deltaTime;
        }

        // Gravity is held off for popTimeBeforeGravity so the launch starts along the pushed
        // direction. Removing the entry here frees the hole for the next peek.
        babyAudRB.useGravity = true;
        holeOccupants.Remove(holeTransform);

        time = 0f;
        while(time < popTimeBeforeAudreyActivate) {
            yield return null;
            time += Time.deltaTime;
        }
        
        // After popTimeBeforeAudreyActivate, the baby moves to a regular enemy sorting layer with
        // a new counter value, and its walker is enabled again.
        UnityEngine.Rendering.SortingGroup sg = babyAudRB.GetComponent<UnityEngine.Rendering.SortingGroup>();
        sg.sortingLayerName = "Enemy - 6";
        sortingCounter++;
        if(sortingCounter > 10000) {
            sortingCounter = -10000;
        }
        sg.sortingOrder = sortingCounter;
        ParticleSystemRenderer pr = sg.GetComponentInChildren<ParticleSystemRenderer>();
        pr.sortingLayerName = sg.sortingLayerName;
        pr.sortingOrder = sg.sortingOrder - 1;
        babyAudRB.GetComponent<jEnemyWalker>().enabled = true;
        
    }
}
