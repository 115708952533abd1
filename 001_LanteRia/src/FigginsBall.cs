/*
 * Thrown ball that turns dangerous after it is struck. Before that, touching the player's damage
 * collider or a bull that can kick it reflects the ball, plays a sound, switches to the spike
 * animation and Ball layer, and starts WaitAndKickBall. That coroutine sets kicked after a short
 * delay, shows the eyes once the animation reaches eyesAppearFrame, then lets the ball hurt the
 * player. While kicked it is pushed right every physics step, its eyes track the player, it
 * explodes enemies it touches and it bounces off ground items; OnSpawned resets all of this for
 * pool reuse.
 */
using System.Collections;
using UnityEngine;

public class FigginsBall : MonoBehaviour
{
    [Header("Figgins Ball Settings")]
    [SerializeField]
    private Collider physicsCol;
    [SerializeField]
    private MeshRenderer leftEye;
    [SerializeField]
    private MeshRenderer rightEye;
    [SerializeField]
    private Transform leftEyeAnchor;
    [SerializeField]
    private Transform rightEyeAnchor;
    [SerializeField]
    private float kickedActivateTime = 0.1f;
    [SerializeField]
    private float kickedActivateTimeForPlayer = 0.1f;
    [SerializeField]
    private float reflectSpeed = 300.0f;
    [SerializeField]
    private float reflectForce = 100.0f;
    [SerializeField]
    private Vector2 baseReflectForce = new Vector2(1.0f, 100.0f);
    [SerializeField]
    private float ballBouncedOnGroundForce = 50.0f;
    [SerializeField]
    private float constantForceRight = 1.0f;
    [SerializeField, Range(0, 10)]
    private int damage = 1;

    [Header("Animations")]
    [SerializeField]
    private string throwAnim = "FigginsBallThrow";
    [SerializeField]
    private string spikeAnim = "FigginsBallSpikes";
    [SerializeField]
    private float eyeRadius = 0.6f;
    [SerializeField]
    private int eyesAppearFrame = 5;

    [Header("SFX")]
    [SerializeField]
    private AudioClip oooSFX;
    [SerializeField]
    private AudioClip[] clinkSFX;
    [SerializeField]
    private float oooVol = 0.4f;
    [SerializeField]
    private float clinkVol = 0.7f;
    /// <summary>
    /// Inner and outer distances passed to every distance-scaled sound call here.
    /// </summary>
    private const float sfxInnerRadius = 75f;
    private const float sfxOuterRadius = 150f;

    private Rigidbody _rigidbody;
    public tk2dSpriteAnimator _animator { get; private set; }

    private bool kicked;
    private bool eyesOpen;
    private bool canHurtPlayer;
    
    private Vector3 leftEyeOffset;
    private Vector3 rightEyeOffset;

    /// <summary>
    /// Holds the layer number from NameToLayer, which is assigned to gameObject.layer through
    /// LayerMask's int conversion.
    /// </summary>
    private LayerMask ballLayer;
    /// <summary>
    /// The prefab's own layer, restored on each spawn.
    /// </summary>
    private int thrownLayer;
    private bool insidePoof;

    private void Awake()
    {
        _rigidbody      = GetComponent<Rigidbody>();
        _animator       = GetComponent<tk2dSpriteAnimator>();

        leftEyeOffset   = leftEye.transform.localPosition;
        rightEyeOffset  = rightEye.transform.localPosition;

        leftEye.enabled     = false;
        rightEye.enabled    = false;

        ballLayer = LayerMask.NameToLayer("Ball");
        thrownLayer = gameObject.layer;
    }

    private void OnSpawned()
    {
        kicked      = false;
        eyesOpen    = false;

        leftEye.enabled     = false;
        rightEye.enabled    = false;

        canHurtPlayer = false;
        // The ball goes back to the thrown layer, since its previous life may have left it on
        // Ball.
        gameObject.layer = thrownLayer;

        _animator.Play(throwAnim);
        _rigidbody.velocity = Vector3.zero;
    }

    private void FixedUpdate()
    {
        if (kicked)
        {
            // A steady push to the right while kicked; ForceMode.Force applies it scaled by the
            // physics step.
            _rigidbody.AddForce(
                Vector3.right * constantForceRight,
                ForceMode.Force);

            if (eyesOpen)
            {
                // Each eye sits eyeRadius units from its anchor toward the player; with the player
                // straight to the right, the offset is (0.6, 0, 0) at the default radius.
                Vector3 direction = (jCharInterface.instance._transform.position - transform.position).normalized;

                leftEye.transform.position = (leftEyeAnchor.position + (direction * eyeRadius));
                rightEye.transform.position = (rightEyeAnchor.position + (direction * eyeRadius));
            }
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (kicked)
        {
            jEnemy enemy = col.GetComponent<jEnemy>();
            if (enemy != null)
            {
                jBullShitter bulllShitterControl = enemy.GetComponent<jBullShitter>();
                // A kicked ball that touches a bull able to kick it bounces back instead of
                // exploding the bull.
                if (bulllShitterControl != null && bulllShitterControl.canKickFigginsBall)
                {
                    jMusic.m_instance.PlaySFXWithDist(
                        clinkSFX[Random.Range(0, clinkSFX.Length)],
                        transform.position,
                        clinkVol,
                        sfxOuterRadius,
                        sfxInnerRadius);

                    // The new velocity is the hitter's direction times reflectSpeed, plus
                    // baseReflectForce, plus reflectForce to the right. With the defaults, a
                    // hitter moving straight left gives (-300 + 1 + 100, 100, 0) = (-199, 100, 0).
                    _rigidbody.velocity = enemy.GetComponent<Rigidbody>().velocity.normalized * reflectSpeed + (Vector3)baseReflectForce;
                    _rigidbody.velocity += Vector3.right * reflectForce;
                }
                else 
                {
                    // Flying enemies are spared while the ball overlaps a HidePoof.
                    if (insidePoof && enemy.isFlyingEnemy)
                    {
                        return;
                    }

                    enemy.ExplodeEnemyIn(0.05f);
                }
            }
            else if (canHurtPlayer && col.CompareTag("PLDamageCollider"))
            {
                // There is no damage while the player is in a block cave.
                if (jCharInterface.instance.movement.inBlockCave)
                    return;

                jCharInterface.instance.charHitBox.AttemptDamage(damage);
            }
        }
        else
        {
            if (col.CompareTag("PLDamageCollider"))
            {
                // Inside a block cave the player can't kick the ball unless also in a poof.
                if (jCharInterface.instance.movement.inBlockCave && !jCharInterface.instance.movement.inPoof)
                    return;

                _rigidbody.velocity = jCharInterface.instance._rigidbody.velocity.normalized * reflectSpeed + (Vector3)baseReflectForce;
                _rigidbody.velocity += Vector3.right * reflectForce;

                jMusic.m_instance.PlaySFXWithDist(
                    oooSFX,
                    transform.position,
                    oooVol,
                    sfxOuterRadius,
                    sfxInnerRadius);

                StartCoroutine(WaitAndKickBall());

                _animator.Play(spikeAnim);
                gameObject.layer = ballLayer;
            }
            else {
                Rigidbody bullRigidbody = null;

                if (col.CompareTag("Bull"))
                {
                    jKillHorns killHorns = col.GetComponent<jKillHorns>();

                    // Bull-tagged colliders carry jKillHorns, and its bullShitter decides whether
                    // the ball is kicked; the bull's rigidbody is on the collider's parent.
                    if (killHorns.bullShitter.canKickFigginsBall) 
                    {
                        bullRigidbody = col.transform.parent.GetComponent<Rigidbody>();
                    }
                }
                else {
                    jBullShitter bullShitter = col.GetComponent<jBullShitter>();

                    if (bullShitter != null && bullShitter.canKickFigginsBall) 
                    {
                        bullRigidbody = bullShitter.GetComponent<Rigidbody>();
                    }
                }

                if (bullRigidbody != null)
                {
                    _rigidbody.velocity = bullRigidbody.velocity.normalized * reflectSpeed + (Vector3)baseReflectForce;
                    _rigidbody.velocity += Vector3.right * reflectForce;

                    jMusic.m_instance.PlaySFXWithDist(
                        oooSFX,
                        transform.position,
                        oooVol,
                        sfxOuterRadius,
                        sfxInnerRadius);

                    StartCoroutine(WaitAndKickBall());

                    _animator.Play(spikeAnim);
                    gameObject.layer = ballLayer;
                }
            }
        }
    }

    /// <summary>
    /// One timer runs across all three waits: kicked is set after kickedActivateTime, the eyes open
    /// once the animator reaches eyesAppearFrame, and canHurtPlayer turns on once total time
    /// reaches kickedActivateTimeForPlayer. With both defaults at 0.1, the last wait ends as soon
    /// as the eyes appear.
    /// </summary>
    IEnumerator WaitAndKickBall()
    {
        float timer = 0.0f;
        while (timer < kickedActivateTime)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        kicked = true;

        while (_animator.CurrentFrame < eyesAppearFrame)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        leftEye.enabled     = true;
        rightEye.enabled    = true;
        eyesOpen            = true;

        while (timer < kickedActivateTimeForPlayer)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        canHurtPlayer = true;
    }

    private void OnTriggerStay(Collider other)
    {
        HidePoof poof = other.GetComponent<HidePoof>();
        if (poof != null)
        {
            // This stays set while the ball touches any HidePoof, and OnTriggerExit clears it.
            insidePoof = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        HidePoof poof = other.GetComponent<HidePoof>();

        if (poof != null)
        {
            insidePoof = false;
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (kicked)
        {
            if (col.collider.GetComponent<FigginsBall>() != null)
            {
                // Two kicked balls hitting each other only play a clink.
                jMusic.m_instance.PlaySFXWithDist(
                        clinkSFX[Random.Range(0, clinkSFX.Length)],
                        transform.position,
                        clinkVol,
                        sfxOuterRadius,
                        sfxInnerRadius);
            }
            else if (col.gameObject.CompareTag("GroundItem"))
            {
                // Velocity is zeroed before the impulse, so every ground bounce leaves at the same
                // up-right angle: 50 divided by mass along (0.707, 0.707) with the defaults.
                _rigidbody.velocity = Vector3.zero;
                _rigidbody.AddForce(new Vector3(1.0f, 1.0f, 0.0f).normalized * ballBouncedOnGroundForce, ForceMode.Impulse);
            }
        }
    }
}
