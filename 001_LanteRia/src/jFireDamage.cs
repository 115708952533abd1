/*
 * Reacts when the player's damage collider touches a fire beam. Entering flashes the shield effect
 * and either knocks the player into a fall or, with the shield power-up, fires a ball back to the
 * right, stops the burp and switches the beam off 0.2 seconds later. Stay keeps the flash alive
 * and Update counts both timers down.
 */
using UnityEngine;
using LanteRia;

public class jFireDamage : MonoBehaviour
{

    public jEnemySmashBox Owner;
    public GameObject ReturnFireEffect;
    public GameObject BeamEffect;

    [SerializeField] private AudioClip returnFireSFX;
    private bool ShieldEffectOn;
    private float ShieldOnTime;
    private float DelayKillBeam;
    private GameObject ReturnFireBall;
    private jBenJohnson benJohnson;

    void Awake()
    {
        // The beam and burp audio come from the jBenJohnson above this object, which must exist.
        benJohnson = GetComponentInParent<jBenJohnson>();
    }

    public void ResetBeam()
    {
        // Clears a pending shutdown and shows the beam effect again.
        DelayKillBeam = 0f;
        BeamEffect.SetActive(true);
    }

    void Update()
    {
        // OnTriggerStay resets this to 0.3 each physics step, so the flash lasts until 0.3 seconds
        // after contact stops, or until OnTriggerExit turns it off.
        if (ShieldEffectOn)
        {
            ShieldOnTime -= Time.deltaTime;
            if (ShieldOnTime <= 0f)
            {
                ShieldEffectOn = false;
                if (jCharInterface.instance.shieldEffectControl)
                {
                    jCharInterface.instance.shieldEffectControl.TurnOffShieldEffect();
                }
            }
        }
        // Counts down the delay set when a shielded hit returns fire, then turns the beam off.
        if (DelayKillBeam > 0f)
        {
            DelayKillBeam -= Time.deltaTime;
            if (DelayKillBeam <= 0f)
            {
                benJohnson.beam.TurnBeamOff();
            }
        }
    }

    void KillBen()
    {
        Owner.Explode();
        if (jCharInterface.instance.shieldEffectControl)
        {
            jCharInterface.instance.shieldEffectControl.TurnOffShieldEffect();
            ShieldEffectOn = false;
            ShieldOnTime = 0f;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("PLDamageCollider"))
        {
            if (jCharInterface.instance.shieldEffectControl)
            {
                ShieldEffectOn = true;
                ShieldOnTime = 0.3f;
                jCharInterface.instance.shieldEffectControl.SetEffectTime(0.1f);
                jCharInterface.instance.shieldEffectControl.TurnOnShieldEffect();
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PLDamageCollider"))
        {
            if (jCharInterface.instance.shieldEffectControl)
            {
                jCharInterface.instance.shieldEffectControl.TurnOnShieldEffect();
                ShieldEffectOn = true;
                ShieldOnTime = 0.3f;
            }
            
            if (!Singleton<jPowerUpManager>.instance.CheckActivePowerUp(PowerUpType.SHIELD))
            {
                jCharInterface.instance.movement.StartFall();
                jCharInterface.instance.NonDamageHit();
            }
            else
            {
                ReturnFireBall = (GameObject) Instantiate(ReturnFireEffect, jCharInterface.instance.movement.transform.position, Quaternion.identity);
                Rigidbody component = ReturnFireBall.GetComponent<Rigidbody>();
                // The returned ball gets a fixed velocity of 400 to the right from the player's
                // position.
                component.velocity = Vector3.right * 400f;
                component.transform.rotation = Quaternion.identity;
                // Only started when none is pending, so repeated shielded hits cannot push the
                // shutdown later.
                if (DelayKillBeam <= 0f)
                {
                    DelayKillBeam = 0.2f;
                }
                benJohnson.burpAudioSource.Stop();
                benJohnson.EndBurp();
                jMusic.m_instance.PlayMiscOneShot(returnFireSFX);
                jUIPowerUpManager.m_instance.PowerupUsedFeedback(PowerUpType.SHIELD, false);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PLDamageCollider"))
        {
            if (jCharInterface.instance.shieldEffectControl)
            {
                jCharInterface.instance.shieldEffectControl.TurnOffShieldEffect();
                ShieldEffectOn = false;
                ShieldOnTime = 0f;
            }
        }
    }

}
