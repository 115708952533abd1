/*
 * Scrolls a background renderer's texture sideways at a speed chosen from the scroll state and the
 * current world. It also shifts the texture vertically with camera height, and that vertical range
 * shrinks the farther back the background sits. Awake caches the renderer and a child particle
 * system and precomputes ranges, and Start applies the inspector's initial state outside the level
 * editor. Toggle shows or hides the background after a delay and shows the sky cylinder in its
 * place. SetScrollState sets or tweens the speeds that Update reads every frame.
 */
using System.Collections;
using LanteRia.Universal;
using DG.Tweening;
using UnityEngine;

public class RunBG : MonoBehaviour {
	/// <summary>
	/// Applied once in Start with no transition, unless the game state is the level editor.
	/// </summary>
	[SerializeField] private RunBGScrollState initialScrollState;
	[Header("X")]
	[SerializeField] private float scrollSpeedRun = 0.0033f;
	[SerializeField] private float particleSpeedRun = 33f;
	[SerializeField] private float scrollSpeedHead = 0.03f;
	[SerializeField] private float particleSpeedHead = 330f;
	[SerializeField] private float scrollSpeedRunW4 = 0.0066f;
	[SerializeField] private float scrollSpeedHeadW4 = 0.06f;
	[SerializeField] private float scrollSpeedRunW5 = 0.02f;
	[SerializeField] private float scrollSpeedHeadW5 = 0.06f;
	[SerializeField] private float scrollSpeedRunW6 = 0.02f;
	[SerializeField] private float scrollSpeedHeadW6 = 0.06f;
	[SerializeField] private float scrollSpeedCrash = 0.065f;
	
	[Header("Y")]
	[SerializeField] private float maxOffsetYAtMinZoom = 0.052f;
	[SerializeField] private float maxCamMoveDistY = 4000f;
	
	[Header("Z")]
	[SerializeField] private float minZPos = 525f;
	[SerializeField] private float maxZPos = 585f;
	[SerializeField] private float minZoom = 35f;
	[SerializeField] private float maxZoom = 175f;
	[SerializeField] private float startingZPos = 555f;

	[Header("Twinkles")]
	[SerializeField] private float twinkleMoveDistY = 1f;
	[SerializeField] private float twinkleZMultiplier = 0.1f;

	[Header("Texture Exceptions")]
	[SerializeField] private TextureSwap[] textureSwaps;
	[System.Serializable]
	public class TextureSwap {
		public string textureName;
		public string swapTexName;
	}

	[SerializeField] private GameObject skydiveTwinkles;
	
	/// <summary>
	/// Computed in Awake from the min/max pairs; Update divides by these to turn distances into 0–1
	/// interpolation fractions.
	/// </summary>
	private float zPosRange;
	private float zoomRange;
	/// <summary>
	/// Baseline set by Toggle(true); Update measures vertical camera travel from it.
	/// </summary>
	private float startingCamY;
	private float currentMaxYOffset;

	private ParticleSystem thermoTwinkles;
	private ParticleSystem.VelocityOverLifetimeModule particleVelocity;
	private ParticleSystem.EmissionModule particleEmission;

	private Vector3 twinkleStartingPos;
	private float defaultTwinkleEmission;

	RunBGScrollState currentState = RunBGScrollState.None;

	/// <summary>
	/// Read every frame by Update and written either directly or by a DOTween tween in
	/// SetScrollState.
	/// </summary>
	private float currentScrollSpeed = 0f;
	private float currentParticleSpeed = 0f;

	private bool doZoomZ = false;

	const string TEXTURE_SWAPS_PATH = "BGTextureSwaps/";

	public Renderer renderer { get; private set; }

	void Awake() {
		renderer = gameObject.GetComponent<Renderer>();
		thermoTwinkles = gameObject.GetComponentInChildren<ParticleSystem>();
		particleVelocity = thermoTwinkles.velocityOverLifetime;
		// A zero modifier keeps twinkles still until a scroll state assigns a particle speed.
		particleVelocity.speedModifier = 0f;
		particleEmission = thermoTwinkles.emission;
		// Cached so ToggleTwinkleEmission can restore the rate after zeroing it.
		defaultTwinkleEmission = particleEmission.rateOverTime.constant;
		twinkleStartingPos = thermoTwinkles.gameObject.transform.localPosition;
		thermoTwinkles.gameObject.SetActive(false);

		if(skydiveTwinkles != null) {
			skydiveTwinkles.gameObject.SetActive(false);
		}

		zoomRange = maxZoom - minZoom;
		zPosRange = maxZPos - minZPos;
		doZoomZ = false;
	}

	void Start() {
		if(LoadingManager.CurrentGameState != GameState.LevelEditor) {
			SetScrollState(initialScrollState, 0f);
		}
	}

	void Update() {
		// While the renderer is hidden or either instance is missing, offsets freeze where they
		// are.
		if(jCharInterface.instance == null || CameraManager.instance == null || !renderer.enabled) {
			return;
		}

		Vector2 pos = renderer.material.mainTextureOffset;
		pos.x += currentScrollSpeed * Time.deltaTime;

		float zDist = Mathf.Abs(CameraManager.instance.transform.position.z - jCharInterface.instance.transform.position.z);
		float zoomDist = zDist - minZoom;
		// With minZoom 35 and maxZoom 175, a camera 105 units from the character gives
		// (105-35)/140 = 0.5, so z becomes Lerp(525, 585, 0.5) = 555; Lerp clamps, so distances
		// outside the range pin z to an end.
		float zoomT = zoomDist / zoomRange;

		Vector3 localPos = transform.localPosition;
		if(doZoomZ) {
			float newZPos = Mathf.Lerp(minZPos, maxZPos, zoomT);
			localPos.z = newZPos;
			transform.localPosition = localPos;
		}
		float zPosDist = localPos.z - minZPos;
		// At z 525 the vertical range is 0.052, at 555 it is 0.026, and at 585 or beyond it is 0.
		currentMaxYOffset = Mathf.Lerp(maxOffsetYAtMinZoom, 0f, zPosDist / zPosRange);

		float camDistY = CameraManager.instance.transform.position.y - startingCamY;
		// A camera 2000 above startingCamY with maxCamMoveDistY 4000 gives camT 0.5; unlike x, y
		// is recomputed each frame rather than accumulated.
		float camT = Mathf.Clamp(camDistY / maxCamMoveDistY, -1f, 1f);
		pos.y = camT * currentMaxYOffset;

		renderer.material.mainTextureOffset = pos;
		// Copies the same offset to _FadeTo so the second texture stays aligned with the main one.
		renderer.material.SetTextureOffset("_FadeTo", renderer.material.mainTextureOffset);

		// Move twinkles for texture
		if(thermoTwinkles.gameObject.activeInHierarchy) {
			Vector3 currentTwinklePos = thermoTwinkles.transform.localPosition;
			// Twinkle depth follows the background's z scaled by twinkleZMultiplier, and their
			// height follows the texture's y offset.
			currentTwinklePos.z = twinkleStartingPos.z + (transform.localPosition.z * twinkleZMultiplier);
			currentTwinklePos.y = twinkleStartingPos.y + (twinkleMoveDistY * pos.y);
			thermoTwinkles.transform.localPosition = currentTwinklePos;
		}
	}

	public void Toggle(bool on, float delay) {
		if(on) {
			startingCamY = CameraManager.instance.transform.position.y - 800f;
		}
		// Coroutines cannot start on an inactive object, so an inactive background skips the whole
		// toggle, renderer change included.
		if(gameObject.activeInHierarchy) {
			StartCoroutine(ToggleCo(on, delay));
		}
	}

	IEnumerator ToggleCo(bool on, float delay) {
		// Waits by summing frame times, so the first check happens one frame after the call.
		if(delay > 0f) {
			float _t = 0f;
			while(_t < delay) {
				yield return null;
				_t += Time.deltaTime;
			}
		}
		renderer.enabled = on;
		// The sky cylinder is shown exactly when this background is hidden.
		SkyManager.instance.ToggleCylinder(!on);

		int currentWorld = LoadingManager.instance.currentWorld;

		// In world 1, skydive twinkles replace the background while it is off; thermo twinkles are
		// only switched on by SetScrollState(Running).
		if(currentWorld == 1) {
			if(skydiveTwinkles != null) {
				skydiveTwinkles.gameObject.SetActive(!on);
			}
			if(!on) {
				thermoTwinkles.gameObject.SetActive(false);
			}
		} else {
			thermoTwinkles.gameObject.SetActive(false);
		}

		if(currentWorld == 6) {
			renderer.material.mainTextureScale = new Vector2(1.4f, 1f);
		} else {
			renderer.material.mainTextureScale = new Vector2(1.7777f, 1f);
		}

		// skip one frame so level can offset the BG
		yield return null;

		// Forcibly fade out the sky cyl after world 5 twister fades in
		if(currentWorld == 5) {
			SkyManager.instance.TurnOffSkyForWorld5();
		}
	}

	public void SetScrollState(RunBGScrollState state, float transitionTime = 0f) {
		currentState = state;
		// Starting from the current speeds means a state that assigns nothing keeps the old value,
		// as Crashing and worlds 4–6 do for particle speed.
		float speed = currentScrollSpeed;
		float particleSpeed = currentParticleSpeed;

		int curWorld = LoadingManager.instance.currentWorld;
		if(state == RunBGScrollState.None) {
			speed = 0f;
			particleSpeed = 0f;
		} else if (state == RunBGScrollState.Running) {
			thermoTwinkles.gameObject.SetActive(curWorld == 1);
			if(curWorld == 4) {
				speed = scrollSpeedRunW4;
			} else if(curWorld == 5) {
				speed = scrollSpeedRunW5;
			} else if(curWorld == 6) {
				speed = scrollSpeedRunW6;
			} else {
				speed = scrollSpeedRun;
				particleSpeed = particleSpeedRun;
			}
		} else if (state == RunBGScrollState.HeadSeq) {
			// Modified per world since each lvl scroll differently
			if(curWorld == 4) {
				speed = scrollSpeedHeadW4;
			} else if(curWorld == 5) {
				speed = scrollSpeedHeadW5;
			} else if(curWorld == 6) {
				speed = scrollSpeedHeadW6;
			} else {
				speed = scrollSpeedHead;
				particleSpeed = particleSpeedHead;
			}
		} else if (state == RunBGScrollState.Crashing) {
			speed = scrollSpeedCrash;
		}

		// A zero transition applies immediately; any other value tweens over that many seconds.
		if(transitionTime == 0f) {
			currentScrollSpeed = speed;
			currentParticleSpeed = particleSpeed;

			particleVelocity.speedModifier = currentParticleSpeed;
		} else {
			DOTween.To(() => currentScrollSpeed, x => currentScrollSpeed = x, speed, transitionTime);
			// The tween only writes the field, so OnUpdate pushes each value into the velocity
			// module.
			if(curWorld == 1) {
				DOTween.To(() => currentParticleSpeed, x => currentParticleSpeed = x, particleSpeed, transitionTime)
					.OnUpdate(() => {
						particleVelocity.speedModifier = currentParticleSpeed;
					});
			}
		}
	}

	// Sets a texture after checking Texture Swaps
	public void SetTexture(string paramName, Texture texture) {
		if(texture == null) {
			return;
		}

		Texture swapTexture = texture;
		// Every entry is checked, so when several names match, the last match decides the texture.
		foreach(TextureSwap swap in textureSwaps) {
			if(swap.textureName == texture.name) {
				swapTexture = Resources.Load<Texture>(TEXTURE_SWAPS_PATH + swap.swapTexName);
			}
		}

		renderer.material.SetTexture(paramName, swapTexture);
	}

	public void ToggleTwinkleEmission(bool on) {
		particleEmission.rateOverTime = (on ? defaultTwinkleEmission : 0f);
	}

	public void ToggleZoomZ(bool on) {
		doZoomZ = on;
		// Turning zoom off snaps z back to startingZPos; turning it on lets the next Update drive
		// z.
		if(!doZoomZ) {
			Vector3 localPos = transform.localPosition;
			localPos.z = startingZPos;
			transform.localPosition = localPos;
		}
	}
}
