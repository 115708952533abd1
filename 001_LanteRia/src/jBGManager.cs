/*
 * Drives the level background: it finds the tagged background root when a world loads, scrolls and
 * positions it, swaps background layouts and sky cross-fades per world, and runs the
 * fade-and-drift-away effects of the head sequence. LoadWorld must run before SetBGVariant or
 * ResetForNewLevel, because it fills BGMover, theBGObjects and BGLayoutVar and sets currentWorld,
 * which every later call reads. Movement comes from three places that all add to BGMover's
 * position: Update (the head-sequence drift and the world-2 shift), the AnimateBGField coroutine
 * started by SetBGAnim, and the per-world offsets in ResetForNewLevel. Looping of the falling
 * objects is switched through their bLoop flags rather than by disabling them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LanteRia;

public class jBGManager : MonoBehaviour
{
	/// <summary>
	/// Static handle set in Awake and cleared in OnDestroy, so other scripts see null once this
	/// manager is gone.
	/// </summary>
	public static jBGManager m_instance;
    public RunBG runBG;
	[SerializeField] private Camera MainCam;
	public Camera FGCam;
    [HideInInspector]
	public GameObject BGMover;
    [HideInInspector]
	public Transform HDeathBGObjs;
    [HideInInspector]
	public Transform HDeathFGObjs;
    [HideInInspector]
	public Transform FGObjs;

    [Header("Offsets")]
    [SerializeField] private Vector3 world3AdditionalOffset = new Vector3(-3000f, -1000f, 0f);
    [SerializeField] private Vector3 world4AdditionalOffset = new Vector3(-3000f, -1000f, 0f);
    [SerializeField] private Vector3 world5AdditionalOffset = new Vector3(-3000f, -1000f, 0f);

    
    [Header("BGO Addtl Scrolling")]
    [SerializeField] private float world2AdditionalScrolling = 10f;

    [Header("Head Sequence")]
    [SerializeField] private float headSeqBGSpeedDefault = 900f;
    [SerializeField] private float headSeqBGSpeedWorld4 = 200f;

    [HideInInspector]
    private int currentWorld;

    [HideInInspector]
	public BGObject[] theBGObjects;

    [HideInInspector]
    public Texture[] BGObjVarTex;
    [HideInInspector]
    public Material BGObjVarMat;

    /// <summary>
    /// Immediate children of the background root, in hierarchy order; SetBGVariant picks a layout
    /// by its position in this list.
    /// </summary>
    List<GameObject> BGLayoutVar; //BG Layout

    FakeTopDowns fakeTopDowns;

    private Coroutine animCoroutine;

    /// <summary>
    /// Loop condition of AnimateBGField; clearing it ends the running coroutine on its next frame.
    /// </summary>
    private bool bgFieldAnimating;

    private float movingAwaySpeed;
    public bool movingAwayForHeadSeq { get; private set; }
	
	void Awake ()
	{
		m_instance = this;

        BGLayoutVar = new List<GameObject>();
    }
	
	void OnDestroy()
	{
		m_instance = null;
	}

    void Update()
    {
        // Nothing moves until LoadWorld has found a root or after UnloadWorld has cleared it.
        if (BGMover != null)
        {
            // The head-sequence drift runs even while the game is paused.
            if (movingAwayForHeadSeq)
            {
                BGMover.transform.position += Vector3.up * movingAwaySpeed * Time.deltaTime;
            }

			if (!jUIControl.m_Instance.bPause)
			{
				if (LoadingManager.instance.currentWorld == 2)
				{
					BGMover.transform.position += Vector3.left * world2AdditionalScrolling;
				}
			}
        }
    }

    public void UnloadWorld()
    {
        if (BGMover != null)
        {
            BGMover = null;
            theBGObjects = null;
        }
    }

    public void LoadWorld()
	{
		// Returns null when no object carries the tag, and the guards below leave the arrays
		// untouched in that case.
		BGMover = GameObject.FindGameObjectWithTag ("BGObjRoot");

		if (BGMover != null)
			theBGObjects = BGMover.GetComponentsInChildren <BGObject> (true);

        fakeTopDowns = FindObjectOfType<FakeTopDowns>();

        // Cleared first so that loading a world again doesn't keep layouts from the previous
        // world.
        BGLayoutVar.Clear();
        if (BGMover != null)
        {
            foreach (Transform sub in BGMover.transform)
                BGLayoutVar.Add(sub.gameObject);
        }

		// A level name not listed here leaves currentWorld at its previous value.
		switch(jSpawnMangager.m_instance.LevelName)
        {
			case "World-1":
				currentWorld = 1;
			break;
			case "World-2":
				currentWorld = 2;
			break;
			case "World-3":
				currentWorld = 3;
			break;
			case "World-4":
				currentWorld = 4;
			break;
			case "World-5":
				currentWorld = 5;
			break;
            case "World-6":
                currentWorld = 6;
            break;
		}
    }

    public void SetBGAnim(float _fSpeed, Vector3 _vDir)
    {
        // Only one field animation runs at a time; a new call replaces the old one.
        if (animCoroutine != null)
            StopCoroutine(animCoroutine);

        bgFieldAnimating = false;

        // A zero speed or zero direction simply stops the field animation.
        if (_fSpeed != 0f && _vDir != Vector3.zero)
        {
            bgFieldAnimating = true;

            animCoroutine = StartCoroutine(AnimateBGField(_fSpeed, _vDir));
        }
    }

    /// <summary>
    /// Speeds up from rest to full speed over about one second, because each frame adds deltaTime ×
    /// _fSpeed. For example, with _fSpeed 900, tweenSpeed is 450 after 0.5 s and is capped at 900
    /// after 1 s.
    /// </summary>
    IEnumerator AnimateBGField(float _fSpeed, Vector3 _vDir)
    {
        float tweenSpeed = 0f;

        while (bgFieldAnimating)
        {
            if (tweenSpeed < _fSpeed)
            {
                tweenSpeed += Time.deltaTime * _fSpeed;
                if (tweenSpeed > _fSpeed)
                    tweenSpeed = _fSpeed;
            }

            if (BGMover != null)
                BGMover.transform.Translate(tweenSpeed * Time.deltaTime * _vDir);

            yield return null;
        }
    }

    public void DoubleCheckAnimatingOff()
    {
        // Stops every head-death object from looping and also ends any running field animation.
        SetFallingBGObjs(false, onlyDoFGObjects: false, fromHack: true);
        bgFieldAnimating = false;
    }

    public void SetBGAnimHeadSeq()
    {
        float speedToUse = headSeqBGSpeedDefault;
        if (currentWorld == 4)
            speedToUse = headSeqBGSpeedWorld4;

        SetBGAnim(speedToUse, Vector3.left);

        runBG.SetScrollState(RunBGScrollState.HeadSeq);
    }

	/// <summary>
	/// Turning on activates each object, sets it to loop and resets its position off-screen.
	/// Turning off only clears bLoop, so each jBGObject finishes crossing the screen and
	/// deactivates itself in OnBecameInvisible. With onlyDoFGObjects set, only the foreground group
	/// is changed.
	/// </summary>
	public void SetFallingBGObjs(bool _bOnOff, bool onlyDoFGObjects = false, bool fromHack = false)
    {
        if (_bOnOff)
        {
            if (!onlyDoFGObjects && HDeathBGObjs != null)
            {
                foreach (jBGObject sub in HDeathBGObjs.GetComponentsInChildren<jBGObject>(true))
                {
                    sub.gameObject.SetActive(true);
                    sub.bLoop = true;
                    sub.ResetPOS();
                }
            }

            if (HDeathFGObjs != null)
            {
                foreach (FGObject sub in HDeathFGObjs.GetComponentsInChildren<FGObject>(true))
                {
                    sub.gameObject.SetActive(true);
                    sub.bLoop = true;
                    sub.ResetPOS();
                }
            }
        }
        else
        {
            if (!onlyDoFGObjects && HDeathBGObjs != null)
            {
                foreach (jBGObject sub in HDeathBGObjs.GetComponentsInChildren<jBGObject>(true))
                {
                    sub.bLoop = false;
                }
            }

            if (HDeathFGObjs != null)
            {
                foreach (FGObject sub in HDeathFGObjs.GetComponentsInChildren<FGObject>(true))
                {
                    sub.bLoop = false;
                }
            }
        }
	}

	public void SetFGObjs(bool _bOnOff)
    {
		if(_bOnOff)
		{
			if(FGObjs != null)
            {
                foreach (FGObject sub in FGObjs.GetComponentsInChildren<FGObject>(true))
                {
                    sub.gameObject.SetActive(true);
                    sub.bLoop = true;
					sub.ResetPOS ();
                }
            }
		}
		else
		{
			if (FGObjs != null)
            {
                // Clears looping only, so objects already on screen finish their pass instead of
                // vanishing.
                foreach (FGObject sub in FGObjs.transform.GetComponentsInChildren<FGObject>(true))
                {
                    sub.bLoop = false;
                }
            }
		}
	}


    public void SetInitialBGVar()
    {
        // Shows the first variant texture with no blend in progress, which is the starting point
        // that FadeObjs blends from.
        BGObjVarMat.SetTexture("_MainTex", BGObjVarTex[0]);
        BGObjVarMat.SetFloat("_Alpha", 1f);
        BGObjVarMat.SetFloat("_Blend", 0f);
    }

    public void SetBGVariant(int _nBGIndex)
    {
		// World 5 hides the running background in favour of the night background. World 6 turns it
		// back on, and every world other than 5 turns off all layouts before one is chosen below.
		if (currentWorld == 5)
		{
			EarthNightBG.instance.StartEarthNightBG();

			// Turn off RunBG
			runBG.gameObject.SetActive(false);
		}
		else
		{
			if (currentWorld == 6)
			{
				// Turn RunBG back on
				runBG.gameObject.SetActive(true);
			}

			runBG.Toggle(true, 0.1f);

			foreach (GameObject sub in BGLayoutVar)
				sub.SetActive(false);
		}

        switch (currentWorld)
        {
            case 2:
                BGLayoutVar[_nBGIndex].SetActive(true);
                SetFadeTo(_nBGIndex);
                SkyManager.instance.StartCrossFade(1, _nBGIndex);
                break;
            case 3:
                BGLayoutVar[_nBGIndex].SetActive(true);
                SkyManager.instance.StartCrossFade(2, 0);
                break;
            case 4:
                // World 4 always shows layout 0 and maps _nBGIndex to a texture index and a sky
                // index. For example, index 1 gives SetFadeTo(0) and sky cross-fade 3 at index 1,
                // while index 0 gives SetFadeTo(1) with sky index 0. Any index other than 0–2
                // leaves both at 0.
                BGLayoutVar[0].SetActive(true);

                int skyIndex = 0;
                int fadeIndex = 0;

                switch (_nBGIndex)
                {
                    case 0:
                        skyIndex = 1;
                        fadeIndex = 0;
                        break;
                    case 1:
                        skyIndex = 0;
                        fadeIndex = 1;
                        break;
                    case 2:
                        skyIndex = 0;
                        fadeIndex = 2;
                        break;
                }

                SetFadeTo(skyIndex, 0.1f);
                SkyManager.instance.StartCrossFade(3, fadeIndex, 0.1f);
                break;
            case 5:
                if(BGLayoutVar.Count > 0)
                    BGLayoutVar[0].SetActive(true);
                SetFadeTo(_nBGIndex);
                SkyManager.instance.StartCrossFade(4, _nBGIndex, 0.1f);
                break;
            case 6:
                // Need to turn statues back from render target
                EarthsCoreStatue.ToggleStatues(true);
                SkyManager.instance.StartCrossFade(5, _nBGIndex, 0.1f);
                break;
            default:
                BGLayoutVar[_nBGIndex].SetActive(true);

                // The layout uses the full index, but the sky index is capped at 2; index 4 shows
                // layout 4 with sky 2.
                if (_nBGIndex > 2)
                    _nBGIndex = 2;

                SkyManager.instance.StartCrossFade(jLevelManager.m_Instance.nWorld - 1, _nBGIndex);
                break;
        }
    }

    bool fadedForHeadSeq = false;

    /// <summary>
    /// Order matters here. Faded sprites are restored to opaque white, the head-sequence drift is
    /// stopped, the variant is applied, and the root is then snapped to the camera's x and y, 90
    /// units behind it in z. Only after that are the active background objects reset and the
    /// per-world offset added, so the offset is relative to the camera each time.
    /// </summary>
    public void ResetForNewLevel(int _nBGIndex)
    {
        if(fadedForHeadSeq)
        {
            if (BGMover != null)
            {
                foreach (tk2dSprite spr in BGMover.transform.GetComponentsInChildren<tk2dSprite>())
                    spr.color = Color.white;

                foreach (tk2dTiledSprite spr in BGMover.transform.GetComponentsInChildren<tk2dTiledSprite>())
                    spr.color = Color.white;
            }

            fadedForHeadSeq = false;
        }

        movingAwayForHeadSeq = false;
        movingAwaySpeed = 0f;

        SetBGVariant(_nBGIndex);

        if (BGMover != null)
        {
            BGMover.transform.position = new Vector3(MainCam.transform.position.x, MainCam.transform.position.y, MainCam.transform.position.z - 90.0f);

            foreach (BGObject BG in theBGObjects)
            {
                if (BG.gameObject.activeInHierarchy)
                    BG.ResetPos();
            }
        }

        if (currentWorld == 3)
        {
            BGMover.transform.position += world3AdditionalOffset;
        }


        if (currentWorld == 4)
        {
            BGMover.transform.position += world4AdditionalOffset;
        }


        if (currentWorld == 5)
        {
			if (BGMover != null)
				BGMover.transform.position += world5AdditionalOffset;
        }

        if (fakeTopDowns != null)
            StartFakeTopDownSequence();
    }

    public void StartFakeTopDownSequence(bool positionWithBG = true)
    {
        fakeTopDowns.StartFakeTopDownSequence(BGMover.transform.position, positionWithBG);
    }

    /// <summary>
    /// An index past the last texture is clamped to the last one, so 5 with three textures becomes
    /// 2.
    /// </summary>
    void SetFadeTo(int _nTexIndex, float fadeTime = 30f)
    {
        if (_nTexIndex > BGObjVarTex.Length - 1)
            _nTexIndex = BGObjVarTex.Length - 1;

        if (BGObjVarMat != null)
            BGObjVarMat.SetTexture("_FadeTo", BGObjVarTex[_nTexIndex]);

        StartCoroutine(FadeObjs(fadeTime, _nTexIndex));
    }

    /// <summary>
    /// Raises the material's _Blend from 0 to 1 over _fFadeTime; with the default 30 s, blend is
    /// 0.5 after 15 s. When the fade ends it makes the target texture the main texture and sets
    /// blend back to 0, so the next fade starts from that texture.
    /// </summary>
    IEnumerator FadeObjs(float _fFadeTime, int _nToIndex)
    {
        float timer = 0f;

        while (timer <= _fFadeTime)
        {
            timer += Time.deltaTime;

            float lerp = Mathf.Clamp01(timer / _fFadeTime);

            if (BGObjVarMat != null)
                BGObjVarMat.SetFloat("_Blend", lerp);

            yield return null;
        }

        if (BGObjVarMat != null && _nToIndex < BGObjVarTex.Length)
        {
            BGObjVarMat.SetTexture("_MainTex", BGObjVarTex[_nToIndex]);
            BGObjVarMat.SetFloat("_Blend", 0f);
        }
    }

    public void FadeForHeadSeq(float fadeTime)
    {
        foreach (tk2dSprite spr in BGMover.transform.GetComponentsInChildren<tk2dSprite>())
            spr.DOFade(0f, fadeTime);

        foreach (tk2dTiledSprite spr in BGMover.transform.GetComponentsInChildren<tk2dTiledSprite>())
            spr.DOFade(0f, fadeTime);

        // Marks the fade so ResetForNewLevel knows to restore the sprite colors.
        fadedForHeadSeq = true;
    }

    public void MoveAwayForHeadSeq(float moveAwaySpeed, bool parentToCam = false)
    {
        movingAwaySpeed = moveAwaySpeed;
        movingAwayForHeadSeq = true;

        // Keeps the world position and follows the camera from then on.
        if (parentToCam)
            BGMover.transform.SetParent(CameraManager.instance.transform, true);

        jBGObject[] objs = BGMover.transform.GetComponentsInChildren<jBGObject>();

        // With looping off, each object deactivates once it leaves the camera view instead of
        // respawning.
        for (int i = 0; i < objs.Length; ++i)
            objs[i].bLoop = false;
    }
}
