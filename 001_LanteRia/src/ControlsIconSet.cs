/// <summary>
/// Which device's button icons the prompts show, picked by LoadingManager.DetermineCurrentController.
/// </summary>
public enum ControlsIconSet
{
    Keyboard,
    Xbox,
    XboxOne
}
