using UnityEngine;

/// <summary>
/// Destroys its own GameObject once the particle system has run for one start lifetime.
/// </summary>
public class CleanupFX : MonoBehaviour
{
    private ParticleSystem effect;
	
	private void Awake()
	{
		effect = gameObject.GetComponent<ParticleSystem>();
	}

	// Update is called once per frame
	void Update ()
	{
		// With no ParticleSystem the object is never destroyed.
		if (effect && effect.time >= effect.startLifetime)
		{
			Destroy(gameObject);
		}

	}
}
