/*
 * Plays this object's particle system on request; the system is fetched once at Start.
 */
using UnityEngine;

public class DoubleJumpEffect : MonoBehaviour
{
	private ParticleSystem m_doubleJumpEffect;

	void Start ()
	{
		m_doubleJumpEffect = gameObject.GetComponent<ParticleSystem>();
	}

	public void SpawnDoubleJumpEffect()
	{
		m_doubleJumpEffect.Play();
	}
}
