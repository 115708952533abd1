/*
 * Spawns level content for a side-scrolling run over a series of dragon bodies. It parses each
 * dragon's XML stage data into per-segment stacks, then pops from those stacks and spawns as the
 * player advances. LoadWorld fills StageDict, SetActiveStage picks one dragon's segment array, and
 * SetupTriggers primes the first entry of every stack. While the character runs, Update then
 * drives distance spawns, random frequency spawns, body-wave triggers and single spawns each
 * frame. NextSegment joins the next body to the right edge of the previous one, and between
 * dragons a skydive coroutine spawns top-down layers until StartLanding switches the run to a new
 * dragon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LanteRia;
using PathologicalGames;
using UnityEngine;

public class jSpawnMangager : MonoBehaviour
{
	/// <summary>
	/// Set once the dragons run in this world match moonAccessSequence exactly;
	/// CheckMoonSecretAccess never resets it.
	/// </summary>
	public static bool queueMoonSecretAccess;

	public static bool moonSecretAccess;

	/// <summary>
	/// Used as currentDragonName instead of the stage's dragon when the game state is LevelEditor.
	/// </summary>
	[SerializeField]
	private string simulateDragon = "1-1";

	/// <summary>
	/// Extra margin beyond the camera's right edge within which a queued distance item is spawned.
	/// </summary>
	[Header("New Lorvotia Stuff")]
	[SerializeField]
	private float spawnDist = 100f;

	/// <summary>
	/// An item is only considered once its x is closer than this to the player's x, before the
	/// camera-edge test runs.
	/// </summary>
	[SerializeField]
	private float checkPlayerDist = 1000f;

	/// <summary>
	/// Margin added to the frustum edge for items without a tk2dSprite; items with a sprite use
	/// their bounds' x extent instead.
	/// </summary>
	[SerializeField]
	private float nonSpriteBuffer = 100f;

	/// <summary>
	/// Distance from the player at which each top-down layer is placed during a skydive.
	/// </summary>
	[SerializeField]
	private float TDSpawnDist = 2000f;

	/// <summary>
	/// The skydive layer loop stops once the character's distance to the next world is at or below
	/// this.
	/// </summary>
	[SerializeField]
	private float spawnTDDistToNextWorld = 1000f;

	/// <summary>
	/// The first skydive layer is spawned only when the distance to the next world exceeds this.
	/// </summary>
	[SerializeField]
	private float spawnTDDistJumpOff = 2000f;

	public const float DIST_TO_GRAVITY = 299f;

	public string LevelName;

	[Header("Old J Stuff - Don't touch or the game will break!")]
	[SerializeField]
	private bool bLevelEditor;

	[SerializeField]
	private jSineWave m_pSineWave;

	[SerializeField]
	private Camera m_pMainCam;

	[HideInInspector]
	public jStackedStage[] ActiveStage;

	[HideInInspector]
	public GameObject[] DragonsInLevel;

	[HideInInspector]
	public int nCurSegment;

	[HideInInspector]
	public jDragComplete StartingDragon;

	[HideInInspector]
	public string currentDragonName;

	/// <summary>
	/// Maps a dragon object's name to its parsed segments; filled by LoadAllLevelData and set to
	/// null by UnloadWorld.
	/// </summary>
	private Dictionary<string, jStackedStage[]> StageDict;

	public static jSpawnMangager m_instance;

	/// <summary>
	/// Counts landings in this world; SpawnTDLayers adds no more layers once it reaches 3, and
	/// World-1 starts it at 1.
	/// </summary>
	private int numDragonsRanThisWorld;

	/// <summary>
	/// Twice the movement component's speed limits, read in Start and used to scale the frequency
	/// timer by horizontal speed.
	/// </summary>
	private float minCharMoveSpeed;

	private float maxCharMoveSpeed;

	[Header("Moon Dragon Secret Access")]
	[SerializeField]
	private List<string> moonAccessSequence = new List<string> { "1-1", "1-2", "1-4", "2-4", "2-3", "2-1" };

	/// <summary>
	/// Names of the dragons run so far, appended in run order by SetCurrentDragonName.
	/// </summary>
	private List<string> dragonsRunList;

	private const string FAB_EGG = "FabEgg";

	private const string FAB_EGG_B = "FabEgg B";

	private const string FAB_EGG_C = "FabEgg C";

	private const string START_NEXT_SEGMENT = "StartNextSegement";

	/// <summary>
	/// Added to segment start distances by GetStartNextSegmentDistance when an offscreen estimate
	/// is requested.
	/// </summary>
	private const float SPAWN_OFFSECREEN_DIST = 377f;

	/// <summary>
	/// Half-width of the camera view at the player's start depth, recomputed every running frame
	/// and used to place frequency and single spawns ahead of the view.
	/// </summary>
	private float frustumPos;

	public const float DONT_SPAWN_DIST = 400f;

	/// <summary>
	/// Z rotation of the previous body's last visible segment, applied to the next body so it
	/// continues at the same angle.
	/// </summary>
	private float prevZRot;

	/// <summary>
	/// Distance item popped from SpawnStack that is waiting for the camera edge to reach it; its
	/// spawnPos already includes the body offset.
	/// </summary>
	private jStackableItem nextItem;

	[HideInInspector]
	public jFreqSpawnData.jPrefabFreq[] curFreqItems;

	/// <summary>
	/// True while the current segment's SpawnStack may still hold items; PreloadItem clears it when
	/// the stack is empty.
	/// </summary>
	private bool bDistSpawns;

	/// <summary>
	/// Accumulates speed-scaled time; DoSpawns rolls the frequency spawns each time it passes 0.5
	/// and then resets it.
	/// </summary>
	private float FreqTimer;

	private bool bDoSpawns = true;

	private const float MIN_FREQ_SPAWN_SCALE = 0.5f;

	[SerializeField]
	private LayerMask CamHaxMask;

	/// <summary>
	/// Next pending trigger of each kind, popped from the stages. The matching b flags say whether
	/// one is pending, and bFreq, bBodyTrig and bSingleSpawns stay on while either the distance
	/// flag or the time flag of their group is on.
	/// </summary>
	private jFreqSpawnData DistTrigger;

	private jFreqSpawnData TimeTrigger;

	private bool bTimeFreq;

	private bool bDistFreq;

	private bool bFreq;

	private jBodyTriggerData BodyDistTrigger;

	private jBodyTriggerData BodyTimeTrigger;

	private bool bBodyTime;

	private bool bBodyDist;

	private bool bBodyTrig;

	private jSingleSpawnData NextSingleDist;

	private jSingleSpawnData NextSingleTime;

	private bool bSingleSpawns;

	private bool bSingleTime;

	private bool bSingleDist;

	[HideInInspector]
	public Transform TopDowns;

	/// <summary>
	/// Layers spawned during this skydive; StopTDLayers fades them on landing.
	/// </summary>
	private List<jTopDown3D> TDDragLayers;

	public const float DRAGON_SPAWN_DIST = 800f;

	private List<GameObject> availDrags;

	private Coroutine TDLayerRoutine;

	private int spawnSpecialCaseStartingOn = 1;

	/// <summary>
	/// Each layer whose running count is a multiple of this gets the special-case flag; at 1, every
	/// layer does.
	/// </summary>
	private int spawnSpecialCaseEvery = 1;

	[HideInInspector]
	public bool useTopDownSpecialCase;

	private int topdownLayerCounter;

	private const string ANDRETTI_PREFAB_NAME = "TD_Andretti";

	private Transform andrettiTD;

	/// <summary>
	/// Set by StartLanding; once true, further landings exit early outside worlds 3, 5 and 6.
	/// </summary>
	private bool bDragonCreated;

	private bool bDirtyDistTrip;

	/// <summary>
	/// Dragons passed to RegisterDragon; ClearDragonsInWorld destroys them all.
	/// </summary>
	private List<GameObject> currentlySpawnedDragons;

	/// <summary>
	/// True from the start of a StartLanding run that passes its early exit until the first segment
	/// has been spawned.
	/// </summary>
	public static bool doingLandingCoroutine = false;

	/// <summary>
	/// Publishes this component as the shared instance; OnDestroy clears it, so stale lookups read
	/// null.
	/// </summary>
	private void Awake()
	{
		m_instance = this;
	}

	private void OnDestroy()
	{
		m_instance = null;
	}

	/// <summary>
	/// Caches the doubled speed limits and creates the lists; jCharInterface.instance must already
	/// exist.
	/// </summary>
	private void Start()
	{
		minCharMoveSpeed = jCharInterface.instance.movement.MinCharSpeed * 2f;
		maxCharMoveSpeed = jCharInterface.instance.movement.MaxCharSpeed * 2f;
		dragonsRunList = new List<string>();
		currentlySpawnedDragons = new List<GameObject>();
	}

	/// <summary>
	/// Skips all spawning while the loading manager reports loading, and in any movement mode other
	/// than RUN, BOSS and PREBOSS. In BOSS mode the triggers keep firing, but DoSpawns does not
	/// run.
	/// </summary>
	private void Update()
	{
		if (LanteRia.Singleton<LoadingManager>.instance != null && LanteRia.Singleton<LoadingManager>.instance.isLoading)
		{
			return;
		}
		jBaseMovement.eMovementMode movementMode = jCharInterface.instance.movement.movementMode;
		if (movementMode == jBaseMovement.eMovementMode.RUN || movementMode == jBaseMovement.eMovementMode.BOSS || movementMode == jBaseMovement.eMovementMode.PREBOSS)
		{
			frustumPos = CalcFrustumRight(jCharInterface.instance.startPosition.z);
			if (bFreq)
			{
				FreqUpdate();
			}
			if (bBodyTrig)
			{
				BodyTrigUpdate();
			}
			if (bSingleSpawns)
			{
				SingleSpawnUpdate();
			}
			if (movementMode != jBaseMovement.eMovementMode.BOSS && bDoSpawns)
			{
				DoSpawns();
			}
		}
	}

	/// <summary>
	/// Records which dragon is now being run, stores progress flags for particular dragons, and
	/// feeds the moon check. A name containing "Dragon" loses its first six characters, so
	/// "Dragon1-2" becomes "1-2", the form used in moonAccessSequence.
	/// </summary>
	public void SetCurrentDragonName()
	{
		currentDragonName = ((LoadingManager.CurrentGameState == GameState.LevelEditor) ? simulateDragon : ActiveStage[0].szActiveDragon);
		if (currentDragonName.Contains("Dragon"))
		{
			currentDragonName = currentDragonName.Substring("Dragon".Length);
		}
		if (currentDragonName == "Moon")
		{
			SavedGameManager.instance.StoreHasSeenMoon(true);
		}
		else if (currentDragonName == "Faberge")
		{
			SavedGameManager.instance.StoreHasSeenBelcalis(true);
		}
		else if ((currentDragonName == "6-1" || currentDragonName == "6-2") && LoadingManager.CurrentGameState != GameState.LevelEditor)
		{
			SavedGameManager.instance.StoreHasSeenEarthsCore(true);
		}
		dragonsRunList.Add(currentDragonName);
		CheckMoonSecretAccess();
	}

	/// <summary>
	/// Compares only when the run list has exactly as many entries as the sequence, so one wrong
	/// name in the first six runs means it can never match later. Example: running 1-1, 1-2, 1-4,
	/// 2-4, 2-3, 2-1 in that order queues access and plays the upgrade sound once.
	/// </summary>
	private void CheckMoonSecretAccess()
	{
		if (queueMoonSecretAccess || dragonsRunList.Count != moonAccessSequence.Count)
		{
			return;
		}
		for (int i = 0; i < dragonsRunList.Count; i++)
		{
			if (dragonsRunList[i] != moonAccessSequence[i])
			{
				return;
			}
		}
		queueMoonSecretAccess = true;
		jMusic.m_instance.PlayMiscOneShot(jMusic.m_instance.sound.sfxUpgrade);
	}

	/// <summary>
	/// Returns the index of the first active segment whose remaining SpawnStack holds any of the
	/// three egg prefabs, together with that item's position, or -1 and Vector3.zero when none
	/// does. Items already popped by PreloadItem are not seen, and positions still in a stack have
	/// no body offset added.
	/// </summary>
	public int GetActiveSceneFabEggChunk(out Vector3 eggPos)
	{
		int chunkIndex = 0;
		jStackedStage[] activeStage = ActiveStage;
		foreach (jStackedStage jStackedStage in activeStage)
		{
			foreach (jStackableItem spawn in jStackedStage.SpawnStack)
			{
				if (spawn.prefabRef.name == "FabEgg" || spawn.prefabRef.name == "FabEgg B" || spawn.prefabRef.name == "FabEgg C")
				{
					eggPos = spawn.spawnPos;
					return chunkIndex;
				}
			}
			chunkIndex++;
		}
		eggPos = Vector3.zero;
		return -1;
	}

	/// <summary>
	/// Finds the trigger distance of the StartNextSegement single spawn in a segment, and returns 0
	/// when fewer than three segments are active. If several entries match, the last one enumerated
	/// wins. If none remain in the stack, the already popped NextSingleDist is checked, because
	/// SetupTriggers removes the top entry. Example: a trigger at 1200 plus the estimate gives 1200
	/// + 377 = 1577.
	/// </summary>
	public float GetStartNextSegmentDistance(int chunkNum, bool includeOffscreenEstimate = true)
	{
		if (ActiveStage == null || ActiveStage.Length < 3)
		{
			return 0f;
		}
		float distance = 0f;
		foreach (jSingleSpawnData singleDistStack in ActiveStage[chunkNum].SingleDistStack)
		{
			if (singleDistStack.prefabName == "StartNextSegement")
			{
				distance = singleDistStack.triggerCond;
			}
		}
		if (distance == 0f && NextSingleDist.prefabName == "StartNextSegement")
		{
			distance = NextSingleDist.triggerCond;
		}
		if (includeOffscreenEstimate)
		{
			distance += 377f;
		}
		return distance;
	}

	/// <summary>
	/// Measures a segment body from the Left marker of its first child to the Right marker of its
	/// last child, as a world-space vector.
	/// </summary>
	public Vector3 GetChunkLength(int chunkNum)
	{
		Transform transform = ActiveStage[chunkNum].Body.transform;
		Transform left = transform.GetChild(0).GetComponent<jBuilderSegement>().Left;
		Transform right = transform.GetChild(transform.childCount - 1).GetComponent<jBuilderSegement>().Right;
		return right.position - left.position;
	}

	/// <summary>
	/// Order matters: the index is raised first so that SetupBody can read the previous body at
	/// nCurSegment - 1, and SetupTriggers then primes the new segment's distance stacks. In world 5
	/// the background also advances a phase.
	/// </summary>
	public void NextSegment()
	{
		nCurSegment++;
		SetupBody();
		SetupTriggers();
		if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 5)
		{
			LanteRia.Singleton<EarthNightBG>.instance.NextPhase(false, true);
		}
	}

	private void SetupBody()
	{
		Transform rightEdge = null;
		Transform prevBody = ActiveStage[nCurSegment - 1].Body.transform;
		// Walks the previous body's children from the last one backward, deactivating each whose
		// first child is inactive, and stops at the first visible one; that child's Right marker
		// becomes the join point.
		for (int i = prevBody.childCount - 1; i > -1; i--)
		{
			if (prevBody.GetChild(i).GetChild(0).gameObject.activeSelf)
			{
				rightEdge = prevBody.GetChild(i).GetComponent<jBuilderSegement>().Right;
				break;
			}
			prevBody.GetChild(i).gameObject.SetActive(false);
		}
		// x and z come from the marker but y comes from its parent segment, so the new body starts
		// at that segment's height.
		Vector3 position = new Vector3(rightEdge.position.x, rightEdge.parent.position.y, rightEdge.position.z);
		prevZRot = rightEdge.parent.rotation.eulerAngles.z;
		// The stage's Body is replaced by the spawned instance, parented under the previous body,
		// so later position reads use the placed object.
		ActiveStage[nCurSegment].Body = PoolManager.Pools[LevelName].Spawn(ActiveStage[nCurSegment].Body.transform, position, Quaternion.identity, prevBody).gameObject;
		// Rotating about the joining segment's origin by its z angle makes the new body continue
		// the previous slope; a last segment tilted 10 degrees tilts the whole new body 10 degrees
		// around that point.
		ActiveStage[nCurSegment].Body.transform.RotateAround(rightEdge.parent.position, Vector3.forward, prevZRot);
	}

	/// <summary>
	/// Handles two kinds of spawn each frame: the single queued distance item, and the timed random
	/// rolls over curFreqItems.
	/// </summary>
	private void DoSpawns()
	{
		if (bDistSpawns)
		{
			if (nextItem == null)
			{
				PreloadItem();
			}
			if (nextItem != null)
			{
				Vector3 position = jCharInterface.instance._transform.position;
				// The player-distance check gates the camera-edge test below.
				if (nextItem.spawnPos.x < position.x + checkPlayerDist)
				{
					// The spawn edge is the camera x plus the view half-width at the item's depth,
					// plus the sprite's half-width or nonSpriteBuffer. Example: camera x 5000,
					// half-width 1000, sprite extent 50 and spawnDist 100 spawn the item once its
					// x is at most 6150.
					float spawnEdge = m_pMainCam.transform.position.x + ((nextItem.spriteRef != null) ? (CalcFrustumRight(nextItem.spawnPos.z) + nextItem.spriteRef.GetBounds().extents.x) : (CalcFrustumRight(nextItem.spawnPos.z) + nonSpriteBuffer));
					if (nextItem.spawnPos.x <= spawnEdge + spawnDist)
					{
						// An item 400 or more above the player is consumed without spawning,
						// because nextItem is cleared either way.
						if (nextItem.spawnPos.y < position.y + 400f)
						{
							PoolManager.Pools[GetPoolName(nextItem.prefabRef)].Spawn(nextItem.prefabRef, new Vector3(nextItem.spawnPos.x, nextItem.spawnPos.y, nextItem.spawnPos.z), Quaternion.identity);
						}
						nextItem = null;
					}
				}
			}
		}
		// Mathf.Lerp clamps its factor, so the scale stays between 0.5 and 1. Example: speed
		// limits of 10 and 30 and a velocity of 20 give a factor of 0.5 and a scale of 0.75, so
		// rolls happen about every 0.5 / 0.75 ≈ 0.67 s.
		float speedScale = Mathf.Lerp(0.5f, 1f, (jCharInterface.instance._rigidbody.velocity.x - minCharMoveSpeed) / (maxCharMoveSpeed - minCharMoveSpeed));
		FreqTimer += Time.deltaTime * speedScale;
		if (!(FreqTimer > 0.5f))
		{
			return;
		}
		FreqTimer = 0f;
		if (curFreqItems != null)
		{
			jFreqSpawnData.jPrefabFreq[] array = curFreqItems;
			foreach (jFreqSpawnData.jPrefabFreq jPrefabFreq in array)
			{
				// Random.Range with ints excludes its upper bound, so roll is 0 to 99, and a spawn
				// needs roll + chance above 100; a chanceToSpawn of 30 passes for rolls 71 to 99,
				// which is 29 of 100 values.
				int roll = UnityEngine.Random.Range(0, 100);
				if (roll + jPrefabFreq.chanceToSpawn <= 100)
				{
					continue;
				}
				// The ray starts 100 beyond the right view edge and 700 above the camera, just in
				// front of the current body in z, and searches downward up to 3000 for ground.
				Vector3 origin = new Vector3(m_pMainCam.transform.position.x + frustumPos + 100f, m_pMainCam.transform.position.y + 700f, ActiveStage[nCurSegment].Body.transform.position.z - 5f);
				Physics.Raycast(origin, Vector3.down, out var hitInfo, 3000f, CamHaxMask);
				// When the ray hits nothing, this entry spawns nothing.
				if (hitInfo.collider != null)
				{
					origin.y = hitInfo.point.y + (float)jPrefabFreq.heightAdjust;
					// Prefabs without jEnemyFloater are raised a further 25 above the hit point.
					if (!jPrefabFreq.prefabRef.GetComponent<jEnemyFloater>())
					{
						origin.y += 25f;
					}
					PoolManager.Pools[GetPoolName(jPrefabFreq.prefabRef)].Spawn(jPrefabFreq.prefabRef, origin, Quaternion.identity);
				}
			}
		}
	}

	/// <summary>
	/// Prefabs whose name starts with "PU" live in the Persistent pool; all others live in the pool
	/// named after the level.
	/// </summary>
	public string GetPoolName(Transform prefabRef)
	{
		if (prefabRef.name.StartsWith("PU"))
		{
			return "Persistent";
		}
		return LevelName;
	}

	/// <summary>
	/// Applies the same rule to a prefab name; used while resolving names from stage data.
	/// </summary>
	private string GetPoolName(string prefabRef)
	{
		if (prefabRef.StartsWith("PU"))
		{
			return "Persistent";
		}
		return LevelName;
	}

	/// <summary>
	/// Turns off every per-frame spawn path; the next SetupTriggers call turns them back on.
	/// </summary>
	public void StopSpawns()
	{
		bFreq = false;
		bBodyTrig = false;
		bDoSpawns = false;
		bSingleSpawns = false;
	}

	/// <summary>
	/// Pops the next distance item of the current segment and shifts its stored position by the
	/// body's position. An empty stack ends distance spawns for the segment.
	/// </summary>
	private void PreloadItem()
	{
		if (ActiveStage[nCurSegment].SpawnStack.Count() > 0)
		{
			nextItem = ActiveStage[nCurSegment].SpawnStack.Pop();
		}
		else
		{
			bDistSpawns = false;
			nextItem = null;
			return;
		}
		nextItem.spawnPos += ActiveStage[nCurSegment].Body.transform.position;
	}

	/// <summary>
	/// Swaps curFreqItems when the player passes a distance trigger or the dragon timer passes a
	/// time trigger, then pops the next trigger. Distance is measured from the current body with a
	/// margin of 100: triggerCond 500 with the body at x 2000 fires once the player is beyond 2600.
	/// Time triggers come only from segment 0, since SetupTriggers loads them only there. If both
	/// fire in one frame, the time trigger's set wins because it is applied last.
	/// </summary>
	private void FreqUpdate()
	{
		if (bDistFreq && jCharInterface.instance.transform.position.x > DistTrigger.triggerCond + 100f + ActiveStage[nCurSegment].Body.transform.position.x)
		{
			curFreqItems = DistTrigger.prefabFrequencies;
			if (ActiveStage[nCurSegment].DistFreqStack.Count > 0)
			{
				DistTrigger = ActiveStage[nCurSegment].DistFreqStack.Pop();
			}
			else
			{
				bDistFreq = false;
				DistTrigger = null;
				if (!bTimeFreq)
				{
					bFreq = false;
				}
			}
		}
		if (bTimeFreq && jCharInterface.instance.timeThisDragon > TimeTrigger.triggerCond)
		{
			curFreqItems = TimeTrigger.prefabFrequencies;
			// Returning here skips the cleanup for an exhausted time stack below.
			if (ActiveStage[0].TimeFreqStack.Count > 0)
			{
				TimeTrigger = ActiveStage[0].TimeFreqStack.Pop();
				return;
			}
			bTimeFreq = false;
			TimeTrigger = null;
			if (!bDistFreq)
			{
				bFreq = false;
			}
		}
	}

	/// <summary>
	/// Applies sine-wave changes from body triggers, using the same distance and time rules as
	/// FreqUpdate. ANGLE entries match no case in the switch and have no effect here.
	/// </summary>
	private void BodyTrigUpdate()
	{
		if (bBodyDist && jCharInterface.instance.transform.position.x > BodyDistTrigger.triggerCond + 100f + ActiveStage[nCurSegment].Body.transform.position.x)
		{
			jBodyTriggerData.jBodyTrigger[] bodyTriggers = BodyDistTrigger.BodyTriggers;
			foreach (jBodyTriggerData.jBodyTrigger jBodyTrigger in bodyTriggers)
			{
				switch (jBodyTrigger.triggerType)
				{
				case jBodyTriggerData.jBodyTrigger.TriggerTypes.WAVE_AMP:
					m_pSineWave.SetAmp(jBodyTrigger.value, jBodyTrigger.time);
					break;
				case jBodyTriggerData.jBodyTrigger.TriggerTypes.WIGGLE:
					// SetWiggle takes time before value, unlike SetAmp and SetSpeed.
					m_pSineWave.SetWiggle(jBodyTrigger.time, jBodyTrigger.value);
					break;
				case jBodyTriggerData.jBodyTrigger.TriggerTypes.WAVE_SPEED:
					m_pSineWave.SetSpeed(jBodyTrigger.value, jBodyTrigger.time);
					break;
				}
			}
			if (ActiveStage[nCurSegment].DistBodyStack.Count > 0)
			{
				BodyDistTrigger = ActiveStage[nCurSegment].DistBodyStack.Pop();
			}
			else
			{
				bBodyDist = false;
				BodyDistTrigger = null;
				if (!bBodyTime)
				{
					bBodyTrig = false;
				}
			}
		}
		// Time triggers use the dragon timer and the segment 0 stack.
		if (!bBodyTime || !(jCharInterface.instance.timeThisDragon > BodyTimeTrigger.triggerCond))
		{
			return;
		}
		jBodyTriggerData.jBodyTrigger[] timeBodyTriggers = BodyTimeTrigger.BodyTriggers;
		foreach (jBodyTriggerData.jBodyTrigger timeBodyTrigger in timeBodyTriggers)
		{
			switch (timeBodyTrigger.triggerType)
			{
			case jBodyTriggerData.jBodyTrigger.TriggerTypes.WAVE_AMP:
				m_pSineWave.SetAmp(timeBodyTrigger.value, timeBodyTrigger.time);
				break;
			case jBodyTriggerData.jBodyTrigger.TriggerTypes.WIGGLE:
				m_pSineWave.SetWiggle(timeBodyTrigger.time, timeBodyTrigger.value);
				break;
			case jBodyTriggerData.jBodyTrigger.TriggerTypes.WAVE_SPEED:
				m_pSineWave.SetSpeed(timeBodyTrigger.value, timeBodyTrigger.time);
				break;
			}
		}
		if (ActiveStage[0].TimeBodyStack.Count > 0)
		{
			BodyTimeTrigger = ActiveStage[0].TimeBodyStack.Pop();
			return;
		}
		bBodyTime = false;
		BodyTimeTrigger = null;
		if (!bBodyDist)
		{
			bBodyTrig = false;
		}
	}

	/// <summary>
	/// Spawns one prefab per trigger at ground height ahead of the view: 300 past the right edge
	/// for distance triggers and 100 past it for time triggers. Each trigger then pops its next
	/// entry or clears its flag, and bSingleSpawns stays on until both kinds run out.
	/// </summary>
	private void SingleSpawnUpdate()
	{
		if (bSingleDist && jCharInterface.instance.transform.position.x > NextSingleDist.triggerCond + 100f + ActiveStage[nCurSegment].Body.transform.position.x)
		{
			Vector3 origin = new Vector3(m_pMainCam.transform.position.x + frustumPos + 300f, m_pMainCam.transform.position.y + 700f, ActiveStage[nCurSegment].Body.transform.position.z - 5f);
			Physics.Raycast(origin, Vector3.down, out var hitInfo, 3000f, CamHaxMask);
			origin.y = hitInfo.point.y + (float)NextSingleDist.heightAdjust;
			PoolManager.Pools[GetPoolName(NextSingleDist.prefabRef)].Spawn(NextSingleDist.prefabRef, origin, Quaternion.identity);
			if (ActiveStage[nCurSegment].SingleDistStack != null && ActiveStage[nCurSegment].SingleDistStack.Count() > 0)
			{
				NextSingleDist = ActiveStage[nCurSegment].SingleDistStack.Pop();
			}
			else
			{
				NextSingleDist = null;
				bSingleDist = false;
				if (!bSingleTime)
				{
					bSingleSpawns = false;
				}
			}
		}
		if (!bSingleTime || !(jCharInterface.instance.timeThisDragon > NextSingleTime.triggerCond))
		{
			return;
		}
		Vector3 timeOrigin = new Vector3(m_pMainCam.transform.position.x + frustumPos + 100f, m_pMainCam.transform.position.y + 700f, ActiveStage[nCurSegment].Body.transform.position.z - 5f);
		Physics.Raycast(timeOrigin, Vector3.down, out var timeHitInfo, 3000f, CamHaxMask);
		timeOrigin.y = timeHitInfo.point.y + (float)NextSingleTime.heightAdjust;
		PoolManager.Pools[GetPoolName(NextSingleTime.prefabRef)].Spawn(NextSingleTime.prefabRef, timeOrigin, Quaternion.identity);
		if (ActiveStage[0].SingleTimeStack != null && ActiveStage[0].SingleTimeStack.Count() > 0)
		{
			NextSingleTime = ActiveStage[0].SingleTimeStack.Pop();
			return;
		}
		NextSingleTime = null;
		bSingleTime = false;
		if (!bSingleDist)
		{
			bSingleSpawns = false;
		}
	}

	/// <summary>
	/// Returns the half-width of the camera view at world depth _fLayerDist. The player z terms
	/// cancel, leaving (_fLayerDist - camera z) times the tangent of half the vertical FOV in
	/// radians, times the aspect. Example: a camera at z -1000, a layer at 0, a 60 degree FOV and a
	/// 16:9 aspect give 1000 * 0.577 * 1.778 ≈ 1026.
	/// </summary>
	public float CalcFrustumRight(float _fLayerDist)
	{
		return (jCharInterface.instance._transform.position.z - m_pMainCam.transform.position.z + (_fLayerDist - jCharInterface.instance._transform.position.z)) * Mathf.Tan(m_pMainCam.fieldOfView * 0.5f * 0.017453292f) * m_pMainCam.aspect;
	}

	/// <summary>
	/// Starts the layer coroutine before switching the character to DIVE and the camera to SKYDIVE;
	/// the coroutine handle is kept so that StopTDLayers can end it.
	/// </summary>
	public void StartSkyDive()
	{
		TDLayerRoutine = StartCoroutine(SpawnTDLayers());
		jCharInterface.instance.ChangeMovementState(jBaseMovement.eMovementMode.DIVE);
		CameraManager.instance.ChangeCamState(CameraState.SKYDIVE);
	}

	/// <summary>
	/// Fills the fall with top-down dragon layers until three dragons have been run in this world
	/// or the next world is near, then turns the end-of-world speed boost on. In worlds 3, 5 and 6
	/// it only resets the counter and turns the boost off.
	/// </summary>
	private IEnumerator SpawnTDLayers()
	{
		topdownLayerCounter = 0;
		jCharInterface.instance.movement.endOfWorldSpeedBoostOn = false;
		if (LanteRia.Singleton<LoadingManager>.instance.currentWorld == 3 || LanteRia.Singleton<LoadingManager>.instance.currentWorld == 5 || LanteRia.Singleton<LoadingManager>.instance.currentWorld == 6)
		{
			yield break;
		}
		TDDragLayers = new List<jTopDown3D>();
		availDrags = new List<GameObject>();
		GameObject[] dragonsInLevel = DragonsInLevel;
		// Only dragons not yet removed by RemoveDrag are offered to layers.
		foreach (GameObject gameObject in dragonsInLevel)
		{
			if (gameObject != null)
			{
				availDrags.Add(gameObject);
			}
		}
		jCharInterface.instance.movement.UpdateDistanceToNextWorld();
		// The upper bound excludes a distance of float.MaxValue, so no first layer is placed when
		// that value is reported.
		if (numDragonsRanThisWorld < 3 && jCharInterface.instance.movement.distanceToNextWorld > spawnTDDistJumpOff && jCharInterface.instance.movement.distanceToNextWorld < float.MaxValue)
		{
			SpawnSingleTDLayer(jCharInterface.instance._transform.position + Vector3.down * TDSpawnDist);
		}
		float t = 0f;
		while (numDragonsRanThisWorld < 3 && jCharInterface.instance.movement.distanceToNextWorld > spawnTDDistToNextWorld)
		{
			yield return null;
			// Stops if the character is destroyed during the dive.
			if (jCharInterface.instance == null)
			{
				yield break;
			}
			// Holding jump triples the rate, so a layer comes every 2 seconds instead of every 6;
			// each is placed TDSpawnDist along the camera's forward direction.
			t += Time.deltaTime * (jCharInterface.instance.movement.skydiveHoldingJump ? 3f : 1f);
			if (t >= 6f)
			{
				SpawnSingleTDLayer(jCharInterface.instance._transform.position + m_pMainCam.transform.forward * TDSpawnDist);
				t = 0f;
			}
		}
		if (jCharInterface.instance != null)
		{
			jCharInterface.instance.movement.endOfWorldSpeedBoostOn = true;
		}
		yield return null;
	}

	/// <summary>
	/// Spawns one layer with a random yaw between 1 and 359 degrees, counts it, and hands it the
	/// available dragons and the special-case flags; a null spawn leaves the counter unchanged.
	/// </summary>
	private void SpawnSingleTDLayer(Vector3 _pos)
	{
		Transform transform = PoolManager.Pools[LevelName].Spawn(TopDowns, _pos, Quaternion.Euler(0f, UnityEngine.Random.Range(1f, 359f), 0f));
		if (transform != null)
		{
			jTopDown3D component = transform.GetComponent<jTopDown3D>();
			topdownLayerCounter++;
			component.SetupPoolSC(availDrags, useTopDownSpecialCase, topdownLayerCounter % spawnSpecialCaseEvery == 0);
			TDDragLayers.Add(component);
		}
	}

	/// <summary>
	/// Parenting to the character first makes the offset apply in the character's local space,
	/// including its rotation and scale; unparenting with worldPositionStays keeps that world
	/// position.
	/// </summary>
	public void SpawnAndretti()
	{
		andrettiTD = PoolManager.Pools[LevelName].Spawn("TD_Andretti");
		andrettiTD.transform.SetParent(jCharInterface.instance._transform, true);
		andrettiTD.transform.localPosition = new Vector3(-5000f, -20200f, 3000f);
		andrettiTD.transform.SetParent(null, true);
	}

	/// <summary>
	/// Returns the object to the pool after a 2 second delay; a second call does nothing because
	/// the reference is cleared.
	/// </summary>
	public void DespawnAndretti()
	{
		if (andrettiTD != null)
		{
			PoolManager.Pools[LevelName].Despawn(andrettiTD, 2f);
			andrettiTD = null;
		}
	}

	/// <summary>
	/// Ends the layer coroutine and starts a delayed fade on every layer that is still active.
	/// </summary>
	private void StopTDLayers()
	{
		if (TDLayerRoutine != null)
		{
			StopCoroutine(TDLayerRoutine);
		}
		if (TDDragLayers == null)
		{
			return;
		}
		for (int i = 0; i < TDDragLayers.Count; i++)
		{
			if (TDDragLayers[i].gameObject.activeSelf)
			{
				TDDragLayers[i].DoDelayFade();
			}
		}
	}

	/// <summary>
	/// Ends only the coroutine and leaves spawned layers in place.
	/// </summary>
	public void StopSpawningTDLayers()
	{
		if (TDLayerRoutine != null)
		{
			StopCoroutine(TDLayerRoutine);
		}
	}

	public void SetRunDragonCreated(bool created)
	{
		bDragonCreated = created;
	}

	/// <summary>
	/// Moves the run onto DragToLandOn after an optional delay. Outside worlds 3, 5 and 6 it
	/// proceeds only while no run dragon has been created; in those worlds it always proceeds.
	/// </summary>
	public IEnumerator StartLanding(jDragComplete DragToLandOn, float delay = 0f)
	{
		int currentWorld = LanteRia.Singleton<LoadingManager>.instance.currentWorld;
		if (bDragonCreated && currentWorld != 3 && currentWorld != 5 && currentWorld != 6)
		{
			yield break;
		}
		doingLandingCoroutine = true;
		if (delay > 0f)
		{
			float time = 0f;
			while (time < delay)
			{
				yield return null;
				time += Time.deltaTime;
			}
		}
		CameraManager.instance.CloseSpeedLines(true);
		if (currentWorld == 3)
		{
			jUIControl.m_Instance.HideSkydiveChecklist();
		}
		SetRunDragonCreated(true);
		StopTDLayers();
		// The segment index must be 0 before SetActiveStage, so that SetupTriggers also loads the
		// time stacks.
		nCurSegment = 0;
		SetActiveStage(DragToLandOn.name);
		jUIControl.m_Instance.PlayCover(1f, false);
		jCharInterface.instance.StartLanding();
		// t keeps counting after the sound delay, so the second wait ends 1.25 s after this point,
		// not after the sound. Example: a delay of 0.5 plays the falling sound at 0.5 s and spawns
		// the first segment near 1.25 s.
		float t = 0f;
		while (t < jMusic.m_instance.sound.landingSoundDelay)
		{
			yield return null;
			t += Time.deltaTime;
		}
		// Worlds 5 and above get no falling sound.
		if (currentWorld < 5)
		{
			jMusic.m_instance.PlayFalling();
		}
		CameraManager.instance.CloseSpeedLines(true);
		while (t <= 1.25f)
		{
			yield return null;
			t += Time.deltaTime;
		}
		if (currentWorld == 2)
		{
			LanteRia.Singleton<SkyManager>.instance.ToggleFakeW2Ground(false);
		}
		else if (currentWorld == 3)
		{
			DespawnAndretti();
		}
		// Dragon6-2 skips starting the level UI.
		if (DragToLandOn.name != "Dragon6-2")
		{
			jUIControl.m_Instance.StartLevelUI();
		}
		ArmRotator.rotateArmsOn = true;
		SpawnFirstSegment();
		CameraManager.instance.ChangeCamState(CameraState.LANDING);
		jBGManager.m_instance.ResetForNewLevel(DragToLandOn.myBG);
		doingLandingCoroutine = false;
		// Raising the count here limits later top-down layer spawning, which stops at 3.
		numDragonsRanThisWorld++;
	}

	/// <summary>
	/// Sets up the starting dragon's background and stage, waits about one second, then opens the
	/// ship. Removing the dragon keeps it from being offered to top-down layers later. Requires an
	/// object tagged "Ship" that has an Animator.
	/// </summary>
	public IEnumerator StartFirstLanding()
	{
		jBGManager.m_instance.SetBGVariant(StartingDragon.myBG);
		SetActiveStage(StartingDragon.name);
		Animator theShip = GameObject.FindGameObjectWithTag("Ship").GetComponent<Animator>();
		for (float time = 0f; time < 1f; time += Time.deltaTime)
		{
			yield return null;
		}
		theShip.SetTrigger("Open");
		RemoveDrag(StartingDragon);
	}

	/// <summary>
	/// Turns the collision mesh dictionary off for two named dragons and restores its original
	/// setting for all others. It then spawns the first body 800 below and 100 left of the
	/// character, except in the level editor, and clears the dictionary in every case.
	/// </summary>
	public void SpawnFirstSegment()
	{
		if (m_instance.currentDragonName == "Dragon5-1" || m_instance.currentDragonName == "Dragon6-2")
		{
			CollisionMeshDictionary.Instance.UseCollisionDictionary = false;
		}
		else
		{
			CollisionMeshDictionary.Instance.UseCollisionDictionary = CollisionMeshDictionary.Instance.OriginalUseCollisionDictionary;
		}
		if (LoadingManager.CurrentGameState != GameState.LevelEditor)
		{
			ActiveStage[0].Body = PoolManager.Pools[LevelName].Spawn(ActiveStage[0].Body.transform, jCharInterface.instance._transform.position + Vector3.down * 800f + Vector3.left * 100f, Quaternion.identity).gameObject;
		}
		CollisionMeshDictionary.Instance.ClearDictionary();
	}

	/// <summary>
	/// Needs DragonsInLevel and LevelName to be set, since the stage dictionary is built from the
	/// dragons and pool names come from LevelName. World-1 starts with its starting dragon already
	/// active and counts it as run. Worlds 3, 5 and 6 begin with a skydive and a delayed landing on
	/// the starting dragon, and any other world only starts the skydive.
	/// </summary>
	public void LoadWorld(bool fromWarp = false)
	{
		m_pSineWave.Init();
		StageDict = new Dictionary<string, jStackedStage[]>(DragonsInLevel.Length);
		LoadAllLevelData();
		jBGManager.m_instance.UnloadWorld();
		jBGManager.m_instance.LoadWorld();
		numDragonsRanThisWorld = 0;
		switch (LevelName)
		{
		case "World-1":
			numDragonsRanThisWorld = 1;
			SetupWorld1Stuff();
			break;
		case "World-3":
			StartSkyDive();
			if (!LanteRia.Singleton<SkyManager>.instance.andrettiKilled)
			{
				// A warp gets a longer lead-in, 10 s instead of 7; no landing is scheduled when
				// SkyManager reports andrettiKilled.
				StartCoroutine(StartLanding(StartingDragon, fromWarp ? 10f : 7f));
			}
			break;
		case "World-5":
			StartSkyDive();
			StartCoroutine(StartLanding(StartingDragon, 5f));
			break;
		case "World-6":
			StartSkyDive();
			StartCoroutine(StartLanding(StartingDragon, 4f));
			break;
		default:
			StartSkyDive();
			break;
		}
		jCharInterface.instance.movement.bAltHax = true;
	}

	/// <summary>
	/// Loads world 1 sky and ground textures and makes the starting dragon the active stage without
	/// a dive.
	/// </summary>
	private void SetupWorld1Stuff()
	{
		LanteRia.Singleton<SkyManager>.instance.LoadSkyTextures(1, false);
		LanteRia.Singleton<SkyManager>.instance.LoadGroundTextures(1, false);
		jBGManager.m_instance.SetBGVariant(StartingDragon.myBG);
		SetActiveStage(StartingDragon.name);
		RemoveDrag(StartingDragon);
	}

	/// <summary>
	/// Stops spawning first so that Update no longer reaches the cleared stages, destroys
	/// registered dragons, and destroys the level pool last.
	/// </summary>
	public void UnloadWorld()
	{
		StopSpawns();
		StageDict = null;
		curFreqItems = null;
		TopDowns = null;
		StartingDragon = null;
		DragonsInLevel = null;
		ClearDragonsInWorld();
		ActiveStage = null;
		availDrags = null;
		TDDragLayers = null;
		nextItem = null;
		DistTrigger = null;
		TimeTrigger = null;
		NextSingleDist = null;
		NextSingleTime = null;
		PoolManager.Pools.Destroy(LevelName);
	}

	/// <summary>
	/// Primes the current segment: it resets distance spawning and the frequency timer, and pops
	/// the first entry of each non-empty stack into its pending field, turning a flag off when its
	/// stack is null or empty. Time-based stacks are read only for segment 0, so on later segments
	/// the time triggers carry on from where they were.
	/// </summary>
	private void SetupTriggers()
	{
		bDistSpawns = true;
		nextItem = null;
		bDistFreq = true;
		bFreq = true;
		FreqTimer = 0f;
		if (nCurSegment == 0)
		{
			bTimeFreq = true;
			bBodyTime = true;
		}
		bBodyDist = true;
		bBodyTrig = true;
		bDoSpawns = true;
		bSingleSpawns = true;
		bSingleDist = true;
		if (nCurSegment == 0)
		{
			bSingleTime = true;
		}
		bDirtyDistTrip = false;
		if (ActiveStage[nCurSegment].DistFreqStack == null)
		{
			bDistFreq = false;
		}
		else if (ActiveStage[nCurSegment].DistFreqStack.Count == 0)
		{
			bDistFreq = false;
		}
		else
		{
			DistTrigger = ActiveStage[nCurSegment].DistFreqStack.Pop();
		}
		if (nCurSegment == 0)
		{
			if (ActiveStage[0].TimeFreqStack == null)
			{
				bTimeFreq = false;
			}
			else if (ActiveStage[0].TimeFreqStack.Count == 0)
			{
				bTimeFreq = false;
			}
			else
			{
				TimeTrigger = ActiveStage[0].TimeFreqStack.Pop();
			}
		}
		if (ActiveStage[nCurSegment].DistBodyStack == null)
		{
			bBodyDist = false;
		}
		else if (ActiveStage[nCurSegment].DistBodyStack.Count == 0)
		{
			bBodyDist = false;
		}
		else
		{
			BodyDistTrigger = ActiveStage[nCurSegment].DistBodyStack.Pop();
		}
		if (nCurSegment == 0)
		{
			if (ActiveStage[0].TimeBodyStack == null || ActiveStage[0].TimeBodyStack.Count == 0)
			{
				bBodyTime = false;
			}
			else
			{
				BodyTimeTrigger = ActiveStage[0].TimeBodyStack.Pop();
			}
		}
		if (ActiveStage[nCurSegment].SingleDistStack == null || ActiveStage[nCurSegment].SingleDistStack.Count == 0)
		{
			bSingleDist = false;
		}
		else
		{
			NextSingleDist = ActiveStage[nCurSegment].SingleDistStack.Pop();
		}
		if (nCurSegment == 0)
		{
			if (ActiveStage[0].SingleTimeStack == null || ActiveStage[0].SingleTimeStack.Count == 0)
			{
				bSingleTime = false;
			}
			else
			{
				NextSingleTime = ActiveStage[0].SingleTimeStack.Pop();
			}
		}
	}

	/// <summary>
	/// The dictionary lookup throws KeyNotFoundException for an unknown name, and triggers are set
	/// up for whatever nCurSegment holds; StartLanding sets it to 0 beforehand.
	/// </summary>
	public void SetActiveStage(string _szName)
	{
		ActiveStage = StageDict[_szName];
		SetupTriggers();
	}

	/// <summary>
	/// Parses each dragon's stage XML into one jStackedStage per segment, using only the first
	/// chunk of each segment. Prefab references are resolved by name from the PoolManager pools, so
	/// the level and Persistent pools must already hold those prefabs. currentDragonName is
	/// overwritten for each segment and ends as the last dragon's name.
	/// </summary>
	public void LoadAllLevelData()
	{
		for (int i = 0; i < DragonsInLevel.Length; i++)
		{
			jDragComplete component = DragonsInLevel[i].GetComponent<jDragComplete>();
			StageDict[component.name] = new jStackedStage[component.SegmentList.Count];
			for (int j = 0; j < component.SegmentList.Count; j++)
			{
				if (component.SegmentList[j].ChunkList[0] == null)
				{
					UnityEngine.Debug.LogError("EARTHNIGHTERROR: Check your dragon for missing chunks for " + component.name);
				}
				if (component.SegmentList[j].ChunkList[0].ChunkObj == null)
				{
					UnityEngine.Debug.LogError("EARTHNIGHTERROR:Check your dragon for missing chunks (index=" + j + ") for " + component.name);
				}
				if (component.SegmentList[j].ChunkList[0].ChunkObj.StageData == null)
				{
					UnityEngine.Debug.LogError("EARTHNIGHTERROR: Check your chunks for missing Stage Data for (index=" + j + ") for " + component.name);
				}
				if (component.SegmentList[j].ChunkList[0].ChunkObj.StageData.name == null)
				{
					UnityEngine.Debug.LogError("EARTHNIGHTERROR: Check your chunks for missing Stage Data (index=" + j + ") for " + component.name);
				}
				using (TextReader textReader = new StringReader(component.SegmentList[j].ChunkList[0].ChunkObj.StageData.text))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(jSerializedSage));
					jSerializedSage jSerializedSage = (jSerializedSage)xmlSerializer.Deserialize(textReader);
					jStackedStage jStackedStage = new jStackedStage();
					jStackedStage.Length = jSerializedSage.Length;
					jStackedStage.szActiveDragon = component.name;
					currentDragonName = jStackedStage.szActiveDragon;
					jStackedStage.Body = component.SegmentList[j].ChunkList[0].ChunkObj.Body;
					jStackedStage.DistFreqStack = new Stack<jFreqSpawnData>(jSerializedSage.DistFreqList.ToArray());
					jStackedStage.TimeFreqStack = new Stack<jFreqSpawnData>(jSerializedSage.TimeFreqList.ToArray());
					jStackedStage.DistBodyStack = new Stack<jBodyTriggerData>(jSerializedSage.DistBodyList.ToArray());
					jStackedStage.TimeBodyStack = new Stack<jBodyTriggerData>(jSerializedSage.TimeBodyList.ToArray());
					jStackedStage.SingleDistStack = new Stack<jSingleSpawnData>(jSerializedSage.SingleDistList.ToArray());
					jStackedStage.SingleTimeStack = new Stack<jSingleSpawnData>(jSerializedSage.SingleTimeList.ToArray());
					jStackedStage.SpawnStack = new Stack<jStackableItem>();
					// Pushing from the end makes index 0 of DistSpawnList the first item popped;
					// the other Stack constructors push in list order, so their last entries pop
					// first.
					for (int itemIndex = jSerializedSage.DistSpawnList.Count - 1; itemIndex > -1; itemIndex--)
					{
						jStackableItem jStackableItem = new jStackableItem();
						jStackableItem.prefabRef = PoolManager.Pools[GetPoolName(jSerializedSage.DistSpawnList[itemIndex].prefabName)].prefabs[jSerializedSage.DistSpawnList[itemIndex].prefabName];
						jStackableItem.spriteRef = jStackableItem.prefabRef.GetComponent<tk2dSprite>();
						if (jStackableItem.spriteRef == null)
						{
							// When the prefab root has no sprite, the sprite of its first child is
							// used for the spawn-edge width.
							jStackableItem.spriteRef = jStackableItem.prefabRef.GetChild(0).gameObject.GetComponent<tk2dSprite>();
						}
						jStackableItem.spawnPos = jSerializedSage.DistSpawnList[itemIndex].spawnPos;
						jStackedStage.SpawnStack.Push(jStackableItem);
					}
					// Stage XML stores only prefab names, because prefabRef is XmlIgnore; these
					// loops fill in the references.
					foreach (jFreqSpawnData distFreqData in jStackedStage.DistFreqStack)
					{
						jFreqSpawnData.jPrefabFreq[] prefabFrequencies = distFreqData.prefabFrequencies;
						foreach (jFreqSpawnData.jPrefabFreq jPrefabFreq in prefabFrequencies)
						{
							jPrefabFreq.prefabRef = PoolManager.Pools[GetPoolName(jPrefabFreq.prefabName)].prefabs[jPrefabFreq.prefabName];
						}
					}
					foreach (jFreqSpawnData timeFreqData in jStackedStage.TimeFreqStack)
					{
						jFreqSpawnData.jPrefabFreq[] prefabFrequencies = timeFreqData.prefabFrequencies;
						foreach (jFreqSpawnData.jPrefabFreq timePrefabFreq in prefabFrequencies)
						{
							timePrefabFreq.prefabRef = PoolManager.Pools[GetPoolName(timePrefabFreq.prefabName)].prefabs[timePrefabFreq.prefabName];
						}
					}
					foreach (jSingleSpawnData singleDist in jStackedStage.SingleDistStack)
					{
						singleDist.prefabRef = PoolManager.Pools[GetPoolName(singleDist.prefabName)].prefabs[singleDist.prefabName];
					}
					foreach (jSingleSpawnData singleTime in jStackedStage.SingleTimeStack)
					{
						singleTime.prefabRef = PoolManager.Pools[GetPoolName(singleTime.prefabName)].prefabs[singleTime.prefabName];
					}
					StageDict[component.name][j] = jStackedStage;
				}
			}
		}
	}

	/// <summary>
	/// Nulls the first DragonsInLevel entry named like the current segment's dragon, which removes
	/// it from later top-down layers.
	/// </summary>
	public void RemoveDrag()
	{
		for (int i = 0; i < DragonsInLevel.Length; i++)
		{
			if (DragonsInLevel[i] != null && DragonsInLevel[i].name == ActiveStage[nCurSegment].szActiveDragon)
			{
				DragonsInLevel[i] = null;
				break;
			}
		}
	}

	/// <summary>
	/// Does the same, matching the given dragon's object name.
	/// </summary>
	public void RemoveDrag(jDragComplete _StartingDrag)
	{
		for (int i = 0; i < DragonsInLevel.Length; i++)
		{
			if (DragonsInLevel[i] != null && DragonsInLevel[i].name == _StartingDrag.gameObject.name)
			{
				DragonsInLevel[i] = null;
				break;
			}
		}
	}

	/// <summary>
	/// Tracks a dragon so that ClearDragonsInWorld can destroy it on unload.
	/// </summary>
	public void RegisterDragon(GameObject dragon)
	{
		currentlySpawnedDragons.Add(dragon);
	}

	/// <summary>
	/// Unity defers Destroy to the end of the frame, and the list is cleared immediately so that it
	/// holds no entries afterward.
	/// </summary>
	public void ClearDragonsInWorld()
	{
		for (int i = 0; i < currentlySpawnedDragons.Count; i++)
		{
			UnityEngine.Object.Destroy(currentlySpawnedDragons[i]);
		}
		currentlySpawnedDragons.Clear();
	}

	/// <summary>
	/// XML form of one distance spawn, which refers to its prefab by name.
	/// </summary>
	public class jSerializableItem
	{
		public string prefabName;

		public Vector3 spawnPos;

		public float triggerCond;
	}

	/// <summary>
	/// Runtime form of a distance spawn, holding the resolved prefab and the sprite used for the
	/// edge test.
	/// </summary>
	public class jStackableItem
	{
		public Transform prefabRef;

		public Vector3 spawnPos;

		public tk2dSprite spriteRef;

		public float triggerCond;

		public float leftEdge;
	}

	/// <summary>
	/// Root of a stage XML document with the element names given here; each list maps to one stack
	/// of jStackedStage.
	/// </summary>
	[XmlRoot("StageData")]
	public class jSerializedSage
	{
		[XmlArray("DistItems")]
		[XmlArrayItem("SapwnableItem")]
		public List<jSerializableItem> DistSpawnList;

		[XmlArray("DistFreqData")]
		[XmlArrayItem("DistFreqItem")]
		public List<jFreqSpawnData> DistFreqList;

		[XmlArray("TimeFreqData")]
		[XmlArrayItem("TimeFreqItem")]
		public List<jFreqSpawnData> TimeFreqList;

		[XmlArray("DistDragData")]
		[XmlArrayItem("DistDragItem")]
		public List<jBodyTriggerData> DistBodyList;

		[XmlArray("TimeDragData")]
		[XmlArrayItem("TimeDragItem")]
		public List<jBodyTriggerData> TimeBodyList;

		[XmlArray("SingleTimeData")]
		[XmlArrayItem("SingleTimeItem")]
		public List<jSingleSpawnData> SingleTimeList;

		[XmlArray("SingleDistData")]
		[XmlArrayItem("SingleDistItem")]
		public List<jSingleSpawnData> SingleDistList;

		public float Length;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create the object when
		/// deserializing.
		/// </summary>
		public jSerializedSage()
		{
		}

		/// <summary>
		/// Builds the XML form from a stage, writing each prefab's current name into prefabName.
		/// </summary>
		public jSerializedSage(jStackedStage _dataToSerialize)
		{
			DistSpawnList = new List<jSerializableItem>();
			DistFreqList = new List<jFreqSpawnData>();
			TimeFreqList = new List<jFreqSpawnData>();
			DistBodyList = new List<jBodyTriggerData>();
			TimeBodyList = new List<jBodyTriggerData>();
			SingleTimeList = new List<jSingleSpawnData>();
			SingleDistList = new List<jSingleSpawnData>();
			// Stack enumeration starts at the top and each item is inserted at index 0, so the
			// list ends up ordered bottom-first.
			foreach (jStackableItem spawn in _dataToSerialize.SpawnStack)
			{
				jSerializableItem jSerializableItem = new jSerializableItem();
				jSerializableItem.prefabName = spawn.prefabRef.name;
				jSerializableItem.triggerCond = spawn.triggerCond;
				jSerializableItem.spawnPos = spawn.spawnPos;
				DistSpawnList.Insert(0, jSerializableItem);
			}
			DistFreqList = _dataToSerialize.DistFreqStack.ToList();
			TimeFreqList = _dataToSerialize.TimeFreqStack.ToList();
			DistBodyList = _dataToSerialize.DistBodyStack.ToList();
			TimeBodyList = _dataToSerialize.TimeBodyStack.ToList();
			SingleTimeList = _dataToSerialize.SingleTimeStack.ToList();
			SingleDistList = _dataToSerialize.SingleDistStack.ToList();
			foreach (jFreqSpawnData distFreqData in DistFreqList)
			{
				jFreqSpawnData.jPrefabFreq[] prefabFrequencies = distFreqData.prefabFrequencies;
				foreach (jFreqSpawnData.jPrefabFreq jPrefabFreq in prefabFrequencies)
				{
					jPrefabFreq.prefabName = jPrefabFreq.prefabRef.name;
				}
			}
			foreach (jFreqSpawnData timeFreqData in TimeFreqList)
			{
				jFreqSpawnData.jPrefabFreq[] prefabFrequencies = timeFreqData.prefabFrequencies;
				foreach (jFreqSpawnData.jPrefabFreq timePrefabFreq in prefabFrequencies)
				{
					timePrefabFreq.prefabName = timePrefabFreq.prefabRef.name;
				}
			}
			foreach (jSingleSpawnData singleTime in SingleTimeList)
			{
				singleTime.prefabName = singleTime.prefabRef.name;
			}
			foreach (jSingleSpawnData singleDist in SingleDistList)
			{
				singleDist.prefabName = singleDist.prefabRef.name;
			}
			Length = _dataToSerialize.Length;
		}
	}

	/// <summary>
	/// Runtime data for one segment. Only SpawnStack is created here; the other stacks stay null
	/// until LoadAllLevelData assigns them, which is why SetupTriggers checks for null.
	/// </summary>
	public class jStackedStage
	{
		public float Length;

		public string szActiveDragon;

		public GameObject Body;

		public Stack<jStackableItem> SpawnStack;

		public Stack<jFreqSpawnData> TimeFreqStack;

		public Stack<jFreqSpawnData> DistFreqStack;

		public Stack<jBodyTriggerData> DistBodyStack;

		public Stack<jBodyTriggerData> TimeBodyStack;

		public Stack<jSingleSpawnData> SingleTimeStack;

		public Stack<jSingleSpawnData> SingleDistStack;

		public jStackedStage()
		{
			SpawnStack = new Stack<jStackableItem>();
		}
	}

	/// <summary>
	/// A frequency trigger: once its triggerCond distance or time is reached, its prefabFrequencies
	/// become the set that DoSpawns rolls.
	/// </summary>
	[Serializable]
	public class jFreqSpawnData
	{
		public enum SpawnTypes
		{
			DISTANCE,
			TIME
		}

		[Serializable]
		public class jPrefabFreq
		{
			[XmlIgnore]
			public Transform prefabRef;

			public string prefabName;

			/// <summary>
			/// Compared with a roll of 0 to 99; roll + chanceToSpawn must exceed 100 for a spawn.
			/// </summary>
			public int chanceToSpawn;

			/// <summary>
			/// Added to the height of the ground hit when spawning.
			/// </summary>
			public int heightAdjust;
		}

		public SpawnTypes triggerType;

		public float triggerCond;

		[XmlArray("PrefabFreqs")]
		[XmlArrayItem("PrefabFreq")]
		public jPrefabFreq[] prefabFrequencies;
	}

	/// <summary>
	/// One prefab spawned once when triggerCond is reached; GetStartNextSegmentDistance reads the
	/// entry named StartNextSegement.
	/// </summary>
	[Serializable]
	public class jSingleSpawnData
	{
		/// <summary>
		/// jSingleSpawnData and jBodyTriggerData rename their SpawnTypes enum for XML, which keeps
		/// the three same-named enums apart.
		/// </summary>
		[XmlType("SingleSpawnTypes")]
		public enum SpawnTypes
		{
			DISTANCE,
			TIME
		}

		[XmlIgnore]
		public Transform prefabRef;

		public string prefabName;

		public SpawnTypes triggerType;

		public float triggerCond;

		public int heightAdjust;
	}

	/// <summary>
	/// A set of sine-wave changes applied together once triggerCond is reached.
	/// </summary>
	[Serializable]
	public class jBodyTriggerData
	{
		[XmlType("BodySpawnTypes")]
		public enum SpawnTypes
		{
			DISTANCE,
			TIME
		}

		[Serializable]
		public class jBodyTrigger
		{
			public enum TriggerTypes
			{
				WAVE_AMP,
				WAVE_SPEED,
				WIGGLE,
				ANGLE
			}

			public TriggerTypes triggerType;

			public float time;

			public float value;
		}

		public SpawnTypes triggerType;

		public float triggerCond;

		[XmlArray("BodyTriggers")]
		[XmlArrayItem("BodyTrigger")]
		public jBodyTrigger[] BodyTriggers;
	}
}
