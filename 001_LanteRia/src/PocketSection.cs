/*
 * Runs a timed move into a set of sprites and colliders that start hidden, and optionally back out
 * to a launch point. Entering the trigger from a block cave starts EnterPocketSection. That
 * routine holds the player, moves the section to the camera, slows time, fades the section in,
 * swaps which colliders are active and then releases the player. The child WarpToWorld's onWarp
 * event ends the visit in one of two ways. OnWarp hands off to the character's warp, or
 * CoExitPocketSectionToStart fades the section out, restores the colliders it disabled and
 * launches the player. Time scale and the physics step change on entry and are reset on exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PocketSection : MonoBehaviour 
{
	[Header("Settings")]
	[SerializeField] private float pocketSectionFadeTime = 1f;
	[SerializeField] private float timeBetweenDoorwayAndPocketSection = 1f;
	[SerializeField] private float characterScale = 0.9f;
	[SerializeField] private float timeScale = 0.9f;
	[SerializeField] private float forceAnchorDelay = 0.5f;

	[Header("Gate Settings")]
	[SerializeField] private bool startsLocked;
	[SerializeField] private bool killVelocityOnEnter;
	[SerializeField] private Vector3 forceOnEnter;
	[SerializeField] private bool forceAnchor;

	[Header("Exit Launch")]
	[SerializeField] private bool returnToStartOnExit;
	[SerializeField] private Transform exitLaunchPosTrans;
	[SerializeField] private float timeBeforeExitLaunch = 0.33f;
	[SerializeField] private Vector2 exitLaunchForce = new Vector2(75f, 50f);

	[Header("Assign Refs")]
	[SerializeField] private Transform pocketSectionParent;
	[SerializeField] private tk2dSprite[] pocketSectionSprites;
	[SerializeField] private Transform playerEnterTrans;
	[SerializeField] private BoxCollider[] pocketSectionColliders;
	[SerializeField] private BoxCollider[] entranceCaveTriggers;
	[SerializeField] private CameraEventTrigger camEventTrigger;
	[SerializeField] private GameObject warpParticles;
	[SerializeField] private PowerupGroup powerupGroup;
	
	private WarpToWorld warpToWorld;
	/// <summary>
	/// Scene colliders switched off on entry. They are kept only when returnToStartOnExit is set,
	/// so the exit can switch them back on.
	/// </summary>
	private List<BoxCollider> disabledColliders;

	/// <summary>
	/// Unscaled seconds spent easing Time.timeScale down to timeScale.
	/// </summary>
	private const float timeSlowTime = 0.25f;

    public bool locked { get; set; }

    /// <summary>
    /// Starts the section invisible (alpha 0) and without collision until EnterPocketSection fades
    /// it in.
    /// </summary>
    void Awake() {
		warpToWorld = GetComponentInChildren<WarpToWorld>();
		foreach(tk2dSprite sprite in pocketSectionSprites) {
			sprite.color = new Color(1f, 1f, 1f, 0f);
		}

		foreach(BoxCollider coll in pocketSectionColliders) {
			coll.enabled = false;
		}

		if(warpParticles != null) {
			warpParticles.SetActive(false);
		}
	}

    void OnEnable()
    {
		// The handler chosen here must match the one OnDisable removes, so returnToStartOnExit
		// should not change while the component is enabled.
		if(returnToStartOnExit) {
			warpToWorld.onWarp += OnExitToStart;
		}
		else {
			warpToWorld.onWarp += OnWarp;
		}

		// Each enable resets the lock to its configured start value.
		locked = startsLocked;
	}

	void OnDisable() {
		if(returnToStartOnExit) {
			warpToWorld.onWarp -= OnExitToStart;
		}
		else {
			warpToWorld.onWarp -= OnWarp;
		}
	}

	void OnTriggerEnter(Collider other) {
		if(!locked && jCharInterface.instance.movement.inBlockCave && other.CompareTag("Player")) {
			StartCoroutine(EnterPocketSection());
			// Turning off its own trigger keeps the sequence from starting twice; nothing here
			// turns it back on.
			GetComponent<BoxCollider>().enabled = false;
		}
	}

	public IEnumerator EnterPocketSection() {
		if(LoadingManager.CurrentGameState != GameState.LevelEditor) {
			jBGManager.m_instance.SetFGObjs(false);
		}
		jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseDisabled;
		
		jCharInterface.instance.transform.localScale = Vector3.one * characterScale;
		jCharInterface.instance.movement.TrailsOn(false);
		jCharInterface.instance.runPuffsControl.ToggleRunPuffs(false, timeBetweenDoorwayAndPocketSection + timeSlowTime);
		jCharInterface.instance._rigidbody.velocity = Vector3.zero;
		jCharInterface.instance._rigidbody.isKinematic = true;
		
		Vector3 playerStayPos = jCharInterface.instance._transform.position;
		float t = 0f;
		// Waits in unscaled time and re-pins the player to the entry spot after every frame.
		while(t <= timeBetweenDoorwayAndPocketSection) {
			t += Time.unscaledDeltaTime;
			yield return null;
			jCharInterface.instance._transform.position = playerStayPos;
		}

		if(camEventTrigger != null) {
			DistanceToZoom distanceToZoom = camEventTrigger.GetComponent<DistanceToZoom>();
			if(distanceToZoom != null) {
				distanceToZoom.turnedOff = true;
			}
		}

		PositionPocketSectionAndStartCamEvent();
		// The camera event is removed one frame after the section has been positioned.
		yield return null;

		if(camEventTrigger != null) {
			CameraManager.instance.RemoveCameraEvent(camEventTrigger.camEventName);
			camEventTrigger.enabled = false;
		}
		
		t = 0f;
		// Eases timeScale over 0.25 unscaled seconds. fixedDeltaTime follows at 0.02 per unit of
		// scale, so physics still steps every 0.02 real seconds; for example, timeScale 0.9 gives
		// 0.018.
		while(t < timeSlowTime) {
			yield return null;
			t += Time.unscaledDeltaTime;
			Time.timeScale = Mathf.Lerp(1f, timeScale, t / timeSlowTime);
			Time.fixedDeltaTime = Time.timeScale * 0.02f;
		}
		Time.timeScale = timeScale;
		Time.fixedDeltaTime = timeScale * 0.02f;
		
		jMusic.m_instance.EnterPocketSection();
		
		foreach(tk2dSprite sprite in pocketSectionSprites) {
			// SetUpdate(true) runs the fade on unscaled time, so the slowed timeScale does not
			// stretch it.
			sprite.DOFade(1f, pocketSectionFadeTime).SetUpdate(true);
		}

		if(powerupGroup != null) {
			powerupGroup.StartSpawnPowerups();
		}

		if(warpParticles != null) {
			warpParticles.SetActive(true);
		}

		t = 0f;
		while(t <= pocketSectionFadeTime) {
			t += Time.unscaledDeltaTime;
			yield return null;
			jCharInterface.instance._transform.position = playerStayPos;
		}
		// The player moves to the section's entry point only after the fade finishes.
		jCharInterface.instance._transform.position = playerEnterTrans.position;
		jCharInterface.instance.movement.EnterPocketSection();
	
		foreach(BoxCollider coll in pocketSectionColliders) {
			coll.enabled = true;
		}
		foreach(BoxCollider coll in entranceCaveTriggers) {
			coll.enabled = false;
		}

		if(returnToStartOnExit) {
			disabledColliders = new List<BoxCollider>();
		}
		// Scans every BoxCollider on an active object in the scene and switches off the enabled
		// solid ones with these tags. They are recorded only when the exit needs to restore them.
		BoxCollider[] allColls = FindObjectsOfType<BoxCollider>();
		foreach(BoxCollider coll in allColls) {
			if(coll.isTrigger == false && coll.enabled) {
				if(coll.CompareTag("Airplane") || coll.CompareTag("InsidePlatform") || coll.CompareTag("Roof")) {
					if(returnToStartOnExit) {
						disabledColliders.Add(coll);
					}
					coll.enabled = false;
				}
			}
		}

		t = 0f;
		// A further 0.2 unscaled seconds pass before physics is handed back.
		while(t <= 0.2f) {
			t += Time.unscaledDeltaTime;
			yield return null;
		}

		jCharInterface.instance._rigidbody.isKinematic = false;
		if(killVelocityOnEnter) {
			jCharInterface.instance._rigidbody.velocity = Vector3.zero;
		}
		// VelocityChange applies forceOnEnter directly as a velocity change, ignoring mass; a zero
		// vector skips this step.
		if(forceOnEnter.sqrMagnitude > 0f) {
			jCharInterface.instance._rigidbody.AddForce(forceOnEnter, ForceMode.VelocityChange);
		}
		jCharInterface.instance.movement.TrailsOn(true);
		jCharInterface.instance.runPuffsControl.ToggleRunPuffs(true, 0f);

		if(forceAnchor) {	//turn on anchor if the next pocket section is also force anchored, so we can trigger cam events one after another
			if(forceAnchorDelay > 0f) {
				t = 0f;
				while(t < forceAnchorDelay) {
					yield return null;
					t += Time.unscaledDeltaTime;
				}
			}
			jCharInterface.instance.movement.forceAnchor = true;
		}
	}

	public void PositionPocketSectionAndStartCamEvent() {
		// Places the section's parent at the camera's x and y while keeping this object's z, then
		// freezes the camera so the section stays framed.
		Vector3 newCamEventPos = CameraManager.instance.transform.position;
		newCamEventPos.z = transform.position.z;
		pocketSectionParent.transform.position = newCamEventPos;
		CameraManager.instance.totalCamFreeze = true;
	}

	/// <summary>
	/// Restores normal time scale and the default 0.02 physics step before the character's own warp
	/// runs.
	/// </summary>
	private void OnWarp() {
		jCharInterface.instance.movement.forceAnchor = false;
		jCharInterface.instance.movement.CancelDownSmash();
		Time.timeScale = 1f;
		Time.fixedDeltaTime = 0.02f;
		jCharInterface.instance.WaitForWhiteFadeAndDoOnWarp();
	}

	private void OnExitToStart() {
		StartCoroutine(CoExitPocketSectionToStart());
	}

	private IEnumerator CoExitPocketSectionToStart() {
		if(warpParticles != null) {
			warpParticles.SetActive(false);
		}
		jCharInterface.instance.movement.TrailsOn(false);
		jCharInterface.instance.runPuffsControl.ToggleRunPuffs(false, 0f);
		jCharInterface.instance._rigidbody.isKinematic = true;
		// The player is pinned to exitLaunchPosTrans through both the fade-out and the pre-launch
		// wait.
		jCharInterface.instance.transform.position = exitLaunchPosTrans.position;

		if(powerupGroup != null) {
			powerupGroup.FadeOutPowerups(pocketSectionFadeTime);
		}
		jCharInterface.instance.movement.ExitPocketSection();
		jCharInterface.instance.movement.EnterCave(false);
		jCharInterface.instance.sortingGroup.sortingOrder = -500;

		foreach(tk2dSprite sprite in pocketSectionSprites) {
			sprite.DOFade(0f, pocketSectionFadeTime).SetUpdate(true);
		}

		float t = 0f;
		while(t < pocketSectionFadeTime) {
			yield return null;
			t += Time.unscaledDeltaTime;
			jCharInterface.instance.transform.position = exitLaunchPosTrans.position;
		}
		if(powerupGroup != null) {
			powerupGroup.gameObject.SetActive(false);
		}

		foreach(BoxCollider coll in pocketSectionColliders) {
			coll.enabled = false;
		}
		// Re-enables exactly the colliders EnterPocketSection recorded; that list is built only
		// when entry ran with returnToStartOnExit set.
		foreach(BoxCollider coll in disabledColliders) {
			coll.enabled = true;
		}

		CameraManager.instance.totalCamFreeze = false;

		t = 0f;
		while(t <= timeBeforeExitLaunch) {
			yield return null;
			t += Time.unscaledDeltaTime;
			jCharInterface.instance.transform.position = exitLaunchPosTrans.position;

        }
        
        // Normal time and the default physics step return only after the pre-launch wait.
        Time.timeScale = 1f;
		Time.fixedDeltaTime = 0.02f;
    
        jCharInterface.instance.transform.localScale = Vector3.one;
		jCharInterface.instance._rigidbody.isKinematic = false;
		jCharInterface.instance.movement.forceAnchor = false;
		jCharInterface.instance.movement.CaveExitTriggered(2f);
		jCharInterface.instance.movement.TrailsOn(true);
		jCharInterface.instance.runPuffsControl.ToggleRunPuffs(true, 0f);
		jMusic.m_instance.ExitSnapshots();

		jUIControl.m_Instance.pauseMode = jUIControl.PauseMode.PauseEnabled;
		// The list is cleared and dropped, so a later visit builds a fresh one.
		disabledColliders.Clear();
		disabledColliders = null;
		jCharInterface.instance.movement.ResetJumpCount();

		jCharInterface.instance.movement.FireInDirection(exitLaunchForce);

        if(jCharInterface.instance.WhoAmI == Character.Syd) {
			((jSydneyMovement)jCharInterface.instance.movement).KillAura.AuraOff(true);
		}
	}
}
