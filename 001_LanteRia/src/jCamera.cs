/*
 * Caches its Camera, its Transform and the Player-tagged object's jCharacterMovement on Start;
 * Update does nothing.
 */
using UnityEngine;

public class jCamera : MonoBehaviour 
{
	private jCharacterMovement	m_pChar = null;
	private Transform			m_pTF = null;
	private Camera				m_pCam = null;

	void Start ()
	{
		m_pCam = GetComponent<Camera>();
		m_pTF = transform;
		m_pChar = GameObject.FindGameObjectWithTag("Player").GetComponent<jCharacterMovement>();
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
