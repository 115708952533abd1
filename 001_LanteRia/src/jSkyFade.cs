/*
 * Cycles a sky material through stages 1 to 3. Every triggerTime seconds (the first after 10), it
 * fades the shader's _Blend from 0 to 1 over fadeTime, then advances _Stage and resets the blend.
 * StopMe halts any running fade and disables the timer.
 */
using System.Collections;
using UnityEngine;

public class jSkyFade : MonoBehaviour
{
	private Material m_myMat;

	public int curStage = 1;

	public float fadeTime = 3f;

	public float triggerTime = 30f;

	private float timer = 10f;

	private void Start()
	{
		m_myMat = GetComponent<Renderer>().material;
		m_myMat.SetInt("_Stage", curStage);
		m_myMat.SetFloat("_Blend", 0f);
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (timer < 0f)
		{
			timer = triggerTime;
			StartCoroutine(NextBG(fadeTime));
		}
	}

	private IEnumerator NextBG(float _fadeTime)
	{
		float timer = 0f;
		while (timer <= _fadeTime)
		{
			timer += Time.deltaTime;
			m_myMat.SetFloat("_Blend", timer / _fadeTime);
			yield return null;
		}
		if (++curStage > 3)
		{
			curStage = 1;
		}
		m_myMat.SetInt("_Stage", curStage);
		m_myMat.SetFloat("_Blend", 0f);
	}

	public void StopMe()
	{
		StopAllCoroutines();
		base.enabled = false;
	}
}
