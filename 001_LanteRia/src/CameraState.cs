/// <summary>
/// What the CameraManager follows; OFF is the state it starts in.
/// </summary>
public enum CameraState
{
    OFF,
    RUNNING,
    SKYDIVE,
    LANDING,
    FIRST_LANDING,
    BOSS,
    LOOP,
    POCKET,
    CENTER,
    EDITOR,
    ENDING
}
