/*
 * Holds a spawned item's rigidbody and spawn position, and lets callers pause it. Setting Paused
 * makes the item's own rigidbody kinematic, or, if it has none but more than one child, each child
 * rigidbody. Unpausing also wakes them.
 */
using UnityEngine;

public class jSpawnableItem : MonoBehaviour
{
	private bool m_bPaused;

	public Rigidbody MyRigidbody { get; private set; }

	public Vector3 SpawnPos { get; set; }

	public bool Paused
	{
		get
		{
			return m_bPaused;
		}
		set
		{
			m_bPaused = value;
			SetPause();
		}
	}

	private void Awake()
	{
		MyRigidbody = GetComponent<Rigidbody>();
	}

	private void SetPause()
	{
		if ((bool)MyRigidbody)
		{
			MyRigidbody.isKinematic = m_bPaused;
			if (!m_bPaused)
			{
				MyRigidbody.WakeUp();
			}
		}
		else if (base.transform.childCount > 1)
		{
			foreach (Transform item in base.transform)
			{
				Rigidbody childRigidbody = item.GetComponent<Rigidbody>();
				if (childRigidbody != null)
				{
					childRigidbody.isKinematic = m_bPaused;
					if (!m_bPaused)
					{
						childRigidbody.WakeUp();
					}
				}
			}
		}
	}
}
