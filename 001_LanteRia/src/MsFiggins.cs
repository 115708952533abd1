/*
 * Drives a thrower that waits for the player to come within range, plays a throw animation,
 * launches a pooled ball once the finish clip starts, then returns to idle. Update starts a throw
 * only from Waiting, and the coroutine sets Waiting again at its end, so throws never overlap.
 * Spawn and despawn stop any running throw and reset the state.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class MsFiggins : MonoBehaviour
{
  private enum FigginsState
  {
    Waiting,
    Throw
  }
  [Header("Ms. Figgins Settings")]
  [SerializeField] private bool faceRight = false;

  [Header("Assign Refs")]
  [SerializeField] private GameObject ballPrefab;
  [SerializeField] private Transform ballSpawnTrans;

  tk2dAnimatedSprite _animator;
  /// <summary>
  /// Defaults to Waiting, the enum's first value, so range checks begin on the first frame.
  /// </summary>
  FigginsState currentState;
  IEnumerator currentRoutine;

  [SerializeField] private float distToThrow = 180f;

  [SerializeField] private Vector3 ballThrowVelocity = new Vector3(-70f, 60f, 0);
  [SerializeField] private float ballThrowTorque = -10f;

  [Header("Animations")]
  [SerializeField] private string animIdle = "FigginsIdle";
  [SerializeField] private string animThrowBall = "FigginsFire";
  [SerializeField] private string animThrowBallEnd = "FigginsFireFinish";

  void Start()
  {
    _animator = GetComponentInChildren<tk2dAnimatedSprite>();
  }

  void Update()
  {
    switch (currentState)
    {
      case FigginsState.Waiting:
        // Compares squared distances to avoid a square root, so the default 180 is tested against
        // 32400.
        if ((transform.position - jCharInterface.instance._transform.position).sqrMagnitude <= distToThrow * distToThrow)
        {
          currentState = FigginsState.Throw;
          currentRoutine = ThrowBall();
          StartCoroutine(currentRoutine);
        }
        break;
    }
  }

  void OnSpawned()
  {
    if (currentRoutine != null)
      StopCoroutine(currentRoutine);

    currentRoutine = null;
    currentState = FigginsState.Waiting;
  }

  void OnDespawned()
  {
    if (currentRoutine != null)
      StopCoroutine(currentRoutine);

    currentRoutine = null;
    currentState = FigginsState.Waiting;
  }

  IEnumerator ThrowBall()
  {
    // Start Anim
    _animator.Play(animThrowBall);
    // Wait until ball appears in anim
    _animator.animationCompleteDelegate = (sprite, clipId) =>
    {
      _animator.Play(animThrowBallEnd);
      _animator.animationCompleteDelegate = null;
    };
    yield return new WaitUntil(() => _animator.Animator.CurrentClip.name == animThrowBallEnd);     
    
    // The pool is looked up by the current level's name and the ball is spawned by prefab name, so
    // both names must match a configured pool.
    Transform ball = PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(ballPrefab.name, ballSpawnTrans.position, Quaternion.identity);
    
    Rigidbody rb = ball.GetComponent<Rigidbody>();
    Vector3 vel = ballThrowVelocity;
    // Mirrors only the horizontal part, so the default (-70, 60) becomes (70, 60).
    if(faceRight)
    {
      vel.x = -vel.x;
    }
    rb.AddForce(vel, ForceMode.VelocityChange);
    rb.AddTorque(Vector3.forward * ballThrowTorque, ForceMode.VelocityChange);
    yield return new WaitForEndOfFrame();

    // Play idle
    _animator.animationCompleteDelegate = (sprite, clipId) =>
    {
      _animator.Play(animIdle);
      _animator.animationCompleteDelegate = null;
    };
    yield return new WaitUntil(() => _animator.Animator.CurrentClip.name == animIdle);
    // Only from this point can Update trigger another throw.
    currentState = FigginsState.Waiting;
  }
}
