using UnityEngine;

/// <summary>
/// Spins an object at random per-axis speeds; axes with a speed of 0 stay still.
/// </summary>
public class RotObj : MonoBehaviour
{
	public float StartRange = 1;
	public float EndRange = 1;
	public Vector3 RotationSpeed = new Vector3(0, 0, 0);
	
	float timepassed;
	
	void Start()
	{
		// A non-zero value only enables the axis; its speed is re-rolled in StartRange to
		// EndRange.
		if (RotationSpeed.x != 0)
			RotationSpeed.x = Random.Range(StartRange, EndRange);
		
		if (RotationSpeed.y != 0)
			RotationSpeed.y = Random.Range(StartRange, EndRange);
		
		if (RotationSpeed.z != 0)
			RotationSpeed.z = Random.Range(StartRange, EndRange);
	}
	
	void Update()
	{
		// Do this in the update in case they change the value in real time
		timepassed += Time.deltaTime * 18;
		transform.rotation = Quaternion.Euler(timepassed * RotationSpeed.x, timepassed * RotationSpeed.y, timepassed * RotationSpeed.z);
	}
}
