/*
 * Keeps this stone's Animator in step with the jStoneController's Animator and drives particles
 * and rock glow from the master's state name. Awake caches components, zeroes the glow and sets
 * emission rates, then applies the master's current state; OnEnable jumps to the master's state
 * and normalized time, and Update replays that state whenever its hash differs from this
 * Animator's. SetFXAndMaterials maps the state to effects: Start adds bolts, Loop plays the child
 * particles, End removes tracked loop sparks, and any state but Empty sets the glow to 2.
 */
using UnityEngine;
using System.Collections.Generic;
using LanteRia;

public class jSpinningStones : MonoBehaviour
{


    public Animator masterAnimator;
    public Animator myAnimator;

    public ParticleSystem electricStartEffect;
    public ParticleSystem electricEndEffect;
    public ParticleSystem electricLoopEffect;

    public ParticleSystem boltStartEffect;

    private List<ParticleSystem> currentSparkLoops = new List<ParticleSystem>();

    public ParticleSystem[] FX;

    private Material m_sharedRockMat;

    private Transform[] allChildTransforms;
    private float m_blendVal;

    void Awake()
    {
        // These assignments replace whatever was set in the Inspector.
        myAnimator = GetComponent<Animator>();
        masterAnimator = Singleton<jStoneController>.instance.GetComponent<Animator>();
        FX = GetComponentsInChildren<ParticleSystem>();
        allChildTransforms = GetComponentsInChildren<Transform>();
        SetupMaterials();

        AnimatorStateInfo masterInfo = masterAnimator.GetCurrentAnimatorStateInfo(0);
        SetFXAndMaterials(masterInfo);
    }

    void OnEnable()
    {
        AnimatorStateInfo masterInfo = masterAnimator.GetCurrentAnimatorStateInfo(0);
        // Starting at the master's normalizedTime lets a reused stone resume mid-animation instead
        // of from the beginning.
        myAnimator.Play(masterInfo.fullPathHash, 0, masterInfo.normalizedTime);

        SetFXAndMaterials(masterInfo);
    }

    void Update()
    {
        AnimatorStateInfo masterInfo = masterAnimator.GetCurrentAnimatorStateInfo(0);

        // Only a change of state is caught; progress within the same state is not re-synced here.
        if (masterInfo.fullPathHash != myAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash)
        {
            myAnimator.Play(masterInfo.fullPathHash, 0, masterInfo.normalizedTime);

            SetFXAndMaterials(masterInfo);
        }
    }

    void SetupMaterials()
    {
        // The rock material comes from the first grandchild's renderer as sharedMaterial, so
        // intensity changes apply to every renderer using that material.
        m_sharedRockMat = transform.GetChild(0).GetChild(0).GetComponent<Renderer>().sharedMaterial;
        m_sharedRockMat.SetFloat("_ElectricColorIntensity", 0);

        foreach (ParticleSystem fx in FX)
        {
            fx.emissionRate = 3;
        }
    }

    void SetFXAndMaterials(AnimatorStateInfo masterInfo)
    {
        if (masterInfo.IsName("Start"))
        {
            foreach (ParticleSystem fx in FX)
            {
                if (boltStartEffect)
                {
                    // One bolt per child particle system, parented to it; the bolts are not added
                    // to FX, which was filled once in Awake.
                    ParticleSystem tempEffect = (ParticleSystem)Instantiate(boltStartEffect,
                        fx.transform.position, fx.transform.rotation);
                    tempEffect.transform.parent = fx.transform;
                    tempEffect.Play();
                }
            }
        }

        if (masterInfo.IsName("Loop"))
        {
            foreach (ParticleSystem fx in FX)
            {
                if (fx.isStopped)
                    fx.Play();
            }
        }
        else
        {
            foreach (ParticleSystem fx in FX)
            {
                if (fx.isPlaying)
                    fx.Stop();
            }
        }

        if (masterInfo.IsName("End"))
        {
            if (currentSparkLoops.Count > 0)
            {
                foreach (ParticleSystem loopSparkFX in currentSparkLoops)
                {
                    loopSparkFX.Stop();
                    Destroy(loopSparkFX.gameObject);
                }
            }
        }



        if (!masterInfo.IsName("Empty"))
        {
            m_blendVal = 2;
        }
        else
        {
            m_blendVal = 0;
        }

        m_sharedRockMat.SetFloat("_ElectricColorIntensity", m_blendVal);
    }

    /// <summary>
    /// Copies the spark effect onto every child particle system; loop sparks are recorded so the
    /// End state can stop and destroy them.
    /// </summary>
    void SetSparkEffect(ParticleSystem sparkEffect, bool isLoopSpark = false)
    {
        if (sparkEffect)
        {
            foreach (ParticleSystem fx in FX)
            {
                ParticleSystem tempEffect = (ParticleSystem)Instantiate(sparkEffect,
                    fx.transform.position, fx.transform.rotation);
                tempEffect.transform.parent = fx.transform;
                tempEffect.Play();
                if (isLoopSpark)
                {
                    currentSparkLoops.Add(tempEffect);
                }
            }
        }
    }
}
