/*
 * Moves a physics-driven skydiving companion around the player while both fall. Once loading is
 * over and the diver is on, Update adds a swaying force plus a clamped pull toward a point 20
 * units along −x from the player. It also sets the diver's facing, caps horizontal speed, and lets
 * UpOrDown2 set vertical speed relative to the player's while swapping fast and slow fall
 * animations. TurnOn shows or hides the diver at once or after a delay, and ResetMe places it
 * behind and below the player.
 */
using System;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;

public class jSkydiver : MonoBehaviour
{
	private const string FAST_ANIM = "SkydiveFast";

	private const string SLOW_ANIM = "SkydiveSlow";

	private const string TO_FAST_ANIM = "SkydiveTransitionToFast";

	private const string TO_SLOW_ANIM = "SkydiveTransitionToSlow";

	private float TimePassed;

	/// <summary>
	/// Seconds since the last fall-rate roll in UpOrDown2; SpinAroundPlayer also reads and resets
	/// it.
	/// </summary>
	private float TimeToRetarget;

	private bool bFallFaster = true;

	private float Fallspeed = -1f;

	private Vector3 TargetLocation;

	private Rigidbody _rigidbody;

	private tk2dSpriteAnimator _animation;

	private Renderer _renderer;

	private Vector3 CurrentEulers;

	private bool bEvade;

	private Vector3 CenterMovement;

	/// <summary>
	/// Limit on each horizontal component of CenterMovement.
	/// </summary>
	private float MaxCenterMovement = 9f;

	private float CameMoveSpeed = 0.151f;

	private float Maxspeed = 20f;

	/// <summary>
	/// Vertical speed offset from the player's, kept between −7 and 7. It starts at −15 and is
	/// clamped to −7 on the first fast-fall frame.
	/// </summary>
	private float UpOrDownVal = -15f;

	private bool SkydiverOn;

	/// <summary>
	/// State that TurnOn applies once SDOnTime counts down to zero.
	/// </summary>
	private bool PendingSDState;

	private float SDOnTime;

	private void Awake()
	{
		_rigidbody = GetComponent<Rigidbody>();
		_animation = GetComponent<tk2dSpriteAnimator>();
		_renderer = GetComponent<Renderer>();
	}

	private void Start()
	{
		TurnOn(false);
	}

	private void Update()
	{
		if (LoadingManager.instance == null || LoadingManager.instance.isLoading)
		{
			return;
		}
		// The countdown runs even while the diver is off, so a delayed switch-on can take effect.
		if (SDOnTime > 0f)
		{
			SDOnTime -= Time.deltaTime;
			if (SDOnTime <= 0f)
			{
				TurnOn(PendingSDState);
			}
		}
		if (!SkydiverOn)
		{
			return;
		}
		TimePassed += Time.deltaTime;
		TimeToRetarget += Time.deltaTime;
		Vector3 vector = new Vector3(Mathf.Sin(TimePassed * 0.4f) * 2f, Fallspeed, Mathf.Cos(TimePassed * 0.35f) * 2f);
		// vector2 is 0.8 times the offset from the point beside the player. Subtracting 0.151 of
		// it each frame builds up the pull: an x offset of 10 moves CenterMovement.x by about −1.2
		// per frame until it reaches −9.
		Vector3 vector2 = (base.transform.position - (jCharInterface.instance.transform.position + Vector3.right * -20f)) * 0.8f;
		CenterMovement -= new Vector3(vector2.x, 0f, vector2.z) * CameMoveSpeed;
		if (CenterMovement.x < 0f - MaxCenterMovement)
		{
			CenterMovement.x = 0f - MaxCenterMovement;
		}
		if (CenterMovement.x > MaxCenterMovement)
		{
			CenterMovement.x = MaxCenterMovement;
		}
		if (CenterMovement.z < 0f - MaxCenterMovement)
		{
			CenterMovement.z = 0f - MaxCenterMovement;
		}
		if (CenterMovement.z > MaxCenterMovement)
		{
			CenterMovement.z = MaxCenterMovement;
		}
		vector += CenterMovement;
		// Pitch is fixed at 66 degrees, and yaw turns from 270 by 0.3 degrees per unit of x force,
		// so an x force of 10 gives 267.
		CurrentEulers.x = 66f;
		CurrentEulers.y = 270f - vector.x * 0.3f;
		CurrentEulers.z = 0f;
		base.transform.rotation = Quaternion.Euler(CurrentEulers);
		UpOrDown2(vector2);
		_rigidbody.AddForce(vector);
		// Only x and z are capped at ±20; y keeps the value UpOrDown2 wrote.
		Vector3 velocity = _rigidbody.velocity;
		if (velocity.x > Maxspeed)
		{
			velocity.x = Maxspeed;
		}
		if (velocity.x < 0f - Maxspeed)
		{
			velocity.x = 0f - Maxspeed;
		}
		if (velocity.z > Maxspeed)
		{
			velocity.z = Maxspeed;
		}
		if (velocity.z < 0f - Maxspeed)
		{
			velocity.z = 0f - Maxspeed;
		}
		_rigidbody.velocity = velocity;
	}

	public void SetBuddy(GameObject mybud)
	{
		// Snaps the diver to the player and detaches it; outside the level editor it is then moved
		// to the scene at build index 1.
		_rigidbody.transform.position = jCharInterface.instance.transform.position;
		base.transform.parent = null;
		if (LoadingManager.CurrentGameState != GameState.LevelEditor)
		{
			SceneManager.MoveGameObjectToScene(base.gameObject, SceneManager.GetSceneByBuildIndex(1));
		}
	}

	private void UpOrDown2(Vector3 diff)
	{
		Vector3 velocity = _rigidbody.velocity;
		// Every 4 s there is an even chance of flipping between fast and slow fall. Each switch
		// plays the transition clip, then loops the target clip through a one-shot
		// AnimationCompleted handler.
		if (TimeToRetarget > 4f)
		{
			TimeToRetarget = 0f;
			if (UnityEngine.Random.value > 0.5f)
			{
				bFallFaster = !bFallFaster;
				if (bFallFaster)
				{
					if (!_animation.IsPlaying("SkydiveFast") && !_animation.IsPlaying("SkydiveTransitionToFast"))
					{
						_animation.Play("SkydiveTransitionToFast");
						_animation.AnimationCompleted = delegate
						{
							_animation.Play("SkydiveFast");
							_animation.AnimationCompleted = null;
						};
					}
				}
				else if (!_animation.IsPlaying("SkydiveSlow") && !_animation.IsPlaying("SkydiveTransitionToSlow"))
				{
					_animation.Play("SkydiveTransitionToSlow");
					_animation.AnimationCompleted = delegate
					{
						_animation.Play("SkydiveSlow");
						_animation.AnimationCompleted = null;
					};
				}
			}
		}
		// diff.y is 0.8 times the diver's height minus the player's. Above −5 means the diver is
		// less than 6.25 units below, which forces fast fall; below −70 means more than 87.5
		// below, which forces slow fall.
		if (diff.y > -5f)
		{
			bFallFaster = true;
			if (!_animation.IsPlaying("SkydiveFast") && !_animation.IsPlaying("SkydiveTransitionToFast"))
			{
				_animation.Play("SkydiveTransitionToFast");
				_animation.AnimationCompleted = delegate
				{
					_animation.Play("SkydiveFast");
					_animation.AnimationCompleted = null;
				};
			}
		}
		if (diff.y < -70f)
		{
			bFallFaster = false;
			if (!_animation.IsPlaying("SkydiveSlow") && !_animation.IsPlaying("SkydiveTransitionToSlow"))
			{
				_animation.Play("SkydiveTransitionToSlow");
				_animation.AnimationCompleted = delegate
				{
					_animation.Play("SkydiveSlow");
					_animation.AnimationCompleted = null;
				};
			}
		}
		// UpOrDownVal moves 15 per second toward −7 or 7, so going from −7 to 7 takes about 0.93
		// s. It is added to the player's vertical velocity, which keeps the fall relative to the
		// player.
		if (bFallFaster)
		{
			UpOrDownVal -= Time.deltaTime * 15f;
			if (UpOrDownVal < -7f)
			{
				UpOrDownVal = -7f;
			}
			velocity.y = jCharInterface.instance._rigidbody.velocity.y + UpOrDownVal;
		}
		else
		{
			UpOrDownVal += Time.deltaTime * 15f;
			if (UpOrDownVal > 7f)
			{
				UpOrDownVal = 7f;
			}
			velocity.y = jCharInterface.instance._rigidbody.velocity.y + UpOrDownVal;
		}
		_rigidbody.velocity = velocity;
	}

	public void TurnOn(bool on, float time = 0f)
	{
		// A zero time applies the state now and toggles the renderer. Any other time is stored for
		// Update and replaces an earlier pending state; a negative time is never applied, since
		// Update counts down only positive values.
		if (time == 0f)
		{
			SkydiverOn = on;
			_renderer.enabled = on;
		}
		else
		{
			SDOnTime = time;
			PendingSDState = on;
		}
	}

	public void ResetMe()
	{
		TurnOn(true);
		// Starts 100 units along −x and 30 below the player, matching the player's velocity, with
		// the accumulated pull cleared.
		_rigidbody.transform.position = jCharInterface.instance.transform.position + new Vector3(-100f, -30f, 0f);
		_rigidbody.velocity = jCharInterface.instance._rigidbody.velocity;
		_animation.Play("SkydiveSlow");
		CenterMovement.x = 0f;
		CenterMovement.y = 0f;
		CenterMovement.z = 0f;
	}

	/// <summary>
	/// Steers toward a point 350 below the player on an ellipse traced by sin and cos of
	/// TimePassed. The x and z target is refreshed every 4 s, the height every frame, and yaw steps
	/// 260 degrees per second toward the LookAt result.
	/// </summary>
	private void SpinAroundPlayer()
	{
		if (TimeToRetarget > 4f)
		{
			TargetLocation = jCharInterface.instance.transform.position + new Vector3(Mathf.Sin(TimePassed) * 240f - 150f, -350f, Mathf.Cos(TimePassed) * 270f);
			TimeToRetarget = 0f;
		}
		Vector3 vector = jCharInterface.instance.transform.position + new Vector3(Mathf.Sin(TimePassed) * 240f - 150f, -350f, Mathf.Cos(TimePassed) * 270f);
		TargetLocation.y = vector.y;
		Vector3 vector2 = TargetLocation - base.transform.position;
		Vector3 vector3 = vector2.normalized * 100f;
		vector3.y *= 2f;
		base.transform.LookAt(TargetLocation);
		Vector3 eulerAngles = base.transform.rotation.eulerAngles;
		if (CurrentEulers.y > eulerAngles.y)
		{
			CurrentEulers.y -= Time.deltaTime * 260f;
		}
		else if (CurrentEulers.y < eulerAngles.y)
		{
			CurrentEulers.y += Time.deltaTime * 260f;
		}
		CurrentEulers.x = 90f;
		CurrentEulers.z = 0f;
		base.transform.rotation = Quaternion.Euler(CurrentEulers);
		// Turns yaw in degrees into a unit x,z heading; for example, yaw 90 gives (1, 0), which
		// means x speed 90 and z speed 0.
		Vector2 vector4 = new Vector2(Mathf.Sin((float)Math.PI / 180f * CurrentEulers.y), Mathf.Cos((float)Math.PI / 180f * CurrentEulers.y));
		Vector3 velocity = _rigidbody.velocity;
		velocity.x = vector4.x * 90f;
		velocity.y = vector3.y;
		velocity.z = vector4.y * 90f;
		_rigidbody.velocity = velocity;
	}
}
