/*
 * Each frame copies five inspector values into the Animator's float parameters, so blend and bend
 * values can be tuned live.
 */
using UnityEngine;

public class jBlendTest : MonoBehaviour {
	public float Amp;
	public float AmpLeft;
	public float AmpRight;
	public float LeftBend;
	public float RightBend;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// The Animator is fetched again on every call, and a missing Animator throws here.
		GetComponent<Animator>().SetFloat("Amp",Amp);
		GetComponent<Animator>().SetFloat("BendLeft",LeftBend);
		GetComponent<Animator>().SetFloat("BendRight",RightBend);
		GetComponent<Animator>().SetFloat("AmpLeft",AmpLeft);
		GetComponent<Animator>().SetFloat("AmpRight",AmpRight);
	}
}
