/*
 * Drives a pooled projectile that the player can knock back. Each frame it polls the shield
 * power-up to resize its trigger, and it either holds the fired angle or spins. The jEnemy on the
 * same object raises OnBounced to drop the bullet under gravity. Touching the player's damage
 * collider while shielded or holding a cookie reverses the bullet onto the CharHitbox layer, so
 * its later triggers explode enemies. The pool callbacks and OnEnable clear the flags so a reused
 * instance starts unreflected.
 */
using UnityEngine;
using PathologicalGames;

public class BrantBullet : MonoBehaviour
{
    BoxCollider _collider;
    Rigidbody _rigidbody;

    [SerializeField] private float reflectSpeed = 200;
    [SerializeField] private float bouncedRotateSpeed = 360;
    [SerializeField] private float bouncedForceScale = 0.5f;
    [SerializeField] private Vector3 bouncedForce = new Vector3(50, 0);
    /// <summary>
    /// Multiplies the stored collider size while the shield is active; with the default 2, a (1,
    /// 0.5, 1) box becomes (2, 1, 2).
    /// </summary>
    [SerializeField] private float colliderScaleWhenPlayerHasShield = 2;

    private bool bouncedSpin = false;
    private bool spinBackwards = false;
    private bool playerHasShield = false;
    private bool hitEnemies = false;
    private jEnemy enemyScript;
    private Vector3 normalColliderSize;
    private LayerMask bulletLayer, charHitBoxLayer;
    public float fireRotation { get; set; }

    private void Awake()
    {
        _collider = GetComponent<BoxCollider>();
        _rigidbody = GetComponent<Rigidbody>();
        enemyScript = GetComponent<jEnemy>();

        // Kept as the reference size so the shield scaling in Update restores exactly this value
        // instead of compounding it.
        normalColliderSize = _collider.size;
        hitEnemies = false;
        bouncedSpin = false;
        spinBackwards = false;

        charHitBoxLayer = LayerMask.NameToLayer("CharHitbox");
        bulletLayer = LayerMask.NameToLayer("Bullet");
        gameObject.layer = bulletLayer;
    }

    private void Update()
    {
        // Comparing with last frame's value means the collider is only touched when the shield
        // turns on or off, not every frame.
        bool hadShield = playerHasShield;
        playerHasShield = LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SHIELD);
        if (playerHasShield && !hadShield)
            _collider.size = normalColliderSize * colliderScaleWhenPlayerHasShield;
        else if (!playerHasShield && hadShield)
            _collider.size = normalColliderSize;

        // Transform.Rotate takes degrees, so the default 360 turns the bullet once per second;
        // spinBackwards flips the direction.
        if (bouncedSpin)
            transform.Rotate(Vector3.forward, (spinBackwards ? -bouncedRotateSpeed : bouncedRotateSpeed) * Time.deltaTime);
        else
            transform.rotation = Quaternion.Euler(0, 0, fireRotation);
    }

    private void OnSpawned()
    {
        // Clears gravity that OnBounced may have left on from the instance's previous use.
        _rigidbody.useGravity = false;
        gameObject.layer = bulletLayer;
        hitEnemies = false;
        bouncedSpin = false;
        spinBackwards = false;
    }

    private void OnDespawned()
    {
        gameObject.layer = bulletLayer;
        hitEnemies = false;
        bouncedSpin = false;
        spinBackwards = false;
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable so reusing a pooled instance does not stack
        // handlers.
        enemyScript.OnBounced += OnBounced;
        gameObject.layer = bulletLayer;
        hitEnemies = false;
        bouncedSpin = false;
        spinBackwards = false;
    }

    private void OnDisable()
    {
        enemyScript.OnBounced -= OnBounced;
    }

    private void OnBounced()
    {
        // Velocity is zeroed before the impulse, so the bullet leaves with bouncedForce, (50, 0,
        // 0) by default, whatever its incoming speed.
        _rigidbody.useGravity = true;
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.AddForce(bouncedForce, ForceMode.Impulse);

        bouncedSpin = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Once reflected, the bullet only acts on jEnemy objects and skips other bullets, which
        // also carry a jEnemy.
        if (hitEnemies)
        {
            jEnemy enemyScript = other.GetComponent<jEnemy>();
            if (enemyScript != null)
            {
                if (enemyScript.GetComponent<BrantBullet>() != null)
                    return;

                enemyScript.ExplodeEnemyIn(0.05f);
            }
        }
        else if (other.CompareTag("PLDamageCollider"))
        {
            if (playerHasShield || LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.COOKIE))
            {
                if (!jCharInterface.instance.movement.inBlockCave)
                {
                    // Reverses direction at a fixed speed: (-30, 0, 0) becomes (200, 0, 0) with
                    // the default reflectSpeed, and a zero velocity stays zero.
                    _rigidbody.velocity = -_rigidbody.velocity.normalized * reflectSpeed;
                    bouncedSpin = true;
                    spinBackwards = true;
                    // Routes later triggers to the enemy branch above, so this reflection cannot
                    // happen again until the flags are reset.
                    hitEnemies = true;
                    gameObject.layer = charHitBoxLayer;
                    jUIPowerUpManager.m_instance.PowerupUsedFeedback((playerHasShield) ? PowerUpType.SHIELD : PowerUpType.COOKIE, false);
                }
            }
        }
    }
}
