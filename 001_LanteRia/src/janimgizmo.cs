/*
 * Editor gizmo: a green unit wire cube when bSquare is set, otherwise a solid red sphere of radius
 * 1.
 */
using UnityEngine;

public class janimgizmo : MonoBehaviour
{
	public bool bSquare;

	public void OnDrawGizmos()
	{
		if (bSquare)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(transform.position, Vector3.one);
		}
		else
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position, 1);
		}
	}
}
