/*
 * Runs the player's end-of-level attack on a dragon head, from landing on it to jumping off.
 * StartHeadSequence starts the HeadSequence coroutine. It waits while the movement mode is PREBOSS
 * or PREBOSS2, filling the hourglass as it waits. It then calls AttackUpdate once per frame until
 * OutOfTime sets shouldJumpOff, and finally runs DoJumpOff. Attack states are queued with
 * ChangeAttackState and applied at the start of the next AttackUpdate, which calls that state's
 * Start function and then its Update function. Stabs turn the time since the last stab into
 * damage, scale it by held eggs and active power-ups, and subtract it from DragonHealth, a 0 to 1
 * fraction that the HUD shows times 100. When health reaches zero, time slows and, if the head has
 * a tooth, the tooth flies to the player and is awarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using DG.Tweening;

/// <summary>
/// Expects a DragonHead component on the same GameObject, because InitHeadSequence fetches it with
/// GetComponent and then uses it without a null check.
/// </summary>
public abstract class DragonHeadSequence : MonoBehaviour
{
	/// <summary>
	/// Supplies every timing, curve and threshold read below. HeadSequence reads it on its first
	/// frame, so it must be assigned before StartHeadSequence is called.
	/// </summary>
	public DragonHeadSequenceData data;
	[SerializeField]
	protected jPowerUpManager.DragonToothType toothType;
	[SerializeField]
	private GameObject toothPuffs;
    // Reference to the segment root, so the DHS can animate the dragon getting placed
    [SerializeField]
    protected GameObject playerParent;

	[HideInInspector]
	public float DragonHealth;

	// animation stuff
	protected tk2dAnimatedSprite			PlayerAnimation;
	/// <summary>
	/// Stays null when no boots are equipped, which is why every Play on it is guarded.
	/// </summary>
	protected tk2dSpriteAnimator			BootsAnimation;
	/// <summary>
	/// Assigned only when the character is Syd, and used only under that same check.
	/// </summary>
	protected AuraScript					Aura;
	protected jSineWave						SineWave;
	/// <summary>
	/// Cached by InitHeadSequence; its growl flag is set together with this class's own in
	/// PlayGrowlSFX.
	/// </summary>
	protected DragonHead					MyDragonHead;

	[HideInInspector]
	public SoundSettings.SFX		growlSFX;

	/// <summary>
	/// Normal cycle: LANDING goes to RAISED; STABBING goes to STABBED, then RAISING, then RAISED;
	/// LOSTBALANCE goes to REGAINBALANCE, then RAISED. NONE has no entry in the function table, so
	/// it starts and updates nothing.
	/// </summary>
	protected enum PlayerAttackState
	{
		NONE = 0,
		LANDING,
		RAISING,
		RAISED,
		STABBING,
		STABBED,
		LOSTBALANCE,
		REGAINBALANCE,
	}

	/// <summary>
	/// Maps each state to its Start and Update callbacks. Built in Start; an override of Start that
	/// skips the base leaves it null.
	/// </summary>
	protected Dictionary<PlayerAttackState, StateFunctions> StateToFunctions;

	protected PlayerAttackState currentAttackState = PlayerAttackState.NONE;
	/// <summary>
	/// Pending state written by ChangeAttackState. If several changes are queued before the next
	/// AttackUpdate, the last one wins.
	/// </summary>
	private PlayerAttackState newAttackState = PlayerAttackState.NONE;

	/// <summary>
	/// Wiggle speeds at or below this leave the sine wave's wiggle alone, but a stagger still
	/// switches to LOSTBALANCE.
	/// </summary>
	protected const float WIGGLETHRESHOLD = 0.05f;

	protected Character whichChar;
	/// <summary>
	/// Starts from preAttackTimer, so time spent before the attack counts against HeadSequenceTime.
	/// </summary>
	protected float totalAttackTime;
	[HideInInspector]
	public float timeSinceLastStab;
	[HideInInspector]
	public float timeSinceLastWiggle;
	/// <summary>
	/// Grows only while DragonHealth is zero or below, and is compared with data.SlowDownTime.
	/// </summary>
	protected float timeSinceDeath;
	protected bool     slowDownFinished, shouldJumpOff, didShortStab, hasDied;

	protected Rewired.Player rewiredPlayer;

	/// <summary>
	/// Together with finishedHeadSequence, this tells OnEnable whether HeadSequence must be
	/// restarted.
	/// </summary>
	private bool startedHeadSequence = false;
	protected bool finishedHeadSequence = false;
    /// <summary>
    /// Guards AttackStart so that a HeadSequence restarted by OnEnable does not land the player a
    /// second time.
    /// </summary>
    private bool startedAttackSequence = false;
    // only trigger when head sequence starts with last scrap block. If player jumps the next block, wait until head sequence is triggered by next block
    private bool waitForLateHeadSequenceTrigger = false;

	/// <summary>
	/// Time spent in the PREBOSS and PREBOSS2 modes, shown on the hourglass and then copied into
	/// totalAttackTime.
	/// </summary>
	private float preAttackTimer;

	protected HeadSequenceMeter headSequenceMeter;

	/// <summary>
	/// Subtracted from totalAttackTime on death, which delays OutOfTime by 2.5 seconds.
	/// </summary>
	const float KILL_TROPHY_DELAY = 2.5f;

	const float FLASH_FADE_IN_TIME = 1f;
	const float FLASH_FADE_OUT_TIME = 3f;
	/// <summary>
	/// Used as the flash time when the head has a tooth: 0.5, so FlashWhiteWorld gets 0.75. Without
	/// a tooth, OLD_FLASH_TIME_BUFFER gives 0.2, so FlashWhiteWorld gets 0.3.
	/// </summary>
	const float FLASH_STAY_TIME = 0.5f;
	const float OLD_FLASH_TIME_BUFFER = 0.2f;
	/// <summary>
	/// Duration of the tooth's fade to alpha zero before it is destroyed.
	/// </summary>
	const float TOOTH_FADE_TIME = 0.2f;
	/// <summary>
	/// Two-second waits after the tooth is destroyed and after the sky dive starts; also the delay
	/// before each stage segment is destroyed.
	/// </summary>
	const float BG_OBJECT_HACK_TIME = 2f;
    /// <summary>
    /// Set while the HUD drains the HP left after a timeout; DoJumpOff clears it once its waits are
    /// done.
    /// </summary>
    protected bool waitingForHPDrain = false;

	/// <summary>
	/// Private and never cleared here, so once a growl sets it, growls stay off for the rest of
	/// this sequence.
	/// </summary>
	private bool blockGrowls = false;
	/// <summary>
	/// Makes the next growl that actually plays set blockGrowls, as if andThenTurnOffGrowls had
	/// been passed.
	/// </summary>
	private bool queueBlockGrowls = false;

	[HideInInspector]
	public bool blockAttackInput;

	/// <summary>
	/// Set at the top of AttackUpdate and read by DoAttackInput from the state Update functions
	/// later in the same frame.
	/// </summary>
	private bool cachedAttackInput;

	// for jumping off dragon
	const float SHAKE_OFF_DIST = 1f;

	/// <summary>
	/// True during the one-second wait in CleaverUsedCo. Meanwhile, stabs deal no normal damage and
	/// ApplyItemDamageModifiers does not apply the cleaver override.
	/// </summary>
	protected bool cleaverQueued = false;
	/// <summary>
	/// Set by the callback passed to the HUD's EndLevel. While it is false, a stab with the cleaver
	/// active queues the delayed cleaver hit instead.
	/// </summary>
	protected bool cleaverCanHitNormal = false;
	/// <summary>
	/// Measured in scaled time by CleaverUsedCo.
	/// </summary>
	private const float CLEAVER_DELAY = 1f;

	// Store extra offsets for camera, if camera needs adjusting mid-level.
	[SerializeField]
	private Vector3 additionalCameraOffset = Vector3.zero;

	// Fab Large modifier
	const float FAB_EGG_BONUS_PERCENT = 0.05f;

	/// <summary>
	/// Picks the growl, resets health, takes Rewired player 0 and builds the state table.
	/// StartAttackState and UpdateCurrentAttackState depend on that table.
	/// </summary>
	protected virtual void Start()
	{
		SoundSettings settings = jMusic.m_instance.sound;
		// set growl SFX
		if (LoadingManager.CurrentGameState == GameState.LevelEditor)
		{
			// Refreshes the dragon name before the switch below compares it.
			jSpawnMangager.m_instance.SetCurrentDragonName();
		}
		switch (LanteRia.Singleton<LoadingManager>.instance.currentWorld)
		{
			case 1:
				if (jSpawnMangager.m_instance.currentDragonName == "Moon")
					growlSFX = settings.dragonGrowl_moon;
				else
					growlSFX = settings.dragonGrowl_world1;
				break;
			case 2:
				if (jSpawnMangager.m_instance.currentDragonName == "Faberge")
					growlSFX = settings.dragonGrowl_faberge;
				else
					growlSFX = settings.dragonGrowl_world2;
				break;
			case 3:
				growlSFX = settings.dragonGrowl_world3;
				break;
			case 4:
				if (jSpawnMangager.m_instance.currentDragonName == "4-1")
				{
					growlSFX = settings.dragonGrowl_world4_1;
				}
				else if (jSpawnMangager.m_instance.currentDragonName == "4-2")
				{
					growlSFX = settings.dragonGrowl_world4_2;
				}
				else if (jSpawnMangager.m_instance.currentDragonName == "4-3")
				{
					growlSFX = settings.dragonGrowl_world4_3;
				}
				else if (jSpawnMangager.m_instance.currentDragonName == "4-4")
				{
					growlSFX = settings.dragonGrowl_world4_4;
				}
				break;
			case 5:
				// no 1-5 dragon growl
				break;
			case 6:
				growlSFX = settings.dragonGrowl_world6;
				break;
		}

		// Use this just in case we need to override our dragon hp value with a specific one.
		DragonHealth = 1f;

		// Input is always read from player 0.
		rewiredPlayer = ReInput.players.GetPlayer(0);

		// Setting both to NONE keeps the first AttackUpdate from running a state change until
		// AttackStart queues LANDING.
		currentAttackState = newAttackState = PlayerAttackState.NONE;
		StateToFunctions = new Dictionary<PlayerAttackState, StateFunctions>
		{
			{ PlayerAttackState.LANDING, new StateFunctions
				{
					StartFunction = Landing_Start,
					UpdateFunction = Landing_Update,
				} },
			{ PlayerAttackState.RAISING, new StateFunctions
				{
					StartFunction = Raising_Start,
					UpdateFunction = Raising_Update,
				} },
			{ PlayerAttackState.RAISED, new StateFunctions
				{
					StartFunction = Raised_Start,
					UpdateFunction = Raised_Update,
				} },
			{ PlayerAttackState.STABBING, new StateFunctions
				{
					StartFunction = Stabbing_Start,
					UpdateFunction = Stabbing_Update,
				} },
			{ PlayerAttackState.STABBED, new StateFunctions
				{
					StartFunction = Stabbed_Start,
					UpdateFunction = Stabbed_Update,
				} },
			{ PlayerAttackState.LOSTBALANCE, new StateFunctions
				{
					StartFunction = LostBalance_Start,
					UpdateFunction = LostBalance_Update,
				} },
			{ PlayerAttackState.REGAINBALANCE, new StateFunctions
				{
					StartFunction = RegainBalance_Start,
					UpdateFunction = RegainBalance_Update,
				} },
		};
	}

	/// <summary>
	/// Deactivating the GameObject stops its coroutines, so a sequence that had started and not
	/// finished is restarted from the top of HeadSequence. On that restart the
	/// startedAttackSequence guard skips AttackStart.
	/// </summary>
	private void OnEnable()
	{
		if (startedHeadSequence && !finishedHeadSequence)
		{
			StartCoroutine(HeadSequence());
		}
	}

	/// <summary>
	/// Puts the shared sine wave back to fixed values and resets Syd's aura, so a destroyed head
	/// leaves neither one in its attack settings.
	/// </summary>
	protected virtual void OnDestroy()
	{
		StopAllCoroutines();
		if (SineWave)
		{
			// reset wiggle
			SineWave.SetWiggle(0.1f, 0f);
			// reset amp and speed
			SineWave.SetAmp(15f, 2f);
			SineWave.SetSpeed(5f, 1f);
			SineWave.KillDragon(false);
		}

		if (whichChar == Character.Syd && Aura)
		{
			Aura.ResetFireEffectIntensity();
			Aura.ResetAuraPosition();
		}
	}

	/// <summary>
	/// Each accepted call runs InitHeadSequence and starts a HeadSequence coroutine. It always
	/// clears cleaverCanHitNormal first, even when the call is ignored.
	/// </summary>
	public void StartHeadSequence(bool fromLateHeadSequenceTrigger = false)
	{
		cleaverCanHitNormal = false;
		if (fromLateHeadSequenceTrigger || !waitForLateHeadSequenceTrigger)
		{
			InitHeadSequence();
			startedHeadSequence = true;
			StartCoroutine(HeadSequence());
		}
	}

	/// <summary>
	/// Returns without sound when growls are blocked, the dragon is dead or no growl was chosen.
	/// After playing, the direct flag or the queued one blocks growls here and on the DragonHead,
	/// then calls StopAllGrowlSFX with 2.
	/// </summary>
	public void PlayGrowlSFX(float volScale = 1f, bool andThenTurnOffGrowls = false)
	{
		if (blockGrowls || DragonHealth <= 0f || growlSFX == null)
		{
			return;
		}

		jMusic.m_instance.PlayDragonGrowlSFX(growlSFX, volScale);

		if (andThenTurnOffGrowls || queueBlockGrowls)
		{
			blockGrowls = true;
			MyDragonHead.blockGrowls = true;
			jMusic.m_instance.StopAllGrowlSFX(2f);
		}
	}

	private IEnumerator HeadSequence()
	{
		preAttackTimer = 0f;

		// Restricts player collisions to scraps for the whole sequence; the last line restores
		// them after the jump-off.
		jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAllButScraps;

		jUIControl.m_Instance.HUD.ProgressBarEndOfLevel();

		// Camera zoom and offset are applied before waiting, so they are in place when the attack
		// begins.
		CameraManager.instance.SetBossStartZoom(data.camStartZoom, data.camZoomSpeed);

		CameraManager.instance.SetAdditionalBossOffset(additionalCameraOffset);

		if (jBGManager.m_instance != null)
		{
			jBGManager.m_instance.runBG.ToggleTwinkleEmission(false);
		}

		// PreHeadSequence stuff should block the screen from poppin in. 
		while (jCharInterface.instance.movement.movementMode == jBaseMovement.eMovementMode.PREBOSS)
		{
			// The hourglass fills from preAttackTimer, so the pre-attack time is visible against
			// HeadSequenceTime.
			preAttackTimer += Time.deltaTime;
			jUIControl.m_Instance.HUD.UpdateHourGlass(preAttackTimer, data.HeadSequenceTime);	
			yield return null;
		}

		// The callback passed to EndLevel is what enables cleaverCanHitNormal.
		StartCoroutine(jUIControl.m_Instance.HUD.EndLevel(() =>
			cleaverCanHitNormal = true
		));

		while (jCharInterface.instance.movement.movementMode == jBaseMovement.eMovementMode.PREBOSS2)
		{
			preAttackTimer += Time.deltaTime;
			jUIControl.m_Instance.HUD.UpdateHourGlass(preAttackTimer, data.HeadSequenceTime);	
			yield return null;
		}
		// InitHeadSequence set PREBOSS; leaving PREBOSS2 is what starts the attack.
		if (!startedAttackSequence)
		{
			if (jBGManager.m_instance != null)
				jBGManager.m_instance.runBG.ToggleTwinkleEmission(true);
			AttackStart();
			jUIControl.m_Instance.HUD.FlipHourGlass();
			startedAttackSequence = true;
		}
		// Only OutOfTime sets shouldJumpOff, so the loop continues after the dragon dies until the
		// timer, delayed by the kill, runs out.
		while (!shouldJumpOff)
		{				
			AttackUpdate();
			yield return null;
		}



		// Set before the jump-off so that an OnEnable during DoJumpOff does not restart the
		// sequence.
		finishedHeadSequence = true;
		yield return StartCoroutine(DoJumpOff());
		jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
	}


	protected virtual void InitHeadSequence()
	{
		cleaverCanHitNormal = false;
		// Starts the PREBOSS mode that the first wait loop in HeadSequence depends on.
		jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.PREBOSS);
        // Damn, this is a BIT silly, but the movement code uses a LOT of objects
        if (playerParent != null)
        {
            jCharInterface.instance.movement.SetHeadTarget(gameObject, playerParent.transform);
        }
        else
        {
            jCharInterface.instance.movement.SetHeadTarget(gameObject, null);
        }

		// Passes the landing position and jump vector from data into the movement code.
		jCharInterface.instance.movement.ResetHeadStuff(data.landPosition, data.jumpVector);

		PlayerAnimation = jCharInterface.instance.charAnimation;
		if (jCharInterface.instance.movement.currentBootEquip != null)
			BootsAnimation = jCharInterface.instance.movement.currentBootEquip.animator;

		SineWave = jSineWave.mInstance;
		MyDragonHead = GetComponent<DragonHead>();
		if (MyDragonHead.ToothLightning != null)
			MyDragonHead.ToothLightning.SetActive(false);
		whichChar = jCharInterface.instance.WhoAmI;

		// Assumes a Syd character's movement is a jSydneyMovement; any other type makes the cast
		// null.
		if (whichChar == Character.Syd)
			Aura = (jCharInterface.instance.movement as jSydneyMovement).HeadAura;

		// Sets the HP bar and its fading copy to 100, matching DragonHealth of 1.
		jUIControl.m_Instance.HUD.SetDragonHP(100f);
		jUIControl.m_Instance.HUD.FadeHP = 100f;

		jUIControl.m_Instance.HUD.FadeHourGlass(true, 0.33f);

		headSequenceMeter = jUIControl.m_Instance.HUD.headSequenceMeter;
	}

	// this is different than just using Start(),
	// since pre did a bunch of stuff while waiting
	protected virtual void AttackStart()
	{
		// Example: with HeadSequenceTime 10 and 3 seconds spent before the attack, 7 seconds
		// remain.
		totalAttackTime = preAttackTimer;

		if (whichChar == Character.Syd)
			Aura.HeadSeqStart();

		if (toothType != jPowerUpManager.DragonToothType.WORLD_5_1)
		{
			// force the amp and speed to be what the sequence says
			SineWave.SetAmp(data.SineAmp, data.SineAmpTime);
			SineWave.SetSpeed(data.SineSpeed, data.SineSpeedTime);
		}
		// Only queues LANDING; Landing_Start runs at the start of the next AttackUpdate.
		ChangeAttackState(PlayerAttackState.LANDING);

		// With mouthGrowlBehavior, the head's IWasStabbed reaction replaces the direct growl.
		if (data.mouthGrowlBehavior && data.growlOnLand)
		{
			MyDragonHead.IWasStabbed(2f);
		}
		else if (data.growlOnLand)
		{
			PlayGrowlSFX(data.wiggleGrowlVol);
		}
	}

	/// <summary>
	/// Order each frame: cache input, apply any queued state, run the death step, then either time
	/// out or update the state, wiggle and background. After that it drains the HP bar and advances
	/// the timers.
	/// </summary>
	protected virtual void AttackUpdate()
	{
		bool attackInput = (rewiredPlayer.GetButtonDown("Jump") || rewiredPlayer.GetButtonDown("Anchor"));

		// new bool: this cache serves the purpose of moving the UpdateDragonInput call into AttackUpdate
		cachedAttackInput = attackInput && !blockAttackInput;

		// Pause is checked here, so a press made while paused leaves the block in place.
		if (blockAttackInput && !jUIControl.m_Instance.bPause && attackInput)
		{
			blockAttackInput = false;
		}

		// A Start function may queue another state, as Stabbed_Start does; that state is applied
		// on the following frame.
		if (currentAttackState != newAttackState)
		{
			PlayerAttackState lastState = currentAttackState;
			currentAttackState = newAttackState;
			StartAttackState(currentAttackState, lastState);
		}

		if (DragonHealth <= 0f)
		{
			// The first call runs OnDragonDeath; later calls handle the time slow-down.
			DragonDeathUpdate();
			timeSinceDeath += Time.deltaTime;
		}

		// Once time is up, the state Update functions and wiggles stop running. OutOfTime sets
		// shouldJumpOff, so HeadSequence leaves its loop after this frame.
		if (totalAttackTime >= data.HeadSequenceTime)
		{
			OutOfTime();
		}
		else
		{
			UpdateCurrentAttackState();

			DoWiggleCheck();

			// Move the background off after a certain time in headsequence
			if (data.timeToMoveBGAway > 0f && totalAttackTime > data.timeToMoveBGAway && jBGManager.m_instance != null && !jBGManager.m_instance.movingAwayForHeadSeq)
			{
				jBGManager.m_instance.MoveAwayForHeadSeq(data.bgMoveAwaySpeed, data.bgMoveParentsToCam);
			}
			// Unlike the move-away branch, this one calls FadeForHeadSeq on every frame after
			// bgFadeDelay.
			if (data.bgFadeDelay > 0f && totalAttackTime > data.bgFadeDelay && jBGManager.m_instance != null)
			{
				jBGManager.m_instance.FadeForHeadSeq(data.bgFadeAwayTime);
			}
		}

		// if fading hp is above dragon health
		if (jUIControl.m_Instance.HUD.FadeHP > DragonHealth * 100f)
		{
			// drains fading hp toward dragon hp
			jUIControl.m_Instance.HUD.FadeHP -= 15f * Time.deltaTime;
		}

		// Advanced after the timeout check, so this frame's check used the previous total.
		totalAttackTime += Time.deltaTime;

		// Once the dragon is dead, the hourglass stops updating.
		if (DragonHealth > 0f)
		{
			jUIControl.m_Instance.HUD.UpdateHourGlass(totalAttackTime, data.HeadSequenceTime);
		}

		timeSinceLastStab += Time.deltaTime;
		timeSinceLastWiggle += Time.deltaTime;
	}

	protected virtual void OnDragonDeath()
	{
		// this makes sure that if we killed the dragon at the exact same time as the timer, we don't get the out of time case
        if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5 || LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6)
        {
		    // Example: a kill at 9.0 of a 10-second sequence drops the total to 6.5, so OutOfTime
		    // comes about 3.5 seconds later.
		    totalAttackTime -= KILL_TROPHY_DELAY;
        }

		// prevent wierd things from happening if time ran out, and then we killed the dragon
		jMusic.m_instance.StopAllGrowlSFX(2f);
		jUIControl.m_Instance.HUD.FadeHourGlass(false, 0.2f);
		if (jBGManager.m_instance)
		{
			jBGManager.m_instance.SetBGAnim(600f, Vector3.up);
			jBGManager.m_instance.SetFGObjs(false);
			jBGManager.m_instance.runBG.SetScrollState(LanteRia.Singleton<LoadingManager>.instance.currentWorld == 6
				? RunBGScrollState.HeadSeq
				: RunBGScrollState.Running
				, 0.5f);

			if (data.bgFadeDelay > 0f)
			{
				jBGManager.m_instance.FadeForHeadSeq(0.3f);
			}
		}
		// Ends the HUD fight with 0 HP left; OutOfTime passes the remaining health instead.
		StartCoroutine(jUIControl.m_Instance.HUD.EndDragonFight(0));
		jMusic.m_instance.PauseHeadMusic();
		SineWave.KillDragon(true);
		ArmRotator.rotateArmsOn = false;
		MyDragonHead.HideEye();
		MyDragonHead.IWasStabbed(2f);
		jMusic.m_instance.PlayKillDragonSFX();
		jCharInterface.instance.dragsKilled++;
		// The count is compared with 10 or more, so the achievement call repeats on every kill
		// after the tenth.
		if (jCharInterface.instance.dragsKilled >= 10)
		{
			// dragon_killer
			if (ServicesInterface.Instance != null)
			{
				ServicesInterface.Instance.UnlockAchievement(Achievement.KILL_10_DRAGONS, 0f);
			}
		}
		
		StartCoroutine(DragonKillSequence());
		if (MyDragonHead && MyDragonHead.MyArm)
		{
			Animator anim = MyDragonHead.MyArm.GetComponentInChildren<Animator>();
			if (anim != null)
			{
				// Speed 0 freezes the arm's Animator where it is.
				anim.speed = 0f;
			}
		}
	}

	/// <summary>
	/// Slows time, flashes, grows the kill particles and, when the head has a tooth, animates the
	/// tooth to the player and awards it. The pause mode is held at PauseQueue until the end.
	/// </summary>
	private IEnumerator DragonKillSequence()
	{
		jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseQueue;

		// Falling background objects start only with more than 2 seconds left. Example: with
		// HeadSequenceTime 10, a kill before 8 triggers them.
		if (jBGManager.m_instance != null && LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5 && totalAttackTime < data.HeadSequenceTime - 2f) // level 5's scrolles are non-standard
		{
			jBGManager.m_instance.SetFallingBGObjs(true, false);
		}

        if (MyDragonHead.Tooth != null)
        {
			if (MyDragonHead.ToothLightning != null)
				MyDragonHead.ToothLightning.SetActive(true);
            // Keeps the tooth's world position under the camera, then waits one frame.
            MyDragonHead.Tooth.SetParent(CameraManager.instance.transform, true);
            yield return null;
        }

        // make things slow down
        Time.timeScale = 0.3f;

        float flashTime = (MyDragonHead.Tooth == null) ? OLD_FLASH_TIME_BUFFER : FLASH_STAY_TIME;

        jCharInterface.instance.FlashWhiteWorld(flashTime * 1.5f);

		// start particle explosion
		StartCoroutine(ParticleWhiteFlash());
        
        // toggle runBG
        if (jBGManager.m_instance != null && jBGManager.m_instance.runBG != null && LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6)
        {
            // With a tooth the toggle time is 1.25; without one it is 1.1.
            jBGManager.m_instance.runBG.Toggle(false, 1f + flashTime / 2 );
        }

        if (MyDragonHead.Tooth != null)
        {
            var toothRenderer = MyDragonHead.Tooth.GetComponent<MeshRenderer>();
            toothRenderer.sortingLayerName = "Foreground Objects";
            toothRenderer.sortingOrder = 1001;

            // SetUpdate(true) makes the tweens run on unscaled time, so the 0.3 time scale does
            // not stretch them.
            yield return MyDragonHead.Tooth.DOPunchPosition(Vector3.down * data.punchPosAmt, data.toothPopPunchTime, 50, 1f, false)
                .SetUpdate(true).WaitForCompletion();

			MyDragonHead.Tooth.DOScale(data.toothScale, data.toothWaitTime).SetEase(Ease.InSine).SetUpdate(true);
			MyDragonHead.Tooth.DORotate(Vector3.zero, data.toothWaitTime, RotateMode.Fast).SetEase(Ease.InSine).SetUpdate(true);

            // Counted in unscaled time for the same reason.
            float waitTime = 0;
            while (waitTime < data.toothWaitTime)
            {
                yield return null;
                waitTime += Time.unscaledDeltaTime;
            }
            
            float bailTime = 0;
            float moveSpeed = data.toothMoveSpeed;
            // Moves the tooth toward the player until it is within toothBurstDistance or
            // toothBailTime passes. Speed grows by toothMoveAccel each frame, not each second.
            while (Vector3.Distance(MyDragonHead.Tooth.position, jCharInterface.instance.transform.position) > data.toothBurstDistance)
            {
                bailTime += Time.unscaledDeltaTime;
                if (bailTime > data.toothBailTime)
                    break;

                MyDragonHead.Tooth.position = Vector3.MoveTowards(MyDragonHead.Tooth.position, jCharInterface.instance.transform.position,
                    moveSpeed * Time.unscaledDeltaTime);
                moveSpeed += data.toothMoveAccel;
                yield return null;
            }
            // Reached on a bail as well, so the tooth is always awarded.
            LanteRia.Singleton<jPowerUpManager>.instance.GiveTooth(toothType, 1);
            DoToothGetParticles();
			// Kill counts are not saved in the level editor.
			if (LoadingManager.CurrentGameState != GameState.LevelEditor)
			{
				if (jCharInterface.instance.WhoAmI == Character.Syd)
				{
					LanteRia.Singleton<SavedGameManager>.instance.PlusOneKillSyd();
				}
				else
				{
					LanteRia.Singleton<SavedGameManager>.instance.PlusOneKillStan();
				}
			}
            jMusic.m_instance.PlayGetToothSFX();

            yield return MyDragonHead.Tooth.GetComponent<tk2dSprite>().DOFade(0, TOOTH_FADE_TIME)
                .SetUpdate(UpdateType.Normal, true).WaitForCompletion();
            
            yield return null;
            // The extra frame comes after the fade completes and before the tooth is destroyed.
            Destroy(MyDragonHead.Tooth.gameObject);

            // give some extra time for particles to finish
            float t = 0;
            // Waits in scaled time and stops early once the jump-off has been triggered.
            while (t < BG_OBJECT_HACK_TIME && !shouldJumpOff)
            {
                yield return null;
                t += Time.deltaTime;
            }
        }
        jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;
    }

	/// <summary>
	/// Grows the kill particles along data.particleGrowth in unscaled time for 1.5 times the
	/// system's duration. Example: a duration of 2 runs for 3 seconds and evaluates the curve from
	/// 0 to 1.5. It then waits 2 more seconds before re-enabling falling background objects.
	/// </summary>
	protected IEnumerator ParticleWhiteFlash()
	{
		if (jBGManager.m_instance && LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5)
		{
			jBGManager.m_instance.SetFallingBGObjs(false, true);
		}

		GameObject particle = (GameObject)Instantiate(data.killParticles, jCharInterface.instance.stabParticlesOrigin.position, jCharInterface.instance.transform.rotation);
		ParticleSystem ps = particle.GetComponent<ParticleSystem>();
		ParticleSystem.MainModule main = ps.main;
		float baseSize = main.startSize.constant;
		float t = 0f;

		while (t < main.duration * 1.5f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
			float size = data.particleGrowth.Evaluate(t / main.duration);
			main.startSize = baseSize * size;
		}

		t = 0f;
		while (t < 2f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		if (jBGManager.m_instance != null && LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5)
		{
			jBGManager.m_instance.SetFallingBGObjs(true, true, false);
		}
	}


	public void DoToothGetParticles()
	{
		Vector3 spawnPos = MyDragonHead.Tooth.position;
		// Sets z to 1 less than the player's z.
		spawnPos.z = jCharInterface.instance.transform.position.z - 1f;
		GameObject partSystemGO = (GameObject)Instantiate(toothPuffs, spawnPos, Quaternion.identity, CameraManager.instance.transform);
		Destroy(partSystemGO, 5f);
	}

	/// <summary>
	/// First call runs OnDragonDeath and returns. Until SlowDownTime, it raises timeScale by 0.2
	/// per scaled second, capped at 1. After that, it resumes music once and forces timeScale to 1.
	/// </summary>
	protected virtual void DragonDeathUpdate()
	{
		if (!hasDied)
		{
			OnDragonDeath();
			hasDied = true;
			return;
		}
		else if (timeSinceDeath < data.SlowDownTime)
		{
			Time.timeScale += 0.2f * Time.deltaTime;
			if (Time.timeScale > 1f)
				Time.timeScale = 1f;
		}
		else if (!slowDownFinished)
		{

			// Music resumes for any tooth type other than WORLD_5_1; for WORLD_5_1 it resumes only
			// while GAUNTLET is active.
			if (data.toothType != jPowerUpManager.DragonToothType.WORLD_5_1 || data.toothType == jPowerUpManager.DragonToothType.WORLD_5_1 && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.GAUNTLET))
			{
				jMusic.m_instance.UnPauseHeadMusic();
			}

			Time.timeScale = 1f;
			slowDownFinished = true;
		}

	}

	/// <summary>
	/// If the dragon is dead, it chains the player's animation back to the raised sword: mid-stab
	/// it waits for the clip to end, then plays StabUp, then SwordRaised. While raising or raised,
	/// it plays SwordRaised after the current clip. In any other state it plays StabUp at once.
	/// </summary>
	protected virtual void OutOfTime()
	{
		// relaunch stab up/sword raised if no collision or raising or stabbing (it's called "secondChance" because we wait until the animation ends)
		if (hasDied)
		{
			tk2dAnimatedSprite.AnimationCompleteDelegate swordRaiseOnComplete = (sprite, clipId) =>
			{
				PlayerAnimation.animationCompleteDelegate = null;
				PlayerAnimation.Play("DRG-SwordRaised");
				if (BootsAnimation != null)
					BootsAnimation.Play("DRG-SwordRaised");
			};

			System.Action stabUpToSwordRaised = () =>
			{
				PlayerAnimation.Play("DRG-StabUp");
				PlayerAnimation.animationCompleteDelegate = swordRaiseOnComplete;
				if (BootsAnimation != null)
					BootsAnimation.Play("DRG-StabUp");
			};

			if (currentAttackState == PlayerAttackState.STABBING)
			{
				PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
				{
					stabUpToSwordRaised();
				};
			}
			else if (currentAttackState == PlayerAttackState.RAISING || currentAttackState == PlayerAttackState.RAISED)
			{
				PlayerAnimation.animationCompleteDelegate = swordRaiseOnComplete;
			}
			else
			{
				stabUpToSwordRaised();
			}
		}

		jUIControl.m_Instance.HUD.FadeHourGlass(false, 0.33f);

		if (DragonHealth > 0f)
		{
			// A dragon still alive has its remaining health drained on the HUD, and the flag marks
			// that wait.
			waitingForHPDrain = true;
			StartCoroutine(jUIControl.m_Instance.HUD.EndDragonFight(DragonHealth));
		}

		if (jBGManager.m_instance != null)
		{
			if (jBGManager.m_instance.BGMover != null)
			{
				// Unparents BGMover and moves it into the current scene before the jump-off.
				jBGManager.m_instance.BGMover.transform.SetParent(null, true);
				UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(jBGManager.m_instance.BGMover, LanteRia.Singleton<LoadingManager>.instance.currentScene);
			}
			jBGManager.m_instance.SetFallingBGObjs(false, false, true);
		}

		shouldJumpOff = true;
	}

	/// <summary>
	/// If the dragon is alive, the player either shows a pacifist heart or loses balance, with time
	/// ramping back to normal. If it is dead, the player waits out Syd's aura exit. Worlds 5 and
	/// above end before the sky dive restarts.
	/// </summary>
	protected virtual IEnumerator DoJumpOff()
	{
		// WAIT TO CLEAR DICTIONARY - othwerise the bounding boxes hide on kitty switch :)
		CollisionMeshDictionary.Instance.ClearDictionary();

		LanteRia.Singleton<BillOfSale>.instance.FadeMult(false, false);
		int currentWorld = LanteRia.Singleton<LoadingManager>.instance.currentWorld;

		if (DragonHealth > 0f)
		{
			if (jCharInterface.instance.pacifist)
			{
				// Counts every dragon left alive while pacifist, in any world.
				jCharInterface.instance.dragsPacifisted++;
			}

			if (jCharInterface.instance.pacifist && currentWorld > 1 /* there's no hair on world 1*/)
			{
				// stop the dragon
                if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 6 /* the cat-dragon gets confused with this */)
                {
				    SineWave.KillDragon(true);
                }
				headSequenceMeter.DoPacifistHeart();
			}
			else
			{
				if (!data.mouthGrowlBehavior)
				{
					PlayGrowlSFX(1f, true);
				}
				else
				{
					// With mouthGrowlBehavior the block waits for the next growl that actually
					// plays.
					queueBlockGrowls = true;
				}

				// Only worlds below 5 get the forced wiggle and losing-balance animation.
				if (currentWorld < 5)
				{
					MyDragonHead.IWasStabbed(10f);
					DoWiggle(data.OutOfTimeWiggleTime, data.OutOfTimeWiggleSpeed, true);
					PlayerAnimation.StopAndResetFrame();
					PlayerAnimation.Play("DRG-LosingBalance");
					if (BootsAnimation != null)
						BootsAnimation.Play("DRG-LosingBalance");
				}
			}

			if (whichChar == Character.Syd)
			{
				Aura.Larry_DRG_Exit();
				Aura.ResetFireEffectIntensity();
			}

			// HACK: wait a frame for the exit animation to actually start playing
			// this prevents auracanim from quickly playing idle, causing a weird flash
			yield return null;

			float time = 0f;
			if (LanteRia.Singleton<LoadingManager>.instance.currentWorld < 5) // 1-5 has no BG cover
			{
				jUIControl.m_Instance.PlayBGCover();
				jMusic.m_instance.EnterChemoCave(0.2f);
				jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseQueue;
			}
			jMusic.m_instance.ExitChemoCave(2f);

			if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5)
			{
				// Ramps timeScale from 0.2 to 1 by 0.2 per real second, so it takes about 4
				// seconds unless paused. Meanwhile time gathers scaled seconds toward the 2-second
				// wait below.
				Time.timeScale = 0.2f;
				while (Time.timeScale < 1f)
				{
					yield return null;
					Time.timeScale += jUIControl.m_Instance.bPause ? 0f : 0.2f * Time.unscaledDeltaTime;
					if (Time.timeScale > 1f)
						Time.timeScale = 1f;
					time += Time.deltaTime;
				}
			}

			while (time <= 2f)
			{
				yield return null;
				time += Time.deltaTime;
			}
		}

		yield return null;
		waitingForHPDrain = false;

		// Worlds below 5 reset the sky diver before the shake-off.
		if (LanteRia.Singleton<LoadingManager>.instance.currentWorld < 5)
		{
			jCharInterface.instance.movement.ResetSkyDiver(true);

			if (jBGManager.m_instance)
			{
				jBGManager.m_instance.SetFallingBGObjs(false, false, true);
			}
		}

		if (DragonHealth > 0 && (!jCharInterface.instance.pacifist || LanteRia.Singleton<LoadingManager>.instance.currentWorld == 1))
		{
			if (LanteRia.Singleton<LoadingManager>.instance.currentWorld < 5)
			{
				Vector3 playerPos = transform.position;
				float prev = playerPos.y;
				float curr = playerPos.y;

				// Waits until this object's y rises by at least 1 unit from one frame to the next.
				while (curr - prev < SHAKE_OFF_DIST)
				{
					yield return null;
					prev = curr;
					curr = transform.position.y;
				}
				MyDragonHead.TurnOffFire();
			}
		}
		else
		{
			// wait for aura anim to finish exiting
			if (jCharInterface.instance.WhoAmI == Character.Syd && Aura != null)
			{
				Aura.Larry_DRG_Exit();
				Aura.ResetFireEffectIntensity();

				// HACK: wait a frame for the exit animation to actually start playing
				// this prevents auracanim from quickly playing idle, causing a weird flash
				yield return null;

				if (LanteRia.Singleton<LoadingManager>.instance.currentWorld != 5)
				{
					while (Aura.auraAnimation.IsPlaying("LarryExit"))
					{
						yield return null;
					}
				}
			}
		}

		// turn kill mode back on
		if (jCharInterface.instance.WhoAmI == Character.Syd)
		{
			(jCharInterface.instance.movement as jSydneyMovement).KillAura.gameObject.SetActive(true);
			(jCharInterface.instance.movement as jSydneyMovement).HeadAura.gameObject.SetActive(false);
		}

		// Worlds 5 and above stop here; pause mode, the rigidbody and the parent are left as they
		// are.
		if (LanteRia.Singleton<LoadingManager>.instance.currentWorld >= 5)
		{
			yield break;
		}

		jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;

		// Releases the player from the head's transform and physics before the sky dive.
		jCharInterface.instance._rigidbody.isKinematic = false;
		jCharInterface.instance._transform.parent = null;
		jSpawnMangager.m_instance.StartSkyDive();
		yield return null;
		yield return null; // prevent spawn manager during the dive

		if (DragonHealth > 0 && (!jCharInterface.instance.pacifist || currentWorld == 1))
		{
			Vector3 playerPos = transform.position;
			float prev = playerPos.y;
			float curr = playerPos.y;

			while (curr - prev > SHAKE_OFF_DIST)
			{
				yield return null;
				prev = curr;
				curr = transform.position.y;
			}

			// Waits 2 scaled seconds, then clears the wiggle and calls KillDragon.
			float t = 0;
			while (t < BG_OBJECT_HACK_TIME)
			{
				yield return null;
				t += Time.deltaTime;
			}

			SineWave.SetWiggle(0.1f, 0f);
			SineWave.KillDragon(true);
		}

		if (jBGManager.m_instance)
		{
			jBGManager.m_instance.SetFallingBGObjs(false, false, true);
		}

        if (currentWorld != 5)
        {
            // Destroys each active segment's body 2 seconds from now, one segment per frame.
            foreach (jSpawnMangager.jStackedStage segment in jSpawnMangager.m_instance.ActiveStage)
            {
                Destroy(segment.Body, BG_OBJECT_HACK_TIME);
                yield return null;
            }
        }
	}

	/// <summary>
	/// Only queues the state; it has no effect until AttackUpdate next compares it with the current
	/// state.
	/// </summary>
	protected void ChangeAttackState(PlayerAttackState newState)
	{
		newAttackState = newState;
	}

	/// <summary>
	/// States without an entry, such as NONE, start nothing.
	/// </summary>
	protected virtual void StartAttackState(PlayerAttackState state, PlayerAttackState lastState)
	{
		StateFunctions func;
		if (StateToFunctions.TryGetValue(state, out func))
		{
			func.StartFunction(lastState);
		}
	}

	protected virtual void UpdateCurrentAttackState()
	{
		StateFunctions func;
		if (StateToFunctions.TryGetValue(currentAttackState, out func))
		{
			func.UpdateFunction();
		}
	}

	/// <summary>
	/// Returns false while paused. Otherwise a cached press queues STABBING. In STABBING itself the
	/// queued value equals the current one, so a press there starts no new stab.
	/// </summary>
	protected virtual bool DoAttackInput()
	{
		if (jUIControl.m_Instance.bPause)
		{
			return false;
		}

		bool doAttack = cachedAttackInput;
		if (doAttack)
		{
			ChangeAttackState(PlayerAttackState.STABBING);
		}
		
		return doAttack;
	}

	protected virtual void DoWiggleCheck()
	{
		// Example: with TimeUntilIntermittentWiggle 4 and no stabs, the head staggers the player
		// about every 4 seconds. StabsResetIntermittentWiggleTime lets each stab restart that
		// wait.
		if (timeSinceLastWiggle > data.TimeUntilIntermittentWiggle)
		{
			DoIntermittentWiggle();
			timeSinceLastWiggle = 0f;
		}
	}

	protected virtual void DoIntermittentWiggle()
	{
		DoWiggle(data.IntermittentWiggleTime, data.IntermittentWiggleSpeed, true);
	}

	protected virtual void DoDamageWiggle(float damageDealt)
	{
		// Curves are keyed on damage as a percent; for example, 0.12 is evaluated at 12. This
		// wiggle never staggers.
		float wiggleTime = data.DamageVsWiggleTime.Evaluate(damageDealt * 100f);
		float wiggleSpeed = data.DamageVsWiggleSpeed.Evaluate(damageDealt * 100f);

		DoWiggle(wiggleTime, wiggleSpeed, false);
	}

	/// <summary>
	/// Does nothing once the dragon is dead. A stagger queues LOSTBALANCE, which ignores attack
	/// input until balance is regained.
	/// </summary>
	protected virtual void DoWiggle(float wiggleTime, float wiggleSpeed, bool stagger = true)
	{
		if (hasDied || DragonHealth <= 0f)
			return;

		if (wiggleSpeed > WIGGLETHRESHOLD)
		{
			SineWave.SetWiggle(wiggleTime, wiggleSpeed);
		}

		if (stagger)
		{
			ChangeAttackState(PlayerAttackState.LOSTBALANCE);

			if (data.growlOnWiggle && !data.mouthGrowlBehavior && !blockGrowls)
			{
				PlayGrowlSFX(data.wiggleGrowlVol);
			}
		}
	}

	/// <summary>
	/// Egg counts of 1, 2 and 3 give multipliers of 1.2, 1.5 and 2; any other count leaves damage
	/// unchanged. Fabergé bonuses add 0.05 each, plus 0.15 for the complete set, so the total can
	/// reach 1.3. Example: base 0.1 with 2 eggs and FABERGE1 gives 0.1 × 1.5 × 1.05 = 0.1575, then
	/// times totalDamageMult.
	/// </summary>
	protected virtual float ApplyItemDamageModifiers(float initialDamage)
	{
		float damage = initialDamage;
		
		int eggs = jCharInterface.instance.eggsHeld;
		if (eggs == 1)
		{
			damage *= 1.2f;
		}
		else if (eggs == 2)
		{
			damage *= 1.5f;
		}
		else if (eggs == 3)
		{
			damage *= 2f;
		}
		// I know this is a boolean check, but I still want to use the >0 variable
		if (eggs > 0)
			jUIControl.m_Instance.HUD.DoEggFeedbackIfFilled();

		float mult = 1f;

		if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE1))
			mult += FAB_EGG_BONUS_PERCENT;
		if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE2))
			mult += FAB_EGG_BONUS_PERCENT;
		if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE3))
			mult += FAB_EGG_BONUS_PERCENT;
		if (LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.FABERGE_COMPLETE))
			mult += 3*FAB_EGG_BONUS_PERCENT;

		if (mult > 1)
		{
			UIFabEggManager.instance.DoFabEggFeedback();
			// Reports FABERGE_COMPLETE whichever egg gave the bonus.
			jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.FABERGE_COMPLETE, false);
		}

		damage *= mult;

		damage *= data.totalDamageMult;

		// An active cleaver that is not queued makes the stab deal 1, which is all of a full
		// health bar.
		if (!cleaverQueued && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.CLEAVER))
		{
			damage = 1f;
		}

		return damage;
	}

	protected virtual float CalcDamageDealt()
	{
		// The curve returns a percent from the time since the last stab; dividing by 100 turns it
		// into a health fraction. Example: 8 becomes 0.08.
		return ApplyItemDamageModifiers(jCharInterface.instance.HeadSequenceDamageDealt.Evaluate(timeSinceLastStab) / 100f);
	}

	/// <summary>
	/// While the dragon is alive it lowers health and plays the hit feedback. Once health is zero
	/// or below, each hit adds 1000 to the score. The punch sound plays in both cases.
	/// </summary>
	public virtual void DealDamage(float damage)
	{
		if (DragonHealth > 0f)
		{
			// subtract damage dealt
			DragonHealth -= damage;
			// update ui and such accordingly
			jUIControl.m_Instance.HUD.SetDragonHP(DragonHealth * 100f); 

			jMusic.m_instance.PlayStabSFX();

			DoDamageWiggle(damage);

			if (!data.mouthGrowlBehavior && !blockGrowls)
			{
				PlayGrowlSFX(data.DamageVsGrowlVolume.Evaluate(damage * 100f));
			}

			// BreatheFireThreshold is a percent; 20, for example, makes hits above 0.2 set off
			// IWasStabbed.
			if (damage > data.BreatheFireThreshold / 100f)
			{
				MyDragonHead.IWasStabbed(2f);
			}
		}
		else
		{
			// if dragon was already dead when we stabbed, give us bonus points.
			LanteRia.Singleton<BillOfSale>.instance.AddToScore(1000, true);


			if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 5 || LanteRia.Singleton<LoadingManager>.instance.currentWorld == 6)
				jMusic.m_instance.PlayShadowComboSFX();
			else
				jMusic.m_instance.PlayBonusStabSFX();
		}
		jCharInterface.instance._audioSource.PlayOneShot(jCharInterface.instance.SFXPunchDragon);
	}

	/// <summary>
	/// The Start callback receives the state being left.
	/// </summary>
	protected class StateFunctions
	{
		public Action<PlayerAttackState> StartFunction;
		public Action UpdateFunction;
	}

	private void Landing_Start(PlayerAttackState oldState)
	{
		PlayerAnimation.Play("DRG-DragonLanding");
		if (BootsAnimation != null)
			BootsAnimation.Play("DRG-DragonLanding");

		// Clears itself before queuing RAISED so that the handler does not fire on later clips.
		PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
		{
			PlayerAnimation.animationCompleteDelegate = null;
			ChangeAttackState(PlayerAttackState.RAISED);
		};


	}

	private void Landing_Update()
	{
		DoAttackInput();
	}

	private void Raising_Start(PlayerAttackState oldState)
	{
		// After a short stab, the player returns to the raised pose with the short stab-up clip.
		if (didShortStab)
		{
			PlayerAnimation.Play("DRG-ShortStabUp");
			if (BootsAnimation != null)
				BootsAnimation.Play("DRG-ShortStabUp");
			if (whichChar == Character.Syd)
			{
				Aura.Larry_DRG_ShortStabUp();
			}
		}
		else
		{
			PlayerAnimation.Play("DRG-StabUp");
			if (BootsAnimation != null)
				BootsAnimation.Play("DRG-StabUp");
			if (whichChar == Character.Syd)
			{
				Aura.Larry_DRG_StabUp();
			}
		}
		PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
		{
			PlayerAnimation.animationCompleteDelegate = null;
			ChangeAttackState(PlayerAttackState.RAISED);
		};
	}

	private void Raising_Update()
	{
		DoAttackInput();
	}

	private void Raised_Start(PlayerAttackState oldState)
	{
		// Sets no completion handler; the pose holds until a stab or a stagger.
		PlayerAnimation.Play("DRG-SwordRaised");
		if (BootsAnimation != null)
			BootsAnimation.Play("DRG-SwordRaised");
		if (whichChar == Character.Syd)
		{
			Aura.Larry_DRG_SwordRaised();
			Aura.FireEffectIntensity(2f);
		}
	}


	private void Raised_Update()
	{
		DoAttackInput();
	}

	private void Stabbing_Start(PlayerAttackState oldState)
	{
		// use cleaver eagerly
		if (!cleaverCanHitNormal && !cleaverQueued && DragonHealth > 0f && LanteRia.Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.CLEAVER))
		{
			jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.CLEAVER, false);
			cleaverQueued = true;
			StartCoroutine(CleaverUsedCo());
		}

		// Stabs that follow quickly are short. Example: with TimeToShortStab 0.3, a stab 0.2
		// seconds after the last one plays DRG-ShortStab.
		if (timeSinceLastStab < data.TimeToShortStab)
		{
			PlayerAnimation.Play("DRG-ShortStab");
			if (BootsAnimation != null)
				BootsAnimation.Play("DRG-ShortStab");
			didShortStab = true;
		}
		else
		{
			PlayerAnimation.Play("DRG-Stab");
			if (BootsAnimation != null)
				BootsAnimation.Play("DRG-Stab");
			didShortStab = false;
		}
		PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
		{

			// Clears the animator's event handler as well as the completion handler before moving
			// to STABBED.
			PlayerAnimation.Animator.AnimationEventTriggered = null;
			PlayerAnimation.animationCompleteDelegate = null;
			ChangeAttackState(PlayerAttackState.STABBED);
		};

		if (whichChar == Character.Syd)
		{
			Aura.Larry_DRG_ShortStab();
		}

		// When the cleaver is queued, the damage arrives from CleaverUsedCo instead.
		if (!cleaverQueued)
			DealDamage(CalcDamageDealt());

		timeSinceLastStab = 0f;
		if (data.StabsResetIntermittentWiggleTime)
		{
			timeSinceLastWiggle = 0f;
		}

		// Any stab clears pacifist, which DoJumpOff reads.
		jCharInterface.instance.pacifist = false;
	}

	// wait before using up our cleaver powerup - this helps reduce the amount of erroneous triggers
	private IEnumerator CleaverUsedCo()
	{
		// Waits in scaled time, then deals 1. If the dragon has already died, DealDamage gives the
		// dead-dragon bonus instead.
		float t = 0;
		while (t < CLEAVER_DELAY)
		{
			yield return null;
			t += Time.deltaTime;
		}
		cleaverQueued = false;
		DealDamage(1f);
	}

	private void Stabbing_Update()
	{
		DoAttackInput();
	}

	private void Stabbed_Start(PlayerAttackState oldState)
	{
		if (whichChar == Character.Syd)
		{
			Aura.ResetFireEffectIntensity();
		}
		// Moves on to RAISING at once, so STABBED lasts only until the next AttackUpdate.
		ChangeAttackState(PlayerAttackState.RAISING);
	}

	private void Stabbed_Update()
	{
		DoAttackInput();
	}

	private void LostBalance_Start(PlayerAttackState oldState)
	{
		PlayerAnimation.Play("DRG-LosingBalance");
		if (BootsAnimation != null)
			BootsAnimation.Play("DRG-LosingBalance");
		// Does not clear itself; RegainBalance_Start replaces it with its own handler.
		PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
		{
			ChangeAttackState(PlayerAttackState.REGAINBALANCE);
		};

		if (whichChar == Character.Syd)
		{
			Aura.Larry_DRG_LosingBalance();
			Aura.ResetFireEffectIntensity();
		}
	}

	/// <summary>
	/// Empty on purpose: attack input is ignored while losing balance.
	/// </summary>
	private void LostBalance_Update()
	{
	}

	protected virtual void RegainBalance_Start(PlayerAttackState oldState)
	{
		PlayerAnimation.Play("DRG-SwordUp");
		if (BootsAnimation != null)
			BootsAnimation.Play("DRG-SwordUp");
		PlayerAnimation.animationCompleteDelegate = (sprite, clipId) =>
		{
			ChangeAttackState(PlayerAttackState.RAISED);
		};

		if (whichChar == Character.Syd)
		{
			Aura.Larry_DRG_SwordUp();
			Aura.FireEffectIntensity(2f);
		}

		// Both timers restart, so the next stab is timed from here and the next intermittent
		// wiggle waits its full interval.
		timeSinceLastStab = 0f;
		timeSinceLastWiggle = 0f;
	}

	protected void RegainBalance_Update()
	{
		// Attack input is accepted while regaining balance.
		DoAttackInput();
	}
}
