/*
 * Hides this object when any collider enters its trigger, except in the _LevelEditor scene.
 */
using UnityEngine;

public class LandOnBodyTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (Application.loadedLevelName == "_LevelEditor")
		{
			return;
		}


		gameObject.SetActive(false);
	}
}
