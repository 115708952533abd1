/*
 * Moves a background sprite at a random speed along Dir and recycles it once it leaves the
 * camera's view. When bLoop is set, it waits a random delay and reappears just past the opposite
 * screen edge with a new speed; otherwise it deactivates itself. ResetPOS places it off-screen
 * below or to the right, which the manager uses when it turns looping on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class jBGObject : MonoBehaviour {	

	[System.Serializable]
	public class floatRange {
		public float fMin;
		public float fMax;
		public floatRange(float _min, float _max) {
			fMin = _min;
			fMax = _max;
		}
	}
	[System.Serializable]
	public class intRange {
		public int nMin;
		public int nMax;
		public intRange(int _min, int _max) {
			nMin = _min;
			nMax = _max;
		}
	}
	private float m_fSpeed;
	public Vector3 Dir = Vector3.up;
	public floatRange Speed = new floatRange (0.0f, 500.0f);
	public bool bLoop = true;
	public floatRange LoopDelay = new floatRange (0.0f, 1.0f);

	Vector3 LocalStartPos = Vector3.zero;

	//TK2DStuff======//
		tk2dSprite	mySprite;


	public bool bFGO;
	public bool bVert;

	private Camera myCam;
	private float loopTimeout;
	
	void Awake ()
	{
		mySprite = GetComponent<tk2dSprite>();
		LocalStartPos = transform.localPosition;
		m_fSpeed = Random.Range (Speed.fMin, Speed.fMax);
		myCam = Camera.main;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Translate moves in the object's own local axes, so a rotated object moves along its
		// rotated Dir.
		transform.Translate (Dir * m_fSpeed * Time.deltaTime);
	}
		
	void OnBecameInvisible()
	{
		if(bLoop)
		{
			if( this.gameObject.activeInHierarchy ) StartCoroutine(SpawnOffCam());
		}
		else
			this.gameObject.SetActive(false);
	}
	
	IEnumerator SpawnOffCam()
	{

		float delay = UnityEngine.Random.Range(LoopDelay.fMin, LoopDelay.fMax);
		
		float t = 0f;
		while ( t < delay ) {
			yield return null;
			t += Time.deltaTime;
		}
		m_fSpeed = Random.Range (Speed.fMin, Speed.fMax);

		// Positions are worked out in viewport space. An object that left on the left is mirrored
		// to the right, at x of at least 1.3 and a random height. For example, x -0.2 becomes 1.2
		// and is then pushed to 1.3. An object that left over the top is mirrored below, at y of
		// at most -0.3.
		Vector3 ViewPortPos = myCam.WorldToViewportPoint(transform.position);
		if (ViewPortPos.x < 0.0f)
		{
			ViewPortPos.x = 1.0f - ViewPortPos.x;
			ViewPortPos.y = Random.Range(0.1f, 0.9f);
			if(ViewPortPos.x < 1.3f) ViewPortPos.x = 1.3f;
		}
		if (ViewPortPos.y > 1.0f)
		{
			ViewPortPos.y = 1.0f - ViewPortPos.y;
			ViewPortPos.x = Random.Range(0.0f, 1.0f);
			if(ViewPortPos.y > -0.3f) ViewPortPos.y = -0.3f;
		}
		this.transform.position = myCam.ViewportToWorldPoint(ViewPortPos);


	}
	
	public void ResetPOS()
	{
		if (bVert){
			// The viewport z is the distance from the camera, taken from the starting local z.
			transform.position = myCam.ViewportToWorldPoint( new Vector3(Random.Range(0.0f, 1.0f), -Random.Range(0.3f, 1.2f), LocalStartPos.z) );
		}
		else{
			transform.position = myCam.ViewportToWorldPoint( new Vector3(Random.Range(1.3f, 2.2f), Random.Range(0.0f, 1.0f), LocalStartPos.z) );
		}
	}
}
