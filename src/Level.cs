/// <summary>
/// Maps, stored as ints in room properties; each loads the scene of the same name.
/// </summary>
public enum Level
{
    BLITZ,
    INTRO,
    AR,
    MAP1
}
