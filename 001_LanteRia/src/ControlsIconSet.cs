/// <summary>
/// The int value of each entry indexes LoadingManager.buttonIcons.
/// </summary>
public enum ControlsIconSet
{
    Keyboard,
    Xbox,
    XboxOne
}
