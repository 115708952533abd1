using UnityEngine;

// Helper function to set commonly used layouts with rewired controllers
public class NintendoSwitchLayoutHelper : MonoBehaviour
{
  /// <summary>
  /// Holds Rewired map category and layout names only; it contains no logic.
  /// </summary>
  public string mapCategory = "Default";
  public string normalLayout = "Default";
  public string switchLayout = "Nintendo Switch";
}
