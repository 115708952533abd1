using UnityEngine;

/// <summary>
/// Empty behaviour; it does nothing each frame.
/// </summary>
public class SpawnMeRandomly : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
