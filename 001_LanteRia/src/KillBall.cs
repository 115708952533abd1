using UnityEngine;

public class KillBall : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Turns off any jEnemyWalker it touches that isn't tagged GroundItem. That object is expected
	/// to carry a BoxCollider.
	/// </summary>
	private void OnCollisionEnter(Collision collider)
	{
		if (collider.transform.tag != "GroundItem")
		{
			jEnemyWalker result = collider.transform.GetComponent<jEnemyWalker>();
			if (result != null)
			{
				BoxCollider col = collider.transform.GetComponent<BoxCollider>();
				col.gameObject.SetActive(false);
			}
		}
	}
}
