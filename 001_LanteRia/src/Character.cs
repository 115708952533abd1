/// <summary>
/// Code casts it to an int (0 = Syd) and stores it as one.
/// </summary>
public enum Character
{
    Syd = 0,
    Stan = 1
}
