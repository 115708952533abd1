/*
 * Foreground scenery that drifts along Dir while its renderer is visible. Once off screen it
 * either moves to a random viewport spot after a random delay or, if not looping, deactivates
 * itself. Awake caches the camera from jBGManager and rolls a speed, SpawnOffCam rolls a new one,
 * and ResetPOS lets other code move the object at once. Update, SpawnOffCam and ResetPOS share
 * loopTimeout, which stops Update from starting another move while one is pending.
 */
using UnityEngine;
using System.Collections;

public class FGObject : MonoBehaviour
{
    [System.Serializable]
    public class floatRange
    {
        public float fMin;
        public float fMax;

        public floatRange(float _min, float _max)
        {
            fMin = _min;
            fMax = _max;
        }
    }
    [System.Serializable]
    public class intRange
    {
        public int nMin;
        public int nMax;

        public intRange(int _min, int _max)
        {
            nMin = _min;
            nMax = _max;
        }
    }

    public Vector3 Dir = Vector3.up;
    private Vector3 LocalStartPos = Vector3.zero;

    public floatRange Speed = new floatRange(0.0f, 500.0f);
    private float m_fSpeed; //Cache out our speed that we can reset it after a wrap

    public bool bLoop = true;
    public floatRange LoopDelay = new floatRange(0.0f, 1.0f);

    public floatRange xRange;
    public floatRange yRange;

    //Variables specific to random sprite spawns.
    public bool bRandSprite = false;
    public intRange IndexRange;

	//Used to randomize cloud sprites
	tk2dSprite mySprite;

    void Awake()
    {
		mySprite = GetComponent<tk2dSprite>();
        _renderer = GetComponent<Renderer>();
        LocalStartPos = this.transform.localPosition;
        m_fSpeed = Random.Range(Speed.fMin, Speed.fMax);
        myCam = jBGManager.m_instance.FGCam;
    }
    Camera myCam;
    Renderer _renderer;

    float loopTimeout = 0.0f;

    void Update()
    {
        if (_renderer.isVisible)
        {
            // Speed uses scaled delta time when bPause is true and unscaled delta time otherwise,
            // so in the second case the object keeps moving even at a timeScale of zero.
            transform.Translate(Dir * (m_fSpeed * (jUIControl.m_Instance.bPause ? Time.deltaTime : Time.unscaledDeltaTime)));

            // Z is pinned to the camera's z plus the starting local z each frame, so only x and y
            // drift.
            transform.position = new Vector3(
                transform.position.x,
                transform.position.y,
                myCam.transform.position.z + LocalStartPos.z);
        }
        else if (bLoop)
        {
            if (Time.time > loopTimeout)
                StartCoroutine(SpawnOffCam());
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    IEnumerator SpawnOffCam()
    {
        float delay = Random.Range(LoopDelay.fMin, LoopDelay.fMax);
        // This is set before the wait, with a 0.10 s margin, so Update can't start a second
        // coroutine during the delay; a delay of 0.5 at time 10 blocks until 10.6.
        loopTimeout = Time.time + delay + 0.10f;

        float t = 0.0f;
        while(t < delay) {
            yield return null;
            t += Time.deltaTime;
        }

        m_fSpeed = Random.Range(Speed.fMin, Speed.fMax);

        Vector3 ViewPortPos = myCam.WorldToViewportPoint(this.transform.position);
        ViewPortPos.x = Random.Range(xRange.fMin, xRange.fMax);
        ViewPortPos.y = Random.Range(yRange.fMin, yRange.fMax);
        ViewPortPos.z = LocalStartPos.z;
        this.transform.position = myCam.ViewportToWorldPoint(ViewPortPos);

        // Gives the object two seconds at its new spot before another move can start.
        loopTimeout = Time.time + 2.0f;

        if(bRandSprite) {
            RandomizeSprite();
        }
    }

    //Used to reset the position from dungeons
    public void ResetPOS()
    {
        loopTimeout = Time.time + 2.0f;

        this.transform.position =
            myCam.ViewportToWorldPoint(new Vector3(Random.Range(xRange.fMin, xRange.fMax), Random.Range(yRange.fMin, yRange.fMax), LocalStartPos.z));
    }

    public void RandomizeSprite()
    {
        // The int overload of Random.Range excludes its maximum, so the +1 lets nMax be picked.
        int index = Random.Range(IndexRange.nMin, IndexRange.nMax + 1);
        mySprite.SetSprite(index);
    }
}
