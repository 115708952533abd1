/*
 * Moves the object by diveSpeed per second once the player comes within startDiveDist on the x
 * axis. Editor pause events, subscribed only in level-editor state, hold the movement.
 */
using UnityEngine;

public class Roddy : MonoBehaviour 
{
	[SerializeField] private Vector3 diveSpeed = new Vector3(0f, -100f, 0f);
	[SerializeField] private float startDiveDist = 300f;

	private bool diving;
	private bool paused;
	private Rigidbody _rigidbody;

	private void Awake() {
		_rigidbody = GetComponent<Rigidbody>();
	}

	private void Start() {
		if(LoadingManager.CurrentGameState == GameState.LevelEditor) {
			jLevelEditor.OnPause += OnEditorPause;
			jLevelEditor.OnUnpause += OnEditorUnpause;
		}
	}

	private void OnDestroy() {
		if(LoadingManager.CurrentGameState == GameState.LevelEditor) {
			jLevelEditor.OnPause -= OnEditorPause;
			jLevelEditor.OnUnpause -= OnEditorUnpause;
		}
	}

	private void OnSpawned() 
	{
		diving = false;
		transform.position += Vector3.back * 25f;
	}

	private void OnDespawned() 
	{
		diving = false;
	}

	private void Update() 
	{
		float distToPlayer = transform.position.x - jCharInterface.instance._transform.position.x;
		// distToPlayer goes negative once the player is past, which also starts the dive. Example:
		// at x 1000 with the player at 750, 250 ≤ 300 starts it. diving then stays true until
		// spawn or despawn.
		if(!diving && distToPlayer <= startDiveDist) {
			diving = true;
		}

		if(diving && !paused) {
			transform.position += diveSpeed * Time.deltaTime;
		}
	}

	private void OnEditorPause() {
		paused = true;
	}

	private void OnEditorUnpause() {
		paused = false;
	}
}
