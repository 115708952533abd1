using UnityEngine;

/// <summary>
/// Spins its object slowly around its own forward axis.
/// </summary>
public class BeltSpin : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Rotate takes degrees, so this is a constant 1 degree per second, scaled by timeScale.
        transform.Rotate(transform.forward, -Time.deltaTime, Space.World);
    }
}
