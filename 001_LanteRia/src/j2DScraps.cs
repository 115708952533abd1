/*
 * Pooled collectible scrap. Start resolves a sprite name and prices it through ScrapStockMarket,
 * or at 1000 in the level editor. A kinematic scrap hovers until a downward raycast hits
 * RayCastMask or the camera comes within range, then falls. Touching the player, or a bull being
 * ridden, scores the value, plays sound and particles, and despawns the scrap. Collectable scraps
 * are then added to the inventory, and first-time sprite names go into save data for achievements.
 * AttachMe, DetachMe and SetWait let other objects hold the scrap or delay its next pickup.
 */
using UnityEngine;
using PathologicalGames;
using System.Collections.Generic;
using FuseSDK;
using ChatAppConstants;
using LanteRia;

public class j2DScraps : MonoBehaviour
{
	public enum ScrapColor
	{
		None,
		Black,
		Blue,
		Green,
		Purple,
		Red,
		White,
		Yellow
	}

	[SerializeField] private ParticleSystem collectEffect;
	[SerializeField] private bool bCaveScrap = false;
	[SerializeField] private bool bSingleScrap = false;
	[SerializeField] private bool isKillScrap = false;
	[SerializeField] private LayerMask RayCastMask;
	[SerializeField] private bool billOfSaleItem;
	[SerializeField] private bool notCollectable;
	[SerializeField] private ScrapColor scrapColor = ScrapColor.None;
	[SerializeField] private float pickupSFXVol = 1f;

	[Header("Special Case SFX")]
	public AudioClip PickupSFX;
	[SerializeField] private bool isSpecialSFX;

	private string spriteName;
	public int myValue{ get; set; }

	private Transform m_myTF;
	private Rigidbody m_myRB;
	private Collider col;
	private bool startedKinematic;

	private Dictionary<string, int> scrapsDict;
	
	private ParticleSystem vfxClone;
	private float distToPlayer;
	private float particleScale;
	private float waiting = 0.0f;  //!! so when you spit a scrap it doesn't immediately collect again

	private void Awake()
	{
		m_myTF = transform;
		m_myRB = GetComponent<Rigidbody>();

		col = GetComponent<Collider>();
	}
	
	void OnDestroy()
	{
		// Removes the handler that Start subscribed.
		if (LoadingManager.instance != null)
			LoadingManager.instance.OnPreWorldLoaded -= OnPreWorldLoaded;
	}
	
	void OnPreWorldLoaded()
	{
		// Only active scraps are returned to the Persistent pool before a world load.
		if (isActiveAndEnabled)
		{
			PoolManager.Pools["Persistent"].Despawn(m_myTF);
		}
	}

	void Start()
	{
		if (LoadingManager.instance != null)
			LoadingManager.instance.OnPreWorldLoaded += OnPreWorldLoaded;
		
		switch (scrapColor)
		{
			case ScrapColor.None:
				// None reads the name from the attached tk2dSprite; every other colour uses a
				// fixed name regardless of the sprite.
				spriteName = GetComponent<tk2dSprite>().CurrentSprite.name;
				break;
			case ScrapColor.Black:
				spriteName = "SCR_BlackChunks";
				break;
			case ScrapColor.Blue:
				spriteName = "SCR_BlueChunks";
				break;
			case ScrapColor.Green:
				spriteName = "SCR_GreenChunks";
				break;
			case ScrapColor.Purple:
				spriteName = "SCR_PurpleChunks";
				break;
			case ScrapColor.Red:
				spriteName = "SCR_RedChunks";
				break;
			case ScrapColor.White:
				spriteName = "SCR_WhiteChunks";
				break;
			case ScrapColor.Yellow:
				spriteName = "SCR_YellowChunks";
				break;
		}

		if (LoadingManager.CurrentGameState == GameState.LevelEditor)
			myValue = 1000;
		else
			myValue = ScrapStockMarket.instance.GetScrapValueToday(spriteName);
	}

	/// <summary>
	/// Non-kill scraps are forced kinematic so they hover. If one was already kinematic,
	/// startedKinematic is set so FixedUpdate never releases it.
	/// </summary>
	void OnSpawned()
	{
		if (!isKillScrap)
		{
			if (!m_myRB.isKinematic)
				m_myRB.isKinematic = true;
			else
				startedKinematic = true;
		}
	}

	/// <summary>
	/// DetachMe reparents the scrap to the Persistent pool root; clearing velocities and
	/// startedKinematic lets the next spawn start fresh.
	/// </summary>
	void OnDespawned()
	{
		DetachMe();

		m_myRB.velocity = Vector3.zero;
		m_myRB.angularVelocity = Vector3.zero;

		startedKinematic = false;
	}

	private void FixedUpdate()
	{
		if (!isKillScrap && !startedKinematic && m_myRB.isKinematic)
		{
			// Horizontal offset from the camera, not from the player; anything 299 or less,
			// including behind the camera, drops the scrap. E.g. a scrap 350 ahead stays held
			// unless ground lies below it.
			distToPlayer = transform.position.x - CameraManager.instance.transform.position.x;

			bool bDroppedMe = false;

			RaycastHit hit;

			bDroppedMe = Physics.Raycast(transform.position, -transform.up, out hit, Mathf.Infinity, RayCastMask) ||
			             distToPlayer <= 299f;

			if (bDroppedMe)
			{
				m_myRB.isKinematic = false;
			}
		}

		// Counts down the SetWait delay, then restores a solid collider.
		if (waiting > 0)
		{
			waiting -= Time.deltaTime;

			if (waiting <= 0)
			{
				waiting = 0;

				col.isTrigger = false;
			}
		}
	}


	void OnTriggerEnter(Collider _other)
	{
		// Pickup is ignored during the SetWait delay or while all collisions are blocked.
		if (waiting > 0 || jCharInterface.instance.blockCollisionsType == BlockCollisionsType.BlockAll)
		{
			return;
		}

		if (_other.CompareTag("Player") ||
		    (_other.CompareTag("Bull") && _other.transform.parent.GetComponent<jBullShitter>().currentlyRiding))
		{
			// Cave scraps are only collected while the player is in a block cave.
			if (bCaveScrap && !jCharInterface.instance.movement.inBlockCave)
			{
				return;
			}

			BillOfSale.instance.AddToScore(myValue);

			jCharInterface.instance.ScrapSound(PickupSFX, isSpecialSFX, isSpecialSFX ? pickupSFXVol : 1f);

			PickupParticles();

			// Cave and single scraps belong to the level's pool, all others to Persistent.
			if (bCaveScrap || bSingleScrap)
				PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(m_myTF);
			else
				PoolManager.Pools["Persistent"].Despawn(m_myTF);

			// Non-collectable scraps still score and show effects but skip the inventory and save
			// data.
			if (notCollectable)
				return;
			
			Inventory.instance.AddToInventory(spriteName, myValue, billOfSaleItem ? InventoryItemType.Special : InventoryItemType.None);

			if (LoadingManager.CurrentGameState == GameState.LevelEditor)
				return;
			
			// Only a sprite name seen for the first time raises the distinct count checked for
			// achievements; e.g. with 41 total scraps, integer division puts the half threshold at
			// 20.
			scrapsDict = SavedGameManager.instance.GetScraps();

			if (scrapsDict.ContainsKey(spriteName))
				scrapsDict[spriteName]++;
			else
			{
				scrapsDict.Add(spriteName, 1);

				if (ServicesInterface.Instance != null)
				{
					if (scrapsDict.Count >= ScrapStockMarket.instance.numTotalScraps)
						ServicesInterface.Instance.UnlockAchievement(Achievement.SCRAPS_ALL);

					if (scrapsDict.Count >= ScrapStockMarket.instance.numTotalScraps / 2)
						ServicesInterface.Instance.UnlockAchievement(Achievement.SCRAPS_HALF);
				}
			}

			scrapsDict = null;
		}
	}

	private void PickupParticles()
	{
		// Lerp clamps its factor; e.g. a value of 15000 gives 0.5, so scale 2.6, main size 7.8 and
		// child size 39. 30000 or more gives 4.5.
		particleScale = Mathf.Lerp(0.7f, 4.5f, (float)myValue / 30000f);
		vfxClone = PoolManager.Pools["Persistent"].Spawn(collectEffect, notCollectable ? col.bounds.center : m_myTF.position, Quaternion.identity);
		vfxClone.startSize = 3f * particleScale;
		vfxClone.transform.GetChild(1).GetComponent<ParticleSystem>().startSize = 30f * (particleScale * 0.5f);
		vfxClone = null;
	}

	/// <summary>
	/// Setting startedKinematic keeps FixedUpdate from dropping a held scrap.
	/// </summary>
	public void AttachMe(Transform _attachTo)
	{
		m_myRB.isKinematic = true;
		startedKinematic = true;
		m_myTF.parent = _attachTo;
	}

	public void DetachMe()
	{
		m_myRB.isKinematic = false;
		m_myTF.parent = PoolManager.Pools["Persistent"].transform;
	}

	/// <summary>
	/// The collider turns into a trigger and pickup is blocked for time seconds, 0.2 by default.
	/// </summary>
	public void SetWait(float time = 0.2f)
	{
		col.isTrigger = true;
		waiting = time;
	}
}
