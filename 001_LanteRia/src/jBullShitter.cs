/*
 * Runs a rideable bull enemy. Until ridden it plays its idle animation and spawns a puff effect on
 * one animation frame. When the player touches it from above or below while the mind-control
 * power-up is active, it switches to charging and joins a static herd list shared by every bull.
 * The ridden bull is the main bull; the other herd members steer toward slots spaced around it,
 * and SortBulls layers their sorting orders by slot. Losing the power-up, a head sequence or an
 * explosion takes a bull out of the herd, and emptying the herd ends the camera event and the
 * power-up feedback.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using PowerTools;

public class jBullShitter : MonoBehaviour {
	/// <summary>
	/// Update acts only in SHITTING (puff spawning) and CHARGING (hoof sounds and speed control);
	/// STOPPED does nothing per frame.
	/// </summary>
	private enum BULLSTATE
	{
		SHITTING,
		CHARGING,
		STOPPED
	}
	private jBullShitter.BULLSTATE BullState;

	public jEnemyWalker _enemyWalker { get; private set; }
	public Renderer _renderer { get; private set; }
	public tk2dAnimatedSprite _animator { get; private set; }
	[SerializeField] private CameraEvent camEvent;
	[Header("Cam Event")]
	[SerializeField] private string camEventName = "BULL";
	[Header("Speeds and Herding")]
	[SerializeField] private float maxSpeed = 150;
	[SerializeField] private float minSpeed = 75;
	[SerializeField] private float speedAccel = 120;
	[SerializeField] private float speedFric = 200;
	[SerializeField] private float herdSeparation = 100;
	[SerializeField] private int sortingSeparation = 10;
	[SerializeField] private float speedCatchUpBonus = 10;
	[SerializeField] private float speedRandomness = 10;
	[Header("SFX")]
	[SerializeField] private AudioClip yeehawSFX;
	[SerializeField] private AudioClip[] clipClopSFX;
	[SerializeField] private float clipClopVolRun = .75f;
	[SerializeField] private float clipClopVolWalk = .5f;
	[SerializeField] private float sfxOuterRadius = 150f;
	[SerializeField] private float sfxInnerRadius = 100f;
	[SerializeField] private List<int> walkFramestoClop;
	[SerializeField] private List<int> runFramestoClop;
	[Header("Anims")]
	[SerializeField] private float runAnimSpeedThresh = 100;
	[SerializeField] private string animShit = "Bull-Shit";
	[SerializeField] private string animBuck = "Bull-Buck";
	[SerializeField] private string animWalk = "Bull-Walk";
	[SerializeField] private string animRun = "Bull-Run";
	[SerializeField] private string animStop = "Bull-Stop";
	[SerializeField] private int frameToSpawn = 18;
	[Header("Poo")]
	[SerializeField] private GameObject poopPuffs;
	[SerializeField] private Transform poopPuffPos;

	private jEnemy _enemy;
	private jEnemySmashBox _smashBox;

	/// <summary>
	/// While ridden, Update recomputes this each frame and eases Speed toward it.
	/// </summary>
	private float targetSpeed = 20;
	private GameObject rider;
	/// <summary>
	/// Rolled on each spawn in [-speedRandomness, speedRandomness] and added to a follower's target
	/// speed, so followers do not move in lockstep.
	/// </summary>
	private float targetSpeedRandomness;
	/// <summary>
	/// -1 means no frame has been seen yet, so the next frame counts as changed.
	/// </summary>
	private int lastSFXFrame = -1;
	private int clipClopCount = 0;
	[HideInInspector] public bool currentlyRiding;
	[HideInInspector] public bool mindControlled;
	[HideInInspector] public bool canKickFigginsBall;

	/// <summary>
	/// bullRenderers is kept parallel to bullHerd: the entry at each index is that bull's renderer.
	/// </summary>
	private static List<Renderer> bullRenderers = null;
	private static List<jBullShitter> bullHerd = null;
	/// <summary>
	/// currentMainBullIndex is an index into bullHerd; currentMainBullPos is that bull's
	/// herdPosition as set by SortBulls.
	/// </summary>
	private static int currentMainBullIndex = 0;
	private static int currentMainBullPos = 0;
	/// <summary>
	/// Slot relative to the herd centre: 0, then +1, -1, +2, -2 in list order.
	/// </summary>
	private int herdPosition = 0;
	private int baseSortingOrder;

	private static bool bullHerdAchievementDone;


	private void Awake () 
	{
		_animator = GetComponent<tk2dAnimatedSprite>();
		_enemyWalker = GetComponent<jEnemyWalker>();
		_enemy = GetComponent<jEnemy>();
		_smashBox = GetComponentInChildren<jEnemySmashBox>();
		_renderer = GetComponent<Renderer>();
		baseSortingOrder = _renderer.sortingOrder;
		// The static lists are created by the first bull to wake and are then shared by every
		// later instance.
		if (bullHerd == null) 
		{
			bullHerd = new List<jBullShitter>();
			bullRenderers = new List<Renderer>();
		}
	}

    private void Start ()
	{
		jBaseMovement.OnHeadSequenceStarted += OnHeadSequenceStarted;
		_smashBox.OnExplode += OnExplode;
		canKickFigginsBall = false;
		_animator.Play(animShit);
		mindControlled = false;
	}

	private void OnDestroy ()
	{
		jBaseMovement.OnHeadSequenceStarted -= OnHeadSequenceStarted;
		_smashBox.OnExplode -= OnExplode;
	}

	/// <summary>
	/// Called when the pool reuses this instance, so all riding and herd flags are reset here
	/// rather than only in Start.
	/// </summary>
	private void OnSpawned ()
	{
		mindControlled = false;
		canKickFigginsBall = false;
		rider = null;
		BullState = BULLSTATE.SHITTING;
		_animator.Play(animShit);
		_renderer.sortingOrder = baseSortingOrder;
		targetSpeedRandomness = Random.Range(-speedRandomness, speedRandomness);
	}

	private void OnTriggerEnter (Collider _colInfo)
	{
		// Does not mount while the player is already anchored to a bull, and needs a vertical gap
		// over 15 units in either direction.
		if (_colInfo.transform.parent.CompareTag ("Player")) {
			if (jCharInterface.instance.movement.bullRef != null && jCharInterface.instance.movement.m_bAnchor) {
				//The player is already being attacked by a crazy bull
				return;
			}
			if (rider == null) {
				float heightDif = _colInfo.transform.parent.gameObject.transform.position.y - transform.position.y;
				if (Mathf.Abs (heightDif) > 15f) {
					RideMe(_colInfo.transform.parent.gameObject);
				}
			}
		}
	}

	private void Update () 
	{ 
		if (BullState == BULLSTATE.SHITTING) {
			if (_animator.Animator.CurrentFrame == frameToSpawn) {
				Instantiate (poopPuffs, poopPuffPos.position, Quaternion.identity);
			}
		}
		if (BullState == BULLSTATE.CHARGING)
		{
			if (_enemyWalker.onGround) {
				bool isClop = false;
				float clipClopVol = 1;
				int currentAnimFrame = _animator.Animator.CurrentFrame;
				// Sounds are checked only when the frame changes, so one animation frame yields at
				// most one clop.
				if (currentAnimFrame != lastSFXFrame) { //Anim frame has changed since last Update
					if (_animator.IsPlaying (animRun)) {
						clipClopVol = clipClopVolRun;
						isClop = runFramestoClop.Contains (currentAnimFrame);
					} else if (_animator.IsPlaying (animWalk)) {
						clipClopVol = clipClopVolWalk;
						isClop = walkFramestoClop.Contains (currentAnimFrame);
					} else {
						// Neither walk nor run is playing, so the frame memory is cleared.
						lastSFXFrame = -1;
					}
					if (isClop) {
						// Clips play round-robin through clipClopSFX.
						jMusic.m_instance.PlaySFXWithDist (clipClopSFX [clipClopCount], transform.position, clipClopVol, sfxOuterRadius, sfxInnerRadius);
						clipClopCount++;
						if (clipClopCount >= clipClopSFX.Length) {
							clipClopCount = 0;
						}
					}
				}
				lastSFXFrame = currentAnimFrame;
			} else {
				// Off the ground the memory is cleared, so the first grounded frame is treated as
				// new.
				lastSFXFrame = -1;
			}
            if (rider != null)
            {
                // Speed rises at speedAccel per second or falls at speedFric per second, clamped
                // so it never passes the target. Example: speed 70, target 150, accel 120, 0.5 s
                // step gives 130; the next step would give 190 and is clamped to 150.
                if (_enemyWalker.Speed <= targetSpeed)
                {
					_enemyWalker.Speed += Time.deltaTime * speedAccel;
					if (_enemyWalker.Speed > targetSpeed) {
						_enemyWalker.Speed = targetSpeed;
					}
                }
                else
                {
					_enemyWalker.Speed -= Time.deltaTime * speedFric;
					if (_enemyWalker.Speed < targetSpeed) {
						_enemyWalker.Speed = targetSpeed;
					}
                }
                if (_enemyWalker.Speed >= runAnimSpeedThresh) {
					if (!_animator.IsPlaying(animRun)) {
						_animator.Play(animRun);
					}
                } else {
					if (!_animator.IsPlaying(animWalk)) {
						_animator.Play(animWalk);
					}
                }

                // When the power-up has ended, the bull throws the player off and stops.
                if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.MIND_CONTROL))
                {
                    BuckOff(true);
                    return;
                }

                // Bull carrying the player: the anchor flag picks max or min speed, then right
                // input forces max and left input forces min.
                if (jCharInterface.instance.movement.bullRef == this) 
				{
					if (jCharInterface.instance.movement.m_bAnchor) {
						targetSpeed = maxSpeed;
					} else {
						targetSpeed = minSpeed;
					}
					if (jBaseMovement.m_HorzAxis > 0) {
						targetSpeed = maxSpeed;
					}
					if (jBaseMovement.m_HorzAxis < 0) {
						targetSpeed = minSpeed;
					}
				} 
				else 
				{
                    if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.MIND_CONTROL))
                    {
                        // Followers aim at the player's x. In a herd of two or more, a non-main
                        // bull aims at the main bull's x plus (its slot minus the main slot) times
                        // herdSeparation. Example: main at slot 0 and x 1000, this bull at slot
                        // -1, separation 100, gives target 900. Behind the target it gets 150+10,
                        // ahead of it 75-10, plus its random offset.
                        float catchUpTargXPos = jCharInterface.instance.transform.position.x;
                        if (bullHerd.Count > 1 && this != bullHerd[currentMainBullIndex]) {
                            int herdPosDif = herdPosition - currentMainBullPos;
                            catchUpTargXPos = bullHerd[currentMainBullIndex].transform.position.x + (herdPosDif * herdSeparation);
                        }
                        if (transform.position.x < catchUpTargXPos) {
                            targetSpeed = maxSpeed;
                            if (bullHerd.Count > 1 && this != bullHerd[currentMainBullIndex]) {
                                targetSpeed += speedCatchUpBonus;
                            }
                        } else {		
                            targetSpeed = minSpeed;
                            if (bullHerd.Count > 1 && this != bullHerd[currentMainBullIndex]) {
                                targetSpeed -= speedCatchUpBonus;
                            }
                        }
                        targetSpeed += targetSpeedRandomness;
                    }
                    else
                    {
                        return;
                    }
				}
			}
		}
	}

	public void RideMe (GameObject _rider)
	{
        // Without the power-up nothing happens, not even the herd re-sort.
        if (!LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.MIND_CONTROL))
        {
            return;
        }
        // Mounts only if the player has no bull. Even if the player is already riding, a bull
        // already in the herd still becomes the main bull below.
        if (jCharInterface.instance.movement.bullRef == null) {
			rider = _rider;
			jCharInterface.instance.movement.RideBull (this);
			_enemyWalker.Speed = 65; //catch her quick, stay with the herd
			BullState = BULLSTATE.CHARGING;
			// mindControlled stays true while in the herd, so the yeehaw, camera event and UI
			// feedback play only on the first mount.
			if (!mindControlled) { // only needs to be done once per bull
				canKickFigginsBall = true;
				jMusic.m_instance.PlayMiscOneShot (yeehawSFX, .75f);
				CameraManager.instance.AddCameraEvent (camEventName, camEvent);
				jUIPowerUpManager.m_instance.PowerupUsedFeedback (PowerUpType.MIND_CONTROL, true);
			}
			AddToHerd (this, _renderer);
			mindControlled = true;
		}
		if (bullHerd.Contains (this)) {
			currentMainBullIndex = bullHerd.IndexOf (this);
		}
		SortBulls (); //do each time whether this bull is new or not
	}

	private void BuckOff (bool forceOff = false)
	{
		targetSpeed = 0f;
		BullState = BULLSTATE.STOPPED;
		jCharInterface.instance.movement.bullRef = null;
		_enemyWalker.Speed = 0; //slow down
		_animator.Play(animBuck);
		// After the buck clip finishes, the bull plays the stop clip, and clearing the delegate
		// keeps that from repeating.
		_animator.animationCompleteDelegate = (tk2dAnimatedSprite sprite, int clipId) => {
			_animator.Play(animStop);
			_animator.animationCompleteDelegate = null;
		};
		RemoveFromHerd (this);
		mindControlled = false;
		// forceOff makes the player jump off as well.
		if (forceOff) {
			jCharInterface.instance.movement.JumpOffBull();
		}
		jCharInterface.instance.movement.bullRef = null;
	}

	private void OnHeadSequenceStarted ()
	{
		BuckOff (true);
	}

	private void OnExplode ()
	{
		// The player jumps off only if this is the bull they are riding.
		if (jCharInterface.instance.movement.bullRef != null 
			&& jCharInterface.instance.movement.bullRef == this) {
			jCharInterface.instance.movement.JumpOffBull ();
		}
	}

	public void Explode ()
	{
		_smashBox.Explode ();
		RemoveFromHerd (this);
	}

	private static void AddToHerd (jBullShitter bull, Renderer renderer)
	{
		if (bullHerd == null) {
			bullHerd = new List<jBullShitter>();
			bullRenderers = new List<Renderer>();
		}
		// Duplicates are ignored. The achievement check runs on every new member once the herd
		// reaches three.
		if (!bullHerd.Contains (bull)) {
			bullHerd.Add (bull);
			bullRenderers.Add (renderer);
			if (!bullHerdAchievementDone && ServicesInterface.Instance != null && bullHerd.Count >= 3) {
				ServicesInterface.Instance.UnlockAchievement (Achievement.FOUR_BULLS, 0f);
			}
		}
	}

	private static void RemoveFromHerd (jBullShitter bull)
	{
		if (bullHerd != null && bullHerd.Contains (bull)) {
			// A bull removed before the main index shifts the main bull down one place, so the
			// index is decremented to keep pointing at the same bull.
			if (bullHerd.IndexOf (bull) < currentMainBullIndex) {
				currentMainBullIndex--;
			}
			// The renderer is removed at the bull's index before the bull itself, which keeps the
			// two lists aligned.
			bullRenderers.RemoveAt (bullHerd.IndexOf(bull));
			bullHerd.Remove (bull);
		}
		// An empty herd ends the camera event and the power-up feedback; otherwise the remaining
		// bulls are re-slotted.
		if (bullHerd.Count == 0)
		{
			CameraManager.instance.RemoveCameraEvent("BULL");
			jUIPowerUpManager.m_instance.PowerupEndFeedback(PowerUpType.MIND_CONTROL, .33f);
		} else {
			SortBulls ();
		}
	}

	private static void SortBulls ()
	{
		if (bullHerd == null || bullHerd.Count == 0) {
			return;
		}
		int i = 0;
		int left = 0;
		int right = 0;
		// List index 0 takes slot 0, odd indices fill rightward and even indices fill leftward.
		// Five bulls give slots 0, 1, -1, 2, -2.
		foreach (jBullShitter b in bullHerd) {
			bool isMainBull = currentMainBullIndex == i; //if this bull is the main bull, take note of this herd position for settings orders in next loop
			if (i == 0) {
				b.herdPosition = 0;
				if (isMainBull) {
					currentMainBullPos = 0;
				}
			} 
			else if (i % 2 == 0) { //even, left
				left--;
				b.herdPosition = left;
				if (isMainBull) {
					currentMainBullPos = left;
				}
			} 
			else { //odd, right
				right++;
				b.herdPosition = right;
				if (isMainBull) {
					currentMainBullPos = right;
				}
			}
			i++;
		}
		// Sorting order is base + (slot - main slot) * sortingSeparation. Example: main at slot 1,
		// bull at slot -1, separation 10, gives base - 20.
		for (int i2 = 0; i2 < bullHerd.Count; i2++) {
			int targSortingOrder = bullHerd [i2].baseSortingOrder;
			int herdPosPosDif = bullHerd [i2].herdPosition - currentMainBullPos;
			targSortingOrder += (herdPosPosDif * bullHerd [i2].sortingSeparation);	
			if (bullRenderers [i2] != null) {
				bullRenderers [i2].sortingOrder = targSortingOrder;
			}
		}
	}
}
