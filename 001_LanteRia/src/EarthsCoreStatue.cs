using UnityEngine;

public class EarthsCoreStatue : MonoBehaviour
{
    [SerializeField]
    private bool followStatueSequence = false;

    // In order that they'll appear
    private string[] sprites = { "BGO_Core-Statue-Myke", "BGO_Core-Statue-Snell" };

    // On by default
    private static bool statuesOn = true;
    private static int currentStatue = 0;

    /// <summary>
    /// A way to 'sync' all 'EarthCoreStatue' to blink together as each other
    /// statue is enabled
    /// </summary>
    public static void ToggleStatues(bool on)
    {
        statuesOn = on;
    }

    // On enable, switch to current statue if 'followStatueSequence' is true
    void OnEnable()
    {
        // While statuesOn is false, a statue turns itself off as soon as it is enabled.
        gameObject.SetActive(statuesOn);

        // Find current statue to change to
        if (statuesOn && followStatueSequence)
        {
            GetComponent<tk2dSprite>().SetSprite(sprites[currentStatue]);

            // Each statue that follows the sequence moves the shared index on by one, so statues
            // enabled one after another alternate looks. The index wraps back to 0 after the last
            // name.
            currentStatue++;

            // Loop back to beginning
            if (currentStatue >= sprites.Length)
                currentStatue = 0;
        }
    }
}
