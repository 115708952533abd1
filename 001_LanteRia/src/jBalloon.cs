/*
 * Pooled balloon that may carry a scrap. On spawn it shows itself again, re-randomizes its pitch
 * and picks one item by weighted chance. A player touch outside pocket sections pushes the player,
 * may deal damage, releases the item and pops the balloon. A bull or a FigginsBall also pops it.
 * Popping spawns effects, plays the sound, hides the balloon and despawns its parent after 0.5
 * seconds. FixedUpdate treats a carried scrap that became inactive as collected and starts the
 * float animation.
 */
using UnityEngine;
using PathologicalGames;
using ChatAppConstants;
using FuseSDK;
using System;
using LanteRia;

public class jBalloon : MonoBehaviour
{
    private const string FLOAT = "Float";

    public Vector3 popForceVec;
    public BalloonItem[] items;
    public Transform attachPoint;
    public j2DScraps activeItem;

    private Animator animator;
    private SpawnPool spawnPool;

    [SerializeField] private ParticleSystem explodeParticles;

    [Header("Exploding Balloon")]
    [SerializeField] private bool explodingBalloon;
    [SerializeField] private GameObject explosionPrefab;

    private AudioSource _audioSource;
    private MeshRenderer _renderer;
    private Collider _collider;

    [Header("SFX")]
    [SerializeField] private float basePitch = 1.0f;
    [SerializeField] private float pitchRandomness = 0.05f;

    [SerializeField] private int explosionOrderInLayer = 1001;
    [SerializeField] private int explodeDamage = 1;


    private void Awake()
    {
        animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        // e.g. a base pitch of 1 with randomness 0.05 gives a pitch between 0.95 and 1.05.
        _audioSource.pitch = basePitch + UnityEngine.Random.Range(-pitchRandomness, pitchRandomness);
        _collider = GetComponent<Collider>();
        _renderer = GetComponent<MeshRenderer>();
    }

    private void FixedUpdate()
    {
        if (activeItem != null && !activeItem.gameObject.activeSelf)
        {
            ScrapPickedUp();
        }
    }

    void OnSpawned()
    {
        animator.enabled = true;
        _collider.enabled = true;
        _renderer.enabled = true;

        _audioSource.pitch = basePitch + UnityEngine.Random.Range(-pitchRandomness, pitchRandomness);

        // Weighted pick: chances 3 and 1 give a range of 4, so rolls 0 to 2 pick the first item
        // and 3 the second. If all weights are 0, the roll is 0 and no item attaches.
        int maxRange = 0;

        foreach (BalloonItem balloonItem in items)
        {
            maxRange += balloonItem.spawnChance;
        }

        int randChance = UnityEngine.Random.Range(0, maxRange);

        int currMaxRange = 0;

        for(int i = 0; i < items.Length; i++)
        {
            currMaxRange += items[i].spawnChance;

            if(randChance < currMaxRange)
            {
                AttachItem(i);
                break;
            }
        }
    }

    void OnTriggerEnter(Collider _other)
    {
        if (_other.CompareTag("Player") && jCharInterface.instance.blockCollisionsType != BlockCollisionsType.BlockAll)
        {
            if (jCharInterface.instance.movement.inPocketSection)
                return;

            jCharInterface.instance._rigidbody.AddForce(popForceVec, ForceMode.Impulse);
            
            if(jCharInterface.instance.WhoAmI == Character.Syd)
            {
                ((jSydneyMovement)jCharInterface.instance.movement).MaxAirSpeedNormalized();
            }

            if(explodingBalloon)
            {
                jCharInterface.instance.charHitBox.AttemptDamage(explodeDamage);
            }

            // Detaching first reparents the scrap to the Persistent pool root, so it is no longer
            // a child of the parent being despawned.
            DetachItem();
            KillMe();
        }
        else if (_other.CompareTag("Bull") || _other.GetComponent<FigginsBall>() != null)
        {
            DetachItem();
            KillMe();
        }
    }

    private void AttachItem(int i)
    {
        // Spawned at the attach point, then parented to the balloon and made kinematic by
        // AttachMe.
        activeItem = PoolManager.Pools["Persistent"].Spawn(items[i].item, attachPoint.position, attachPoint.rotation).GetComponent<j2DScraps>();
        activeItem.AttachMe(transform);
    }

    void DetachItem()
    {
        if (activeItem != null)
        {
            activeItem.DetachMe();
            activeItem = null;
        }
    }

    public void ScrapPickedUp()
    {
        // Clearing the reference stops FixedUpdate from firing this again.
        activeItem = null;
        animator.SetTrigger(FLOAT);
    }
    public void KillMe()
    {
        if (explodeParticles != null)
        {
            PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(explodeParticles, transform.position, Quaternion.identity);
        }

        if(explodingBalloon && explosionPrefab != null)
        {
            var explosion = PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(explosionPrefab.name, this.transform.position, Quaternion.identity);
            explosion.localScale = Vector3.one * 1.5f;
        }

        _audioSource.Play();

        // Hides the balloon and disables its collider so it cannot pop again during the 0.5 second
        // despawn delay.
        FakeDestroy();

        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform.parent, 0.5f);
    }

    private void FakeDestroy()
    {
        animator.enabled = false;
        _collider.enabled = false;
        _renderer.enabled = false;
    }

    public void DespawnAnimEvent()
    {
        // Despawns the parent at once, without the delay KillMe uses.
        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform.parent);
    }

    [Serializable]
    public class BalloonItem
    {
        public Transform item;
        /// <summary>
        /// Relative weight against the other entries, not a percentage.
        /// </summary>
        public int spawnChance;
    }
}
