/*
 * Once the static shipJumped flag is set, every instance schedules its own destruction after time
 * seconds, only once, and destroying any instance clears the flag.
 */
using UnityEngine;

public class KillShip : MonoBehaviour
{
	[SerializeField] private float time;

	public static bool shipJumped;

	private bool markedForDestroy;

	private void OnDestroy()
	{
		shipJumped = false;
	}

	private void Update()
	{
		if (shipJumped && !markedForDestroy)
		{
			Destroy(gameObject, time);
			markedForDestroy = true;
		}
	}
}
