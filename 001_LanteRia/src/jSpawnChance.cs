using UnityEngine;

/// <summary>
/// Decides once, at start, whether this object stays active.
/// </summary>
public class jSpawnChance : MonoBehaviour {

	// Use this for initialization
	void Start () {
        int val = Random.Range(0, 2);
        gameObject.SetActive(val == 1);
	}
}
