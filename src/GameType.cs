/// <summary>
/// Match modes. The first three are also indices into the event images, so their order matters.
/// </summary>
public enum GameType
{
    SOLO,
    DUO,
    SQUAD,
    Classic,
    AR,
    DEATHMATCH,
    TUTORIAL,
    FREE_FOR_ALL,
    COOP
}
