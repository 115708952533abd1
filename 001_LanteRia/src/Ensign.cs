/*
 * Runs a scripted flying enemy that waits until the player character comes within range, jumps to
 * a point left of them, and then plays one or both phases: insulting from a scaled-down background
 * layer with lines pulled from an Ink story, and attacking in the foreground over repeated rounds.
 * A chain of coroutines carries control (DoEnsignSeries, then DoInsultingState and
 * DoAttackingState, then DoAttackRound and one attack coroutine per round). All of them poll the
 * shared currentState field, which the bounce and head-sequence handlers overwrite to break their
 * loops. Scripted moves switch the rigidbody to kinematic and follow the player by offsets, while
 * FixedUpdate sets escape and leave velocities relative to the player's own velocity. Camera
 * events and TempKill.additionalKillDist are set while a phase runs and cleared when it ends.
 */
using System;
using System.Collections;
using DG.Tweening;
using Ink.Runtime;
using LanteRia;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;

public class Ensign : MonoBehaviour
{
	/// <summary>
	/// The coroutines keep looping only while the state they expect holds, so writing another value
	/// from a handler is how a phase or attack gets cut short. FixedUpdate drives velocity only in
	/// HurtEscaping and Leaving.
	/// </summary>
	private enum EnsignState
	{
		Waiting,
		Insulting,
		Attacking,
		HurtEscaping,
		Crying,
		Leaving,
		BailingForHeadSeq
	}

	/// <summary>
	/// Insult is the default ability for DoSayInsult and picks the plain insult stitch. The other
	/// three are chosen per attack round.
	/// </summary>
	private enum EnsignAbilities
	{
		Insult,
		NormalAttack,
		ZigZagAttack,
		SpiralAttack
	}

	/// <summary>
	/// Selects which phases DoEnsignSeries runs. Both is the zero value, which the insulting phase
	/// relies on when it decides whether to clean up its own camera event.
	/// </summary>
	private enum EnsignType
	{
		Both,
		OnlyInsult,
		OnlyAttack
	}

	[Header("Assign Refs")]
	[SerializeField]
	private SpeechBubble speechBubble;

	[SerializeField]
	private BoxCollider hitBox;

	[SerializeField]
	private BoxCollider smashBox;

	[Header("Settings")]
	[SerializeField]
	private EnsignType behaviorType;

	[SerializeField]
	private bool insultBeforeAttack = true;

	[SerializeField]
	private float distToActivate = 350f;

	[SerializeField]
	private float offscreenDist = 200f;

	/// <summary>
	/// Used as an offset from the player, both as the point the insult phase exits toward and as
	/// the spawn point of each attack round.
	/// </summary>
	[SerializeField]
	private Vector3 offscreenSpawnPos = new Vector3(-310f, -200f, 0f);

	[SerializeField]
	private int numBouncesToKill = 3;

	/// <summary>
	/// Replaces numBouncesToKill when LoadingManager reports world 6.
	/// </summary>
	[SerializeField]
	private int numBouncesToKillEC = 6;

	[SerializeField]
	private float timeBetweenInsultStateAndAttackState = 1f;

	[SerializeField]
	private float timeToRespawnAfterBounced = 0.5f;

	/// <summary>
	/// With the default 2, rounds go Normal, Normal, special, Normal, Normal, the other special,
	/// because numAttacksInARow counts 0, 1, 2 and resets to 0 on the special.
	/// </summary>
	[SerializeField]
	private int numAttacksBeforeSpecial = 2;

	/// <summary>
	/// After this first special, later specials alternate between SpiralAttack and ZigZagAttack.
	/// </summary>
	[SerializeField]
	private EnsignAbilities firstSpecial = EnsignAbilities.SpiralAttack;

	/// <summary>
	/// Written to the static TempKill.additionalKillDist while a phase is active, and reset to 0
	/// afterward.
	/// </summary>
	[SerializeField]
	private float additionalKillDist = 300f;

	[Header("General Move Speeds")]
	[SerializeField]
	private float fastMoveSpeed = 2f;

	[SerializeField]
	private float tighterFollowMoveSpeed = 1.9f;

	[SerializeField]
	private float smoothFollowMoveSpeed = 1.6f;

	[SerializeField]
	private float exitMoveSpeed = 1f;

	/// <summary>
	/// MoveToOffset stops once the enemy is within this distance of its target.
	/// </summary>
	[SerializeField]
	private float closeToPosThreshold = 70f;

	[Header("Cam Events")]
	[SerializeField]
	private string insultingCamEventName = "ENSIGN INSULTING";

	[SerializeField]
	private string attackingCamEventName = "ENSIGN ATTACKING";

	[SerializeField]
	private float zoomAmountInsulting = 15f;

	[SerializeField]
	private float zoomXOffsetInsulting = 25f;

	[SerializeField]
	private float zoomAmountAttacking = 25f;

	[SerializeField]
	private float zoomXOffsetAttacking = -25f;

	[SerializeField]
	private float zoomAmountRiding = 40f;

	[SerializeField]
	private float zoomXOffsetRiding = -60f;

	[Header("Insulting Settings")]
	[SerializeField]
	private int numInsults = 3;

	[SerializeField]
	private Vector3 insultingRelativePosToPlayer = new Vector3(120f, 30f, 0f);

	[SerializeField]
	private Vector3 insultingRelativePosToPlayerHeadSeq = new Vector3(50f, 10f, 0f);

	[SerializeField]
	private float timeBeforeFirstInsult = 0.5f;

	[SerializeField]
	private float timeAfterLastInsult = 0.5f;

	[SerializeField]
	private float insultWaitTime = 1.5f;

	[SerializeField]
	private float timeBetweenInsults = 1f;

	[SerializeField]
	private float headSequenceInsultDelay = 3f;

	[Header("INK")]
	[SerializeField]
	private TextAsset inkJSON;

	/// <summary>
	/// Joined with a stitch name as "knot.stitch" for Story.ChoosePathString.
	/// </summary>
	[SerializeField]
	private string ensignKnot = "ENSIGN";

	[SerializeField]
	private string insultStitch = "INSULT";

	[SerializeField]
	private string attackStitch = "ATTACK_INSULT";

	[SerializeField]
	private string zigZagStitch = "ZIGZAG_INSULT";

	[SerializeField]
	private string spiralStitch = "SPIRAL_INSULT";

	/// <summary>
	/// The *_CORE stitches replace the plain ones when the current world is 6.
	/// </summary>
	[SerializeField]
	private string insultStitchEC = "INSULT_CORE";

	[SerializeField]
	private string attackStitchEC = "ATTACK_INSULT_CORE";

	[SerializeField]
	private string zigZagStitchEC = "ZIGZAG_INSULT_CORE";

	[SerializeField]
	private string spiralStitchEC = "SPIRAL_INSULT_CORE";

	[Header("Normal Attack Settings")]
	[SerializeField]
	private Vector3 suckingRelativePosToPlayer = new Vector3(-35f, -30f, 0f);

	[SerializeField]
	private float suckingMoveSpeed = 225f;

	[SerializeField]
	private float resetSuckingMoveSpeed = 200f;

	[SerializeField]
	private float resetSuckingVelocityChange = 500f;

	[SerializeField]
	private float timeBetweenInsultAndAttack = 0.3f;

	[SerializeField]
	private float timeBetweenAttacks = 0.5f;

	/// <summary>
	/// The normal attack dashes right until its x passes the player's x plus this distance.
	/// </summary>
	[SerializeField]
	private float suckingMoveDist = 120f;

	[SerializeField]
	private float suckingResetBuffer = 25f;

	[Header("ZigZag Attack Settings")]
	[SerializeField]
	private int numZigZags = 4;

	[SerializeField]
	private float zigZagXDist = 150f;

	[SerializeField]
	private float zigZagYSpeed = 40f;

	[SerializeField]
	private float zigZagTime = 1.1f;

	/// <summary>
	/// When the player's y minus the enemy's y is at or below this value (the player is at least 10
	/// units lower by default), the zig-zag drifts downward.
	/// </summary>
	[SerializeField]
	private float lowerThanEnsignThreshold = -10f;

	[Header("Spiral Attack Settings")]
	[SerializeField]
	private float spiralTime = 5f;

	[SerializeField]
	private float spiralSpeed = -0.3f;

	[SerializeField]
	private float spiralFreq = 0.1f;

	[SerializeField]
	private float hitPlayerDuringSpiralDelayTime = 0.5f;

	[Header("Defeated Settings")]
	[SerializeField]
	private Vector3 hurtEscapingVelocity = new Vector3(-70f, -40f, 0f);

	[SerializeField]
	private Vector3 leavingVelocity = new Vector3(-40f, -20f, 0f);

	[SerializeField]
	private float cryingTimeBeforeLeaving = 2f;

	[SerializeField]
	private float cryingWaitLeftDrift = 10f;

	/// <summary>
	/// Rate per second at which useLeavingVel moves toward leavingVelocity, so the leave starts
	/// gently instead of jumping to full speed.
	/// </summary>
	[SerializeField]
	private float cryingWaitToLeaveVelocityChange = 10f;

	[SerializeField]
	private float driftDistX = 10f;

	[SerializeField]
	private float driftTimeX = 2f;

	[SerializeField]
	private float driftDistY = 10f;

	[SerializeField]
	private float driftTimeY = 1f;

	[Header("BG & FG Settings")]
	[SerializeField]
	private float scaleInBG = 0.85f;

	/// <summary>
	/// bgZ and fgZ are added to the dragon's default z to place the enemy behind or in front of the
	/// play plane.
	/// </summary>
	[SerializeField]
	private float bgZ = 20f;

	[SerializeField]
	private float fgZ = -5f;

	[SerializeField]
	private string backgroundLayer = "Playfield BG";

	[SerializeField]
	private string gameplayLayer = "Flying Enemy - 0";

	[Header("SFX")]
	[SerializeField]
	private AudioClip cryingSFX;

	[SerializeField]
	private AudioClip hurtSFX;

	[SerializeField]
	private AudioClip attackSFX;

	[SerializeField]
	private AudioClip zigZagSFX;

	[SerializeField]
	private AudioClip spiralSFX;

	[Header("Anims")]
	[SerializeField]
	private string idleAnim = "EnsignIdle";

	[SerializeField]
	private string toInhaleAnim = "EnsignToInhale";

	[SerializeField]
	private string inhalingAnim = "EnsignInhaling";

	[SerializeField]
	private string inhaleEndAnim = "EnsignInhaleEnd";

	[SerializeField]
	private string cryingAnim = "EnsignCrying";

	[SerializeField]
	private string hurtAnim = "EnsignHurt";

	[SerializeField]
	private string hurtToCryAnim = "EnsignHurtToCry";

	[SerializeField]
	private string talkAnim = "EnsignTalk";

	[Header("Drifting Settings")]
	public Transform driftTweenTransform;

	private Rigidbody _rigidbody;

	private tk2dAnimatedSprite _animator;

	private jEnemySmashBox smashBoxScript;

	private Story story;

	private Tween driftXTween;

	private Tween driftYTween;

	private EnsignState currentState;

	private float defaultScale;

	private EnsignAbilities nextSpecial = EnsignAbilities.ZigZagAttack;

	private int numBounces;

	/// <summary>
	/// Also caps the number of attack rounds DoAttackingState runs.
	/// </summary>
	private int bouncesToKill;

	private int numAttacksInARow;

	private Sequence zigZagTween;

	/// <summary>
	/// +1 or -1, chosen at the start of each zig-zag to set its vertical drift direction.
	/// </summary>
	private float zigZagYDir = 1f;

	/// <summary>
	/// The x offset from the player that the zig-zag sequence tweens. OnZigZagTweenUpdate adds it
	/// to the player's x every physics step.
	/// </summary>
	private float zigZagTweenOffsetX;

	private Tween spiralTween;

	private float spiralTweenOffsetX;

	private bool mindControlled;

	private Player rewiredPlayer;

	/// <summary>
	/// Seconds before a zig-zag or spiral tween ends at which the inhale-end animation starts, so
	/// it finishes near the end of the motion.
	/// </summary>
	private const float END_OF_ATTACK_ANIM_BUFFER = 0.5f;

	private AudioSource _audioSource;

	private float defaultAttackVol;

	/// <summary>
	/// The radii are measured on vertical distance only. The 200 divisor in Update equals outer
	/// minus inner.
	/// </summary>
	private const float sfxOuterRadius = 300f;

	private const float sfxInnerRadius = 100f;

	/// <summary>
	/// Starts at zero and ramps toward leavingVelocity in FixedUpdate while the enemy is leaving.
	/// </summary>
	private Vector3 useLeavingVel;

	/// <summary>
	/// Kept so a new bounce can stop a BouncedCo that is still running.
	/// </summary>
	private Coroutine bouncedCoroutine;

	private const float KILL_ENSIGN_TROPHY_DELAY = 2f;

	public SortingGroup _sortingGroup { get; private set; }

	/// <summary>
	/// The Ink story is built once here, so its state carries over between insults.
	/// </summary>
	private void Awake()
	{
		_rigidbody = base.GetComponent<Rigidbody>();
		_animator = base.GetComponentInChildren<tk2dAnimatedSprite>();
		_sortingGroup = _animator.GetComponent<SortingGroup>();
		_audioSource = base.GetComponent<AudioSource>();
		smashBoxScript = smashBox.GetComponent<jEnemySmashBox>();
		story = new Story(inkJSON.text);
		defaultScale = base.transform.localScale.x;
		rewiredPlayer = ReInput.players.GetPlayer(0);
		defaultAttackVol = _audioSource.volume;
	}

	/// <summary>
	/// Starts in the background with endless yoyo drift on x and y relative to the current local
	/// position. It also subscribes to the bounce, head-sequence and pause events, which OnDestroy
	/// removes again.
	/// </summary>
	private void Start()
	{
		speechBubble.ClearBalloon(false);
		SetInBackground(true);
		driftXTween = driftTweenTransform.DOLocalMoveX(driftDistX, driftTimeX).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		driftYTween = driftTweenTransform.DOLocalMoveY(driftDistY, driftTimeY).SetRelative().SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		jEnemy componentInChildren = GetComponentInChildren<jEnemy>();
		componentInChildren.OnBounced += OnBounced;
		jBaseMovement.OnHeadSequenceStarted += OnHeadSequenceStarted;
		jBaseMovement.OnHeadSequenceEnded += OnHeadSequenceEnded;
		jUIControl.OnPause += OnPause;
		jUIControl.OnUnpause += OnUnPause;
		bouncesToKill = numBouncesToKill;
		if (Singleton<LoadingManager>.instance.currentWorld == 6)
		{
			bouncesToKill = numBouncesToKillEC;
		}
	}

	/// <summary>
	/// Unsubscribes from the static events so they no longer call into a destroyed object.
	/// </summary>
	private void OnDestroy()
	{
		jEnemy componentInChildren = GetComponentInChildren<jEnemy>();
		componentInChildren.OnBounced -= OnBounced;
		jBaseMovement.OnHeadSequenceStarted -= OnHeadSequenceStarted;
		jBaseMovement.OnHeadSequenceEnded -= OnHeadSequenceEnded;
		jUIControl.OnPause -= OnPause;
		jUIControl.OnUnpause -= OnUnPause;
	}

	private void OnPause()
	{
		_audioSource.Pause();
	}

	private void OnUnPause()
	{
		_audioSource.UnPause();
	}

	/// <summary>
	/// Resets the state, animation and bounce counters, then restarts the whole series from the
	/// Waiting state.
	/// </summary>
	private void OnSpawned()
	{
		currentState = EnsignState.Waiting;
		_animator.Play(idleAnim);
		StartCoroutine(DoEnsignSeries());
		numBounces = 0;
		bouncesToKill = numBouncesToKill;
		if (Singleton<LoadingManager>.instance.currentWorld == 6)
		{
			bouncesToKill = numBouncesToKillEC;
		}
	}

	/// <summary>
	/// Returns the enemy to foreground settings and stops every coroutine, including any series
	/// still running.
	/// </summary>
	private void OnDespawned()
	{
		SetInBackground(false);
		currentState = EnsignState.Waiting;
		StopAllCoroutines();
	}

	/// <summary>
	/// Sets attack audio volume from vertical distance to the player. For example, with a default
	/// volume of 1 and a distance of 200: 300 - 200 = 100, and 100 / 200 = 0.5, so volume =
	/// Lerp(0.1, 1, 0.5) = 0.55. Under 100 it is full volume; at 300 or more it is 0.1.
	/// </summary>
	private void Update()
	{
		if (_audioSource.isPlaying)
		{
			float b = defaultAttackVol;
			float num = Mathf.Abs(jCharInterface.instance.transform.position.y - base.transform.position.y);
			if (num < sfxInnerRadius)
			{
				b = defaultAttackVol;
			}
			else if (num < sfxOuterRadius)
			{
				float value = sfxOuterRadius - num;
				b = Mathf.Lerp(0.1f, defaultAttackVol, value / 200f);
			}
			else
			{
				b = 0.1f;
			}
			_audioSource.volume = b;
		}
	}

	/// <summary>
	/// Both branches add the player's x velocity, so the enemy falls behind the player at a
	/// controlled rate whatever speed the player is moving.
	/// </summary>
	private void FixedUpdate()
	{
		if (currentState == EnsignState.HurtEscaping)
		{
			_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + hurtEscapingVelocity.x, hurtEscapingVelocity.y, 0f);
		}
		else if (currentState == EnsignState.Leaving)
		{
			useLeavingVel = Vector3.MoveTowards(useLeavingVel, leavingVelocity, cryingWaitToLeaveVelocityChange * Time.fixedDeltaTime);
			_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + useLeavingVel.x, useLeavingVel.y, 0f);
		}
	}

	/// <summary>
	/// Restarts the bounce handling so only one BouncedCo is active at a time.
	/// </summary>
	private void OnBounced()
	{
		if (bouncedCoroutine != null)
		{
			StopCoroutine(bouncedCoroutine);
		}
		bouncedCoroutine = StartCoroutine(BouncedCo());
	}

	/// <summary>
	/// Kills any running zig-zag or spiral tween and counts the bounce. It either hands off to
	/// DoDefeated or plays the hurt animation and switches to HurtEscaping. That state change ends
	/// DoAttackRound's loop, and FixedUpdate then carries the enemy off to the left.
	/// </summary>
	private IEnumerator BouncedCo()
	{
		if (zigZagTween != null)
		{
			zigZagTween.Kill();
		}
		if (spiralTween != null)
		{
			spiralTween.Kill();
		}
		numBounces++;
		_audioSource.Stop();
		yield return null;
		smashBoxScript.SpawnKillScraps();
		// With numBouncesToKill at 3, the third bounce starts DoDefeated and skips the hurt
		// reaction.
		if (numBounces >= bouncesToKill)
		{
			StartCoroutine(DoDefeated());
			yield break;
		}
		_audioSource.PlayOneShot(hurtSFX, 1f);
		_animator.Play(hurtAnim);
		yield return null;
		yield return null;
		yield return null;
		// Installed only after three frames have passed. When the hurt animation completes, it
		// returns to idle and clears itself.
		_animator.animationCompleteDelegate = delegate
		{
			_animator.Play(idleAnim);
			_animator.animationCompleteDelegate = null;
		};
		currentState = EnsignState.HurtEscaping;
	}

	/// <summary>
	/// Ends an attack or escape when a head sequence begins. DoAttackingState breaks its round loop
	/// on Leaving, and FixedUpdate drives the exit.
	/// </summary>
	private void OnHeadSequenceStarted()
	{
		if (currentState == EnsignState.Attacking || currentState == EnsignState.HurtEscaping)
		{
			currentState = EnsignState.Leaving;
		}
	}

	/// <summary>
	/// Only an enemy still insulting when the head sequence ends is sent away. The insult loop
	/// checks for Insulting and skips its remaining lines.
	/// </summary>
	private void OnHeadSequenceEnded()
	{
		if (currentState == EnsignState.Insulting)
		{
			currentState = EnsignState.Leaving;
		}
	}

	private IEnumerator DoEnsignSeries()
	{
		currentState = EnsignState.Waiting;
		// Uses full 3D distance to the player, so a difference in z also counts toward
		// distToActivate.
		while (Vector3.Distance(base.transform.position, jCharInterface.instance._transform.position) > distToActivate)
		{
			yield return null;
		}
		// Jumps to offscreenDist left of the player before either phase begins.
		base.transform.position = jCharInterface.instance._transform.position + Vector3.left * offscreenDist;
		if (behaviorType == EnsignType.OnlyInsult || behaviorType == EnsignType.Both)
		{
			yield return StartCoroutine(DoInsultingState());
			if (behaviorType == EnsignType.OnlyInsult)
			{
				currentState = EnsignState.Leaving;
				yield break;
			}
		}
		if (behaviorType == EnsignType.OnlyAttack || behaviorType == EnsignType.Both)
		{
			SetInBackground(false);
			yield return StartCoroutine(DoAttackingState());
		}
	}

	/// <summary>
	/// Moves into the player-relative insult spot, pauses, then delivers up to numInsults lines,
	/// each guarded by the state so a head-sequence end stops it early. Whatever the state, it then
	/// exits toward offscreenSpawnPos.
	/// </summary>
	private IEnumerator DoInsultingState()
	{
		SetInBackground(true);
		currentState = EnsignState.Insulting;
		TempKill.additionalKillDist = additionalKillDist;
		CameraManager.instance.AddCameraEvent(insultingCamEventName, new CameraEvent(zoomAmountInsulting, zoomXOffsetInsulting, false, false, 0f, 0f, 0f, false, null, 0f, false, false));
		yield return StartCoroutine(MoveToOffset(insultingRelativePosToPlayer, fastMoveSpeed, closeToPosThreshold));
		yield return StartCoroutine(FollowForTime(insultingRelativePosToPlayer, smoothFollowMoveSpeed, timeBeforeFirstInsult));
		for (int i = 0; i < numInsults; i++)
		{
			if (currentState == EnsignState.Insulting)
			{
				yield return StartCoroutine(DoSayInsult());
			}
			if (currentState == EnsignState.Insulting)
			{
				yield return StartCoroutine(FollowForTime(insultingRelativePosToPlayer, smoothFollowMoveSpeed, timeBetweenInsults));
			}
		}
		yield return StartCoroutine(MoveToOffset(offscreenSpawnPos, exitMoveSpeed, closeToPosThreshold));
		// For Both, the insult camera event and kill distance are left in place here.
		// DoAttackingState removes the camera event one frame after adding its own, so the two
		// events overlap for a frame.
		if (behaviorType != 0)
		{
			CameraManager.instance.RemoveCameraEvent(insultingCamEventName);
			TempKill.additionalKillDist = 0f;
		}
	}

	/// <summary>
	/// For Both, it first waits timeBetweenInsultStateAndAttackState seconds. It then matches the
	/// player's height, adds the attack camera event and stops the x drift for good. It runs up to
	/// bouncesToKill rounds, each respawning at the player plus offscreenSpawnPos, and breaks early
	/// on Leaving.
	/// </summary>
	private IEnumerator DoAttackingState()
	{
		if (behaviorType == EnsignType.Both)
		{
			float t = 0f;
			while (t < timeBetweenInsultStateAndAttackState)
			{
				yield return null;
				t += Time.deltaTime;
			}
		}
		base.transform.position = new Vector3(base.transform.position.x, jCharInterface.instance._transform.position.y, base.transform.position.z);
		TempKill.additionalKillDist = additionalKillDist;
		CameraManager.instance.AddCameraEvent(attackingCamEventName, new CameraEvent(zoomAmountAttacking, zoomXOffsetAttacking, false, false, 0f, 0f, 0f, false, null, 0f, false, false));
		if (behaviorType == EnsignType.Both)
		{
			yield return null;
			CameraManager.instance.RemoveCameraEvent(insultingCamEventName);
		}
		if (driftXTween != null && driftXTween.IsPlaying())
		{
			driftXTween.Kill();
		}
		// Resets the special rotation and counter so every attack phase starts with firstSpecial
		// after numAttacksBeforeSpecial normal attacks.
		nextSpecial = firstSpecial;
		numAttacksInARow = 0;
		for (int i = 0; i < bouncesToKill; i++)
		{
			base.transform.position = jCharInterface.instance._transform.position + offscreenSpawnPos;
			yield return StartCoroutine(DoAttackRound());
			if (currentState == EnsignState.Leaving)
			{
				break;
			}
		}
		CameraManager.instance.RemoveCameraEvent(attackingCamEventName);
		TempKill.additionalKillDist = 0f;
	}

	/// <summary>
	/// Repeats attacks for as long as the state stays Attacking. Each pass picks an ability, moves
	/// to the attack spot (also waiting while the player is reviving), optionally insults, holds
	/// level with the player, plays the to-inhale animation and then runs the attack. After a
	/// bounce or leave it waits until it is offscreenDist left of the player, plus
	/// timeToRespawnAfterBounced.
	/// </summary>
	private IEnumerator DoAttackRound()
	{
		float t = 0f;
		currentState = EnsignState.Attacking;
		while (currentState == EnsignState.Attacking)
		{
			EnsignAbilities abilityThisRound = EnsignAbilities.NormalAttack;
			if (numAttacksInARow >= numAttacksBeforeSpecial)
			{
				abilityThisRound = nextSpecial;
				nextSpecial = ((abilityThisRound == EnsignAbilities.SpiralAttack) ? EnsignAbilities.ZigZagAttack : EnsignAbilities.SpiralAttack);
				numAttacksInARow = 0;
			}
			else
			{
				numAttacksInARow++;
			}
			if (currentState == EnsignState.Attacking)
			{
				yield return StartCoroutine(MoveToOffset(suckingRelativePosToPlayer, fastMoveSpeed, closeToPosThreshold, true));
			}
			if (insultBeforeAttack && currentState == EnsignState.Attacking)
			{
				yield return StartCoroutine(DoSayInsult(true, abilityThisRound));
			}
			t = 0f;
			// Matches the player's x velocity with zero vertical speed, so the enemy hovers in
			// place on screen before inhaling.
			while (t <= timeBetweenInsultAndAttack && currentState == EnsignState.Attacking)
			{
				yield return new WaitForFixedUpdate();
				_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x, 0f, 0f);
				t += Time.fixedDeltaTime;
			}
			bool hasStartedInhaling = false;
			if (currentState == EnsignState.Attacking)
			{
				if (driftYTween != null && driftYTween.IsPlaying())
				{
					driftYTween.Pause();
				}
				_animator.Play(toInhaleAnim);
				// The completion delegate sets hasStartedInhaling, which the loop below waits on.
				// If the state changes first, that loop exits without inhaling and no attack is
				// run.
				_animator.animationCompleteDelegate = delegate
				{
					_animator.Play(inhalingAnim);
					_animator.animationCompleteDelegate = null;
					hasStartedInhaling = true;
				};
			}
			while (!hasStartedInhaling && currentState == EnsignState.Attacking)
			{
				yield return new WaitForFixedUpdate();
				_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x, 0f, 0f);
			}
			if (driftYTween != null && driftYTween.IsPlaying())
			{
				driftYTween.Pause();
			}
			if (currentState == EnsignState.Attacking)
			{
				if (abilityThisRound == EnsignAbilities.NormalAttack)
				{
					yield return StartCoroutine(DoNormalAttack());
				}
				else if (abilityThisRound == EnsignAbilities.ZigZagAttack)
				{
					yield return StartCoroutine(DoZigZagAttack());
				}
				else if (abilityThisRound == EnsignAbilities.SpiralAttack)
				{
					yield return StartCoroutine(DoSpiralAttack());
				}
			}
			// Resumes the y drift that was paused during the attack.
			if (driftYTween != null && !driftYTween.IsPlaying())
			{
				driftYTween.Play();
			}
		}
		if (currentState != EnsignState.Crying && !_animator.IsPlaying(idleAnim))
		{
			_animator.Play(idleAnim);
		}
		// Relies on the escape velocity, leave velocity or crying drift to carry the enemy left
		// past this threshold.
		while (base.transform.position.x > jCharInterface.instance._transform.position.x - offscreenDist)
		{
			yield return null;
		}
		t = 0f;
		while (t < timeToRespawnAfterBounced)
		{
			yield return null;
			t += Time.deltaTime;
		}
	}

	/// <summary>
	/// Dashes right at the player's speed plus suckingMoveSpeed until it is suckingMoveDist ahead
	/// of the player, rechecking the target every step. It then decelerates leftward until it is
	/// back behind the player, and finally accelerates right again for timeBetweenAttacks.
	/// </summary>
	private IEnumerator DoNormalAttack()
	{
		_audioSource.clip = attackSFX;
		_audioSource.Play();
		float targetX = jCharInterface.instance._transform.position.x + suckingMoveDist;
		while (currentState == EnsignState.Attacking && base.transform.position.x < targetX)
		{
			targetX = jCharInterface.instance._transform.position.x + suckingMoveDist;
			_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + suckingMoveSpeed, 0f);
			yield return new WaitForFixedUpdate();
		}
		if (currentState == EnsignState.Attacking)
		{
			_animator.Play(inhaleEndAnim);
			_animator.animationCompleteDelegate = delegate
			{
				_animator.Play(idleAnim);
				_animator.animationCompleteDelegate = null;
			};
		}
		if (driftYTween != null)
		{
			driftYTween.Play();
		}
		targetX = jCharInterface.instance._transform.position.x + suckingRelativePosToPlayer.x;
		while (currentState == EnsignState.Attacking && base.transform.position.x > targetX)
		{
			// After the first check the target moves a further suckingResetBuffer back. With the
			// defaults that is -35 - 25 = -60 relative to the player.
			targetX = jCharInterface.instance._transform.position.x + (suckingRelativePosToPlayer.x - suckingResetBuffer);
			// At a 0.02 s step and the default 500, each step removes 10 units per second of
			// velocity, clamped so it is never slower than the player's speed minus
			// resetSuckingMoveSpeed.
			_rigidbody.velocity += Vector3.left * resetSuckingVelocityChange * Time.fixedDeltaTime;
			if (_rigidbody.velocity.x < jCharInterface.instance._rigidbody.velocity.x - resetSuckingMoveSpeed)
			{
				_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x - resetSuckingMoveSpeed, _rigidbody.velocity.y);
			}
			yield return new WaitForFixedUpdate();
		}
		float t = 0f;
		while (t <= timeBetweenAttacks)
		{
			yield return new WaitForFixedUpdate();
			_rigidbody.velocity += Vector3.right * resetSuckingVelocityChange * Time.fixedDeltaTime;
			if (_rigidbody.velocity.x > jCharInterface.instance._rigidbody.velocity.x + resetSuckingMoveSpeed)
			{
				_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x + resetSuckingMoveSpeed, _rigidbody.velocity.y);
			}
			t += Time.fixedDeltaTime;
		}
		yield return new WaitForFixedUpdate();
	}

	/// <summary>
	/// Drives the enemy kinematically with a sequence on the fixed update. Even legs tween the x
	/// offset to zigZagXDist (150), and odd legs tween it to the sucking x minus the buffer (-60),
	/// while y drifts steadily up or down. With 4 legs of 1.1 s the sequence lasts 4.4 s, and the
	/// inhale end starts at 3.9 s.
	/// </summary>
	private IEnumerator DoZigZagAttack()
	{
		_audioSource.clip = zigZagSFX;
		_audioSource.Play();
		_rigidbody.isKinematic = true;
		zigZagTweenOffsetX = base.transform.position.x - jCharInterface.instance._transform.position.x;
		zigZagYDir = 1f;
		if (jCharInterface.instance._transform.position.y - base.transform.position.y <= lowerThanEnsignThreshold)
		{
			zigZagYDir = -1f;
		}
		zigZagTween = DOTween.Sequence().SetUpdate(UpdateType.Fixed).OnUpdate(OnZigZagTweenUpdate);
		for (int i = 0; i < numZigZags; i++)
		{
			float endValue = ((i % 2 != 0) ? (suckingRelativePosToPlayer.x - suckingResetBuffer) : zigZagXDist);
			// The getter reads zigZagTweenOffsetX when each leg starts, so every leg begins from
			// wherever the previous leg ended.
			zigZagTween.Append(DOTween.To(() => zigZagTweenOffsetX, delegate(float x)
			{
				zigZagTweenOffsetX = x;
			}, endValue, zigZagTime).SetEase(Ease.InOutSine));
		}
		float t = 0f;
		while (t < zigZagTween.Duration() - END_OF_ATTACK_ANIM_BUFFER)
		{
			yield return null;
			t += Time.deltaTime;
		}
		if (currentState == EnsignState.Attacking)
		{
			_animator.Play(inhaleEndAnim);
			_animator.animationCompleteDelegate = delegate
			{
				_animator.Play(idleAnim);
				_animator.animationCompleteDelegate = null;
			};
		}
		yield return zigZagTween.WaitForCompletion();
		_rigidbody.isKinematic = false;
	}

	/// <summary>
	/// Keeps x locked to the player plus the tweened offset, and moves y by zigZagYSpeed per second
	/// in the chosen direction.
	/// </summary>
	private void OnZigZagTweenUpdate()
	{
		_rigidbody.MovePosition(new Vector3(jCharInterface.instance._transform.position.x + zigZagTweenOffsetX, _rigidbody.position.y + zigZagYSpeed * zigZagYDir * Time.fixedDeltaTime, _rigidbody.position.z));
	}

	/// <summary>
	/// Turns off the smash box for the whole spiral and spirals the drift transform in the x-y
	/// plane, expanding then contracting over spiralTime. Meanwhile the root keeps its starting x
	/// offset from the player. The defaults give a 5 s spiral with the inhale end at 4.5 s.
	/// </summary>
	private IEnumerator DoSpiralAttack()
	{
		_audioSource.clip = spiralSFX;
		_audioSource.Play();
		smashBox.enabled = false;
		_rigidbody.isKinematic = true;
		spiralTweenOffsetX = base.transform.position.x - jCharInterface.instance._transform.position.x;
		spiralTween = driftTweenTransform.DOSpiral(spiralTime, Vector3.forward, SpiralMode.ExpandThenContract, spiralSpeed, spiralFreq).SetUpdate(UpdateType.Normal).SetEase(Ease.InOutSine)
			.OnUpdate(OnSpiralTweenUpdate);
		float t = 0f;
		while (t < spiralTween.Duration() - END_OF_ATTACK_ANIM_BUFFER)
		{
			yield return null;
			t += Time.deltaTime;
		}
		if (currentState == EnsignState.Attacking)
		{
			_animator.Play(inhaleEndAnim);
			_animator.animationCompleteDelegate = delegate
			{
				_animator.Play(idleAnim);
				_animator.animationCompleteDelegate = null;
			};
		}
		yield return spiralTween.WaitForCompletion();
		_rigidbody.isKinematic = false;
		smashBox.enabled = true;
	}

	/// <summary>
	/// Moves only x, keeping the root's height and z, so the spiral shape comes entirely from the
	/// drift transform.
	/// </summary>
	private void OnSpiralTweenUpdate()
	{
		_rigidbody.MovePosition(new Vector3(jCharInterface.instance._transform.position.x + spiralTweenOffsetX, _rigidbody.position.y, _rigidbody.position.z));
	}

	/// <summary>
	/// Chooses the stitch from the ability and from whether the world is 6, and jumps the Ink story
	/// there. If the story has no content it returns at once without talking. Otherwise it shows
	/// one trimmed line and follows the player for insultWaitTime before clearing the bubble.
	/// </summary>
	private IEnumerator DoSayInsult(bool preAttackInsult = false, EnsignAbilities ability = EnsignAbilities.Insult)
	{
		bool currentWorld6 = Singleton<LoadingManager>.instance.currentWorld == 6;
		string text = (currentWorld6 ? insultStitchEC : insultStitch);
		if (ability == EnsignAbilities.NormalAttack)
		{
			text = (currentWorld6 ? attackStitchEC : attackStitch);
		}
		else if (ability == EnsignAbilities.ZigZagAttack)
		{
			text = (currentWorld6 ? zigZagStitchEC : zigZagStitch);
		}
		else if (ability == EnsignAbilities.SpiralAttack)
		{
			text = (currentWorld6 ? spiralStitchEC : spiralStitch);
		}
		story.ChoosePathString(ensignKnot + "." + text);
		if (!story.canContinue)
		{
			yield break;
		}
		_animator.Play(talkAnim);
		// Speak is started and not awaited, so the follow below runs while the text is shown, and
		// the bubble is cleared on the follow's timing.
		StartCoroutine(speechBubble.Speak(story.Continue().Trim(), true, true, false, false));
		yield return StartCoroutine(FollowForTime(preAttackInsult ? suckingRelativePosToPlayer : insultingRelativePosToPlayer, preAttackInsult ? tighterFollowMoveSpeed : smoothFollowMoveSpeed, insultWaitTime));
		speechBubble.ClearBalloon(false);
		_animator.Play(idleAnim);
	}

	/// <summary>
	/// Each physics step recomputes the target from the player's current position, keeping the
	/// enemy's own z, and moves a speed * fixedDeltaTime fraction of the way by Slerp. With speed 2
	/// at 0.02 s that is 0.04 per step. The loop runs until it is within the threshold and, if
	/// asked, the player is no longer reviving.
	/// </summary>
	private IEnumerator MoveToOffset(Vector3 offset, float speed, float closeToTargetThreshold, bool waitForRevive = false)
	{
		_rigidbody.isKinematic = true;
		Vector3 targetPos = jCharInterface.instance._transform.position + offset;
		targetPos.z = base.transform.position.z;
		while (Vector3.Distance(base.transform.position, targetPos) > closeToTargetThreshold || (waitForRevive && jCharInterface.instance.reviving))
		{
			yield return new WaitForFixedUpdate();
			targetPos = jCharInterface.instance._transform.position + offset;
			targetPos.z = base.transform.position.z;
			_rigidbody.MovePosition(Vector3.Slerp(_rigidbody.position, targetPos, speed * Time.fixedDeltaTime));
		}
		_rigidbody.isKinematic = false;
	}

	/// <summary>
	/// Uses the same per-step approach as MoveToOffset but for a fixed time. The `&lt;=` test adds
	/// one extra step at the end.
	/// </summary>
	private IEnumerator FollowForTime(Vector3 offset, float speed, float time)
	{
		_rigidbody.isKinematic = true;
		float t = 0f;
		while (t <= time)
		{
			Vector3 targetPos = jCharInterface.instance._transform.position + offset;
			targetPos.z = base.transform.position.z;
			_rigidbody.MovePosition(Vector3.Slerp(_rigidbody.position, targetPos, speed * Time.fixedDeltaTime));
			t += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		_rigidbody.isKinematic = false;
	}

	/// <summary>
	/// Unlocks the achievement with a delay when the services interface exists, and switches to
	/// Crying so the round loop ends. It plays hurt-to-cry and then the crying clip, drifts left
	/// relative to the player for cryingTimeBeforeLeaving, and finally hands off to the Leaving
	/// velocity in FixedUpdate.
	/// </summary>
	private IEnumerator DoDefeated()
	{
		if (ServicesInterface.Instance != null)
		{
			ServicesInterface.Instance.UnlockAchievement(Achievement.KILL_ENSIGN, KILL_ENSIGN_TROPHY_DELAY);
		}
		currentState = EnsignState.Crying;
		yield return null;
		_animator.Play(hurtToCryAnim);
		_animator.animationCompleteDelegate = delegate
		{
			_audioSource.PlayOneShot(cryingSFX, 1f);
			_animator.Play(cryingAnim);
			_animator.animationCompleteDelegate = null;
		};
		float t = 0f;
		while (t <= cryingTimeBeforeLeaving)
		{
			yield return new WaitForFixedUpdate();
			_rigidbody.velocity = new Vector3(jCharInterface.instance._rigidbody.velocity.x - cryingWaitLeftDrift, 0f);
			t += Time.fixedDeltaTime;
		}
		currentState = EnsignState.Leaving;
	}

	/// <summary>
	/// Resets to the default scale before applying scaleInBG, so repeated calls don't compound. In
	/// the background both colliders are off, z sits bgZ beyond the dragon's default z, the sorting
	/// order is -999, and the speech bubble's sorting layer is matched.
	/// </summary>
	private void SetInBackground(bool inBackground)
	{
		base.transform.localScale = Vector3.one * defaultScale;
		if (inBackground)
		{
			base.transform.localScale *= scaleInBG;
		}
		hitBox.enabled = !inBackground;
		smashBox.enabled = !inBackground;
		base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, jCharInterface.instance.movement.dragonDefaultZ + (inBackground ? bgZ : fgZ));
		_sortingGroup.sortingLayerName = (inBackground ? backgroundLayer : gameplayLayer);
		_sortingGroup.sortingOrder = (inBackground ? (-999) : 0);
		speechBubble.GetComponentInChildren<Sorting>().myLayer = (inBackground ? backgroundLayer : gameplayLayer);
	}
}
