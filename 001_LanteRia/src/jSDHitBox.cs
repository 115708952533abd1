/*
 * A MonoBehaviour with empty Start and Update methods that adds no behaviour.
 */
using UnityEngine;

public class jSDHitBox : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
