/*
 * When a SkyCam-tagged collider enters, it disables itself and asks jLevelManager to load next.
 */
using UnityEngine;

public class LoadNextWorld : MonoBehaviour
{
	public void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("SkyCam"))
		{
			gameObject.SetActive(false);
			jLevelManager.m_Instance.StartLoadNext();
		}
	}
}
