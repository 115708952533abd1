/*
 * Forwards trigger hits on this collider to the parent jEnemySmashBox, skipping a missing collider
 * or parent.
 */
using UnityEngine;
using Rewired;
using UnityEngine.Events;

public class EnemySmashBoxExtension : MonoBehaviour
{
    [SerializeField] jEnemySmashBox parentSmashBox = null;

	private void OnTriggerEnter(Collider _other)
	{
        if (!_other || !parentSmashBox) return;
        parentSmashBox.PlayerHitSmashBox(_other);
    }
}
