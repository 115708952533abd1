/*
 * Spins its transform about its local z axis at swirlSpeed degrees per second, each frame.
 */
using UnityEngine;

public class SwirlSmoke : MonoBehaviour {
	[SerializeField]
	private float swirlSpeed = 10.0f;
	
	public bool isSwirling { get; set; }
	 
	private void Update()
	{
        transform.Rotate(Vector3.forward * swirlSpeed * Time.deltaTime);
	}
}
