/*
 * Animates its children as a travelling wave. Each frame, child n gets a height of
 * amp·sin((time·speed − n·2π/12)·freq) and a z rotation of 15·cos of the same phase without freq.
 * Setting ampTest or speedTest starts a 15-second ramp, of amp from 5 to 15 or of speed from 1 to
 * 3.
 */
using System;
using System.Collections;
using UnityEngine;

public class jsintest2 : MonoBehaviour
{
	private Transform[] children;

	public int freq;

	public float amp;

	public float speed;

	private float rotval;

	public bool ampTest;

	public bool speedTest;

	private void Start()
	{
		ampTest = false;
		speedTest = false;
	}

	private void Update()
	{
		int num = 0;
		foreach (Transform item in transform)
		{
			// This check runs once per child, but StartCoroutine runs each coroutine up to its
			// first yield, which clears the flag. So only one ramp starts per request.
			if (ampTest)
			{
				StartCoroutine(AmpTest());
			}
			if (speedTest)
			{
				StartCoroutine(SpeedTest());
			}
			item.transform.localPosition = new Vector3(item.transform.localPosition.x, Mathf.Sin((Time.time * speed - (float)num / 12f * 2f * (float)Math.PI) * (float)freq) * amp, item.transform.localPosition.z);
			rotval = Mathf.Cos(Time.time * speed - (float)num / 12f * 2f * (float)Math.PI) * 15f;
			item.transform.localRotation = Quaternion.Euler(0f, 0f, rotval);
			num++;
		}
	}

	private IEnumerator AmpTest(float _from = 5f, float _to = 15f, float _testTime = 15f)
	{
		ampTest = false;
		float myTime = 0f;
		while (myTime <= _testTime)
		{
			float lerp = myTime / _testTime;
			amp = Mathf.Lerp(_from, _to, lerp);
			myTime += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator SpeedTest(float _from = 1f, float _to = 3f, float _testTime = 15f)
	{
		speedTest = false;
		float myTime = 0f;
		while (myTime <= _testTime)
		{
			float lerp = myTime / _testTime;
			speed = Mathf.Lerp(_from, _to, lerp);
			myTime += Time.deltaTime;
			yield return null;
		}
	}
}
