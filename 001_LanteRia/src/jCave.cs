/*
 * Runs a pooled cave section. Each spawn restores its tiled sprite widths, adds a camera event
 * locked to the cave and starts the cave music. While active, it widens the backgrounds as the
 * camera passes the cave's x. The OnCaveEnder event places the end piece ahead of the camera and
 * starts a coroutine that switches the camera and music, then despawns the cave.
 */
using PowerTools;
using UnityEngine;
using Pathfinding;
using PathologicalGames;

public class jCave : MonoBehaviour 
{
	public tk2dTiledSprite Background;
	public tk2dTiledSprite CeilingBG;
	public tk2dTiledSprite CeilingFG;
	public GameObject EndPiece;

	[SerializeField] private CameraEvent cameraEvent = new CameraEvent(350f, 20f, false, true, 0f, 20f, 4f, false, null, 150f, false, false);
	[SerializeField] private float	timeToEndCamEvent = 5f;
	[SerializeField] private string camEventName = "CAVE";
	private Transform	tfCam = null;

	private bool	bUpdate = false;
	private const float	KILL_CAVE_TIME = 5f;
    private float defaultDimensionsX;

	void Awake()
	{
        // The width is captured once, so each spawn can reset sprites widened by the previous use.
        defaultDimensionsX = Background.dimensions.x;
    }



	void OnSpawned() 
	{
		StartCave();   
    }

    /// <summary>
    /// The cave reacts to the end signal only while enabled.
    /// </summary>
    void OnEnable()
	{
		jCharInterface.OnCaveEnder += EndCave;
	}

	void OnDisable()
	{
		jCharInterface.OnCaveEnder -= EndCave;
	}

	void StartCave()
	{
        Background.dimensions = new Vector2(defaultDimensionsX, Background.dimensions.y);
        CeilingBG.dimensions = new Vector2(defaultDimensionsX, CeilingBG.dimensions.y);
        // The ceiling foreground is kept 1.533 times wider than the other layers, here and in
        // Update.
        CeilingFG.dimensions = new Vector2(defaultDimensionsX * 1.533f, CeilingFG.dimensions.y);
        tfCam = CameraManager.instance._transform;
		bUpdate = true;

		EndPiece.SetActive (false);
		cameraEvent.lockToTransform = transform;

		CameraManager.instance.AddCameraEvent (camEventName, cameraEvent);
        jMusic.m_instance.EnterChemoCave(4.0f);
	}

	void Update()
	{
		if (bUpdate == false) 
		{ return; }

		float fMyRight = transform.position.x;

		//if the camera is too far right
		if (tfCam.position.x > fMyRight) 
		{
			// Width grows 5.9 units per unit the camera is past the cave's x, from 1800. Example:
			// 100 past gives 2390, and about 3664 for the foreground.
			float fNewWidth = 1800 + (tfCam.position.x - fMyRight) * 5.9f;

			Background.dimensions = new Vector2 (fNewWidth, Background.dimensions.y);
			CeilingBG.dimensions = new Vector2(fNewWidth, CeilingBG.dimensions.y);
			CeilingFG.dimensions = new Vector2(fNewWidth * 1.533f, CeilingFG.dimensions.y);
		}
	}

	public void EndCave()
	{
		Vector3		v3Pos = transform.position;

        // The end piece appears 500 units right of the camera at the cave's height, and widening
        // stops.
        EndPiece.transform.position = new Vector3 (tfCam.transform.position.x + 500.0f, v3Pos.y, v3Pos.z);
		EndPiece.SetActive (true);
		bUpdate = false;

		StartCoroutine(CaveExitCam());
	}

	System.Collections.IEnumerator CaveExitCam ()
	{
		float elapsedTime = 0;
		while (elapsedTime < timeToEndCamEvent) 
		{
			// Yields once per frame and adds that frame's time, so the wait lasts
			// timeToEndCamEvent seconds.
			yield return null;
			elapsedTime += Time.deltaTime;
		}
        jMusic.m_instance.ExitChemoCave(3f);
        // A temporary camera event replaces the cave one and is removed after KILL_CAVE_TIME more
        // seconds.
        CameraManager.instance.AddCameraEvent ("FAKE MEECH CAM", new CameraEvent (75f, -40f, false, false, 0f, 0f, 0f, false, null, 0f, false, false));
		CameraManager.instance.RemoveCameraEvent (camEventName);

        elapsedTime = 0;
		while (elapsedTime < KILL_CAVE_TIME) 
		{
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		CameraManager.instance.RemoveCameraEvent ("FAKE MEECH CAM");
		
		// The cave returns to the pool its spawner reports, after a further KILL_CAVE_TIME delay.
		PoolManager.Pools[jSpawnMangager.m_instance.GetPoolName(transform)].Despawn(transform, KILL_CAVE_TIME);
    }
}
