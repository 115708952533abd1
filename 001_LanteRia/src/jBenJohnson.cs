/*
 * An enemy that burps a beam as the player approaches along x, run as a state machine in Update.
 * Some transitions advance in Update; the others wait for the tk2d animation-complete callbacks
 * BurpDelegate and EndBurpDelegate. The burp sound fades with distance from a point 20 units left
 * of the player, and it pauses and resumes with the UI pause events.
 */
using UnityEngine;
using UnityEngine.UI;

public class jBenJohnson : MonoBehaviour
{
    [SerializeField]
    private Collider BurpProjectile = null;

	[SerializeField]
    private ParticleSystem Fire = null;

    private ParticleSystem.EmissionModule fireEmission;

	[HideInInspector]
	public AudioSource burpAudioSource;
    private float defaultBurpVol;
    /// <summary>
    /// Cycle: IDLE, then STARTBURPING, BURPING, ENDBURP and WAITTORESET, then back to IDLE.
    /// </summary>
    private BURPSTATE BurpState;

    [SerializeField]
    private float resetTime = 4f;
    private float resetTimer;

    /// <summary>
    /// Full volume within 200 units and silence from 400 units out, with a linear fade in between.
    /// </summary>
    private const float sfxOuterRadius = 400f;
    private const float sfxInnerRadius = 200f;

    public enum BURPSTATE { IDLE, STARTBURPING, BURPING, ENDBURP, WAITTORESET };

    /// <summary>
    /// Thresholds on the x gap between this enemy and the player: the burp starts when the gap
    /// drops below 255 and ends when it drops below 55.
    /// </summary>
    private const float startBurpDist = 255f;
    private const float endBurpDist = 55f;

	[HideInInspector]
	public BenJohnsonFXBeam beam;
    private tk2dAnimatedSprite CharAnimation;

    /// <summary>
    /// The audio starts muted. Update raises it to a distance-based volume once the sound plays.
    /// </summary>
    void Awake()
    {
        CharAnimation = GetComponent<tk2dAnimatedSprite>();
        
        fireEmission = Fire.emission;
        fireEmission.enabled = false;
        BurpProjectile.enabled = false;

        burpAudioSource = GetComponent<AudioSource>();
        defaultBurpVol = burpAudioSource.volume;
        burpAudioSource.volume = 0;

		beam = GetComponent<BenJohnsonFXBeam>();

        jUIControl.OnPause += OnPause;
        jUIControl.OnUnpause += OnUnPause;
    }

	/// <summary>
	/// Pool spawn reset: back to IDLE with the fire, beam and projectile collider off, because the
	/// pool reuses instances.
	/// </summary>
	private void OnSpawned() {


        CharAnimation.Play("BenJohnson-Idle");
        BurpState = BURPSTATE.IDLE;
        fireEmission.enabled = false;
        beam.gameObject.SetActive(true);
        beam.SetBeamIntensity(false);
        beam.TurnBeamOff();
        beam.beamOn = false;
        BurpProjectile.enabled = false;
    }

    void OnDestroy() {
        jUIControl.OnPause -= OnPause;
        jUIControl.OnUnpause -= OnUnPause;
    }

    void OnPause() {
        burpAudioSource.Pause();
    }

    void OnUnPause() {
        burpAudioSource.UnPause();
    }


    /// <summary>
    /// Called when the start-burp clip completes. It clears the callback so that it fires only
    /// once, and it turns on the beam and the damaging collider.
    /// </summary>
    void BurpDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        beam.gameObject.SetActive(true);
		beam.TurnBeamOn();
        CharAnimation.Play("BenJohnson-Burp");
        BurpState = BURPSTATE.BURPING;

        CharAnimation.animationCompleteDelegate = null;
        fireEmission.enabled = false;
        BurpProjectile.enabled = true;
    }

    /// <summary>
    /// Called when the post-burp clip completes. It starts the reset countdown and shuts the beam,
    /// collider and sound off.
    /// </summary>
    void EndBurpDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        beam.TurnBeamOff();
        CharAnimation.Play("BenJohnson-Idle");
		CharAnimation.animationCompleteDelegate = null;
        BurpState = BURPSTATE.WAITTORESET;
        resetTimer = resetTime;

        fireEmission.enabled = false;
        BurpProjectile.enabled = false;
        burpAudioSource.Stop();
    }

    void Update() {

        if (burpAudioSource.isPlaying) {
            float targetVol = defaultBurpVol;
            // Example: at 300 units, distMod is 100 and the lerp factor is 100/200, giving half of
            // the default volume. At exactly 200 units the factor reaches 1.
            float dist = Vector3.Distance(jCharInterface.instance.transform.position + Vector3.left * 20f, this.transform.position);
            if (dist < sfxInnerRadius) {
                targetVol = defaultBurpVol;
            } else if (dist < sfxOuterRadius) {
                float distMod = sfxOuterRadius - dist;
                targetVol = Mathf.Lerp(0f, defaultBurpVol, (distMod / sfxInnerRadius));
            } else {
                targetVol = 0f;
			}
            burpAudioSource.volume = targetVol;
        }

        float dif = this.transform.position.x - jCharInterface.instance.transform.position.x;

        switch (BurpState)
        {
            case BURPSTATE.IDLE:
                if (dif < startBurpDist)
                {
                    CharAnimation.Play("BenJohnson-StartBurp");
                    CharAnimation.animationCompleteDelegate = BurpDelegate;
                    BurpState = BURPSTATE.STARTBURPING;
                    burpAudioSource.Play();
                }
                break;
            // Returns to IDLE only when the timer has run out and the gap exceeds 150 units. The
            // player must pass back out of range before the enemy can burp again.
            case BURPSTATE.WAITTORESET:
                if (resetTimer > 0)
                {
                    resetTimer -= Time.deltaTime;
                }

                if (dif > 150 && resetTimer <= 0)
                {
                    BurpState = BURPSTATE.IDLE;
                }
                break;
            case BURPSTATE.BURPING:
                // Once the character is inside 55 units, the state moves to ENDBURP so the
                // post-burp clip is started only once.
                if (dif < endBurpDist)
                {
                    CharAnimation.Play("BenJohnson-PostBurp");
                    CharAnimation.animationCompleteDelegate = EndBurpDelegate;
                    BurpState = BURPSTATE.ENDBURP;
                }
                break;
        }
    }

	/// <summary>
	/// Starts the post-burp clip from outside the state machine. It leaves BurpState unchanged
	/// until EndBurpDelegate sets WAITTORESET.
	/// </summary>
	public void EndBurp()
    {
        CharAnimation.Play("BenJohnson-PostBurp");
		CharAnimation.animationCompleteDelegate = EndBurpDelegate;
    }
}
