/// <summary>
/// Three tiers; an unset value defaults to NotNoob, the first member.
/// </summary>
public enum NoobTier
{
    NotNoob,
    Noob,
    MesoNoob
}
