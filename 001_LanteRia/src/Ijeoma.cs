/*
 * Runs a pooled attack animation that can follow the camera. On spawn, OnSpawned stops any earlier
 * run, freezes the Spine skeleton, places the object at the camera plus camOffset and starts
 * DoAttack. DoAttack registers the shared IJEOMA camera event and waits spawnDelay. It then plays
 * the animation once, triggering sound, disabling the collider and ending the camera event at set
 * times. Finally it despawns into the level's pool and may spawn the next attack. Update keeps the
 * object placed relative to the camera, and pause events pause its audio.
 */
using Spine.Unity;
using UnityEngine;
using PathologicalGames;
using System.Collections;

public class Ijeoma : MonoBehaviour {

    /// <summary>
    /// How Update places the object against the camera each frame; None leaves it where it is.
    /// </summary>
    public enum CamFollowBehavior {
        None,
        LockX,
        LockXY,
        LockXFollowY,
        LockXYBottom,
    }
    [Header("Ijeoma Attack Settings")]
    [SerializeField] private string animationName;
    [SerializeField] private float timeToPlaySFX;
    [SerializeField] private float timeToDespawn;
    [SerializeField] private float spawnDelay;
    [SerializeField] private float timeToDeactivateCol = 5f;
    [SerializeField] private Collider col;
    
    [Header("Queue Next Ijeoma Spawn")]
    [SerializeField] private bool doQueueNext;
    [SerializeField] private Ijeoma nextIjeoma;

    [Header("Cam Settings")]
    [SerializeField] private bool camLockToGround;
    [SerializeField] private CamFollowBehavior camFollowBehavior;
    [SerializeField] private Vector3 camOffset;
    [SerializeField] private float camFollowYSpeed;
    [SerializeField] private Vector3 camTransSoftener = new Vector3(1, 0, 0);
    [SerializeField] private bool overrideExistingCamEvent;
    [SerializeField] private bool endCamEventAfterSequence;
    [SerializeField] private float endCamEventAfterTime;
    [SerializeField] private CameraEvent camEvent;
    /// <summary>
    /// Key shared by every instance, so one attack can see that another has already added the
    /// event.
    /// </summary>
    private const string CAM_EVENT = "IJEOMA";
    
    private SkeletonAnimation skeletonAnim;
    private AudioSource audioSource;
    private float spawnedPosY;

    private Coroutine attackRoutine;
    private bool hasCol;

	void Awake()
	{
        audioSource = GetComponent<AudioSource>();
        skeletonAnim = GetComponentInChildren<SkeletonAnimation>();
    }

    void Start()
    {
        hasCol = col != null;
        // Handlers are removed in OnDestroy so the static events stop calling a destroyed object.
        jUIControl.OnPause += OnPause;
        jUIControl.OnUnpause += OnUnPause;
    }

    void OnDestroy()
    {
        jUIControl.OnPause -= OnPause;
        jUIControl.OnUnpause -= OnUnPause;
    }
	

    void OnSpawned()
    {
        // So we only do it once, just in case?

        if (attackRoutine != null) {
            // Pooled objects are reused, so a run left over from an earlier spawn is stopped
            // before a new one starts.
            StopCoroutine(attackRoutine);
        }

        skeletonAnim.ClearState();
        // Holds the skeleton still until DoAttack has waited out spawnDelay.
        skeletonAnim.timeScale = 0f;
        
        if (camFollowBehavior != CamFollowBehavior.None) {
            transform.position = CameraManager.instance.transform.position + camOffset;
        }
        
		// The spawn Y, already set from the camera plus offset, becomes the lower limit for
		// LockXYBottom.
		if (camFollowBehavior == CamFollowBehavior.LockXYBottom) {
            spawnedPosY = transform.position.y;
        }

        // Re-enabled because DoAttack may have turned it off in an earlier run.
        if (col != null) {
            col.enabled = true;
        }

        attackRoutine = StartCoroutine(DoAttack());
    }

    void OnPause()
    {
        audioSource.Pause();
    }

    void OnUnPause()
    {
        audioSource.UnPause();
    }

    void Update()
    {

        switch (camFollowBehavior)
		{
            case CamFollowBehavior.LockX:
                // Keeps it relative x, and with same z, but leaves y alone.
                Vector3 camPos = CameraManager.instance.transform.position;
                Transform t = transform;
                t.position = new Vector3(camPos.x + camOffset.x, t.position.y, camPos.z + camOffset.z);
                break;
			case CamFollowBehavior.LockXY:
                transform.position = CameraManager.instance.transform.position + camOffset;
                break;
			case CamFollowBehavior.LockXFollowY:
                Vector3 camPos2 = CameraManager.instance.transform.position;
                // Example: camFollowYSpeed 4 with deltaTime 0.25 moves y at most 1 unit toward the
                // camera's y; the y offset is not used in this mode.
                float followPosY = Mathf.MoveTowards(transform.position.y, camPos2.y, camFollowYSpeed * Time.deltaTime);
                transform.position = new Vector3(camPos2.x + camOffset.x, followPosY, camPos2.z + camOffset.z);
				break;
			case CamFollowBehavior.LockXYBottom:
				// Starts ground level, but will follow you up in case you jump.
				Vector3 camPos3 = CameraManager.instance.transform.position + camOffset;
				// Takes the higher of the spawn Y and the camera Y, so the attack follows the
				// camera up but never drops below where it spawned.
				camPos3.y = Mathf.Max(spawnedPosY, camPos3.y);
				transform.position = camPos3;

				break;
			default:
			    break;
		}
    }
    
    IEnumerator DoAttack()
    {
		yield return null;
		
        bool camEventExists = CameraManager.instance.CameraEventExists(CAM_EVENT);
		if (!camEventExists || overrideExistingCamEvent) {
			if (camLockToGround) {
				// Needs an object tagged GroundItem in the scene.
				camEvent.lockToTransform = GameObject.FindGameObjectWithTag("GroundItem").transform;
			}
			CameraManager.instance.AddCameraEvent(CAM_EVENT, camEvent);
            CameraManager.instance.SetTransSoftener(camTransSoftener.x, camTransSoftener.y, camTransSoftener.z);
        }

		if (spawnDelay > 0f) {
			float t = 0f;
			while (t < spawnDelay) {
				yield return null;
				t += Time.deltaTime;
			} 
		}

		skeletonAnim.timeScale = 1f;
        var anim = skeletonAnim.AnimationState.SetAnimation(0, animationName, false);
        yield return null; // Wait one frame to update the spawn position.

		bool sfxPlayed = false;
		bool camEnded = false;
        // The animation is set not to loop, so this runs until its time reaches the end, or until
        // timeToDespawn cuts it short.
        while (anim.AnimationTime < anim.AnimationEnd) {
            if (!sfxPlayed && anim.AnimationTime >= timeToPlaySFX) {
                audioSource.Play();
                sfxPlayed = true;
			}
			if (hasCol && col.enabled && anim.AnimationTime >= timeToDeactivateCol) {
				col.enabled = false;
			}
            yield return null;

            // Checked after the yield, so it sees the newly advanced time. Follow mode becomes
            // LockX, and OnSpawned does not restore it, so a reused instance keeps LockX.
            if (!camEnded && endCamEventAfterTime > 0f && anim.AnimationTime > endCamEventAfterTime) {
                camEnded = true;
                CameraManager.instance.RemoveCameraEvent(CAM_EVENT);
                camFollowBehavior = CamFollowBehavior.None;
                camFollowBehavior = CamFollowBehavior.LockX;
            }
            
            if (timeToDespawn > 0f && anim.AnimationTime > timeToDespawn) {
                break;
            }
        }
        
		// If the event was not removed early, it is removed here when either end setting is on;
		// otherwise it stays after despawn.
		if (!camEnded) {
			if (endCamEventAfterSequence || endCamEventAfterTime > 0f) {
				CameraManager.instance.RemoveCameraEvent(CAM_EVENT);
			}
		}
        PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Despawn(transform);
		
        if (doQueueNext) {
			// Needs nextIjeoma set. It is spawned by its object name in the same level pool, at
			// the camera position plus its own offset.
			Vector3 camPos = CameraManager.instance._transform.position + nextIjeoma.camOffset; 
            PoolManager.Pools[jSpawnMangager.m_instance.LevelName].Spawn(nextIjeoma.name, camPos, Quaternion.identity);            
        }
    }
}
