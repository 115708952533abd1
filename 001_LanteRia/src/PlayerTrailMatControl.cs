/*
 * Controls the player's trail material. Setting trailState runs SetTrailState, which picks a color
 * or starts a coroutine by name; m_currentRoutine keeps that name so the next state can stop it.
 * Update polls jPowerUpManager and flips myPowerUp, whose setter cross-fades between the normal
 * and power-up looks. State code and coroutines write colorAddAmount, which Update passes to the
 * material. LateUpdate runs last and, for Syd with an active aura, overrides the trail color.
 */
using System.Collections;
using UnityEngine;

public class PlayerTrailMatControl : MonoBehaviour
{
	public enum TrailStates
	{
		normal = 0,
		regainhealth = 3,
		off = 4,
		firstjump = 5,
		doublejump = 6,
		dashjump = 7,
		downdashjump = 8
	}

	public ParticleSystem trailParticles;

	public Color normalColor;
	public Color regainHealthColor;
	public Color powerupColor;
	public Color doubleJumpColor;
	public Color dashJumpColor;
	public Color dashDownColor;

	public ParticleSystem jumpEffect;

	public Texture trailColorTexture;
	public Texture trailSuperPowerTexture;

	private ParticleSystem.MainModule jumpEffectMainModule;
	private ParticleSystem.MainModule specialTrailParticles;

	public TrailRenderer specialTrail;
	
	[Header("SWORD TRAIL COLORS")]
	[SerializeField]
	private Gradient lightSwordColor;
	[SerializeField]
	private Gradient darkSwordColor;
	[SerializeField]
	private Gradient twilightSwordColor;

	private string m_currentRoutine;
	private TrailRenderer _trailRenderer;

	private TrailStates _trailState;
	/// <summary>
	/// Every assignment reruns SetTrailState, even when the value is unchanged, so a state's
	/// coroutine restarts.
	/// </summary>
	public TrailStates trailState
	{
		get { return _trailState; }
		set
		{
			_trailState = value;
			SetTrailState();
		}
	}

	public float colorAddAmount = .05f;
    public float m_superPowerColorIntensity = 2.5f;

	private float m_superPowerDistortionMult = .25f;
	private float m_defaultColorIntensity = .5f;
	private bool powerUp;
	public bool myPowerUp
	{
		get { return powerUp; }
		set
		{
			if (value)
			{
				// Starting and stopping coroutines by name lets each branch stop the opposite fade
				// while it may still be running.
				StopCoroutine("SetNormalColor");
				StartCoroutine("SetPowerUpColor");
				if (specialTrail)
				{
					specialTrail.gameObject.SetActive(true);
					// The special trail lasts 0.3 s while shown; the off branch zeroes its time
					// before hiding it.
					specialTrail.time = 0.3f;
				}
			}
			else
			{
				StopCoroutine("SetPowerUpColor");
				StartCoroutine("SetNormalColor");
				if (specialTrail)
				{
					specialTrail.time = 0;
					specialTrail.gameObject.SetActive(false);
				}
			}

			powerUp = value;
		}
	}

	void Awake()
	{
		_trailRenderer = GetComponent<TrailRenderer>();
		// MainModule is a struct that forwards to its particle system, so setting startColor on
		// this copy later still changes jumpEffect.
		jumpEffectMainModule = jumpEffect.main;
		if (specialTrail != null)
		{
			specialTrailParticles = specialTrail.GetComponentInChildren<ParticleSystem>().main;
			specialTrail.sortingOrder = -12;
			specialTrail.time = 0;
			specialTrail.gameObject.SetActive(false);
		}

		_trailRenderer.material.SetColor("_Color_Mult", normalColor);
		_trailRenderer.material.SetTexture("_ColorTex", trailColorTexture);
		// Read before any state change, so the off-state fade and the normal fade have an
		// intensity to return to.
		m_defaultColorIntensity = _trailRenderer.material.GetFloat("_Intensity");
		trailState = TrailStates.normal;
		_trailRenderer.sortingOrder = -12;
	}

	// Update is called once per frame
	void Update()
	{
		// Polled every frame; the setter is called only on a change, so its fades are not
		// restarted every frame.
		if (jPowerUpManager.instance != null)
		{
			if (jPowerUpManager.instance.CheckAnySwordOrBread())
			{
				if (!myPowerUp)
					myPowerUp = true;
			}
			else if (!jPowerUpManager.instance.CheckAnySwordOrBread() || _trailRenderer.time < .01f)
			{
				if (myPowerUp)
					myPowerUp = false;
			}
		}

		if (myPowerUp)
		{
			// A trail time of .02 s or less counts as no trail: power-up particles stop and the
			// special trail hides. Otherwise both are shown.
			if (_trailRenderer.time <= .02f)
			{
				if (trailParticles.isPlaying)
				{
                    trailParticles.Stop();
                }
				if (specialTrail)
				{
					specialTrail.time = 0;
					specialTrail.gameObject.SetActive(false);
				}
			}
			else
			{
				if (trailParticles.isStopped)
				{
					trailParticles.Play();
				}
				if (specialTrail)
				{
					specialTrail.gameObject.SetActive(true);
					specialTrail.time = 0.3f;
				}
			}
		}
		else
		{
			if (trailParticles.isPlaying)
			{
                trailParticles.Stop();
            }
        }

		// Other code only writes colorAddAmount; this line passes it to the material once per
		// frame.
		_trailRenderer.material.SetFloat("_Color_Add_Amount", colorAddAmount);
    }

	private void LateUpdate()
	{
		// LateUpdate follows Update and the coroutines resumed by yield return null, so the aura
		// color overrides whatever they set this frame.
		if (jCharInterface.instance.WhoAmI == Character.Syd)
		{
			var syd = (jSydneyMovement)jCharInterface.instance.movement;
			var aura = syd.KillAura;
			if (aura.auraOn)
			{
				_trailRenderer.material.SetColor("_Color_Mult", aura.currentColor);
			}
		}
	}

	void SetTrailState()
	{
		// Leaving the off state brings back the intensity that its fade took away.
		if (m_currentRoutine == "FadeTrailOut" && _trailState != TrailStates.off)
			_trailRenderer.material.SetFloat("_Intensity", myPowerUp ? m_superPowerColorIntensity : m_defaultColorIntensity);
		switch (_trailState)
		{
			case TrailStates.normal:
				// m_currentRoutine names a routine to stop; "none" matches no routine, so that stop
				// does nothing.
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "none";
				_trailRenderer.material.SetColor("_Color_Mult", myPowerUp ? powerupColor : normalColor);
				colorAddAmount = myPowerUp ? 1f : .05f;
				break;
			case TrailStates.regainhealth:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "RegainHealthColor";
				StartCoroutine("RegainHealthColor");
				break;
			// Off fades intensity to 0 and stays off; the check at the top of this method restores
			// intensity when another state is set.
			case TrailStates.off:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "FadeTrailOut";
				StartCoroutine("FadeTrailOut");
				break;
			// First jump only stops the previous routine and records a name; the color is left as
			// it is.
			case TrailStates.firstjump:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "SetJumpStateColor";
				break;
			case TrailStates.doublejump:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "SetJumpStateColor";
				// Each of these states sets a flat color with full add amount and tints the jump
				// particles. Nothing in this method fades it back, so it holds until trailState is
				// set again.
				SetJumpStateColorStatic(doubleJumpColor);
				jumpEffectMainModule.startColor = doubleJumpColor;
				break;
			case TrailStates.dashjump:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "SetJumpStateColor";
				SetJumpStateColorStatic(dashJumpColor);
				jumpEffectMainModule.startColor = dashJumpColor;
				break;
			case TrailStates.downdashjump:
				StopCoroutine(m_currentRoutine);
				m_currentRoutine = "SetJumpStateColor";
				SetJumpStateColorStatic(dashDownColor);
				jumpEffectMainModule.startColor = dashDownColor;
				break;
			default:
				break;
		}
	}

    private IEnumerator SetJumpStateColor(Color trailColor)
    {
        _trailRenderer.material.SetColor("_Color_Mult", trailColor);
        colorAddAmount = 1f;
        float startTime = Time.time;

        var lerpTime = 1.5f;
        while (Time.time - startTime < lerpTime)
        {
            float delta = (Time.time - startTime) / lerpTime;
            var colorValue = Color.Lerp(trailColor, myPowerUp ? powerupColor : normalColor, delta);
            var amountValue = Mathf.Lerp(1f, .05f, delta);

            _trailRenderer.material.SetColor("_Color_Mult", colorValue);
            colorAddAmount = amountValue;

            yield return null;
        }

        _trailRenderer.material.SetColor("_Color_Mult", myPowerUp ? powerupColor : normalColor);
        colorAddAmount = .05f;
        trailState = TrailStates.normal;
    }

	private void SetJumpStateColorStatic(Color trailColor)
	{
		_trailRenderer.material.SetColor("_Color_Mult", trailColor);
		colorAddAmount = 1f;
	}

    private IEnumerator RegainHealthColor()
    {
        colorAddAmount = 1f;
        float startTime = Time.time;

        while (Time.time - startTime < 1)
        {
            // Elapsed seconds serve directly as the weight because the fade lasts 1 s. At 0.5 s
            // the color is halfway to regainHealthColor and the add amount is 0.525.
            float delta = (Time.time - startTime);
            var colorValue = Color.Lerp(myPowerUp ? powerupColor : normalColor, regainHealthColor, delta);
            var amountValue = Mathf.Lerp(1f, .05f, delta);

            _trailRenderer.material.SetColor("_Color_Mult", colorValue);
            colorAddAmount = amountValue;

            yield return null;
        }

        _trailRenderer.material.SetColor("_Color_Mult", myPowerUp ? powerupColor : normalColor);
        colorAddAmount = .05f;
        trailState = TrailStates.normal;
    }

	private IEnumerator FadeTrailOut()
	{
		float startIntensity = _trailRenderer.material.GetFloat("_Intensity");
        float startTime = Time.time;

        var lerpTime = 1f;

		while (Time.time - startTime < lerpTime)
		{
			// The fade lasts 1 s, so elapsed time is the weight: a start intensity of 0.5 becomes
			// 0.25 after 0.5 s.
			float delta = (Time.time - startTime);
			float intensityValue = Mathf.Lerp(startIntensity, 0f, delta);

			_trailRenderer.material.SetFloat("_Intensity", intensityValue);

			yield return null;
		}
		_trailRenderer.material.SetFloat("_Intensity", 0f);
		trailParticles.Stop();
	}

	private IEnumerator SetNormalColor()
	{
		_trailRenderer.material.SetTexture("_ColorTex", trailColorTexture);
		trailParticles.Stop();
		colorAddAmount = .05f;
		float startTime = Time.time;
		float waitTime = 0.5f;

		float t = 0;
		while (t <= waitTime)
		{
			// Each step lerps from what the material holds now toward the target, with weight t /
			// 0.5, so the change compounds. At t = 0.25 it covers half of whatever gap remains.
			float lerpVal = t / waitTime;
			float distortionValue = Mathf.Lerp(_trailRenderer.material.GetFloat("_DistortionMult"), 0, lerpVal);
			_trailRenderer.material.SetFloat("_DistortionMult", distortionValue);
			var colorValue = Color.Lerp(_trailRenderer.material.GetColor("_Color_Mult"), normalColor, lerpVal);
			_trailRenderer.material.SetColor("_Color_Mult", colorValue);
			var intensityValue = Mathf.Lerp(_trailRenderer.material.GetFloat("_Intensity"), m_defaultColorIntensity, lerpVal);
			_trailRenderer.material.SetFloat("_Intensity", intensityValue);
			t += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator SetPowerUpColor()
	{
		// The super power texture and the particles switch on at once. Distortion, color and
		// intensity then ease toward the power-up values in the same compounding way as
		// SetNormalColor.
		_trailRenderer.material.SetTexture("_ColorTex", trailSuperPowerTexture);
		trailParticles.Play();
		colorAddAmount = 1f;

		float startTime = Time.time;
		float waitTime = 0.5f;

		float t = 0;
		while (t <= waitTime)
		{
			float lerpVal = t / waitTime;
			float distortionValue = Mathf.Lerp(_trailRenderer.material.GetFloat("_DistortionMult"), m_superPowerDistortionMult, lerpVal);
			_trailRenderer.material.SetFloat("_DistortionMult", distortionValue);
			var colorValue = Color.Lerp(_trailRenderer.material.GetColor("_Color_Mult"), powerupColor, lerpVal);
			_trailRenderer.material.SetColor("_Color_Mult", colorValue);
			var intensityValue = Mathf.Lerp(_trailRenderer.material.GetFloat("_Intensity"), m_superPowerColorIntensity, lerpVal);
			_trailRenderer.material.SetFloat("_Intensity", intensityValue);
			t += Time.deltaTime;
			yield return null;
		}
	}

	public void SetSwordTrailColor(jEnemy.SideOfTheForce color)
	{
		// Only Stan's sword trail is recolored; for other characters this returns without touching
		// it.
		if (jCharInterface.instance.WhoAmI != Character.Stan)
		{
			return;
		}

		Gradient gradient = lightSwordColor;
		if (color == jEnemy.SideOfTheForce.DARK)
		{
			gradient = darkSwordColor;
		}
		else if (color == jEnemy.SideOfTheForce.RED)
		{
			gradient = twilightSwordColor;
		}
		specialTrail.colorGradient = gradient;
		// Inactive children are searched too, since the special trail may be hidden.
		// sharedMaterial changes the material asset itself, so every renderer that uses it takes
		// the color of the gradient's first key.
		specialTrail.GetComponentInChildren<ParticleSystemRenderer>(true).sharedMaterial.SetColor("_ColorMult", gradient.colorKeys[0].color);
	}

	/// <summary>
	/// Negative factors scale toward black, e.g. -0.25 multiplies each channel by 0.75. Other
	/// factors move each channel that fraction of the way to white, e.g. 0.5 takes 0.2 to 0.6.
	/// Alpha is kept.
	/// </summary>
	public static Color ChangeColorBrightness(Color color, float brightnessFactor)
	{
		var r = color.r;
		var g = color.g;
		var b = color.b;
		if (brightnessFactor < 0)
		{
			brightnessFactor++;
			r *= brightnessFactor;
			g *= brightnessFactor;
			b *= brightnessFactor;
		}
		else
		{
			r = (1f - r) * brightnessFactor + r;
			g = (1f - g) * brightnessFactor + g;
			b = (1f - b) * brightnessFactor + b;
		}

		return new Color(r, g, b, color.a);
	}

	public void SetSpecialTrail(bool on)
	{
		if (specialTrail)
		{
			// The special trail may only be shown while sword time remains. Without the manager,
			// or with no time left, it is forced off whatever on says.
			if (jPowerUpManager.instance != null && jPowerUpManager.instance.GetSwordTimeRemaining() > 0)
			{
				specialTrail.gameObject.SetActive(on);
				if (!on)
				{
					specialTrail.time = 0;
				}
			}
			else
			{
				specialTrail.time = 0;
				specialTrail.gameObject.SetActive(false);
			}
		}
	}
}
