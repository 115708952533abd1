/*
 * Explodes any enemy entering this trigger, unless that enemy is already knocked down.
 */
using UnityEngine;

public class DownSmashCollider : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		jEnemy component = other.GetComponent<jEnemy>();
		if ((bool)component && !component.knockedDown)
		{
			component.ExplodeEnemyNow();
		}
	}
}
