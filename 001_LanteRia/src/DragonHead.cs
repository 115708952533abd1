/*
 * Animates a boss head every frame, choosing one routine from HeadType in Update. Thermo, Moon and
 * the World4 heads swing the lower jaw from a shared TimePassed clock, play a growl once per jaw
 * cycle and, for Thermo and Moon, open the fire and aim the eye. Meso and FAB blend a cracked
 * overlay in as the sequence's health falls. Chemo steps through timed lights, and EARTHSCORE
 * rocks its jaw on its own timer. Start must run first so headSequence and the cracked renderer
 * are cached.
 */
using UnityEngine;

using DG.Tweening;

public class DragonHead : MonoBehaviour
{
    public enum HEADTYPE { THERMOHEAD, MESOHEAD, CHEMOHEAD, World4_1HEAD, World4_2HEAD, World4_3HEAD, World4_4HEAD, EARTHNIGHT, EARTHSCORE, MOON, FAB };

    public GameObject BottomHead;
    public GameObject Eye;
    public Vector2 EyeOffset = new Vector2(35.6f, 11.2f);
    public GameObject EyeWhite;
    public ParticleSystem Fire;
    public GameObject FireLocation;
    public Transform Tooth;
    public GameObject ToothLightning;
    public JAnimBone MyArm;
    private float MouthOpened;
    private bool OpeneningMouth;
    private float StayOpen;
    private float TimePassed;
    public HEADTYPE HeadType;
    private float MouthAngle;
    private float HurtTime;
    private bool fireblown;

    private const float MOUTH_SPEED_SCALE = 1.2f;
	private const float MOUTH_ANGLE_GROWL = 0.49f;
	private bool growled;
    [HideInInspector]
    public bool blockGrowls;

    public float DamageMultiplier = 1f;

    [Header("Meso-specific")]
	public GameObject CrackedHead;
	private Renderer CrackedHeadRenderer;
	private DragonHeadSequence headSequence;
    private float curRevealAmount;
    private float targetRevealAmount;

    [Header("Chemo-specific")]
    [SerializeField] private SpriteRenderer[] chemoLights;
    [SerializeField] private float[] lightTimings;
    private float lightFadeTime = 0.5f;
    private float lightTImer;

    private bool yagaJawActive = true;
    private float yagaTimer;
    private const float yagaRotFreq = 1;
    private const float yagaRotAmp = 8;
    private const float MOUTH_ANGLE_GROWL_YAGA = -8f;

    [Header("Belcalis-specific")]
    [SerializeField] private float belacalisEyeSpinSpeed = 10;

	void Start()
	{
		headSequence = GetComponent<DragonHeadSequence> ();

		if (CrackedHead) 
		{
			CrackedHeadRenderer = CrackedHead.GetComponent<Renderer> ();
			// The shader's reveal effect is switched on here once, and MesoUpdate then only drives
			// _RevealAmount.
			CrackedHeadRenderer.material.SetInt ("_EnableReveal", 1);
		}

        if (chemoLights.Length > 0)
        {
            foreach (SpriteRenderer sr in chemoLights)
            {
                // Chemo lights begin fully transparent so that ChemoLightChange can fade them in
                // one at a time.
                sr.color = new Color(1, 1, 1, 0);
            }
        }
	}

	public void IWasStabbed(float HowMuch)
	{
		// This replaces any hurt time still left rather than adding to it, and while it lasts
		// Update runs the jaw clock faster.
		HurtTime = HowMuch;
	}

	public void HideEye()
	{
		if (EyeWhite)
			EyeWhite.GetComponent<Renderer>().enabled = false;
		if (Eye)
			Eye.GetComponent<Renderer>().enabled = false;
		if (Fire)
			Fire.enableEmission = false;
	}

	void ThermoUpdate()
	{
		//FOLLOW PLAYER
		if (Eye)
		{
			// The eye sits at EyeOffset in head space, pushed 1.3 units toward the player.
			Vector3 vec = this.transform.position + this.transform.TransformDirection(new Vector3(EyeOffset.x, EyeOffset.y, 0f));
			Vector3 dif=jCharInterface.instance.transform.position-Eye.transform.position;
			float mag = dif.magnitude;
			dif.Normalize();
			dif *= 1.3f;

			Eye.transform.position = vec + dif;
		}

		if (BottomHead != null)
		{
			// This maps the clock to 0..1, where 1 is closed and 0 is wide open. At TimePassed 0,
			// sin(1.57075 * 1.2) is about 0.951, so MouthAngle is about 0.976.
			MouthAngle = (1f + Mathf.Sin((TimePassed * 3.14159f + 1.57075f) * MOUTH_SPEED_SCALE)) / 2f;


			// The growled latch sets below 0.49 and clears above 0.9, so the sound plays once per
			// open-close cycle.
			if (MouthAngle < MOUTH_ANGLE_GROWL)
			{			
				if (!growled && !blockGrowls) 
				{
					headSequence.PlayGrowlSFX (1);
					growled = true;
				}
			}
			else if (MouthAngle > 0.9f)
			{
				growled = false;
			}
				


			if(Fire!=null)
			if(MouthAngle<0.1f)
			{
				// Emission is switched on only on the frame the mouth first passes below 0.1 and
				// is cleared as soon as it closes past that point.
				if(fireblown==false)
				{
					Fire.enableEmission=true;
					fireblown=true;
				}
			}
			else
			{
				Fire.enableEmission=false;
				fireblown=false;
			}

			// MouthAngle 1 gives 0 degrees and 0 gives -25 degrees.
			BottomHead.transform.localRotation = Quaternion.Euler(new Vector3(0f,0f,(float)(1f-MouthAngle)*-25f));
		}


	}

    void MesoUpdate()
    {
		// Lower health gives higher progress on the data's curve. When the curve's value changes,
		// the running tween is cancelled and a new 0.1 s tween starts from the current amount, so
		// two tweens never write curRevealAmount.
		float prog = 1f - headSequence.DragonHealth;
		float evaluatedTarget = headSequence.data.crackHeadCurve.Evaluate (prog);

        if (!Mathf.Approximately(evaluatedTarget, targetRevealAmount))
        {
            LeanTween.cancel(gameObject);

            targetRevealAmount = evaluatedTarget;

            LeanTween.value(gameObject, curRevealAmount, targetRevealAmount, 0.1f).setOnUpdate((float num) =>
            {
                curRevealAmount = num;
            }).setEaseInExpo();
        }


        // This needs CrackedHead to be assigned, because Start caches its renderer only then.
        CrackedHeadRenderer.material.SetFloat("_RevealAmount", curRevealAmount);
    }

    public int currentLightOn
    {
        get; private set;
    }

    void ChemoUpdate()
    {
        if (headSequence.DragonHealth <= 0)
        {
            return;
        }

        lightTImer += Time.deltaTime;

        // Index 0 means every light is off, and index i lights chemoLights[i - 1], so lightTimings
        // has one more slot than there are lights. The timer resets only on the wrap, so the
        // timings add up from the start of the cycle. For example, with timings {2, 4, 6} and 0.5
        // s fades, light 1 turns on at 1.5 s, light 2 at 3.5 s, and all are off again at 5.5 s.
        if (lightTImer >= lightTimings[currentLightOn] - lightFadeTime)
        {
            int newLight = currentLightOn + 1;

            if (newLight >= lightTimings.Length)
                newLight = 0;

            ChemoLightChange(newLight);

            if (currentLightOn == 0)
            {
                lightTImer = 0;
            }
        }
    }

    void ChemoLightChange(int toLight)
    {
        if (currentLightOn > 0)
            chemoLights[currentLightOn - 1].DOFade(0, lightFadeTime);

        currentLightOn = toLight;

        if (currentLightOn > 0)
            chemoLights[toLight - 1].DOFade(1, lightFadeTime);
    }

    public void ChemoAllLightsOff()
    {
        foreach (SpriteRenderer sr in chemoLights)
        {
            sr.DOFade(0, lightFadeTime);
        }
    }

    void StratoUpdate(float maxMouthOpenAngle=0)
    {
        if (BottomHead != null)
        {
            // After death the jaw keeps cycling until it drops to the floor. With a floor of 0.5
            // it then freezes half open, because that case returns here.
            if (headSequence.DragonHealth > 0 || MouthAngle>maxMouthOpenAngle)
            {
                MouthAngle = (1f + Mathf.Sin((TimePassed * 3.14159f + 1.57075f) * MOUTH_SPEED_SCALE)) / 2f;

            }

            if (maxMouthOpenAngle > 0)
            {
                // The floor caps how wide the jaw opens. At 0.5 the rotation never goes past 12.5
                // degrees.
                if (MouthAngle < maxMouthOpenAngle)
                {
                    MouthAngle = maxMouthOpenAngle;
                }
            }

            if (MouthAngle < MOUTH_ANGLE_GROWL || MouthAngle == maxMouthOpenAngle)
            {
                if (!growled && !blockGrowls)
                {
                    headSequence.PlayGrowlSFX(1);
                    growled = true;
                }
            }
            else if (MouthAngle > 0.9f)
            {
                growled = false;
            }

            BottomHead.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (float)(1f - MouthAngle) * -25f));
        }
    }

    void YagaUpdate()
    {
        if (headSequence.DragonHealth > 0)
        {
            yagaJawActive = true;

            yagaTimer += Time.deltaTime;

            Vector3 v3 = BottomHead.transform.localEulerAngles;

            // The jaw rocks between -13 and 3 degrees, and it growls when it swings past -8.
            v3.z = -5 + (-Mathf.Sin(yagaTimer * yagaRotFreq) * yagaRotAmp);

            BottomHead.transform.localEulerAngles = v3;

            // The reset below reuses the 0..1 MouthAngle threshold against a degree value.
            if (v3.z < MOUTH_ANGLE_GROWL_YAGA)
            {
                if (!growled && !blockGrowls)
                {
                    headSequence.PlayGrowlSFX(1);
                    growled = true;
                }
            }
            else if (v3.z > 0.9f)
            {
                growled = false;
            }
        }
        else if(yagaJawActive)
        {
            // The yagaJawActive guard makes this close-jaw tween start only once after death.
            BottomHead.transform.DOLocalRotate(Vector3.zero, 1, RotateMode.Fast);

            yagaJawActive = false;
        }
    }

    void BelcalisUpdate()
    {
        if (Tooth != null && Tooth.transform != null)
        {
            // This turns the Tooth around its z axis by belacalisEyeSpinSpeed degrees per second.
            Tooth.transform.Rotate(Vector3.forward * (belacalisEyeSpinSpeed * Time.deltaTime));
        }
    }

    void Update()
	{
		if (HurtTime > 0)
		{
            HurtTime -= Time.deltaTime;
			// While hurt, this adds to the half-speed step below, so an open mouth cycles at full
			// speed.
			TimePassed += Time.deltaTime/2;
		}

        // The first frame computes MouthAngle at about 0.976, which then stops this step. After
        // that the jaw clock moves only through hurt time, until the angle drops below 0.95 and a
        // full cycle runs back to closed.
        if (MouthAngle < 0.95f)
            TimePassed += Time.deltaTime / 2;

        switch (HeadType) {
            case HEADTYPE.THERMOHEAD:
            case HEADTYPE.MOON:
                ThermoUpdate();
                break;
            case HEADTYPE.MESOHEAD:
                MesoUpdate();
                break;
            case HEADTYPE.CHEMOHEAD:
                ChemoUpdate();
                break;
            case HEADTYPE.World4_1HEAD:
                StratoUpdate(0.5f);
                break;
            case HEADTYPE.World4_2HEAD:
            case HEADTYPE.World4_3HEAD:
            case HEADTYPE.World4_4HEAD:
                StratoUpdate();
                break;
            case HEADTYPE.EARTHNIGHT:
                break;
            case HEADTYPE.FAB:
                MesoUpdate();
                BelcalisUpdate();
                break;
            case HEADTYPE.EARTHSCORE:
                YagaUpdate();
                break;
        }
	}

	public void TurnOffFire()
	{
		if (Fire)
		{
			Fire.enableEmission = false;
			// Unlike HideEye, this also deactivates the fire object, so later emission toggles
			// show nothing until the object is reactivated.
			Fire.gameObject.SetActive (false);
		}
	}
}
