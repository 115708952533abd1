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
