/*
 * At start, moves the object to a height of ten times sin(1000·x).
 */
using UnityEngine;

public class jSinTesting : MonoBehaviour
{
	public void Start()
	{
		base.transform.position = new Vector3(base.transform.position.x, Mathf.Sin(base.transform.position.x * 1000f) * 10f, base.transform.position.z);
	}

	public void Update()
	{
	}
}
