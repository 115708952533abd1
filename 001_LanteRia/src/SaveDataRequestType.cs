/// <summary>
/// Two request kinds, loading variables or saving them; the default value is LoadVariables.
/// </summary>
public enum SaveDataRequestType
{
    LoadVariables,
    SaveVariables
}
