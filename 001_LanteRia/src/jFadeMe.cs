/*
 * Controls a tk2d sprite's alpha and motion: FadeIn and FadeOut start timed alpha ramps that
 * Update advances, ActivateMe starts a one-second drift that fades to hidden, and otherwise the
 * sprite bobs vertically around a spot set relative to its parent.
 */
using UnityEngine;

public class jFadeMe : MonoBehaviour
{
    public Vector3 MoveDir;
    public float FadeTime;
    private Vector3 LocalStartPos;
    private tk2dSprite MySprite;
    private Renderer myRenderer;
    private float TimeToMove;
    private float fadeTime = 1f;
    private float totalFadeTime = 1f;
    private bool fadeIn;
    private bool fadeOut;
    private Vector3 StartPosition;
    private float TimePassed;
    public float Speed = 1f;
    public bool Bounce = true;
    public float BounceRange = 1f;
    public float BounceOffset;
    private float defaultFade = 1f;
    private bool isPocketSection = false;

    void Awake()
    {
        MySprite = GetComponent<tk2dSprite>();
        myRenderer = GetComponent<Renderer>();
        // The prefab's starting alpha becomes the default restored on spawn and on reset.
        defaultFade = MySprite.color.a;
    }

    void Start()
    {
        if (!isPocketSection) {
            MySprite.color = new Color(1f, 1f, 1f, defaultFade);
        }

        StartPosition = transform.position;
    }

	void OnSpawned()
	{
		LocalStartPos = base.transform.localPosition;
		MySprite.color = new Color(1f, 1f, 1f, defaultFade);
	}

	void Update()
	{
        if (fadeIn)
        {
            fadeTime += Time.deltaTime;
            // Alpha is elapsed over total time: FadeIn(0.5) reaches 0.5 after 0.25 seconds and
            // ends at full white.
            float num = fadeTime / totalFadeTime;
            myRenderer.enabled = true;
            MySprite.color = new Color(1f, 1f, 1f, num);

            if (num > 0f)
            {
                myRenderer.enabled = true;
            }

            if (num >= 1f)
            {
                MySprite.color = Color.white;
                fadeIn = false;
            }
        }
        if (fadeOut)
        {
            fadeTime -= Time.deltaTime;
            float num2 = fadeTime / totalFadeTime;
            MySprite.color = new Color(1f, 1f, 1f, num2);

            if (num2 <= 0f)
            {
                myRenderer.enabled = false;
                fadeOut = false;
            }
        }

        // ActivateMe's one second doubles as alpha, so the sprite moves by MoveDir per second
        // while fading to 0, then the renderer is hidden; this runs after the fade blocks and
        // overrides their color.
        if (TimeToMove > 0.0f)
        {
            TimeToMove -= Time.deltaTime;

            if (TimeToMove <= 0.0f)
            {
                TimeToMove = 0.0f;
                myRenderer.enabled = false;
            }

            MySprite.color = new Color(1f, 1f, 1f, TimeToMove);
            base.transform.localPosition += MoveDir * Time.deltaTime;
        }
        else if (Bounce)
        {
            TimePassed += Time.deltaTime * 2f;
            // LocalStartPos is added to the parent's world position without rotation or scale;
            // TimePassed runs at twice real time, so the bob spans BounceRange and repeats every
            // pi / Speed seconds.
            base.transform.position = transform.parent.position + LocalStartPos + new Vector3(0f, Mathf.Cos(TimePassed * Speed + BounceOffset) * 0.5f * BounceRange, 0f);
        }
    }

	public void ActivateMe()
	{
		TimeToMove = 1f;
	}

    public void FadeIn(float time)
    {
        if (!fadeIn)
        {
            fadeIn = true;
            // A time of 0 keeps the previous length and elapsed time, so the fade resumes from
            // where it was.
            if (time != 0)
            {
                totalFadeTime = time;
                fadeTime = 0;
            }
        }
    }

    public void FadeOut(float time)
    {
        if (!fadeOut)
        {
            // A sprite already hidden is not faded out.
            if (!myRenderer.enabled)
            {
                return;
            }
            myRenderer.enabled = true;
            fadeOut = true;
            if (time != 0)
            {
                 totalFadeTime = time;
                 fadeTime = totalFadeTime;
            }
        }
    }

    public void ResetMe(bool isPocketSection = false)
	{
		base.transform.localPosition = LocalStartPos;
		myRenderer.enabled = true;
		TimeToMove = 0f;
        this.isPocketSection = isPocketSection;
        if (isPocketSection) {
            MySprite.color = jBasePowerUp.CLEAR;
        } else {
            MySprite.color = new Color(1f, 1f, 1f, defaultFade);
        }
	}

}
