/*
 * Drives a flying enemy through a small state machine of Waiting, Aim, Shoot, Defeated and
 * Leaving. `ChangeState` stops the running coroutine before starting the next state's routine, so
 * at most one state routine is tracked in `currentRoutine`. Update offsets `moveTweenTransform`
 * along an ellipse and, while aiming or shooting, turns toward the player within ±`maxAngle`.
 * Every movement speed is set relative to the player's horizontal velocity, so Brant keeps pace
 * with the player while repositioning, firing bursts and drifting back. A bounce from `jEnemy`
 * ends in a gravity-driven spinning fall, and the static head-sequence event sends Brant away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG;
using DG.Tweening;
using PathologicalGames;

public class Brant : MonoBehaviour
{
    private enum BrantState
    {
        Waiting,
        Aim,
        Shoot,
        Defeated,
        Leaving
    }

    [Header("Movement")]
    [SerializeField] private float relativeDistToPlayer = 105f;
    [SerializeField] private float relativeDistRandomness = 20f;
    [SerializeField] private float xDistToEnter = 80f;
    [SerializeField] private float yDistToSeeYou = 50f;
    [SerializeField] private float enterMoveSpeed = 50f;
    [SerializeField] private float aimMoveSpeed = 40f;
    /// <summary>
    /// Negative, so while shooting Brant moves 11 units per second slower than the player and
    /// slowly falls back. Shooting ends once Brant is no longer ahead of the player.
    /// </summary>
    [SerializeField] private float shootMoveSpeed = -11f;
    [SerializeField] private float rotateSpeed = 1f;
    /// <summary>
    /// Rotation limit in degrees either side of horizontal; it also bounds the bullet direction.
    /// </summary>
    [SerializeField] private float maxAngle = 45f;
    [SerializeField] private float leavingMoveSpeed = 50f;

    [Header("Drifting")]
    [SerializeField] private float circleSpeed = 2f;
    [SerializeField] private float circleWidth = 40f;
    [SerializeField] private float circleHeight = 20f;
    [SerializeField] private float circleTweenTime = 5f;

    [Header("Shooting")]
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private Transform bulletSpawnPos;
    [SerializeField] private AudioClip bulletSpawnSFX;
    [SerializeField] private float bulletSpeed = 40f;
    [SerializeField] private float recoilForce = 33f;
    [SerializeField] private float recoilTime = 0.2f;
    [SerializeField] private float timeBetweenBursts = 1f;
    [SerializeField] private float timeBetweenBurstsRandomness = 1f;
    [SerializeField] private float timeBetweenShots;
    [SerializeField] private int numShotsPerBurst = 3;

    [Header("Animations")]
    [SerializeField] private string animIdle = "Brant_Idle";
    [SerializeField] private string animShoot = "Brant_Shoot";
    [SerializeField] private int bulletSpawnFrame = 3;
    [SerializeField] private int enterShootAnimStartFrame = 5;

    [Header("Assign Refs")]
    [SerializeField] private Transform moveTweenTransform;
    [SerializeField] private GameObject smokeTrail;
    [SerializeField] private BoxCollider[] colliders;


    private Rigidbody _rigidbody;
    private tk2dAnimatedSprite _animator;
    private AudioSource _audioSource;

    private BrantState currentState;
    private Tween spinTween;
    private float circleTimekeeper = 0f;
    private bool pauseCircling = false;

    /// <summary>
    /// The ellipse radii actually used. They equal the configured size, or grow from 0 when
    /// `enterMoveSpeed` is zero.
    /// </summary>
    private float useCircleWidth;
    private float useCircleHeight;

    private IEnumerator currentRoutine = null;
    private bool tweenToCircleSize = false;

    //Bounce death
    [SerializeField] private float bouncedRotateSpeed = 360f;
    [SerializeField] private Vector3 bouncedForce = new Vector3(50f, 0f);
    private jEnemy enemyScript;


    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _animator = GetComponentInChildren<tk2dAnimatedSprite>();
        _audioSource = GetComponent<AudioSource>();

        smokeTrail.SetActive(false);
        // Also set in `OnEnable`, so both a first activation and a pooled reuse start flying left.
        _rigidbody.velocity = Vector3.left * enterMoveSpeed;
        enemyScript = GetComponentInChildren<jEnemy>();
    }

    private void Start()
    {
        enemyScript.OnBounced += OnBounced;
        // This is a static event, so `OnDestroy` must unsubscribe; otherwise the event would keep
        // calling into a destroyed object.
        jBaseMovement.OnHeadSequenceStarted += OnHeadSequenceStarted;
    }

    private void OnEnable()
    {
        currentState = BrantState.Waiting;
        smokeTrail.SetActive(false);
        _rigidbody.velocity = Vector3.left * enterMoveSpeed;

        foreach (BoxCollider b in colliders)
        {
            b.enabled = true;
        }

        // With no entry speed Brant sits still while waiting. The ellipse starts at size 0 and
        // `Waiting_Update` tweens it to full size once aiming begins.
        if (Mathf.Approximately(enterMoveSpeed, 0f))
        {
            tweenToCircleSize = true;
            useCircleWidth = 0;
            useCircleHeight = 0;
        }
        else
        {
            useCircleHeight = circleHeight;
            useCircleWidth = circleWidth;
        }
    }

    private void OnDisable()
    {
        transform.rotation = Quaternion.identity;
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.useGravity = false;
        if (spinTween != null)
        {
            // Stops the endless spin started in `OnBounced`.
            spinTween.Kill();
        }

        foreach (BoxCollider b in colliders)
        {
            b.enabled = true;
        }
    }

    private void OnDestroy()
    {
        jBaseMovement.OnHeadSequenceStarted -= OnHeadSequenceStarted;
        enemyScript.OnBounced -= OnBounced;
    }

    private void Update()
    {
        //Circle movement in every state but defeated
        if(pauseCircling == false)
        {
            // A stationary entrant, one with `enterMoveSpeed` of zero, does not circle until it
            // leaves Waiting.
            if(currentState != BrantState.Waiting || (currentState == BrantState.Waiting && !Mathf.Approximately(enterMoveSpeed, 0f)))
            {
                // The phase advances `circleSpeed` radians per second. Cosine and sine then trace
                // an ellipse with radii `useCircleWidth` and `useCircleHeight` around the parent.
                circleTimekeeper += Time.deltaTime * circleSpeed;
                float xMove = Mathf.Cos(circleTimekeeper) * useCircleWidth;
                float yMove = Mathf.Sin(circleTimekeeper) * useCircleHeight;
                moveTweenTransform.localPosition = new Vector3(xMove, yMove, 0f);
            }
        }

        //State updates
        if (currentState == BrantState.Waiting)
        {
            Waiting_Update();
        }
        else if(currentState == BrantState.Aim || currentState == BrantState.Shoot)
        {
            // The direction points from the player to Brant, so an angle of 0 means the player is
            // straight to the left. For example, a direction of (1, 1) gives 45 degrees, and
            // anything steeper is clamped to `maxAngle`.
            Vector3 targetDir = (transform.position - jCharInterface.instance._transform.position).normalized;
            float degrees = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;
            degrees = Mathf.Clamp(degrees, -maxAngle, maxAngle);

            Quaternion look = Quaternion.AngleAxis(degrees, Vector3.forward);
            // Slerp by `rotateSpeed` × `deltaTime` closes a fraction of the remaining gap each
            // frame, so turning eases out rather than running at a fixed rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, look, rotateSpeed * Time.deltaTime);
        }
    }

    private void OnHeadSequenceStarted()
    {
        ChangeState(BrantState.Leaving);
    }

    private void OnBounced()
    {
        pauseCircling = true;
        smokeTrail.SetActive(true);
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.useGravity = true;
        rb.velocity = Vector3.zero;
        rb.AddForce(bouncedForce, ForceMode.Impulse);
        spinTween = moveTweenTransform.DORotate(new Vector3(0f, 0f, bouncedRotateSpeed), 1f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1).SetRelative();
        ChangeState(BrantState.Defeated);
    }

    private void OnEditorPause()
    {
        currentState = BrantState.Waiting;
    }

    /// <summary>
    /// Stopping `currentRoutine` first keeps the old state's loop from overwriting velocity after
    /// the switch. Defeated and Waiting start no routine.
    /// </summary>
    private void ChangeState(BrantState toState)
    {
        if(currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }
        currentState = toState;

        switch (toState)
        {
            case BrantState.Aim:
                Aim_Enter();
                break;
            case BrantState.Shoot:
                Shoot_Enter();
                break;
            case BrantState.Leaving:
                Leaving_Enter();
                break;
            default:
                break;
        }
    }

    private void Waiting_Update()
    {
        // Brant only reacts while it is to the right of the player.
        if(transform.position.x < jCharInterface.instance._transform.position.x)
        {
            return;
        }

        Vector3 distToPlayed = transform.position - jCharInterface.instance._transform.position;
        // For example, Brant 70 units ahead and 30 above the player enters Aim with the defaults
        // of 80 and 50.
        if(distToPlayed.x <= xDistToEnter && Mathf.Abs(distToPlayed.y) <= yDistToSeeYou)
        {
            ChangeState(BrantState.Aim);

            if(Mathf.Approximately(enterMoveSpeed, 0f))
            {
                DOTween.To(() => useCircleWidth, x => useCircleWidth = x, circleWidth, circleTweenTime);
                DOTween.To(() => useCircleHeight, x => useCircleHeight = x, circleHeight, circleTweenTime);
            }
        }
    }

    private void Aim_Enter()
    {
        currentRoutine = DoAimState();
        StartCoroutine(currentRoutine);
    }

    /// <summary>
    /// First plays the shoot clip from its entry frame while matching the player's horizontal
    /// speed. It then moves toward a point `relativeDistToPlayer` ± `relativeDistRandomness` ahead
    /// of the player.
    /// </summary>
    private IEnumerator DoAimState()
    {
        _animator.PlayFromFrame(animShoot, enterShootAnimStartFrame);
        // When the clip finishes, this switches to idle and removes itself, and the loop below
        // waits for exactly that switch.
        _animator.animationCompleteDelegate = delegate (tk2dAnimatedSprite sprite, int clipId)
        {
            _animator.Play(animIdle);
            _animator.animationCompleteDelegate = null;
        };

        // Gives the animator a frame to start the new clip before its name is checked.
        yield return new WaitForEndOfFrame();

        while(_animator.Animator.CurrentClip.name == animShoot)
        {

            _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x, 0f);
            yield return null;
        }

        // Drawn once per aim, so the target keeps a fixed offset while it follows the player's
        // current position.
        float rand = Random.Range(-relativeDistRandomness, relativeDistRandomness);
        //Distance to player before aiming changes e.g so no one can dodge
        float targetX = jCharInterface.instance._transform.position.x + relativeDistToPlayer + rand;

        // Direction is fixed once. For example, with the player at x 0 and a random offset of 10,
        // the target is 115; Brant at 80 moves right at 40 units per second relative to the player
        // until its x reaches 115.
        bool moveRight = transform.position.x < targetX;
        bool aiming = true;
        while(aiming)
        {
            yield return null;
            targetX = jCharInterface.instance._transform.position.x + relativeDistToPlayer + rand;
            _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x, 0f) + (moveRight ? Vector3.right : Vector3.left) * aimMoveSpeed;

            if(moveRight)
            {
                aiming = transform.position.x < targetX;
            }
            else
            {
                aiming = transform.position.x > targetX;
            }
        }

        ChangeState(BrantState.Shoot);
    }

    private void Shoot_Enter()
    {
        _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + shootMoveSpeed, 0f);
        currentRoutine = DoShootState();
        StartCoroutine(currentRoutine);
    }

    /// <summary>
    /// Alternates bursts and pauses while Brant stays ahead of the player, pinning velocity during
    /// each pause.
    /// </summary>
    private IEnumerator DoShootState()
    {
        while (transform.position.x > jCharInterface.instance._transform.position.x && currentState == BrantState.Shoot)
        {
            yield return DoBurst();
            float rand = Random.Range(-timeBetweenBurstsRandomness, timeBetweenBurstsRandomness);
            // The pause is clamped at zero. For example, 1 + (-0.6) gives 0.4 seconds, and a
            // random offset of -1.2 would give zero rather than a negative time.
            float waitTime = Mathf.Max(timeBetweenBursts + rand, 0f);
            float timer = 0f;
            while (timer < waitTime)
            {
                timer += Time.deltaTime;
                _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + shootMoveSpeed, 0f);
                yield return null;
            }
        }
    }

    private IEnumerator DoBurst()
    {
        int shots = 0;
        // The state check ends the burst early once Brant leaves Shoot.
        while (shots < numShotsPerBurst && currentState == BrantState.Shoot)
        {
            shots++;
            yield return FireBullet();
        }
    }

    private IEnumerator FireBullet()
    {
        _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + shootMoveSpeed, 0f);
        _animator.Play(animShoot);
        _animator.animationCompleteDelegate = delegate (tk2dAnimatedSprite sprite, int clipId)
        {
            _animator.Play(animIdle);
            _animator.animationCompleteDelegate = null;
        };
        yield return null;
        // The bullet is spawned on the clip's `bulletSpawnFrame` so it lines up with the
        // animation.
        while (_animator.Animator.CurrentFrame != bulletSpawnFrame)
        {
            yield return null;
        }

        //spawn bullet, spawn it away from brant's rigidbody
        Transform bullet = PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(bulletPrefab.name, bulletSpawnPos.position, transform.rotation);
        jMusic.m_instance.PlaySFXWithDist(bulletSpawnSFX, transform.position, 0.8f, 300f, 100f);
        bullet.rotation = transform.rotation;
        // Stores the spawn angle in degrees on the bullet.
        bullet.GetComponent<BrantBullet>().fireRotation = bullet.rotation.eulerAngles.z;
        Rigidbody rb = bullet.GetComponent<Rigidbody>();
        yield return null;
        rb.useGravity = false;
        // The bullet travels along -right, which at a rotation of 0 is straight left toward the
        // player.
        rb.velocity = -transform.right * bulletSpeed;
        //push back
        _rigidbody.AddForce(transform.right * recoilForce, ForceMode.Impulse);

        float timer = 0f;
        while (timer < recoilTime)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        timer = 0f;
        while (timer < timeBetweenShots)
        {
            _rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + shootMoveSpeed, 0f);
            timer += Time.deltaTime;
            yield return null;
        }

        //do we have the change clip before idle animation?
        yield return new WaitUntil(() => _animator.Animator.CurrentClip.name != animShoot);

        while (_animator.Animator.CurrentClip.name == animShoot)
        {
            yield return null;
        }
    }

    /// <summary>
    /// With its colliders off, a leaving Brant can no longer be hit or touch the player. It flies
    /// left at a fixed world speed, not relative to the player.
    /// </summary>
    private void Leaving_Enter()
    {
        foreach (BoxCollider b in colliders)
        {
            b.enabled = false;
        }

        _rigidbody.velocity = Vector3.left * leavingMoveSpeed;
    }

}
