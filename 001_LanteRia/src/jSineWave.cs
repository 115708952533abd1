/*
 * Drives a travelling sine wave along a chain of bones and stores a position and a rotation term
 * per bone, which other code reads through GetBoneData. FixedUpdate advances one shared phase,
 * TimePassed, by base speed times the Die factor plus a transient wiggle, then recomputes every
 * bone from that phase. SetAmp, SetSpeed and SetWiggle change these inputs either at once or
 * through coroutines that stall while m_bPaused is set. KillDragon makes the wave slow to a stop,
 * and the last instance to wake is published as mInstance.
 */
using System;
using System.Collections;
using UnityEngine;

public class jSineWave : MonoBehaviour
{
	public int nBones;

	public float m_fAmp;

	public float m_fSpeed;

	public float m_fFreq;

	public bool ampTest;

	public bool speedTest;

	public bool m_bPaused;

	private Vector2[] BoneData;

	public static jSineWave mInstance;

	private float Die = 1f;

	private float m_fWiggle;

	private float TimePassed;

	private bool startdeath;

	private bool bDragonKilled;

	private float lastlook;

	private float look;

	private bool m_bStopWiggle;

	private void Awake()
	{
		mInstance = this;
		m_bPaused = false;
	}

	private void Start()
	{
		Init();
	}

	public void Init()
	{
		// With a spawn manager present, frequency and bone count are forced to 1 and 13. BoneData
		// is sized afterwards, so GetBoneData throws for any index outside 0 to nBones−1.
		if (jSpawnMangager.m_instance != null)
		{
			m_fFreq = 1f;
			nBones = 13;
		}
		BoneData = new Vector2[nBones];
	}

	public void KillDragon(bool kd)
	{
		bDragonKilled = kd;
		if (!kd)
		{
			Die = 1f;
			startdeath = false;
		}
	}

	private void CheckDragonKilled()
	{
		// Once killed, the wiggle is zeroed and the fade waits for sin(TimePassed) to rise through
		// zero. Die then drops by 0.48 per second and snaps to 0 once below 0.05, which takes
		// about 2 s.
		if (bDragonKilled)
		{
			m_fWiggle = 0f;
			lastlook = look;
			look = Mathf.Sin(TimePassed);
			if (look >= 0f && lastlook < 0f)
			{
				startdeath = true;
			}
			if (startdeath)
			{
				Die -= Time.deltaTime * 0.48f;
				if (Die < 0.05f)
				{
					Die = 0f;
					startdeath = false;
				}
			}
		}
		else
		{
			startdeath = false;
			Die = 1f;
		}
	}

	private void FixedUpdate()
	{
		CheckDragonKilled();
		TimePassed += Time.deltaTime * (m_fSpeed * Die + m_fWiggle);
		for (int i = 0; i < BoneData.Length; i++)
		{
			BoneData[i] = new Vector2(CalcPos(i), CalcRot(i));
		}
	}

	public Vector2 GetBoneData(int _nBone)
	{
		return BoneData[_nBone];
	}

	private float CalcPos(int _nBone)
	{
		// Bone n lags the phase by n/12 of a cycle times m_fFreq, so with m_fFreq 1, bone 6 is
		// half a cycle behind bone 0.
		return Mathf.Sin(TimePassed - (float)_nBone / 12f * 2f * (float)Math.PI * m_fFreq) * m_fAmp;
	}

	private float CalcRot(int _nBone)
	{
		return Mathf.Cos(TimePassed - (float)_nBone / 12f * 2f * (float)Math.PI * m_fFreq) * m_fAmp;
	}

	public void SetAmp(float _fAmp, float _fTransTime = 0f)
	{
		if (_fTransTime > 0f)
		{
			StartCoroutine(LerpAmp(m_fAmp, _fAmp, _fTransTime));
		}
		else
		{
			m_fAmp = _fAmp;
		}
	}

	public void SetSpeed(float _fSpeed, float _fTransTime = 0f)
	{
		if (_fTransTime > 0f)
		{
			StartCoroutine(LerpSpeed(m_fSpeed, _fSpeed, _fTransTime));
		}
		else
		{
			m_fSpeed = _fSpeed;
		}
	}

	public void SetWiggle(float _fWiggleTime, float _fSpeed)
	{
		// Raising m_bStopWiggle ends any running Wiggle at its next check. No new Wiggle starts
		// while the character is on the ground on a loop item.
		m_bStopWiggle = true;
		if (jCharInterface.instance.movement.groundState != jBaseMovement.GroundState.LOOPITEM || !jCharInterface.instance.movement.m_bOnGround)
		{
			StartCoroutine(Wiggle(_fWiggleTime, _fSpeed));
		}
	}

	private IEnumerator Wiggle(float _fWiggleTime, float _fSpeed)
	{
		// Two frames pass before the flag is cleared, so an older Wiggle can see it and quit
		// first.
		yield return null;
		yield return null;
		m_bStopWiggle = false;
		float fHalf = _fWiggleTime / 2f;
		float fPrevWiggle = m_fWiggle;
		float fTimer = 0f;
		while (fHalf > fTimer)
		{
			if (!m_bPaused)
			{
				m_fWiggle = Mathf.Lerp(fPrevWiggle, _fSpeed, fTimer / fHalf);
				fTimer += Time.deltaTime;
			}
			if (m_bStopWiggle)
			{
				yield break;
			}
			yield return null;
		}
		// The second half lerps by fTimer over the whole time, so it opens at a factor near 0.5
		// and then eases to zero.
		fPrevWiggle = m_fWiggle;
		while (_fWiggleTime > fTimer)
		{
			if (!m_bPaused)
			{
				m_fWiggle = Mathf.Lerp(fPrevWiggle, 0f, fTimer / _fWiggleTime);
				fTimer += Time.deltaTime;
			}
			if (m_bStopWiggle)
			{
				yield break;
			}
			yield return null;
		}
	}

	private IEnumerator LerpAmp(float _from = 5f, float _to = 15f, float _lerpTime = 2f)
	{
		float myTimer = 0f;
		// Time advances only while unpaused, so a pause stretches the transition.
		while (myTimer <= _lerpTime)
		{
			if (!m_bPaused)
			{
				float lerp = myTimer / _lerpTime;
				m_fAmp = Mathf.Lerp(_from, _to, lerp);
				myTimer += Time.deltaTime;
			}
			yield return null;
		}
	}

	private IEnumerator LerpSpeed(float _from = 5f, float _to = 15f, float _lerpTime = 2f)
	{
		float myTimer = 0f;
		while (myTimer <= _lerpTime)
		{
			if (!m_bPaused)
			{
				float lerp = myTimer / _lerpTime;
				m_fSpeed = Mathf.Lerp(_from, _to, lerp);
				myTimer += Time.deltaTime;
			}
			yield return null;
		}
	}
}
