/*
 * Swallows the player, aims while holding them, then spits them out as a launch. Until it
 * swallows, Update turns it toward the player and opens its mouth when the player is close. A
 * trigger hit on the player's damage collider starts ItsRonTime. That routine pins the player to
 * Ron, swings between two aim rotations until a button press or timeout, fires the player along
 * Ron's forward axis and restores the player's abilities. ExitToIdleAnim then returns to Idle and
 * allows another swallow.
 */
using UnityEngine;
using System.Collections;
using Rewired;

public class Ron : MonoBehaviour 
{
    [Header("Ron Settings")]
	[SerializeField] private float playerInvulnTimeAfterShoot = 0.25f;
    [SerializeField] private float firePower = 100f;
    [SerializeField] private float autoFireTime = 3.0f;
    [SerializeField] private Vector3 rotationMaxUp = new Vector3(-60f, 90f, 0f);
    [SerializeField] private Vector3 rotationMaxdown = new Vector3(60f, 90f, 0f);
    [SerializeField] private float readyFireRotationTime = 0.5f;
	[SerializeField] private float rotationTime = 1f;
	[SerializeField] private float openMouthDistance = 200f;

	[SerializeField] private AudioClip eatSFX;
	[SerializeField] private AudioClip spitSFX;

	[Header("Cam Event")]
	[SerializeField] private string camEventName = "RON";
	[SerializeField] private float zoomAmount = 30f;
	[SerializeField] private float zoomXOffset = -30f;

	private AudioSource _audioSource;
	private Animator _animator;

	private Transform playerTransform;
	private bool mouthOpen;
	private bool swallowedPlayer;
	private Player rewiredPlayer;

	/// <summary>
	/// Static, so it is shared by every Ron; it is read after firing to see whether a capture has
	/// begun again.
	/// </summary>
	public static bool inARon;

	private void Start() {
		_audioSource = GetComponent<AudioSource>();
		_animator = GetComponentInChildren<Animator>();
		_animator.Play("Idle");

		playerTransform = jCharInterface.instance._transform;
		rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
	}

	private void Update() {
		if(!swallowedPlayer) {
			Vector3 targetPos = playerTransform.position;
			targetPos.z -= 15f;	//adjust for square mouth
			transform.LookAt(targetPos);

			if(!mouthOpen && Vector3.Distance(transform.position, playerTransform.position) < openMouthDistance) {
				_animator.Play("Enter");
				mouthOpen = true;
			}
		}
	}

    private void OnTriggerEnter(Collider other) {
		if(!swallowedPlayer && other.CompareTag("PLDamageCollider")) {
			swallowedPlayer = true;
			StartCoroutine(ItsRonTime());
		}
	}

	private IEnumerator ItsRonTime() {
		inARon = true;
		// Down smash and the parachute are blocked, and collisions are limited to scraps, for the
		// whole capture.
		jCharInterface.instance.movement.downSmashBlocked = true;
		jCharInterface.instance.movement.CancelDownSmash();
		_audioSource.PlayOneShot(eatSFX);
		jBaseMovement playerMovement = jCharInterface.instance.movement;
		jCharInterface.instance.blockCollisionsType = BlockCollisionsType.BlockAllButScraps;
		if(jCharInterface.instance.WhoAmI == Character.Syd) {
            ((jSydneyMovement)playerMovement).KillAura.AuraOff(false);
			((jSydneyMovement)playerMovement).queuedDownDash = false;
		}
		playerMovement.ChuteClose();
		playerMovement.BlockParachute = true;
		CameraManager.instance.AddCameraEvent(camEventName, new CameraEvent(zoomAmount, zoomXOffset));

		Quaternion startRot = transform.rotation;
		// First turns to face +x over readyFireRotationTime, keeping the player at Ron's position
		// every frame.
		Quaternion endRot = Quaternion.LookRotation(Vector3.right);
		float readyTimer = 0f;
		while(readyTimer <= readyFireRotationTime) {
			yield return null;
			playerTransform.position = transform.position;
			transform.rotation = Quaternion.Slerp(startRot, endRot, readyTimer / readyFireRotationTime);
			readyTimer += Time.deltaTime;
		}

		Quaternion endRotUp = Quaternion.Euler(rotationMaxUp);
		Quaternion endRotDown = Quaternion.Euler(rotationMaxdown);
		startRot = transform.rotation;
		endRot = endRotUp;
		bool goingUp = true;
		bool firePressed = false;

		float aimTimer = 0f;
		float autoFireTimer = 0f;
		while(!firePressed && autoFireTimer <= autoFireTime) {
			yield return null;
			playerTransform.position = transform.position;

			// Each swing takes rotationTime and starts from the current rotation. The first goes
			// from facing +x to rotationMaxUp, and later swings alternate down and up.
			if(aimTimer <= rotationTime) {
				transform.rotation = Quaternion.Slerp(startRot, endRot, aimTimer / rotationTime);
			}
			else {
				goingUp = !goingUp;
				startRot = transform.rotation;
				endRot = goingUp ? endRotUp : endRotDown;
				aimTimer = 0f;
			}
			aimTimer += Time.deltaTime;
			autoFireTimer += Time.deltaTime;
			// Jump counts only on the frame it is pressed, while Special A counts while held. With
			// neither, autoFireTime ends the loop, for example after 3 s.
			firePressed = rewiredPlayer.GetButtonDown("Jump") || rewiredPlayer.GetButton("Special A");
		}

		CameraManager.instance.RemoveCameraEvent(camEventName);
		_animator.Play("Exit");
		float delayTimer = 0f;
		// The player stays pinned for 0.5 s while Exit plays, before the launch.
		while(delayTimer < 0.5f) {
			playerTransform.position = transform.position;
			delayTimer += Time.deltaTime;
			yield return null;
		}

		playerMovement.ResetJumpCount();
		// Launch velocity is Ron's forward axis times firePower, for example 100 along the current
		// aim.
		playerMovement.FireInDirection(transform.forward * firePower);

		if(jCharInterface.instance.WhoAmI == Character.Syd) {
            ((jSydneyMovement)playerMovement).KillAura.AuraOff(true);
		}
		_audioSource.PlayOneShot(spitSFX);
		inARon = false;

		StartCoroutine(ExitToIdleAnim());
		yield return null;

		// One frame after firing, the parachute and down smash are allowed again.
		playerMovement.BlockParachute = false;
		jCharInterface.instance.movement.downSmashBlocked = false;
		jCharInterface.instance.movement.CancelDownSmash();
		float t = 0f;
		// Collision blocking lasts playerInvulnTimeAfterShoot longer. If another swallow sets
		// inARon again, the wait ends and blocking is left to that capture.
		while(!inARon && t <= playerInvulnTimeAfterShoot) {
			yield return null;
			t += Time.deltaTime;
		}
		if(!inARon) {
			jCharInterface.instance.blockCollisionsType = BlockCollisionsType.None;
		}
	}

	private IEnumerator ExitToIdleAnim() {
		// Waits the current clip's length minus the 0.5 s already waited after Exit was played.
		// swallowedPlayer resets only at the end, so Ron ignores the player until then.
		float animTime = _animator.GetCurrentAnimatorClipInfo(0)[0].clip.length - 0.5f;
		float t = 0f;
		while(t <= animTime) {
			yield return null;
			t += Time.deltaTime;
		}
		
		_animator.Play("Idle");
		swallowedPlayer = false;
	}
}
