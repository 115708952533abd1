/*
 * Drives an enemy's shared state: its colour side, stun, delayed or immediate explosion through a
 * jEnemySmashBox, the knock-down physics, and a particle effect that flashes while the active
 * character's power-up can kill it. Awake caches components and captures the authored particle
 * emission rates, then switches emission off. OnSpawned resets the per-life flags and starts the
 * idle clip. Each Update refreshes the killable flash first, then counts down any stun, and only
 * when not stunned checks whether a queued explosion is due. The walker, bouncer, floater, jumper
 * and launcher behaviours are separate components that can sit beside this one.
 */
using UnityEngine;
using LanteRia;
using System.Collections.Generic;

/// <summary>
/// Elementary enemy class. Basically a handler enemy variable presets.
/// 1 - Side
/// 2 - Spawning
/// </summary>

public class jEnemy : MonoBehaviour {
    /// <summary>
    /// Decides when the killable flash shows: NONE never flashes, LIGHT or DARK flash when the
    /// matching light or dark power-up is active, and RED flashes only under the combined
    /// light-and-dark power-ups.
    /// </summary>
    public SideOfTheForce Side;
    public bool isFlyingEnemy;
    private jSpawnableItem m_pSI;
    private Transform m_pMyTF;

    /// <summary>
    /// An absolute Time.time value set by ExplodeEnemyIn, not a countdown.
    /// </summary>
    private float TimeToExplode;
    private bool KillEnemy;

    public int baseDamage = 1;

    private tk2dAnimatedSprite MyAnim;
    public string IdleAnim;
    public string BounceAnim;

    [SerializeField]
    private ParticleSystem killableParticles;
    private ParticleSystemRenderer killableParticlesRenderer;
    private ParticleSystem.EmissionModule emissionModule;
    /// <summary>
    /// Holds the authored rate captured in Awake, so the emission can be turned back on after being
    /// set to zero.
    /// </summary>
    private ParticleSystem.MinMaxCurve emissionRate;
    private ParticleSystem.MainModule killableParticlesMain;

    /// <summary>
    /// Cached handles for one child particle system of killableParticles, so the whole group can be
    /// recoloured, faded and switched on or off together.
    /// </summary>
    public class SubParticlesData
    {
        public ParticleSystemRenderer renderer;
        public ParticleSystem.EmissionModule emissionModule;
        /// <summary>
        /// This default is replaced in Awake by the child's own authored rate.
        /// </summary>
        public ParticleSystem.MinMaxCurve emissionRate = 500;
        public ParticleSystem.MainModule mainModule;
    }

    public enum SideOfTheForce
    {
        NONE = 0,
        LIGHT = 1,
        DARK = 2,
        RED = 3
    }

    /// <summary>
    /// Stays null when killableParticles has no children, which is why every loop over it checks
    /// for null first.
    /// </summary>
    private HashSet<SubParticlesData> killableSubParticles;

    jEnemySmashBox smashBox;

    private float spindowntime;
    public Vector2 bounceMultiplier = new Vector2(1, -1);

    public bool canBounce = true;
    public bool canSlideKill = true;
    public event System.Action OnBounced;
    public bool knockedDown { get; private set; }
    float knockDownSpinAmount = 500f;

    /// <summary>
    /// Seconds left in a stun; StunMe sets it to 2 and Update counts it down.
    /// </summary>
    public float StunTime { get; private set; }

    private float flashKillableAmount = 0.7f;
    private float flashKillableSpeed = 0.2f;

    private void Awake()
    {
        m_pMyTF = transform;
        m_pSI = GetComponent<jSpawnableItem>();
        smashBox = GetComponentInChildren<jEnemySmashBox>();
        // Falls back to the children of the parent, so a smash box placed beside the enemy rather
        // than under it is still found.
        if (smashBox == null && transform.parent != null) {
            smashBox = transform.parent.GetComponentInChildren<jEnemySmashBox>();
        }

        if (killableParticles != null)
        {
            killableParticlesRenderer = killableParticles.GetComponent<ParticleSystemRenderer>();

            // The rate is read before being zeroed; emission starts off and is only restored while
            // the enemy is killable. Writes through these module structs reach the particle system
            // itself.
            emissionModule = killableParticles.emission;
            emissionRate = emissionModule.rateOverTime;
            emissionModule.rateOverTime = 0;

            killableParticlesMain = killableParticles.main;

            if (killableParticles.transform.childCount > 0)
            {
                killableSubParticles = new HashSet<SubParticlesData>();

                foreach (Transform child in killableParticles.transform)
                {
                    // Every child of killableParticles is read as a particle system with its own
                    // renderer.
                    SubParticlesData data = new SubParticlesData();

                    data.renderer = child.GetComponent<ParticleSystemRenderer>();
                    data.emissionModule = child.GetComponent<ParticleSystem>().emission;
                    data.emissionRate = data.emissionModule.rateOverTime;
                    data.mainModule = child.GetComponent<ParticleSystem>().main;

                    killableSubParticles.Add(data);
                }
            }
        }
    }

    private void OnSpawned()
    {
        // Clears the state of a previous life so a pending explosion or knock-down does not carry
        // over.
        KillEnemy = false;

        knockedDown = false;
        spindowntime = 0;

		GetComponent<Collider>().enabled = true;
        // MyAnim is only assigned here, so BounceHappened depends on OnSpawned having run first.
        MyAnim = GetComponent<tk2dAnimatedSprite>();

        transform.rotation = Quaternion.identity;

        // An empty clip name means keep whatever animation is already playing.
        if (IdleAnim != string.Empty)
        {
            MyAnim.Play(IdleAnim);
        }

        if (killableParticles != null)
        {
            emissionModule.rateOverTime = 0;
        }
    }

    private void Update()
    {
        if (killableParticles != null)
        {
            UpdateFlashIfKillable();
        }

        // Returning here means a queued explosion waits until the stun ends, while the flash above
        // keeps updating.
        if (StunTime > 0)
        {
            StunTime -= Time.deltaTime;
            return;
        }

        if (KillEnemy)
        {
            // KillEnemy stays set until OnSpawned clears it, and with no smash box found nothing
            // explodes.
            if (Time.time > TimeToExplode && smashBox)
            {
                smashBox.Explode();
            }

            return;
        }
    }

    public SideOfTheForce GetSide()
    {
        return Side;
    }

    public void ExplodeEnemyIn(float seconds)
    {
        // Example: called at Time.time 12 with 1.5 seconds, the first unstunned Update after 13.5
        // calls Explode.
        TimeToExplode = Time.time + seconds;
        KillEnemy = true;
    }

    public void KnockDown(float spin = 500, float xVel = 0.3f, float yVel = -15, float zVel = 0, Rigidbody knocker = null)
    {
        // A second knock-down while already down is ignored, so forces are never stacked.
        if (knockedDown == true)
            return;//already knocked
        knockedDown = true;

        var renderer = GetComponent<MeshRenderer>();
        if (renderer)
        {
            // Puts the falling body in front of other sprites.
            renderer.sortingOrder = 9999;
        }

        var walker = GetComponent<jEnemyWalker>();
        if (walker)
        {
            walker.enabled = false;
        }

        var rigidbody = GetComponent<Rigidbody>();
        if (rigidbody)
        {
            // With no knocker and the defaults, the velocity change is (0.3, -15, 0); with a
            // knocker its current velocity is added on top.
            var velocity = knocker == null ? Vector3.zero : knocker.velocity;
            velocity += new Vector3(xVel, yVel, zVel);
            rigidbody.drag = 0.1f;
            rigidbody.AddForce(velocity, ForceMode.VelocityChange);
            // The spin is applied about z only, at twice the given value, as an impulse.
            rigidbody.AddTorque(new Vector3(0, 0, spin * 2), ForceMode.Impulse);
            rigidbody.mass = 10;
        }

        var collider = GetComponent<Collider>();
        // Turning the collider off lets the body fall through the scene and stops further hits;
        // OnSpawned turns it back on.
        collider.enabled = false;
    }

    public void ExplodeEnemyNow()
    {
        // Unlike Awake, this searches only the enemy's own children and explodes at once, without
        // needing ExplodeEnemyIn.
        jEnemySmashBox temp = GetComponentInChildren<jEnemySmashBox>();
        if (temp) temp.Explode();
    }

    public void BounceHappened()
    {
        if (BounceAnim != string.Empty)
        {
            MyAnim.Play(BounceAnim);
        }

        // Subscribers are told after the bounce clip starts; the call is skipped when nobody has
        // subscribed.
        OnBounced?.Invoke();
    }

    public void StunMe()
    {
        var rigidbody = GetComponent<Rigidbody>();
        if (rigidbody)
        {
            // Only the current velocity is cleared, so gravity and other forces still act during
            // the stun.
            rigidbody.velocity = Vector3.zero;
        }
        StunTime = 2;
    }

    private void UpdateFlashIfKillable()
    {
        // A side of NONE returns before any colour or emission change, so its particles stay as
        // Awake or OnSpawned left them.
        if (Side == SideOfTheForce.NONE)
            return;

        bool flashingEnemy = false;

        // Syd is checked against the bread power-ups and any other character against the sword
        // power-ups; in each set the combined power-up wins over light, and light over dark.
        bool sydAtive = jCharInterface.instance.WhoAmI == Character.Syd;

        if (sydAtive)
        {
            // Syd only kills enemies of the color of her arm
            // Unless during the Twolight Aura (and then she can kill all enemies)
            if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.BREAD_LIGHT_DARK))
            {
                flashingEnemy = true;

                // The combined power-up makes every coloured side killable and tints the particles
                // with the twilight colour.
                SetKillableParticleColor(jCharInterface.instance.twilightEnergyColor);
            }
            else if(jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.BREAD_LIGHT))
            {
                flashingEnemy = Side == SideOfTheForce.LIGHT;

                SetKillableParticleColor(jCharInterface.instance.lightEnergyColor);
            }
            else if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.BREAD_DARK))
            {
                flashingEnemy = Side == SideOfTheForce.DARK;

                SetKillableParticleColor(jCharInterface.instance.darkEnergyColor);
            }                
        } else
        {
            // Kaze only kills enemies of the color of the sword
            // Unless during the Twolight Aura (and then she can kill all enemies)
            if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.LIGHT_DARK))
            {
                flashingEnemy = true;

                SetKillableParticleColor(jCharInterface.instance.twilightEnergyColor);
            }
            else if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.SWORD_LIGHT))
            {
                flashingEnemy = Side == SideOfTheForce.LIGHT;

                SetKillableParticleColor(jCharInterface.instance.lightEnergyColor);
            }
            else if (jPowerUpManager.instance.CheckActivePowerUp(PowerUpType.SWORD_DARK))
            {
                flashingEnemy = Side == SideOfTheForce.DARK;

                SetKillableParticleColor(jCharInterface.instance.darkEnergyColor);
            }
        }

        // While killable, the captured authored rates are restored on the parent and on every
        // child.
        if (flashingEnemy)
        {
            emissionModule.rateOverTime = emissionRate;

            if (killableSubParticles != null && killableSubParticles.Count > 0)
            {
                foreach (var sub in killableSubParticles)
                {
                    sub.emissionModule.rateOverTime = sub.emissionRate;
                }
            }

            float timeStart = 0;

            float powerUpTime1 = jPowerUpManager.instance.GetPowerupTime(sydAtive ? PowerUpType.BREAD_LIGHT_DARK : PowerUpType.LIGHT_DARK);
            float powerUpTime2 = jPowerUpManager.instance.GetPowerupTime(sydAtive ? PowerUpType.BREAD_LIGHT : PowerUpType.SWORD_LIGHT);
            float powerUpTime3 = jPowerUpManager.instance.GetPowerupTime(sydAtive ? PowerUpType.BREAD_DARK : PowerUpType.SWORD_DARK);

            // timeStart is the largest GetPowerupTime value among the three power-ups of the
            // current character's set.
            timeStart = powerUpTime1;
            if (powerUpTime2 > timeStart)
                timeStart = powerUpTime2;
            if (powerUpTime3 > timeStart)
                timeStart = powerUpTime3;

            // Below 6 the alpha swings over the full 0 to 1 range of (sin(12t)+1)/2, repeating
            // about every 0.52 seconds; from 6 up it is clamped to 0.5..1, so where sin is -1 the
            // alpha is 0 below 6 but 0.5 at or above it.
            if (timeStart < 6)
            {
                float desiredAlpha = Mathf.Sin(timeStart * 12);
                desiredAlpha = (desiredAlpha + 1) / 2;

                killableParticlesRenderer.material.color = new Color(1, 1, 1, desiredAlpha);

                if (killableSubParticles != null && killableSubParticles.Count > 0)
                {
                    foreach (var sub in killableSubParticles)
                    {
                        sub.renderer.material.color = new Color(1, 1, 1, desiredAlpha);
                    }
                }
            }
            else
            {
                float desiredAlpha = Mathf.Clamp((Mathf.Sin(timeStart * 12) + 1) / 2, 0.5f, 1);

                killableParticlesRenderer.material.color = new Color(1, 1, 1, desiredAlpha);

                if (killableSubParticles != null && killableSubParticles.Count > 0)
                {
                    foreach (var sub in killableSubParticles)
                    {
                        sub.renderer.material.color = new Color(1, 1, 1, desiredAlpha);
                    }
                }
            }
        }
        else
        {
            // Not killable: emission drops to zero on the parent and every child, leaving the last
            // colour and alpha in place.
            emissionModule.rateOverTime = 0;

            if (killableSubParticles != null && killableSubParticles.Count > 0)
            {
                foreach (var sub in killableSubParticles)
                {
                    sub.emissionModule.rateOverTime = 0;
                }
            }
        }
    }

    /// <summary>
    /// Sets the start colour of newly emitted particles; ones already alive keep their colour.
    /// </summary>
    private void SetKillableParticleColor(ParticleSystem.MinMaxGradient gradient)
    {
        killableParticlesMain.startColor = gradient;

        if (killableSubParticles != null && killableSubParticles.Count > 0)
        {
            foreach (var sub in killableSubParticles)
            {
                sub.mainModule.startColor = gradient;
            }
        }
    }
}
