/// <summary>
/// A request queued on ServicesInterface for the platform's save data.
/// </summary>
public enum SaveDataRequestType
{
    LoadVariables,
    SaveVariables
}
