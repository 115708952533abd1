/*
 * A MonoBehaviour whose Start, Update and trigger callback take no action.
 */
using UnityEngine;

public class jRidable : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider _other)
	{
		if ((bool)_other)
		{
		}
	}
}
